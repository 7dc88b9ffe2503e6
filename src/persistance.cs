/*
 * Saves and loads JSON game state as strings in PlayerPrefs under a slot name, which defaults to
 * "save".
 */
using UnityEngine;

public class Persistance
{
	public const string VERSION = "1000";

	public const bool clearPersistanceIfVersionChanged = false;
	
	public static Persistance _instance;

	public static bool saving = true;

	/// <summary>
	/// Set by cancelOnce; the next saveObject call returns without writing and clears this flag.
	/// Saving stays off entirely while saving is false.
	/// </summary>
	private static bool cancel_once = false;

	public static void saveObject(JSONObject _o, string _slot = "save")
	{
		if (!saving)
		{
			return;
		}

		if (cancel_once)
		{
			cancel_once = false;
			return;
		}
		
		PlayerPrefs.SetString(_slot, _o.ToString());
		
		PlayerPrefs.Save();
	}
	
	public static JSONObject getSaveObject(string _slot = "save")
	{
		return new JSONObject(PlayerPrefs.GetString(_slot, string.Empty));
	}

	public static void cancelOnce()
	{
		cancel_once = true;
	}

	public static void flush()
	{
	}
}
