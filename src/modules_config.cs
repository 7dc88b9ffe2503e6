/*
 * Holds on/off flags for optional game features in a static string-to-bool map keyed by the
 * constants below. init sets every flag to false. getState and updateFromJson each call init first
 * if it has not run yet. updateFromJson then overwrites each known flag from the "modules" object
 * of the loaded configuration. Only keys already put in the map by init are read from the
 * configuration, so a new feature needs both a constant and a line in init.
 */
using UnityEngine;
using System.Collections.Generic;

public class ModulesConfig
{
	#region Constants
	#region Constants - configurable modules
	public const string TUTORIAL_PATHS = "tutorial_paths";
	public const string FULLSCREEN_HURT_ANIMATIONS = "fullscreen_hurt_animations";
	public const string WEATHER_ANIMATIONS = "weather_animations";
	public const string LOADING_SCREEN = "loading_screen";
	public const string FULLSCREEN_OVERLAYS = "fullscreen_overlays";
	public const string GAME_BOARD_BORDERS = "game_board_borders";
	public const string MODULAR_SCENES = "modular_scenes";
	public const string HOUSE_EXTERIOR_PATH = "house_exterior_path";
	public const string AMBIENT_CREATURES = "ambient_creatures";
	public const string ANIMATED_DOORS = "animated_doors";
	public const string PRECACHING = "precaching";
	public const string KEEP_PERMANENT_ANIMATIONS = "keep_permanent_animations";
	public const string LEADERBOARDS = "leaderboards";
	#endregion
	#endregion

	#region Static properties
	/// <summary>
	/// Filled by init; a key missing here is reported as an undefined module by getState.
	/// </summary>
	public static Dictionary<string, bool> state = new Dictionary<string, bool>();
	#endregion

	#region Static methods
	public static bool inited = false;

	public static void init()
	{
		state[TUTORIAL_PATHS] = false;
		state[FULLSCREEN_HURT_ANIMATIONS] = false;
		state[WEATHER_ANIMATIONS] = false;
		state[LOADING_SCREEN] = false;
		state[FULLSCREEN_OVERLAYS] = false;
		state[GAME_BOARD_BORDERS] = false;
		state[MODULAR_SCENES] = false;
		state[HOUSE_EXTERIOR_PATH] = false;
		state[AMBIENT_CREATURES] = false;
		state[ANIMATED_DOORS] = false;
		state[PRECACHING] = false;
		state[KEEP_PERMANENT_ANIMATIONS] = false;
		state[LEADERBOARDS] = false;
		
		inited = true;
	}
	
	public static bool getState(string _module_name)
	{
		if (!inited)
		{
			init();
		}
		
		// Names not set in init are reported through Main.error.
		if (!state.ContainsKey(_module_name))
		{
			Main.error("undefined module name: " + _module_name);
		}
		
		return state[_module_name];
	}

	public static void updateFromJson()
	{
		if (!inited)
		{
			init();
		}
		
		JSONObject _o = Assets.getConfig("modules");
		
		if (_o == null)
		{
			Main.error("modules is undefined in configuration file");
		}

		// Keys are copied to a list first, so the loop can assign through state[...] without
		// enumerating the dictionary it is changing.
		List<string> all_modules = new List<string>(state.Keys);
		
		foreach (string module_name in all_modules)
		{
			if (_o.HasField(module_name))
			{
				// Reads the JSON boolean; a key absent from the configuration is reported through
				// Main.error and keeps its previous value, false after init.
				state[module_name] = _o[module_name].b;
			}
			else
			{
				Main.error("missing '" + module_name + "' in modules configuration");
			}
		}
	}
	#endregion
}
