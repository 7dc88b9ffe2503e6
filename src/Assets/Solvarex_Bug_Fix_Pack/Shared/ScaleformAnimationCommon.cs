using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

public static class ScaleformAnimationCommon
{
	public delegate void LoadDoneDelegate(bool _restarting);

	public static BinaryReader matrix_data;

	private static Dictionary<string, JsonElement> animations_json;
	private static Dictionary<string, GenericAnimationData> data_cache = new Dictionary<string, GenericAnimationData>();
	private static HashSet<string> reported_names = new HashSet<string>();

	public static void loadAllGraphics(LoadDoneDelegate _done)
	{
		loadAnimationsJson();
		if (_done != null)
			_done(false);
	}

	private static void loadAnimationsJson()
	{
		if (animations_json != null)
			return;
		animations_json = new Dictionary<string, JsonElement>();
		TextAsset text_asset = Resources.Load<TextAsset>("animations");
		if (text_asset == null)
		{
			Main.error("ScaleformAnimationCommon: missing animation data 'animations'");
			return;
		}
		using (JsonDocument doc = JsonDocument.Parse(text_asset.text))
		{
			foreach (JsonProperty p in doc.RootElement.EnumerateObject())
				animations_json[p.Name] = p.Value.Clone();
		}
	}

	public static void ClearMatrixDataCache(bool _all = false)
	{
		if (_all)
			matrix_data = null;
	}

	public static void endLoad()
	{
	}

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
		JsonElement entry;
		string resolved = _name;
		bool known = animations_json.TryGetValue(resolved, out entry);
		for (int i = 0; known && entry.ValueKind == JsonValueKind.String && i < 8; i++)
		{
			resolved = entry.GetString();
			known = animations_json.TryGetValue(resolved, out entry);
		}
		if (!known || entry.ValueKind != JsonValueKind.Object)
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
		data_cache[_name] = data;
		return data;
	}

	private static void readEntry(GenericAnimationData _data, JsonElement _entry)
	{
		JsonElement v;
		if (_entry.TryGetProperty("size", out v) && v.GetArrayLength() == 2)
		{
			_data.width = v[0].GetSingle();
			_data.height = v[1].GetSingle();
		}
		if (_entry.TryGetProperty("labels", out v))
		{
			foreach (JsonProperty label in v.EnumerateObject())
				_data.addLabel(label.Name, label.Value.GetInt32());
		}
		if (_entry.TryGetProperty("frames", out v) && v.GetInt32() > _data.total_frames)
			_data.total_frames = v.GetInt32();
		if (_entry.TryGetProperty("parts", out v))
		{
			foreach (JsonProperty part in v.EnumerateObject())
			{
				Vector2 pos = Vector2.zero;
				if (part.Value.ValueKind == JsonValueKind.Array && part.Value.GetArrayLength() == 2)
					pos = new Vector2(part.Value[0].GetSingle(), part.Value[1].GetSingle());
				_data.parts[part.Name] = pos;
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
