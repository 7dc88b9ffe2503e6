/*
 * Central static access point for game configuration, translated text and generic sprites.
 * Start-up runs LoadAllExternals, then decodeALLJSON, then afterLoadingAllJSON. That last step
 * reads the base config, the year config for the current difficulty, sounds and a Translator, then
 * calls Main.GenerateLists. GenerateLists here builds the secret-object and recipe lists before
 * calling Main.AfterJson, and afterJson updates ModulesConfig before calling Main.CallInit2.
 * Config lookups go through getConfig, which layers per-year values, chosen by SetYearKey and
 * SetDifficulty, over the base config. Sprite requests go through getGenericSprite, which remaps
 * some names for controllers and can record each distinct request.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class Assets : MonoBehaviour
{
	/// <summary>
	/// Callback type passed along the loading chain.
	/// </summary>
	public delegate void initializeFunction();

	public const bool WEB_TEST_VERSION = false;

	/// <summary>
	/// Created lazily by the Instance getter.
	/// </summary>
	private static Assets mInstance;
	/// <summary>
	/// Must match the year file held in json_config_year; SetDifficulty keeps the two in step, and
	/// afterLoadingAllJSON resets both to EASY.
	/// </summary>
	private static Difficulty difficulty = Difficulty.EASY;

	public enum Difficulty
	{
		EASY,
		HARD
	}

	public const string LATIN_FONT = "VagRoundedLight";
	public const string BIG_FONT = "VAGRoundedLightBig";
	public const string LATIN_BOLD_FONT = "VagRoundedBold";
	public const string JAPANESE_FONT = "mplus-2p-medium";

	public static string mod_name_used_for_files = string.Empty;

	public bool using_precached_stuff = false;
	
	public static bool LOAD_EXTERNAL_JSON = true;
	public static bool LOAD_EXTERNAL_SWF = true;


	public static string licenses_holder = string.Empty;

	public const bool SHOW_DEBUG_INFO = true;
	public const int EXTRA_BORDERS = 2;

	public static int pending_loads = 0;

	/// <summary>
	/// Current font names used for text; setCurrentLang swaps all three between the Latin and
	/// Japanese fonts.
	/// </summary>
	public static string REGULAR_BIG_FONT = BIG_FONT;
	public static string REGULAR_FONT = LATIN_FONT;
	public static string REGULAR_BOLD_FONT = LATIN_BOLD_FONT;

	/// <summary>
	/// Filled by generateListOfSecretObjects and consulted by generateListOfRecipes to check that
	/// each crafted object is listed.
	/// </summary>
	public static List<string> all_secret_objects_names = new List<string>();
	public static Dictionary<string, List<string>> gsprite_by_layer = new Dictionary<string, List<string>>();

	/// <summary>
	/// Base configuration loaded from config_minified; getConfig falls back to it when the year
	/// layer has no value.
	/// </summary>
	public static JSONObject json_config;
	/// <summary>
	/// The "first_career" section of the difficulty's year file, keyed by names such as "year_3" or
	/// "training_1".
	/// </summary>
	private static JSONObject json_config_year;
	/// <summary>
	/// Key into json_config_year set by SetYearKey; null or empty disables the year layer in
	/// getConfig.
	/// </summary>
	private static string current_year_key;
	public static Translator translator;
	public static JSONObject json_sounds;

	/// <summary>
	/// Merged "extra_objects_per_world" result from GetYearProperty, reused until SetYearKey
	/// changes the key or SetDifficulty reloads the year file.
	/// </summary>
	private static JSONObject extra_objects_cache = null;

	public static bool check_generic_sprite_calls = false;

	private static bool cache_disposable_textures = false;

	public static bool log_generic_sprite_calls = false;
	/// <summary>
	/// Keys already recorded by logGenericSprite, so each distinct sprite request is stored once.
	/// </summary>
	public static Dictionary<string, bool> logged_sprite_keys = new Dictionary<string, bool>();
	/// <summary>
	/// Recorded sprite requests grouped first by log_generic_sprite_section, then by the extra-info
	/// label passed to logGenericSprite.
	/// </summary>
	public static Dictionary<string, Dictionary<string, List<GFXAux>>> logged_sprites = new Dictionary<string, Dictionary<string, List<GFXAux>>>();
	/// <summary>
	/// Section under which logGenericSprite files new entries; set it before a group of calls to
	/// keep them together.
	/// </summary>
	public static string log_generic_sprite_section = "general";

	public static void cacheDisposableTextures(bool _flag)
	{
		cache_disposable_textures = _flag;
	}
	
	/// <summary>
	/// Returns the single component, creating a new "AssetsContainer" GameObject carrying it on
	/// first access.
	/// </summary>
	public static Assets Instance
	{
		get
		{
			if (mInstance == null)
			{
				GameObject container = new GameObject("AssetsContainer");
				mInstance = container.AddComponent<Assets>();
			}
			
			return mInstance;
		}
	}

	public static void clearAllCachedTextures(bool _force_garbage_collection)
	{
	}

	
	public static bool isCachingDisposableTextures()
	{
		return cache_disposable_textures;
	}

	
	public static void clearCachedTextures(List<string> _list)
	{
	}
	
	public static void clearGenericSpritesMovieclips()
	{
	}

	/// <summary>
	/// Searches "permanent_generic_gfx" first and "temporarily_generic_gfx" second; the first
	/// section holding the name supplies its parameters. Logs an error and returns null when
	/// neither section has it.
	/// </summary>
	public static GenericAnimationSprite getGenericGfx(string _name)
	{
		string[] list = new string[]{"permanent_generic_gfx", "temporarily_generic_gfx"};

		for(int i = 0; i < list.Length; i++)
		{
			JSONObject c = getConfig(list[i]);
			if(c != null && c[_name] != null)
			{
				GFXAux data = getGenericGfxAux(c, _name);
				return getGenericSprite(data.name, data.type, data.auto_scale, data.extra_scale, data.first_frame, data.last_frame);
			}
		}

		Main.error("getGenericGfx(): cant find object " + _name);
		return null;
	}


	/// <summary>
	/// Walks the year levels downward from the level in current_year_key. For "year_3" the keys
	/// tried are year_3, year_2, year_1, year_0, then training_0; for "training_2" they are
	/// training_2, training_1, training_0. Most properties return the first match, so the highest
	/// level wins. "extra_objects_per_world" is merged instead: the first match is the base, and
	/// each lower level only adds keys not already present.
	/// </summary>
	private static JSONObject GetYearProperty(string property)
	{
		if (current_year_key == null)
			return null;

		if (property == "extra_objects_per_world" && extra_objects_cache != null)
		{
			return extra_objects_cache;
		}

		string config = "year";
		// The key's prefix picks the chain to walk; the number after the first underscore is the
		// starting level.
		if (current_year_key.StartsWith("training"))
			config = "training";

		int py = current_year_key.IndexOf("_");
		int level = Convert.ToInt32(current_year_key.Substring(py + 1));
		JSONObject ret =  null;
		while (level != -1)
		{
			string key = config + "_" + level;
			if (json_config_year[key].HasField(property) && json_config_year[key][property] != null)
			{
				if (ret == null)
				{
					ret = json_config_year[key][property];
					if (property != "extra_objects_per_world")
						return ret;
				}
				else
				{
					JSONObject j_config = json_config_year[key][property];
					for (int i = 0; i < j_config.keys.Count; i++)
					{
						if (!ret.HasField((j_config.keys[i])))
						{
							ret.AddField(j_config.keys[i], j_config[j_config.keys[i]]);
						}
					}
				}
			}
			level--;
			// Once the year chain passes level 0 it continues with training_0, so year levels
			// inherit from the first training level.
			if (level == -1 && config == "year")
			{
				level = 0;
				config = "training";
			}
		}
		extra_objects_cache = ret;
		return ret;
	}


	/// <summary>
	/// Checks a top-level key of the year config, such as a year key; returns false before the year
	/// file is loaded.
	/// </summary>
	public static bool YearConfigHasField(string _property)
	{
		if(json_config_year == null)
			return false;
		return json_config_year.HasField(_property);
	}

	
	
	/// <summary>
	/// Combines the year layer with the base config. A non-container year value replaces the base
	/// outright. If only one layer has the property, that layer is returned, or null when neither
	/// has it. If both are containers, they are combined by Funcs.mergeObjects. The year layer is
	/// consulted only when the current year key itself holds the property, although GetYearProperty
	/// would then also search lower levels.
	/// </summary>
	public static JSONObject getConfig(string _property)
	{
		JSONObject ret1 = null;
		if (json_config_year != null && !string.IsNullOrEmpty(current_year_key))
		{
			if (json_config_year.HasField(current_year_key) && json_config_year[current_year_key].HasField(_property))
				ret1 = GetYearProperty(_property);
		}
		if (ret1 != null && !ret1.isContainer)
			return ret1;

		if (json_config == null || !json_config.HasField(_property) || json_config[_property] == null)
			return ret1;

		if(ret1 == null)
			return json_config[_property];

		return Funcs.mergeObjects(json_config[_property], ret1);
	}
	
	/// <summary>
	/// Builds a GFXAux from one config entry. "type" and "name" are required; auto_scale defaults
	/// to true, extra_scale to 1 and both frame bounds to -1. Types other than "modular" or
	/// "cached" log an error and leave the type empty.
	/// </summary>
	public static GFXAux getGenericGfxAux(JSONObject _obj, string _name)
	{
		JSONObject i = _obj[_name];
		
		string type = getObjParameter(i, "type", _name).str;
		string final_type = string.Empty;
		
		switch(type)
		{
			case "modular":
				final_type = "modular";
				break;
			case "cached":
				final_type = "cached";
				break;
			default:
				Main.error("type cant be '" + type + "' at object " + _name);
				break;
		}
		
		return new GFXAux(getObjParameter(i, "name", _name).str, final_type, getObjParameter(i, "auto_scale", _name, true).b, getObjParameter(i, "extra_scale", _name, 1).f, Funcs.JSONToInt(getObjParameter(i, "first_frame", _name, -1)), Funcs.JSONToInt(getObjParameter(i, "last_frame", _name, -1)));
	}
	/// <summary>
	/// Returns a field of a config entry, or else the given default converted with ToString and
	/// parsed as JSON. A missing field with no default logs an error naming the field and the
	/// entry.
	/// </summary>
	public static JSONObject getObjParameter(JSONObject _o, string _p, string _from, object _default = null)
	{
		if (_o[_p] != null)
			return _o[_p];
		
		if(_default == null)
		{
			Main.error("missing parameter '" + _p + "' at '" + _from + "'");
		}
		
		JSONObject j = new JSONObject(_default.ToString(), -2, false, false);
		
		return j;
	}
	
	/// <summary>
	/// Resolves a sprite name to a new sprite. With a controller active, several keyboard and HUD
	/// button names are replaced by the matching button from Main.controllerButtons. When the
	/// "animated_doors" module is off, the four door names become a static sprite of frame 1 only,
	/// ignoring the requested type and frames. Otherwise the type defaults to "cached", and the
	/// request is logged when logging is on.
	/// </summary>
	public static GenericAnimationSprite getGenericSprite(string _name, string _type = null, bool _auto_scale = true, float _extra_scale = 1, int _first_frame = -1, int _last_frame = -1)
	{
		if (Main.usingController)
		{
			if (_name == "buttonspace_keyboard")
			{
				_name = Main.controllerButtons.actionButton;
			}
			if (_name == "button_tap_circle")
			{
				_name = Main.controllerButtons.actionButton;
			}
			if (_name == "dialogarrow")
			{
				_name = Main.controllerButtons.actionButton;
			}
			if (_name == "buttonspace_ym")
			{
				_name = Main.controllerButtons.actionButton;
			}
			if (_name == "buttonspace_award")
			{
				_name = Main.controllerButtons.actionButton;
			}
			if (_name == "buttonspace_space")
			{
				_name = Main.controllerButtons.actionButton;
			}
			if (_name == "ui_hud_book")
			{
				_name = Main.controllerButtons.bookHudButton;
			}
			if (_name == "ui_hud_options")
			{
				_name = Main.controllerButtons.optionsHudButton;
			}
			if (_name == "ui_hud_options")
			{
				Main.log("options " + Main.controllerButtons.optionsHudButton + " "+ Main.controllerButtons.name) ;
			}
			if (_name == "ui_book_close")
			{
				_name = Main.controllerButtons.bookButton;
			}
		}

		if (!ModulesConfig.getState("animated_doors"))
		{
			if (_name == ("door_left_2") || _name == ("door_left_3") || _name == ("door_top_2") ||_name == ("door_top_3"))
			{
				return getGenericAnimationData(_name, "cached", 1, 1, _auto_scale, _extra_scale).newSprite();
			}
		}
		
		if(_type == null)
			_type = "cached";

		// Logged under "general" with frames -1, so requests that differ only in frame range share
		// one key.
		if(log_generic_sprite_calls)
			logGenericSprite(_name, _type, _auto_scale, _extra_scale, "general", -1, -1);

		return getGenericAnimationData(_name, _type, _first_frame, _last_frame, _auto_scale, _extra_scale).newSprite();
	}

	public static GenericAnimationData getGenericAnimationData(string _name, string _type = null, int _first_frame = -1, int _last_frame = -1, bool _auto_scale = true, float _extra_scale = 1)
	{
		return ScaleformAnimationCommon.getGenericAnimationData(_name, _type, _first_frame, _last_frame, _auto_scale, _extra_scale, false, true);
	}
	
	public static void initGenericSpritesMovieclips()
	{
	}

	/// <summary>
	/// Records a distinct sprite request once; names starting with a digit are skipped. The key
	/// joins every parameter: type "cached", name "hero", auto scale true, scale 1 and frames -1,
	/// -1 give "cached_hero_True_1_-1_-1".
	/// </summary>
	public static void logGenericSprite(string _name, string _type, bool _auto_scale, float _extra_scale, string _extra_info = "general", int _first_frame = -1, int _last_frame = -1)
	{
		if("0123456789".Contains(_name.Substring(0, 1)))
			return;

		string key = _type + "_" + _name + "_" + _auto_scale + "_" + _extra_scale + "_" + _first_frame + "_" + _last_frame;

		if(!logged_sprite_keys.ContainsKey(key) || !logged_sprite_keys[key])
		{
			logged_sprite_keys[key] = true;
			
			if(!logged_sprites.ContainsKey(log_generic_sprite_section))
				logged_sprites[log_generic_sprite_section] = new Dictionary<string, List<GFXAux>>();
			
			if(!logged_sprites[log_generic_sprite_section].ContainsKey(_extra_info))
				logged_sprites[log_generic_sprite_section][_extra_info] = new List<GFXAux>();
			
			
			GFXAux new_sprite = new GFXAux(_name, _type, _auto_scale, _extra_scale, _first_frame, _last_frame);
			logged_sprites[log_generic_sprite_section][_extra_info].Add(new_sprite);
		}
	}

	/// <summary>
	/// Falls back to "en" before the translator exists; translate has no such fallback.
	/// </summary>
	public static string getCurrentLanguageName()
	{
		if(translator == null)
			return "en";
		
		return translator.getCurrentLanguageName();
	}
	
	public static string translate(string _str, List<string> _par = null)
	{
		return translator.translate(_str, _par);
	}

	/// <summary>
	/// Entry point of start-up loading; control continues through Main.GenerateLists rather than
	/// returning here.
	/// </summary>
	public static void LoadAllExternals(Assets.initializeFunction _callback)
	{
		decodeALLJSON(_callback);
	}



	
	public static void decodeALLJSON(Assets.initializeFunction _callback)
	{
		afterLoadingAllJSON(_callback);
	}
	
	/// <summary>
	/// Loads "json/&lt;name&gt;" from Resources, parses it and unloads the TextAsset, so only the
	/// parsed JSONObject is kept.
	/// </summary>
	public static JSONObject LoadJSON(string _filename)
	{
		JSONObject json;
		
		TextAsset textAsset = Resources.Load<TextAsset>("json/" + _filename);
		json = new JSONObject(textAsset.text, -2, false, false);
	
		Resources.UnloadAsset(textAsset);
		
		return json;
	}

	/// <summary>
	/// Maps the save strings "version1" and "version2" to EASY and HARD; any other string only logs
	/// an error and leaves the difficulty unchanged.
	/// </summary>
	public static void SetDifficultyString(string mode)
	{
		if (mode == "version1")
		{
			SetDifficulty(Difficulty.EASY);
		}
		else if (mode == "version2")
		{
			SetDifficulty(Difficulty.HARD);
		}
		else
		{
			Debug.LogError("Unknown difficulty mode " + mode);
		}
	}

	public static string GetDifficultyString()
	{
		if (difficulty == Difficulty.EASY)
			return "version1";
		return "version2";
	}

	public static Difficulty GetDifficulty()
	{
		return difficulty;
	}

	/// <summary>
	/// Switches difficulty by loading config_years_version1 or config_years_version2 and taking its
	/// "first_career" section. Setting the current mode again returns early without reloading. A
	/// real change also drops the cached extra-objects result, which came from the old file.
	/// </summary>
	public static void SetDifficulty(Difficulty mode)
	{
		if (difficulty == mode)
			return;
		string key = "config_years_version";
		if (mode == Difficulty.EASY)
			key = key + "1";
		if (mode == Difficulty.HARD)
			key = key + "2";
		json_config_year = LoadJSON(key)["first_career"];
		extra_objects_cache = null;
		difficulty = mode;
	}
	
	public static JSONObject LoadYearJSON()
	{
		return json_config_year;
	}

	/// <summary>
	/// Loads the base config, sounds and the EASY year file, creates the Translator with Main.error
	/// as its error handler, then hands over to Main.GenerateLists. The difficulty field is set
	/// directly so it matches the file loaded next; SetDifficulty(EASY) would return early without
	/// loading when the field is already EASY.
	/// </summary>
	private static void afterLoadingAllJSON(Assets.initializeFunction _callback )
	{
		json_config = LoadJSON("config_minified");
		difficulty = Difficulty.EASY;
		json_config_year =  LoadJSON("config_years_version1")["first_career"];


		json_sounds = LoadJSON("sounds");
		translator = new Translator();
		translator.setErrorFunction(Main.error);

		Main.GenerateLists();
	}

	/// <summary>
	/// Secret objects must be listed before recipes, because generateListOfRecipes checks each
	/// recipe's object against that list; Main.AfterJson runs once both exist.
	/// </summary>
	public static void GenerateLists()
	{
		generateListOfSecretObjects();
		generateListOfRecipes();

		Main.AfterJson();
	}

	/// <summary>
	/// Changing the key clears the extra-objects cache so the next lookup rebuilds it for the new
	/// level; setting the same key keeps it.
	/// </summary>
	public static void SetYearKey(string key)
	{
		if (key != current_year_key)
		{
			extra_objects_cache = null;
		}
		current_year_key = key;
	}

	
	/// <summary>
	/// Applies module flags from the loaded config before sprite setup and Main.CallInit2 run.
	/// </summary>
	public static void afterJson(Assets.initializeFunction _callback )
	{
		ModulesConfig.updateFromJson();
		
		initGenericSpritesMovieclips();

		Main.CallInit2();
	}
	
	/// <summary>
	/// Appends each name in "secret_objects" to all_secret_objects_names, which is not cleared
	/// here. Then logs a warning for each name that has no entry in "object_types".
	/// </summary>
	public static void generateListOfSecretObjects()
	{
		for(int i = 0; i < getConfig("secret_objects").list.Count; i++)
		{
			all_secret_objects_names.Add(getConfig("secret_objects").list[i].str);
		}


		JSONObject object_types = getConfig("object_types");

		for(int i = 0; i < all_secret_objects_names.Count; i++)
		{
			if(object_types[all_secret_objects_names[i]] == null)
				Main.log("WARNING!: object type '" + all_secret_objects_names[i] + "' is part of secret_objects but doesnt exist on 'object_types'");
		}
	}
	
	/// <summary>
	/// Japanese uses one font for normal, big and bold text; any other language restores the three
	/// Latin fonts. The translator must already exist.
	/// </summary>
	public static void setCurrentLang(string _lang)
	{

		if(_lang == "ja")
		{
			REGULAR_FONT = JAPANESE_FONT;
			REGULAR_BIG_FONT = JAPANESE_FONT;
			REGULAR_BOLD_FONT = JAPANESE_FONT;

		}
		else
		{
			REGULAR_BIG_FONT = BIG_FONT;
			REGULAR_FONT = LATIN_FONT;
			REGULAR_BOLD_FONT = LATIN_BOLD_FONT;
		}

		translator.setCurrentLanguage(_lang);
	}
	public static System.Collections.Generic.Dictionary<string, JSONObject> all_recipes = new Dictionary<string, JSONObject>();

	public static int total_recipes = 0;
	public static System.Collections.Generic.Dictionary<string, List<string>> recipes_by_object = new Dictionary<string, List<string>>();
	
	/// <summary>
	/// Rebuilds the recipe tables from "crafting_formulas": all_recipes by recipe name, and
	/// recipes_by_object listing recipe names per crafted object. A duplicate name logs an error
	/// and the later recipe replaces the earlier, but total_recipes counts both, so two recipes
	/// named "x" give one entry and a count of 2. Recipes whose object is not a secret object log
	/// an error and are still kept.
	/// </summary>
	public static void generateListOfRecipes()
	{
		all_recipes = new Dictionary<string, JSONObject>();
		total_recipes = 0;

		recipes_by_object = new Dictionary<string, List<string>>();

		for(int r = 0; r < getConfig("crafting_formulas").list.Count; r++)
		{
			JSONObject recipe = getConfig("crafting_formulas").list[r];
			if(all_recipes.ContainsKey(recipe["name"].str))
			{
				Main.error("generateListOfRecipes(): found duplicated recipe name: " + recipe["name"]);
			}
			all_recipes[recipe["name"].str] = recipe;
			total_recipes++;

			if (!recipes_by_object.ContainsKey(recipe["object"].str))
			{
				recipes_by_object[recipe["object"].str] = new  List<string>();
			}

			recipes_by_object[recipe["object"].str].Add(recipe["name"].str);

			if(all_secret_objects_names.IndexOf(recipe["object"].str) == -1)
			{
				Main.error("'" + recipe["object"].str + "' should be part of the secret_objects list, recipe '" + recipe["name"].str + "' uses it");
			}
		}
	}
	
	/// <summary>
	/// Wraps a one-frame sprite in a container centred on its origin and scales the container to
	/// fit the box without enlarging it. Each axis gets max/size only when too large, and the
	/// smaller ratio is used. A 200×50 sprite in a 100×50 box gives w 0.5, h 1, scale 0.5; a sprite
	/// already inside the box keeps scale 1.
	/// </summary>
	public static GenericAnimationSprite getGenericCenteredStaticSprite(string _name, float _max_width, float _max_height, float _scale = 1)
	{
		GenericAnimationSprite new_item = new GenericAnimationSprite(_name);
		
		GenericAnimationSprite cached_sprite = getOneFrameCachedSprite(_name, _scale);
		new_item.addChild(cached_sprite, true);
		// Zeroes the inner child's offset so the half-size shifts below centre the image.
		cached_sprite.gameObject.transform.GetChild(0).transform.localPosition = Vector3.zero;
		cached_sprite.x = -cached_sprite.width/2;
		cached_sprite.y = cached_sprite.height/2;
		
		float w = 1;
		if(cached_sprite.width > _max_width){ //if width is too high
			w = _max_width / cached_sprite.width;
		}
		
		float h = 1;
		if(cached_sprite.height > _max_height){ //or height is too high
			h = _max_height / cached_sprite.height;
		}
		
		float new_scale = w < h ? w : h;
		
		new_item.scaleX = new_item.scaleY = new_scale;
		
		return new_item;
	}
	
	/// <summary>
	/// Builds a cached sprite of frame 1 only, then multiplies its width and height by the scale.
	/// </summary>
	public static GenericAnimationSprite getOneFrameCachedSprite(string _gfx, float _scale = 1)
	{
		float scale = _scale;
		GenericAnimationSprite view = getGenericSprite(_gfx, "cached", true, 1.0f, 1, 1);
		view.width = view.width * scale;
		view.height = view.height * scale;
		return view;
	}
	
	/// <summary>
	/// Takes an object type's "gfx" name from "object_types"; an undefined type, or one without
	/// gfx, logs an error and returns null.
	/// </summary>
	public static GenericAnimationSprite getOneFrameCachedImage(string _type, float _scale = 1)
	{
		JSONObject object_types = getConfig("object_types");
		if(!object_types.HasField(_type)){
			Main.error("getOneFrameCachedImage: object '" + _type + "' is not defined");
			return null;
		}
		JSONObject parameters = object_types[_type];
		if(!parameters.HasField("gfx")){
			Main.error("getOneFrameCachedImage: object '" + _type + "' has no gfx");
			return null;
		}
		
		return getOneFrameCachedSprite(parameters["gfx"].str, _scale);
	}
	
	
	/// <summary>
	/// A missing text fails the assertion, because objectTextGetString returns an empty string for
	/// absent entries.
	/// </summary>
	public static string objectTextName(string _object_type)
	{
		string name = objectTextGetString(_object_type, "name");
		Funcs.assert(name != "", "Need a name for object of type " + _object_type);
		return name;
	}
	
	/// <summary>
	/// Reads a string from the translator's "object_texts" section, returning an empty string when
	/// the object or the field is absent.
	/// </summary>
	public static string objectTextGetString(string _object_type, string _field)
	{
		JSONObject texts = objectTextGetConfig();
		if(texts[_object_type] == null)
			return string.Empty;
		
		if(texts[_object_type][_field] == null)
			return string.Empty;
		return texts[_object_type][_field].str;
	}
	
	public static JSONObject objectTextGetConfig()
	{
		return translator.getElement("object_texts");
	}
	
	/// <summary>
	/// Built by generatePossibleCraftingTypes: for each ingredient type, every type that appears
	/// with it in some formula, itself included.
	/// </summary>
	public static Dictionary<string, List<string>> possible_crafting_objects;
	/// <summary>
	/// Built by generatePossibleCraftingTypes: for each ingredient type, every formula that uses
	/// it.
	/// </summary>
	public static Dictionary<string, List<FormulaList>> possible_formulas_with_type;

	
	/// <summary>
	/// One recipe as filed under one ingredient type: its formula array, its ingredient types in
	/// order, and the whole recipe entry.
	/// </summary>
	public class FormulaList
	{
		public JSONObject formula;
		public List<string> types;
		public JSONObject formula_object;

		public FormulaList( JSONObject _formula, List<string> _types, JSONObject _formula_object)
		{
			formula = _formula;
			types = _types;
			formula_object = _formula_object;
		}
	}
	
	/// <summary>
	/// Builds the tables on first use, when both are still null; types used by no formula get a new
	/// empty list.
	/// </summary>
	public static List<FormulaList> getPossibleCraftingFormulas(string _type)
	{
		if(possible_crafting_objects == null && possible_formulas_with_type == null)
			generatePossibleCraftingTypes();
		if(possible_formulas_with_type.ContainsKey(_type))
			return possible_formulas_with_type[_type];
		
		return new List<FormulaList>();
	}
	
	public static void checkSpriteNameDuplicates()
	{
	}
	
	
	
	/// <summary>
	/// For each crafting formula, collects the "type" of every part. It then files the recipe under
	/// each of those types and records every type of the formula as combinable with every other.
	/// Parts A and B give A → [A, B] and B → [A, B]. A type appearing twice in one formula gets the
	/// FormulaList twice, while the combinable list skips repeats. All FormulaList entries of one
	/// recipe share the same types list.
	/// </summary>
	public static void generatePossibleCraftingTypes()
	{
		
		
		possible_crafting_objects = new Dictionary<string, List<string>>();
		possible_formulas_with_type = new Dictionary<string, List<FormulaList>>();

		JSONObject j = getConfig("crafting_formulas");
		for(int i = 0; i < j.list.Count; i++)
		{
			
			JSONObject obj = j.list[i];
			
			if (!obj.HasField("object"))
			{
				Main.error("missing the object name in one of the crafting formulas",true);
			}

			string name_to_craft = obj["object"].str;
			List<JSONObject> formula = getFormulaObj(name_to_craft, obj, "formula").list;
			List<string> types = new List<string>();
			
			for(int t = 0; t < formula.Count; t++)
			{
				string gfx_type = getFormulaPart(obj["object"].str, formula[t], "type").str;
				types.Add(gfx_type);
				
				if(!possible_crafting_objects.ContainsKey(gfx_type))
					possible_crafting_objects[gfx_type] = new List<string>();

				if (!possible_formulas_with_type.ContainsKey(gfx_type))
					possible_formulas_with_type[gfx_type] = new List<FormulaList>();
			}
			
			for(int t2 = 0; t2 < types.Count; t2++)
			{
				//formula and types are the same for all
				possible_formulas_with_type[types[t2]].Add(new FormulaList(obj["formula"], types, obj));

				for(int t3 = 0; t3 < types.Count; t3++)
				{
					if(!possible_crafting_objects[types[t2]].Contains(types[t3]))
						possible_crafting_objects[types[t2]].Add(types[t3]);
				}
			}
		}
		
		
	}
	
	/// <summary>
	/// Returns a field of a crafting formula or part, logging an error with the recipe's object
	/// name when it is missing.
	/// </summary>
	private static JSONObject getFormulaObj(string _name, JSONObject _p, string _d)
	{
		if(!_p[_d])
			Main.error("missing " + _d + " in crafting formula for " + _name, true);
		
		return _p[_d];
	}
	
	private static JSONObject getFormulaPart(string _name, JSONObject _p, string _d)
	{
		if(!_p[_d])
			Main.error("missing " + _d + " in crafting formula for " + _name, true);
		
		return _p[_d];
	}
	
	public static string objectTextDescription(string _object_type)
	{
		return objectTextGetString(_object_type, "description");
	}

	public static void clearDisposableTextures()
	{
	}
	
	public static void clearTemporaryCachedTextures(bool _force_garbage_collection = false)
	{
	}

	/// <summary>
	/// True only when "special_animations" defines the name.
	/// </summary>
	public static bool isSpecialAnimationSprite(string _sa_name)
	{
		JSONObject special_animations = getConfig("special_animations");
		
		if(!special_animations.HasField(_sa_name)){
			return false;
		}
		return true;
	}

	/// <summary>
	/// Assembles a GFXSprite from the effect list of a special animation, adding one child sprite
	/// per effect. Optional scale_x, scale_y, alpha and rotation override the defaults. x and y are
	/// multiplied by the screen scale and divided by 100, with y negated, so x 50 at scale 2 gives
	/// 1. When the caller disables auto-scaling, the screen scale is multiplied in by hand; this
	/// follows the caller's flag, not the per-effect dont_auto_scale.
	/// </summary>
	public static GFXSprite getSpecialAnimationSprite(string _sa_name, bool _auto_scale = true)
	{
		JSONObject special_animations = getConfig("special_animations");
		
		if(!special_animations.HasField(_sa_name)){
			Main.error("special animation is not defined: " + _sa_name);
		}
		
		GFXSprite new_sprite = GFXSprite.GetGFXSprite(_sa_name);
		
		List<JSONObject> fxs = special_animations[_sa_name].list;
		for(int i = 0; i < fxs.Count; i++)
		{
			JSONObject fx = fxs[i];
			string type = fx["type"].str;
			bool auto_scale = _auto_scale;
			
			if (fx.HasField("dont_auto_scale") && fx["dont_auto_scale"].b)
				auto_scale = false;

			GenericAnimationSprite view = Assets.getGenericSprite(fx["gfx"].str, type, auto_scale, 1, -1, -1);
			
			if(fx.HasField("scale_x"))
				view.scaleX = fx["scale_x"].f;
			if(fx.HasField("scale_y"))
				view.scaleY = fx["scale_y"].f;
			
			if(!_auto_scale)
			{
				view.scaleX *= Main.getScaleX();
				view.scaleY *= Main.getScaleY();
			}
			
			view.x = fx["x"].f * Main.getScaleX()/100;
			view.y = fx["y"].f * -Main.getScaleY()/100;
			
			if(fx.HasField("alpha"))
				view.alpha = fx["alpha"].f;
			if(fx.HasField("rotation"))
				view.rotation = fx["rotation"].f;

			new_sprite.addChild(view);

			if(fx.HasField("fit_to_screen") && fx["fit_to_screen"].b && Main.game != null)
				Main.game.adaptBigLayer(view);

			// The animation starts only for views already on the stage, using the effect's offset
			// and delay.
			if(view.stage)
				view.playAnimation("idle1", 0, Funcs.JSONToInt(fx["offset"]), Funcs.JSONToInt(fx["delay"]));

		}

		return new_sprite;
	}

	public static string getRealFilename(string _filename)
	{
		return string.Empty;
	}
	
	/// <summary>
	/// Regenerates the tables when either is null or both are empty, then returns the types
	/// combinable with the given one, or a new empty list.
	/// </summary>
	public static List<string> getPossibleCraftingTypes(string _type)
	{
		if(possible_crafting_objects == null || possible_formulas_with_type == null || (possible_crafting_objects.Count == 0 && possible_formulas_with_type.Count == 0))
			generatePossibleCraftingTypes();
		
		if(possible_crafting_objects.ContainsKey(_type))
			return possible_crafting_objects[_type];
		
		return new List<string>();
		
	}
	
	public static bool isTranslateText(string _str)
	{
		return translator.elementExists(_str);
	}
	
	public static JSONObject objectTextGetArray(string _object_type, string _field)
	{
		JSONObject texts = objectTextGetConfig();
		if(!texts.HasField(_object_type)) {
			return null;
		}
		if(!texts[_object_type].HasField(_field)) {
			return null;
		}
		return texts[_object_type][_field];
	}

	public static string objectTextHintStateKey(string _special_state)
	{
		return "hints_" + _special_state;
	}

	public static bool objectTextHintHasState(string _object_type, string _special_state)
	{
		return objectTextGetArray(_object_type, objectTextHintStateKey (_special_state)) != null;
	}
	/// <summary>
	/// Prefers the state-specific array "hints_&lt;state&gt;", so state "locked" reads
	/// "hints_locked", and otherwise falls back to the plain "hints" array. Returns null when
	/// neither exists.
	/// </summary>
	public static JSONObject objectTextHints(string _object_type, string _special_state = null)
	{
		if (_special_state != null && objectTextHintHasState(_object_type, _special_state))
			return objectTextGetArray(_object_type, objectTextHintStateKey (_special_state));

		return objectTextGetArray(_object_type, "hints");
	}
	
	public static string objectTextTrophyTitle(string _object_type)
	{
		return objectTextGetString(_object_type, "name");
	}
	
	public static string objectTextBoostTitle(string _object_type)
	{
		return objectTextGetString(_object_type, "name");
	}
	
	/// <summary>
	/// Chooses "an" when the first character is a vowel letter, so "apple" becomes "an apple" and
	/// "box" becomes "a box"; only spelling is checked.
	/// </summary>
	public static string addIndefiniteArticle(string _translated)
	{
		if("aeiouAEIOU".Contains(_translated[0].ToString()))
		{
			return "an " + _translated;
		}
		else
		{
			return "a " + _translated;
		}
	}
}
