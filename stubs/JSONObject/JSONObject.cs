// Replacement for the JSONObject asset class (Defective Studios): parses with System.Text.Json, prints real JSON.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

public class JSONObject
{
	public enum Type { NULL, STRING, NUMBER, OBJECT, ARRAY, BOOL, BAKED }

	public Type type = Type.NULL;
	public List<JSONObject> list;
	public List<string> keys;
	public string str;
	public float n;
	public long i;
	public bool b;
	bool useInt;

	public float f { get { return n; } }
	public int Count { get { return list == null ? -1 : list.Count; } }
	public bool IsArray { get { return type == Type.ARRAY; } }
	public bool IsString { get { return type == Type.STRING; } }
	public bool IsNumber { get { return type == Type.NUMBER; } }
	public bool isContainer { get { return type == Type.ARRAY || type == Type.OBJECT; } }

	public JSONObject()
	{
	}

	public JSONObject(Type _type)
	{
		type = _type;
		if (_type == Type.ARRAY || _type == Type.OBJECT) list = new List<JSONObject>();
		if (_type == Type.OBJECT) keys = new List<string>();
	}

	public JSONObject(bool _b)
	{
		type = Type.BOOL;
		b = _b;
	}

	public JSONObject(float _f)
	{
		type = Type.NUMBER;
		n = _f;
		i = float.IsNaN(_f) || float.IsInfinity(_f) ? 0 : (long)_f;
	}

	public JSONObject(long _i)
	{
		type = Type.NUMBER;
		i = _i;
		n = _i;
		useInt = true;
	}

	public JSONObject(JSONObject[] _objs)
	{
		type = Type.ARRAY;
		list = new List<JSONObject>(_objs);
	}

	/// <summary>
	/// _maxDepth and _storeExcessLevels are ignored here, and nesting is limited only by the
	/// parser's depth of 512, whereas the asset can cut parsing at a set depth and keep deeper
	/// levels as baked text.
	/// </summary>
	public JSONObject(string _json, int _maxDepth = -2, bool _storeExcessLevels = false, bool _strict = false)
	{
		if (string.IsNullOrWhiteSpace(_json)) return;
		string _word = _json.Trim().ToLowerInvariant();
		if (_word == "true" || _word == "false" || _word == "null") _json = _word;
		try
		{
			JsonDocumentOptions options = new JsonDocumentOptions { AllowTrailingCommas = !_strict, CommentHandling = _strict ? JsonCommentHandling.Disallow : JsonCommentHandling.Skip, MaxDepth = 512 };
			using (JsonDocument doc = JsonDocument.Parse(_json, options))
			{
				fill(this, doc.RootElement);
			}
		}
		catch (JsonException e)
		{
			UnityEngine.Debug.LogWarning("JSONObject: improper JSON formatting: " + e.Message);
		}
	}

