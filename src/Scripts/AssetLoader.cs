/*
 * Loads every AudioClip in a Resources folder into a name-keyed cache over several frames and
 * looks clips up from it. LoadAssetAsync is a coroutine that yields once per clip, so a caller can
 * poll Progress and IsLoaded between frames. LoadAudio falls back to a direct Resources load for
 * names not cached, and textures are never cached.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class AssetLoader
{
	private static Dictionary<string, AudioClip> audio_clips = new Dictionary<string, AudioClip>();
	private static bool is_loaded = false;
	private static float progress = 0f;

	public static IEnumerator LoadAssetAsync(string _bundle_name, string _group_name)
	{
		is_loaded = false;
		progress = 0f;
		yield return null;
		AudioClip[] clips = Resources.LoadAll<AudioClip>(_group_name);
		for (int i = 0; i < clips.Length; i++)
		{
			audio_clips[clips[i].name] = clips[i];
			// E.g. 4 clips give 0.25, 0.5, 0.75 and 1; a clip with a repeated name replaces the
			// earlier entry.
			progress = (float)(i + 1) / clips.Length;
			yield return null;
		}
		// Set here as well so that an empty folder, where the loop never runs, still ends at 1.
		progress = 1f;
		is_loaded = true;
	}

	public static bool IsLoaded()
	{
		return is_loaded;
	}

	public static float Progress()
	{
		return progress;
	}

	public static AudioClip LoadAudio(string _name)
	{
		if (audio_clips.ContainsKey(_name))
		{
			return audio_clips[_name];
		}
		return Resources.Load<AudioClip>(_name);
	}

	public static Texture2D LoadSprite(string _name)
	{
		return Resources.Load<Texture2D>(_name);
	}
}
