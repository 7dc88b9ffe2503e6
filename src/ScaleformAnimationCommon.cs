/*
 * Loads animation definitions once from the JSON text resource "animations" and caches one
 * GenericAnimationData per name. getGenericAnimationData wraps the cached definition in a per-use
 * copy. An entry may be a string naming another entry, and such links are followed up to 8 times.
 * Names that do not resolve get an unknown one-frame definition and are reported once through
 * reported_names, which reportOnce shares. loadAllGraphics only loads the JSON and then calls back
 * with false.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;

public static class ScaleformAnimationCommon
{
	public delegate void LoadDoneDelegate(bool _restarting);

	public static BinaryReader matrix_data;

	private static JSONObject animations_json;
	private static Dictionary<string, GenericAnimationData> data_cache = new Dictionary<string, GenericAnimationData>();
	private static HashSet<string> reported_names = new HashSet<string>();

	public static void loadAllGraphics(LoadDoneDelegate _done)
	{
		loadAnimationsJson();
		if (_done != null)
			_done(false);
	}

	/// <summary>
	/// An empty object is set first, so a missing resource is not tried again and every lookup then
	/// finds nothing.
	/// </summary>
	private static void loadAnimationsJson()
	{
		if (animations_json != null)
			return;
		animations_json = new JSONObject(JSONObject.Type.OBJECT);
		TextAsset text_asset = Resources.Load<TextAsset>("animations");
		if (text_asset == null)
		{
			Main.error("ScaleformAnimationCommon: missing animation data 'animations'");
			return;
		}
		animations_json = new JSONObject(text_asset.text);
	}

	/// <summary>
	/// Clears matrix_data only when _all is true.
	/// </summary>
	public static void ClearMatrixDataCache(bool _all = false)
	{
		if (_all)
			matrix_data = null;
	}

	public static void endLoad()
	{
	}

	/// <summary>
	/// The copy shares the cached definition's labels and parts. An extra scale of 0 or less
	/// becomes 1.
	/// </summary>
	public static GenericAnimationData getGenericAnimationData(string _name, string _type, int _first_frame, int _last_frame, bool _auto_scale, float _extra_scale, bool _b1, bool _b2)
	{
		GenericAnimationData data = getAnimationDefinition(_name);
		return new GenericAnimationData(data, _type, _first_frame, _last_frame, _extra_scale);
	}

	public static GenericAnimationData getAnimationDefinition(string _name)
	{
		if (_name == null)
			_name = string.Empty;
		GenericAnimationData data;
		if (data_cache.TryGetValue(_name, out data))
			return data;
		loadAnimationsJson();
		JSONObject entry = animations_json[_name];
		// Follows links such as "a":"b" to b's object. After 8 hops a chain that still ends at a
		// string is treated as missing.
		for (int i = 0; entry != null && entry.IsString && i < 8; i++)
			entry = animations_json[entry.str];
		if (entry == null || entry.type != JSONObject.Type.OBJECT)
		{
			if (reported_names.Add(_name))
				Main.error("getGenericAnimationData(): cant find animation '" + _name + "'");
			data = new GenericAnimationData(_name, false);
		}
		else
		{
			data = new GenericAnimationData(_name, true);
			readEntry(data, entry);
		}
		// Misses are cached too, so each name is looked up and reported only once.
		data_cache[_name] = data;
		return data;
	}

	/// <summary>
	/// Labels are added in the order of the JSON keys. "frames" can only raise the total. A part
	/// without exactly two numbers sits at the origin, and the total is at least 1.
	/// </summary>
	private static void readEntry(GenericAnimationData _data, JSONObject _entry)
	{
		JSONObject v = _entry["size"];
		if (v != null && v.Count == 2)
		{
			_data.width = v[0].f;
			_data.height = v[1].f;
		}
		v = _entry["labels"];
		if (v != null)
		{
			foreach (string label in v.keys)
				_data.addLabel(label, Funcs.JSONToInt(v[label]));
		}
		v = _entry["frames"];
		if (v != null && Funcs.JSONToInt(v) > _data.total_frames)
			_data.total_frames = Funcs.JSONToInt(v);
		v = _entry["parts"];
		if (v != null)
		{
			foreach (string part in v.keys)
			{
				Vector2 pos = Vector2.zero;
				if (v[part].Count == 2)
					pos = new Vector2(v[part][0].f, v[part][1].f);
				_data.parts[part] = pos;
			}
		}
		if (_data.total_frames < 1)
			_data.total_frames = 1;
	}

	public static void reportOnce(string _key, string _message)
	{
		if (reported_names.Add(_key))
			Main.error(_message);
	}
}
