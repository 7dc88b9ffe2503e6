/*
 * Keeps one integer count per resource type in a string-keyed dictionary, with every known type
 * starting at zero. Changes made through addResource or setResource call every registered
 * parameterless callback. clear, startNewCareer, addLotsOfResources and deSerialize change counts
 * without calling them. addResourceConsideringBoosts first scales an amount by boost percentages
 * read from Main.boosts, then passes it to addResource. serialize and deSerialize convert the
 * dictionary to and from a JSONObject with one integer field per key.
 */
using System.Collections.Generic;

public class DORLERIOResources
{
	public delegate void Callback();
	
	public const string COPPER = "copper";
	public const string RICE = "rice";
	public const string BERRY = "berry";
	public const string RABBIT = "rabbit";
	public const string MEDICINE = "medicine";
	
	/// <summary>
	/// Sets the order hasAnyResource checks in; it holds the same five keys that clear seeds.
	/// </summary>
	public static readonly List<string> resource_types = new List<string> { COPPER, RICE, BERRY, RABBIT, MEDICINE } ;
	
	public Dictionary<string, int> resources;
	private List<Callback> callbacks = new List<Callback>();
	
	public DORLERIOResources()
	{
		clear();
	}

	public void addEventListener(Callback callback)
	{
		callbacks.Add(callback);
	}
	
	public void removeEventListener(Callback callback)
	{
		callbacks.Remove(callback);
	}
	
	
	public JSONObject serialize()
	{
		JSONObject o = new JSONObject();
		foreach(string k in resources.Keys)
		{
			o.SetField(k, resources[k]);
		}
		return o;
	}
	
	/// <summary>
	/// Only keys present in _state are overwritten, so types absent from saved data keep their
	/// current counts, and keys not yet in the dictionary are added as new entries.
	/// </summary>
	public void deSerialize(JSONObject _state)
	{
		if(_state != null)
		{
			foreach(string k in _state.keys)
			{
				resources[k] = Funcs.JSONToInt(_state[k]);
			}
		}
		
		if(resources == null)
			resources = new Dictionary<string, int>();
	}

	private void clear()
	{
		resources = new Dictionary<string, int>();
		resources[COPPER] = 0;
		resources[RICE] = 0;
		resources[BERRY] = 0;
		resources[RABBIT] = 0;
		resources[MEDICINE] = 0;
	}
	
	public void addLotsOfResources()
	{
		resources[COPPER] += 50;
		resources[RICE] += 50;
		resources[BERRY] += 50;
		resources[RABBIT] += 50;
		resources[MEDICINE] += 50;
	}

	public void addResource(string _type, int _amount)
	{
		if(!resources.ContainsKey(_type))
		{
			Main.error("addResource: unknown resource type: " + _type);
			return;
		}
		
		resources[_type] += _amount;
		
		// The negative total stays stored, but this early return means listeners are not called
		// for this change.
		if(resources[_type] < 0)
		{
			Main.error("addResource: type '" + _type + "' end amount is less than 0: " + resources[_type]);
			return;
		}
		
		dispatchEvent();
	}

	private void dispatchEvent()
	{
		// Count is re-read on each pass, so a callback added during dispatch is also called in the
		// same pass.
		for(int i=0;i<callbacks.Count;i++)
		{
			callbacks[i]();
		}
	}
	
	public int applyBoosts(string _type, int _amount)
	{
		if(!resources.ContainsKey(_type))
		{
			Main.error("addResourceConsideringBoosts: unknown resource type: " + _type);
			return _amount;
		}
		
		
		float _a = _amount;
		// The multiplier is (100 + general bonus - general penalty + per-type bonus - per-type
		// penalty) / 100; e.g. 7 with a +50 general bonus gives 10.5, which Convert.ToInt32 rounds
		// to even, returning 10.
		_a *= ((100f + Main.boosts.getBoostsProperties("earn_more_resources_percentage") - Main.boosts.getBoostsProperties("earn_less_resources_percentage") + Main.boosts.getBoostsProperties("earn_more_" + _type + "_percentage") - Main.boosts.getBoostsProperties("earn_less_" + _type + "_percentage")) / 100);
		
		return System.Convert.ToInt32(_a);
	}

	public void addResourceConsideringBoosts(string _type, int _amount)
	{
		_amount = applyBoosts(_type, _amount);
		addResource(_type, _amount);
	}

	public void setResource(string _type, int _amount)
	{
		if(!resources.ContainsKey(_type))
		{
			Main.error("modifyResource: unknown resource type: " + _type);
			return;
		}
		
		resources[_type] = _amount;
		dispatchEvent();
	}
	
	public int getResource(string _type)
	{
		if(!resources.ContainsKey(_type))
		{
			Main.error("getResource: unknown resource type: " + _type);
			return 0;
		}
		
		return resources[_type];
	}
	
	public bool hasAnyResource()
	{
		foreach(string _type in resource_types) {
			if(getResource(_type) > 0) {
				return true;
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Resets every type to zero by replacing the dictionary, and no callbacks are called.
	/// </summary>
	public void startNewCareer()
	{
		clear();
	}
}
