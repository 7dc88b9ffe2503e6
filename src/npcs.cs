/*
 * Keeps per-NPC state as JSON objects, a separate set of eternal NPC states, and life events
 * grouped by career number, and turns all three into one JSON object for saving and back. Each
 * store is created on first read through its property. getNPCState and getEternalNPCState add an
 * empty object for an unseen key, so callers can write into the result directly. Life events are
 * stored under the string form of Main.current_full_career, deduplicated by text, and read back
 * sorted by priority, translated where Assets marks the text as translatable.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class NPCs
{
	protected JSONObject _npcStates;
	protected JSONObject _life_events;
	protected JSONObject _eternal_npc_states;
	
	public NPCs()
	{
		npcStates = new JSONObject();
	}

	public JSONObject life_events
	{
		get
		{
			if (_life_events == null)
			{
				_life_events = new JSONObject(JSONObject.Type.ARRAY);
			}

			return _life_events;
		}
	}

	public JSONObject eternal_npc_states
	{
		get
		{
			if (_eternal_npc_states == null)
			{
				_eternal_npc_states = new JSONObject();
			}
			
			return _eternal_npc_states;
		}
	}
	
	public JSONObject npcStates
	{
		get
		{
			if (_npcStates == null)
			{
				_npcStates = new JSONObject();
			}
			
			return _npcStates;
		}
		set
		{
			_npcStates = value;
		}
	}
	
	public JSONObject getNPCState(string key)
	{
		if (!npcStates.HasField(key))
		{
			npcStates[key] = new JSONObject();
		}
		
		return npcStates[key];
	}

	/// <summary>
	/// Creates the career's array if needed, then skips the event if the same text is already
	/// recorded for this career, so a repeated text keeps its first priority.
	/// </summary>
	public void addLifeEvent(string _text, int _priority)
	{
		if (!life_events.HasField(Main.current_full_career.ToString()))
		{
			life_events.SetField(Main.current_full_career.ToString(), new JSONObject(JSONObject.Type.ARRAY));
		}

		if (hasLifeEvent(_text))
		{
			return;
		}

		JSONObject _e = new JSONObject();

		_e.SetField("text", _text);
		_e.SetField("priority", _priority);

		life_events[Main.current_full_career.ToString()].Add(_e);
	}

	private bool hasLifeEvent(string _text)
	{
		string _career_string = Main.current_full_career.ToString();

		// As a side effect this replaces a missing or list-less entry for the career with an empty
		// array, so the loop below always has a list.
		if (
			!life_events.HasField(_career_string) 
			||
			life_events[_career_string] == null
			||
			life_events[_career_string].list == null
			)
		{
			life_events.SetField(_career_string, new JSONObject(JSONObject.Type.ARRAY));
		}

		foreach (JSONObject _e in life_events[_career_string].list)
		{
			if (_e["text"].str == _text)
			{
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// -1 selects the current career. The stored list is sorted in place by ascending priority, so
	/// priorities 5, 1, 3 read back as 1, 3, 5.
	/// </summary>
	public List<string> getCareerEvents(int _career = -1)
	{
		string _career_string = string.Empty;

		if (_career == -1)
		{
			_career = Main.current_full_career;
		}

		_career_string = _career.ToString();

		if (life_events != null)
		{
			if (
				life_events.HasField(_career_string)
				&&
				life_events[_career_string].list != null
				)
			{
				life_events[_career_string].list.Sort(
					(JSONObject x, JSONObject y) => 
					{
						return x["priority"].i.CompareTo(y["priority"].i);
					});
			}
		}

		List<string> _strings = new List<string>();
		
		if (life_events != null)
		{	
			if (
				life_events.HasField(_career_string)
				&&
				life_events[_career_string].list != null
				)
			{
				foreach (JSONObject _e in life_events[_career_string].list)
				{
					if (Assets.isTranslateText(_e["text"].str))
					{
						_strings.Add(Assets.translate(_e["text"].str));
					}
					else
					{
						_strings.Add(_e["text"].str);
					}
				}
			}
		}
		
		return _strings;
	}

	private void sortLifeEvents()
	{
	}

	public JSONObject getEternalNPCState(string key)
	{
		if (!eternal_npc_states.HasField(key))
		{
			eternal_npc_states[key] = new JSONObject();
		}
		
		return eternal_npc_states[key];
	}

	/// <summary>
	/// Writes the backing fields rather than the properties, so stores that were never read are not
	/// created just for the save.
	/// </summary>
	public JSONObject serialize()
	{
		JSONObject _result = new JSONObject();

		_result.SetField("_npcStates", _npcStates);
		_result.SetField("_life_events", _life_events);
		_result.SetField("_eternal_npc_states", _eternal_npc_states);

		return _result;
	}

	/// <summary>
	/// Only fields present in the saved object replace the current ones; absent fields keep their
	/// values.
	/// </summary>
	public void deSerialize(JSONObject _state)
	{
		if (_state.HasField("_npcStates"))
		{
			_npcStates = _state["_npcStates"];
		}

		if (_state.HasField("_life_events"))
		{
			_life_events = _state["_life_events"];
		}

		if (_state.HasField("_eternal_npc_states"))
		{
			_eternal_npc_states = _state["_eternal_npc_states"];
		}
	}

	public void startNewCareer(bool _reset_states)
	{
		if (_reset_states)
		{
			npcStates = new JSONObject(JSONObject.Type.ARRAY);
		}

		if (_reset_states)
		{
			life_events[Main.current_full_career.ToString()] = new JSONObject(JSONObject.Type.ARRAY);
		}
	}
}
