/*
 * Keeps counters and flags that can be read and written by name, and saves them to and restores
 * them from a JSONObject. GetValue and SetValue look the name up by reflection: a public int field
 * is used directly, and any other name goes to a private dictionary of extra integers. serialize
 * writes every public int, bool and non-null string field plus a nested "values" object for the
 * dictionary, and deSerialize reads that shape back.
 */
using System.Collections.Generic;
using System.Reflection;

public class DORLERIO_SavedVars
{
	public int install_time = 0;
	public int install_app_version = 0;
	public int current_app_version = 0;
	public string run_id = null;
	public bool has_ever_started_tutorial = false;
	public int started_career_from_year = 1;
	public int hard_career_years = 0;
	public int rescues_ever = 0;
	public int rescues_this_career = 0;
	public int rescues_this_year = 0;
	public int rescues_by_parent_this_year = 0;
	public int unseeded_secrets_this_career = 0;
	public int unseeded_secrets_this_year = 0;
	public int bans_this_career = 0;
	public int non_tutorial_teleports_this_career = 0;
	public int energy_change_in_room = 0;
	public int carry_steps_in_room = 0;
	public int no_carry_steps_in_room = 0;

	private Dictionary<string, int> values = new Dictionary<string, int>();

	public DORLERIO_SavedVars()
	{
	}

	/// <summary>
	/// A public field that is not an int, such as run_id, falls through to the dictionary, and an
	/// unknown name gives 0.
	/// </summary>
	public int GetValue(string _name)
	{
		FieldInfo field = GetType().GetField(_name);
		if (field != null && field.FieldType == typeof(int))
		{
			return (int)field.GetValue(this);
		}
		if (values.ContainsKey(_name))
		{
			return values[_name];
		}
		return 0;
	}

	/// <summary>
	/// As in GetValue, only int fields are set directly: SetValue("run_id", 5) leaves the string
	/// field alone and stores 5 in the dictionary.
	/// </summary>
	public void SetValue(string _name, int _val)
	{
		FieldInfo field = GetType().GetField(_name);
		if (field != null && field.FieldType == typeof(int))
		{
			field.SetValue(this, _val);
			return;
		}
		values[_name] = _val;
	}

	public JSONObject serialize()
	{
		JSONObject state = new JSONObject();
		foreach (FieldInfo field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			object val = field.GetValue(this);
			if (field.FieldType == typeof(int))
			{
				state.SetField(field.Name, (int)val);
			}
			else if (field.FieldType == typeof(bool))
			{
				state.SetField(field.Name, (bool)val);
			}
			else if (field.FieldType == typeof(string) && val != null)
			{
				state.SetField(field.Name, (string)val);
			}
		}
		JSONObject named_values = new JSONObject();
		foreach (string key in values.Keys)
		{
			named_values.SetField(key, values[key]);
		}
		state.SetField("values", named_values);
		return state;
	}

	public void deSerialize(JSONObject _obj)
	{
		if (_obj == null)
		{
			return;
		}
		foreach (FieldInfo field in GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			// Fields missing from _obj keep their current values.
			if (!_obj.HasField(field.Name))
			{
				continue;
			}
			if (field.FieldType == typeof(int))
			{
				field.SetValue(this, Funcs.JSONToInt(_obj[field.Name]));
			}
			else if (field.FieldType == typeof(bool))
			{
				field.SetValue(this, _obj[field.Name].b);
			}
			else if (field.FieldType == typeof(string))
			{
				field.SetValue(this, _obj[field.Name].str);
			}
		}
		// The dictionary is replaced even when "values" is absent, so named values held before the
		// load are dropped.
		values = new Dictionary<string, int>();
		if (_obj.HasField("values") && _obj["values"].keys != null)
		{
			foreach (string key in _obj["values"].keys)
			{
				values[key] = Funcs.JSONToInt(_obj["values"][key]);
			}
		}
	}
}