	static void fill(JSONObject _obj, JsonElement _el)
	{
		switch (_el.ValueKind)
		{
			case JsonValueKind.Object:
				_obj.type = Type.OBJECT;
				_obj.list = new List<JSONObject>();
				_obj.keys = new List<string>();
				foreach (JsonProperty prop in _el.EnumerateObject())
				{
					JSONObject child = new JSONObject();
					fill(child, prop.Value);
					_obj.keys.Add(prop.Name);
					_obj.list.Add(child);
				}
				break;
			case JsonValueKind.Array:
				_obj.type = Type.ARRAY;
				_obj.list = new List<JSONObject>();
				foreach (JsonElement item in _el.EnumerateArray())
				{
					JSONObject child = new JSONObject();
					fill(child, item);
					_obj.list.Add(child);
				}
				break;
			case JsonValueKind.String:
				_obj.type = Type.STRING;
				_obj.str = _el.GetString();
				break;
			case JsonValueKind.Number:
				_obj.type = Type.NUMBER;
				string raw = _el.GetRawText();
				long l;
				if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && _el.TryGetInt64(out l))
				{
					_obj.i = l;
					_obj.n = l;
					_obj.useInt = true;
				}
				else
				{
					double d = _el.GetDouble();
					_obj.n = (float)d;
					_obj.i = double.IsNaN(d) || double.IsInfinity(d) ? 0 : (long)d;
				}
				break;
			case JsonValueKind.True:
				_obj.type = Type.BOOL;
				_obj.b = true;
				break;
			case JsonValueKind.False:
				_obj.type = Type.BOOL;
				_obj.b = false;
				break;
			default:
				_obj.type = Type.NULL;
				break;
		}
	}

	public static JSONObject CreateStringObject(string _val)
	{
		JSONObject obj = new JSONObject();
		obj.type = Type.STRING;
		obj.str = _val;
		return obj;
	}

	public static JSONObject StringObject(string _val)
	{
		return CreateStringObject(_val);
	}

	public static implicit operator bool(JSONObject _o)
	{
		return _o != null;
	}

	public JSONObject this[string _key]
	{
		get { return GetField(_key); }
		set { SetField(_key, value); }
	}

	public JSONObject this[int _index]
	{
		get { return list != null && _index >= 0 && _index < list.Count ? list[_index] : null; }
		set { if (list != null && _index >= 0 && _index < list.Count) list[_index] = value; }
	}

	public JSONObject GetField(string _name)
	{
		if (type == Type.OBJECT && keys != null)
		{
			int idx = keys.IndexOf(_name);
			if (idx >= 0) return list[idx];
		}
		return null;
	}

	public bool HasField(string _name)
	{
		return type == Type.OBJECT && keys != null && keys.IndexOf(_name) >= 0;
	}

	public void Add(JSONObject _obj)
	{
		if (!_obj) return;
		if (type != Type.ARRAY)
		{
			type = Type.ARRAY;
			if (list == null) list = new List<JSONObject>();
		}
		list.Add(_obj);
	}

	public void Add(string _val) { Add(CreateStringObject(_val)); }
	public void Add(float _val) { Add(new JSONObject(_val)); }
	public void Add(int _val) { Add(new JSONObject((long)_val)); }

	public void AddField(string _name, JSONObject _obj)
	{
		if (_obj == null) return;
		if (type != Type.OBJECT)
		{
			if (keys == null) keys = new List<string>();
			if (type == Type.ARRAY)
			{
				for (int k = keys.Count; k < list.Count; k++) keys.Add(k.ToString(CultureInfo.InvariantCulture));
			}
			else if (list == null)
			{
				list = new List<JSONObject>();
			}
			type = Type.OBJECT;
		}
		keys.Add(_name);
		list.Add(_obj);
	}

	public void AddField(string _name, string _val) { AddField(_name, CreateStringObject(_val)); }
	public void AddField(string _name, bool _val) { AddField(_name, new JSONObject(_val)); }
	public void AddField(string _name, float _val) { AddField(_name, new JSONObject(_val)); }
	public void AddField(string _name, int _val) { AddField(_name, new JSONObject((long)_val)); }
	public void AddField(string _name, long _val) { AddField(_name, new JSONObject(_val)); }

	public void SetField(string _name, JSONObject _obj)
	{
		if (HasField(_name))
		{
			if (_obj == null)
			{
				RemoveField(_name);
				return;
			}
			// Replacing in place keeps the key's position, whereas the asset's SetField removes
			// the field and adds it again at the end.
			list[keys.IndexOf(_name)] = _obj;
			return;
		}
		AddField(_name, _obj);
	}

	public void SetField(string _name, string _val) { SetField(_name, CreateStringObject(_val)); }
	public void SetField(string _name, bool _val) { SetField(_name, new JSONObject(_val)); }
	public void SetField(string _name, float _val) { SetField(_name, new JSONObject(_val)); }
	public void SetField(string _name, int _val) { SetField(_name, new JSONObject((long)_val)); }

	public void RemoveField(string _name)
	{
		if (keys == null) return;
		int idx = keys.IndexOf(_name);
		if (idx >= 0)
		{
			keys.RemoveAt(idx);
			list.RemoveAt(idx);
		}
	}

	public override string ToString()
	{
		StringBuilder sb = new StringBuilder();
		print(sb, 0);
		return sb.ToString();
	}

	void print(StringBuilder _sb, int _depth)
	{
		if (_depth > 512)
		{
			_sb.Append("null");
			return;
		}
		switch (type)
		{
			case Type.STRING:
				printString(_sb, str ?? string.Empty);
				break;
			case Type.NUMBER:
				if (useInt) _sb.Append(i.ToString(CultureInfo.InvariantCulture));
				else if (float.IsNaN(n) || float.IsInfinity(n)) _sb.Append("null");
				else _sb.Append(n.ToString("R", CultureInfo.InvariantCulture));
				break;
			case Type.BOOL:
				_sb.Append(b ? "true" : "false");
				break;
			case Type.OBJECT:
				_sb.Append('{');
				if (list != null)
				{
					for (int k = 0; k < list.Count; k++)
					{
						if (k > 0) _sb.Append(',');
						printString(_sb, keys != null && k < keys.Count ? keys[k] : k.ToString(CultureInfo.InvariantCulture));
						_sb.Append(':');
						printChild(_sb, list[k], _depth);
					}
				}
				_sb.Append('}');
				break;
			case Type.ARRAY:
				_sb.Append('[');
				if (list != null)
				{
					for (int k = 0; k < list.Count; k++)
					{
						if (k > 0) _sb.Append(',');
						printChild(_sb, list[k], _depth);
					}
				}
				_sb.Append(']');
				break;
			case Type.BAKED:
				_sb.Append(str ?? "null");
				break;
			default:
				_sb.Append("null");
				break;
		}
	}

	static void printChild(StringBuilder _sb, JSONObject _child, int _depth)
	{
		if (_child == null) _sb.Append("null");
		else _child.print(_sb, _depth + 1);
	}

	static void printString(StringBuilder _sb, string _s)
	{
		_sb.Append('"');
		foreach (char c in _s)
		{
			switch (c)
			{
				case '"': _sb.Append("\\\""); break;
				case '\\': _sb.Append("\\\\"); break;
				case '\n': _sb.Append("\\n"); break;
				case '\r': _sb.Append("\\r"); break;
				case '\t': _sb.Append("\\t"); break;
				case '\b': _sb.Append("\\b"); break;
				case '\f': _sb.Append("\\f"); break;
				default:
					if (c < 0x20) _sb.Append("\\u").Append(((int)c).ToString("x4"));
					else _sb.Append(c);
					break;
			}
		}
		_sb.Append('"');
	}
}
