/*
 * Acts as the game's single scene controller. Start builds the sprite layers and the loading bar,
 * then a chain of loaders and coroutines ends in init3, which loads saved settings, shows the
 * title and sets run_game_loop so that Update drives mainGameLoop each frame. Nearly all game
 * state lives in public static fields shared with the rest of the program, and serialize, loadGame
 * and the career methods move that state to and from the "save" object kept by Persistance. New
 * games are not built mid-call: callers set flags such as force_level, boost_room and
 * new_game_on_next_frame, and mainGameLoop calls newGame on the next frame. Tables filled at start
 * give fixed rotations, scales and positions per instance name and integer key, and the rest of
 * the class builds the options, rating, language and cheat dialogs through
 * game.the_ui.showHelpBox.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using System.Linq;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using System.IO;
using UnityEngine.CrashLog;

/// <summary>
/// Phantasm and ControlDispatcher must sit on the same GameObject because init fetches both with
/// GetComponent, and serialize calls phantasm.getSaveData directly. Start stores this component in
/// the static main_instance, which every static helper uses to start coroutines and reach the
/// layers.
/// </summary>
[RequireComponent(typeof(Phantasm))]
[RequireComponent(typeof(ControlDispatcher))]
public class Main : MonoBehaviour {
	/// <summary>
	/// Last career year. It is also the timed-mode value for current_year and current_difficulty,
	/// the page size of the cheat sub-menus, and the highest key of the door tables.
	/// </summary>
	public const int CAREER_YEAR_END = 15;
	/// <summary>
	/// Sentinel stored in shrine_year when no shrine checkpoint exists; isShrineCheckpoint compares
	/// against it.
	/// </summary>
	public const int SHRINE_NOT_USED = -1;

	public float FPS = 24;
	/// <summary>
	/// Both loading backgrounds are destroyed by AudioWait once loading ends.
	/// </summary>
	public GameObject _loading_background;
	public GameObject _loading_background_english_tvos;
	public GameObject button_tap_prefab;
	public static string iOS_Version=" 1.0.4 (1.0.41)";
	public static string tvOS_Version="1.0.4 (1.0.4)";
	public static string android_Version="1.0.0 (1.0.005)";
	/// <summary>
	/// When true, Start wipes all PlayerPrefs before any save is read, so the whole session starts
	/// from empty data.
	/// </summary>
	public static bool clear_save_data=false;
	public static bool skip_scene_once=true;
	public static bool book_of_secrets_discovered=false;
	public Sprite white_box;
	private Phantasm phantasm;
	public ControlDispatcher controlDispatcher;
	public Sprite button_book;
	public Sprite button_options;
	public Sprite tv_book;
	public Sprite tv_options;

	/// <summary>
	/// When false, init3 adds an FPS meter and createOptionsMenu offers the cheat menu.
	/// </summary>
	public static bool release=true;
	/// <summary>
	/// Two-flag handshake for skipping a scripted event: the event sets
	/// waiting_for_scripted_event_skip_request, skipScene then sets ready_to_skip_scripted_event,
	/// and consumeScriptedEventSkipRequest reads and clears it once.
	/// </summary>
	public static bool ready_to_skip_scripted_event=false;
	public static bool waiting_for_scripted_event_skip_request=false;
	public static bool shouldForceStageFocus=true;

	public static bool no_hurt_animations=false;
	public static bool no_weather_animations=false;
	public static bool has_overlay=true;

	/// <summary>
	/// Difficulty string captured by townNextFrame from Assets.GetDifficultyString just before a
	/// queued town game.
	/// </summary>
	public static string config;

	/// <summary>
	/// -1 until a save is read; serialize stores 1 when the local user is authenticated and 0
	/// otherwise.
	/// </summary>
	public static long google_play_login=-1;

	/// <summary>
	/// Property names getCoords reads from a coords_ config entry; each may also have a _wide
	/// variant.
	/// </summary>
	public static string[] basic_coords=new string[]{"x","y","width","height"};

	public static bool basement_used=false;
	public static bool basement_unlocked=false;


	/// <summary>
	/// Shrine checkpoint snapshot. setShrineCheckpoint copies the current year, difficulty, custom
	/// rooms, disaster count and persisted objects into these fields, and loadShrineCheckpoint puts
	/// them back when a new career begins.
	/// </summary>
	public static int shrine_year=SHRINE_NOT_USED;
	public static int shrine_difficulty=0;
	/// <summary>
	/// 0 for a checkpoint set with easy=true, 1 otherwise; startNewCareer resets resources only for
	/// type 1 or when no checkpoint exists.
	/// </summary>
	public static int shrine_type=0;
	public static List<List<string>> shrine_placed_custom_rooms=new List<List<string>>();
	public static int shrine_number_of_disasters=0;
	/// <summary>
	/// Saved so that loadGame can see that a career ended in death and go straight to
	/// startNewCareer(false) instead of reloading the game.
	/// </summary>
	public static bool is_dead=false;
	public static bool shrine_first_year_after_resurrecting=false;

	/// <summary>
	/// Recreated in init and serialized in both save modes, including the analytics-only save used
	/// during the tutorial.
	/// </summary>
	public static Scribing scribing;
	public static bool talk_to_mayor=false;

	/// <summary>
	/// Subsystems recreated by init, filled by loadGame through deSerialize, and reset through
	/// their startNewCareer methods.
	/// </summary>
	public static Boosts boosts;
	public static int time_of_last_test=0;
	public static Dictionary<int,int> game_destroyed_time=new Dictionary<int, int>();

	public static Trophies trophies;
	public static DORLERIOResources resources;
	public static NPCs npcs;

	public static BookOfSecrets book_of_secrets;

	public static string force_custom_room=null;


	/// <summary>
	/// Rescue counters copied out of the live game by keepObjectsRescued and read by percentSaved;
	/// resetPerCareerValues sets both to 0.
	/// </summary>
	public static int objects_rescued=0;
	public static int objects_to_rescue=0;

	/// <summary>
	/// While timed_mode is set, current_year and current_difficulty hold CAREER_YEAR_END, and the
	/// real values wait in these two temp fields until endTimedMode puts them back.
	/// </summary>
	public static bool timed_mode=false;
	public static int timed_temp_current_year=0;
	public static int timed_temp_current_difficulty=0;

	public static bool isMenu=false;

	public static string steamID="0";

	/// <summary>
	/// Effect entry picked in the NPC cheat menu from the effect_pool config.
	/// </summary>
	public static JSONObject force_effect=null;
	/// <summary>
	/// Target cell for the hero in the next game, written by forceHeroPosition as a JSON object
	/// with room, cell and walk-from fields and cleared by resetForceHeroPosition; null means no
	/// forced position.
	/// </summary>
	private static JSONObject force_hero_position=null;

	public static bool force_reached_goal=false;

	public static int latest_cheat_created_object_page=0;
	public static int latest_cheat_created_object_option=-1;
	public static int current_sub_cheat_menu_page=0;

	/// <summary>
	/// Overlay object shown or hidden by switchOverlay.
	/// </summary>
	public static GenericAnimationSprite current_overlay;

	private static bool already_precached_this_process=false;

	public static GFXBitmap _loading_bar;

	/// <summary>
	/// Per-career counters that setShrineCheckpoint snapshots and loadShrineCheckpoint restores;
	/// resetPerCareerValues zeroes the count and clears the list.
	/// </summary>
	public static int number_of_disasters=0;
	public static List<List<string>> placed_custom_rooms=new List<List<string>>();

	public static bool teaching_book_of_secrets=false;
	public static int current_career=0;
	public static int current_full_career=0;
	public static int current_year=0;
	/// <summary>
	/// Teleport lesson progress. At 1 the options menu shows a cut-down list, ignores Escape and
	/// moves the value to 2; at 2 createOptionsMenu refuses to open; serialize writes any value
	/// under 3 as 0, so an unfinished lesson restarts after a reload.
	/// </summary>
	public static int teleport_teach_state=0;
	public static int current_difficulty=0;
	public static int num_levels_where_not_all_kids_where_rescued=0;

	public static bool win_video_was_played=false;
	public static bool loose_video_was_played=false;
	public static bool cat_was_introduced=false;
	public static bool energy_waste_chatter_was_shown=false;

	/// <summary>
	/// Objects kept into the next year; serialize attaches this list to a JSON array, and loadGame
	/// replaces it only when the saved array exists.
	/// </summary>
	public static List<JSONObject> persist_next_year=new List<JSONObject>();

	public static bool unlocked_house_recently=false;

	public static int extra_energy_for_next_year=0;

	public static List<JSONObject> shrine_persist_next_year=new List<JSONObject>();
	/// <summary>
	/// While true, save() writes nothing.
	/// </summary>
	public static bool dont_save = false;

	public static int menu_throttle=350;

	public static bool can_show_drop_hint=false;
	/// <summary>
	/// Time.time when the drop hint last showed; 0 means never, and startDropHint waits 120 seconds
	/// between hints.
	/// </summary>
	public static float time_drop_hint_shown=0;

	public static bool options_is_open=false;
	/// <summary>
	/// Consumed by newGame, which builds the tutorial only while has_completed_tutorial is still
	/// false.
	/// </summary>
	public static bool start_tutorial_on_new_game=false;
	public static bool has_completed_tutorial=false;
	/// <summary>
	/// Deferred new-game request; mainGameLoop clears it and calls newGame on its next run, so the
	/// game is rebuilt outside whatever callback asked for it.
	/// </summary>
	public static bool new_game_on_next_frame=false;
	public static bool show_year_passing=false;
	/// <summary>
	/// Chooses which kind of game newGame builds; 0 gives the town menu, and the non-zero cases are
	/// laid out where newGame reads it.
	/// </summary>
	public static int force_level=0;
	public static bool boost_room=false;
	private static JSONObject __boost_room_data=null;
	/// <summary>
	/// Every write through this property logs the new value with a short call stack; init clears
	/// the backing field directly and so skips that log.
	/// </summary>
	public static JSONObject boost_room_data{
		get
		{
			return __boost_room_data;
		}
		set
		{
			log ("setting boost room data to "+value+" "+Funcs.getCallStack(5," - "));
			__boost_room_data=value;
		}
	}
	/// <summary>
	/// Game.random_change_room as it was at the last save; save() returns early while the two are
	/// equal.
	/// </summary>
	private float _random_change_room=0;

	/// <summary>
	/// Set by boostRoomOnNextFrame along with the boost-room request.
	/// </summary>
	public static bool next_to_shrine=false;
	public static bool forceUnlockHardMode=false;

	public GFXTextField debug_text;
	public SimpleMenu _test_obj;

	public SimpleMenu _cheat_menu;

	public GFXSprite _test_spr;

	public int _frame_num=0;
	public static int left_foreground_border;

	public static int right_foreground_border;

	/// <summary>
	/// Countdown in frames; mainGameLoop decrements it and opens the options menu when it reaches
	/// 0, if canCreateOptionsMenu allows.
	/// </summary>
	private int create_options_menu_timer=0;


	/// <summary>
	/// True while generateTestWorlds is chaining world generations.
	/// </summary>
	public static bool generating_test_worlds=false;

	/// <summary>
	/// Set in Start. Every static helper that starts a coroutine or touches a layer goes through
	/// this instance.
	/// </summary>
	public static Main main_instance;

	private static List<string> pending_logs=new List<string>();

	public LogConsole log_console;

	/// <summary>
	/// The running Game, or null between games; newGame and loadGame destroy the old one before
	/// building the next.
	/// </summary>
	public static Game game=null;

	/// <summary>
	/// Once either flag is set, save() refuses to write; stopGame sets error_happened and halts the
	/// loop at the same time.
	/// </summary>
	private static bool uncaught_error_happened=false;
	private static bool error_happened=false;

	public static int current_game_id=0;

	/// <summary>
	/// Static handle to the game sprite layer built in Start; every Game here is created on it.
	/// </summary>
	public static GFXSprite layer_game;
	public GFXSprite game_layer;

	public GFXSprite layer_scenes;

	public GFXSprite layer_menu;

	public GFXSprite layer_loading;

	public GFXSprite layer_fadeout;

	public static JSONObject ghost_child_was_shown;

	/// <summary>
	/// False until init3 finishes; until then Update only watches Escape.
	/// </summary>
	private bool run_game_loop=false;

	public GFXTextField fps_text_label;

	/// <summary>
	/// Two per-frame callback stores: enter_frame_events is keyed by sprite and runs at the top of
	/// mainGameLoop, while main_update_events is a plain list that Update runs after mainGameLoop.
	/// </summary>
	public static CallbacksList enter_frame_events = new CallbacksList ();

	public static List<CallbacksList.CallbackDelegate> main_update_events = new List<CallbacksList.CallbackDelegate>();

	public float sum_frames=0;
	public float sum_count=0;
	public float last_frame=0;
	private float secondsThisFrame;
	/// <summary>
	/// Both border objects may stay null; hideBorders and showBorders check each one.
	/// </summary>
	private static GFXBitmap hide_right_side_bitmap;

	private static GFXSprite hide_sides;

	public static bool usingController=false;

	public static ButtonAssets controllerButtons=ButtonAssets.PS;

	/// <summary>
	/// Diagnostic records keyed by object, filled by addNonDestroyedObject.
	/// </summary>
	public static Dictionary<object,ObjectTrace> non_destroyed_objects=new Dictionary<object, ObjectTrace>();

	public static List<int> loading_tips_history=new List<int>(); 

	public static bool training_complete=false;
	public static bool must_earn_hard_mode=false;
	public static bool hard_leaderboard=true;

	/// <summary>
	/// Fixed overrides keyed first by an instance or part name and then by an integer: rotations as
	/// single floats, scales and positions as vectors. Start fills these tables and the door table
	/// through the Set* methods before any sprite loading.
	/// </summary>
	static public Dictionary<string,Dictionary<int,float>> _fixed_rotations=new Dictionary<string, Dictionary<int, float>> ();
	
	static public Dictionary<string,Dictionary<int,Vector3>> _fixed_scales=new Dictionary<string, Dictionary<int,Vector3>> ();
	
	static public Dictionary<string,Dictionary<int,Vector3>> _fixed_positions=new Dictionary<string, Dictionary<int,Vector3>> ();

	static public Dictionary<string,Dictionary<int,Vector3>> fixed_door_rotations=new Dictionary<string, Dictionary<int,Vector3>> ();

	/// <summary>
	/// Name lists; SetRotationInstances adds one name to hide_instance, and nothing in this class
	/// adds to new_rotation_instances.
	/// </summary>
	static public List<string> new_rotation_instances=new List<string> ();
	static public List<string> hide_instance=new List<string> ();

	/// <summary>
	/// Rating-prompt flags, saved and restored; askAboutFun sets the year flags when the current
	/// year is 2 or 6, and openStoreForRate sets did_rate.
	/// </summary>
	static public bool asked_rate_year_3=false;

	static public bool did_rate=false;
	static public bool asked_rate_year_7=false;
	static public bool test_jump_to_forest=false;
	#region start/update
	/// <summary>
	/// Runs once. It sets up crash reporting and Google Play Games, starts the audio bundle load
	/// and the frame-rate coroutine, fills the fixed tables, and builds the five sprite layers and
	/// the loading bar. It then hands off to ScaleformAnimationCommon.loadAllGraphics with init as
	/// the callback that continues startup.
	/// </summary>
	void Start() {
		CrashReporting.Init("YOUR_CRASH_REPORTING_APP_ID", string.Empty, string.Empty);

		GooglePlayGames.BasicApi.PlayGamesClientConfiguration config =
			new GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder()
				.Build();
		GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);
		GooglePlayGames.PlayGamesPlatform.DebugLogEnabled = true;
		// Activate the Google Play Games platform
		GooglePlayGames.PlayGamesPlatform.Activate ();
		// The audio bundle loads in the background from here; AudioWait later holds back the end
		// of startup until AssetLoader reports it loaded.
		StartCoroutine(AssetLoader.LoadAssetAsync ("audio", "audio"));
		StartCoroutine (changeFramerate());
		// The lookup tables are filled before any sprite loading can read them.
		SetInstanceScales ();
		SetInstancePositions ();
		SetRotationInstances ();
		SetRotations ();
		SetDoorRotations ();

		TurnOnMenuButton ();
		// Runs before ButtonAssets and any save read, so a wipe affects this whole session.
		if(clear_save_data){
			//delete save data
			PlayerPrefs.DeleteAll();
		}
		ButtonAssets.init ();
		layer_game = GFXSprite.GetGFXSprite ("layer_game");
		layer_game.SetSortingLayerName ("layer_game");
		// Horizontal offset of the game layer; the check below adds 0.4 on screens narrower than
		// 16:9 (aspect 1.77).
		layer_game.x=3;
		if (Camera.main.aspect < 1.77f) {
			layer_game.x += 0.4f; //make it the same as 1.77
		}

		// The scenes, loading and fadeout layers go on the "UI" layer, while the game and menu
		// layers keep their default one.
		layer_scenes = GFXSprite.GetGFXSprite ("layer_scenes");
		layer_scenes.SetSortingLayerName ("layer_scenes");
		layer_scenes.SetLayer ("UI");
		layer_menu = GFXSprite.GetGFXSprite ("layer_menu");
		layer_menu.SetSortingLayerName ("layer_menu");
       
		layer_loading = GFXSprite.GetGFXSprite ("layer_loading");
		layer_loading.SetSortingLayerName ("layer_loading");
		layer_loading.SetLayer ("UI");
		
		layer_fadeout = GFXSprite.GetGFXSprite ("layer_fadeout");
		layer_fadeout.SetSortingLayerName ("layer_fadeout");
		layer_fadeout.SetLayer ("UI");
		
		
		// Each layer gets a FixOrder component. The starting_id values 5000, 6000 and 10000 are
		// set on scenes, loading and fadeout, and the game and menu layers keep FixOrder's own
		// default.
		FixOrder f=layer_game.gameObject.AddComponent<FixOrder>();
		f.layer_name="layer_game";
		f.obj=layer_game;
		
		f=layer_scenes.gameObject.AddComponent<FixOrder>();
		f.layer_name="layer_scenes";
		f.starting_id=5000;
		f.obj=layer_scenes;
		
		f=layer_menu.gameObject.AddComponent<FixOrder>();
		f.layer_name="layer_menu";
		f.obj=layer_menu;
		
		f=layer_loading.gameObject.AddComponent<FixOrder>();
		f.starting_id=6000;
		f.layer_name="layer_loading";
		f.obj=layer_loading;
		
		f=layer_fadeout.gameObject.AddComponent<FixOrder>();
		f.starting_id=10000;
		f.layer_name="layer_fadeout";
		f.obj =layer_fadeout;
		
		
		
		
		// Stored before any loader callback runs, because later startup steps reach this object
		// through the static helpers.
		main_instance=this;
		Transform p=_loading_background.transform;
		

		// The loading bar is parented to the loading background, which AudioWait destroys once
		// loading ends.
		_loading_bar = GFXBitmap.GetGFXBitmap (0x483125);
		_loading_bar.GetTransform().SetParent(p);
		_loading_bar.x=-0.8f;
		
		// Vertical placement and height scale with getScaleY, about 2.077 on the fixed 1920x1080
		// stage: y = -1.9 × 2.077 ≈ -3.95 and height = 0.05 × 2.077 ≈ 0.104.
		_loading_bar.y=-1.9f*getScaleY();
		

		// Width serves as the progress indicator: later steps set it to 0.25, 0.5, 0.75, 1.1 and
		// 1.7, and AudioWait scales it by audio progress.
		_loading_bar.width=0.5f;
		
		_loading_bar.height=0.05f*getScaleY();
		
		_loading_bar.gameObject.GetComponent<SpriteRenderer>().sortingOrder=100;
		SpriteLoader.init ();
		// init runs once all graphics have loaded and continues the startup chain.
		ScaleformAnimationCommon.loadAllGraphics (init);
	}

	/// <summary>
	/// Static entry that reruns sprite loading through main_instance; the coroutine is started by
	/// name, so the method must keep the name LoadSpritesCoroutine.
	/// </summary>
	public static void LoadSprites(){
		main_instance.StartCoroutine ("LoadSpritesCoroutine");
	}

	/// <summary>
	/// Waits for the end of the frame between steps, so the widened loading bar is drawn before
	/// each blocking load.
	/// </summary>
	IEnumerator LoadSpritesCoroutine(){
		_loading_bar.width = 0.25f;
		yield return new WaitForEndOfFrame ();
		SpriteLoader.init ();
		_loading_bar.width = 0.5f;
		yield return new WaitForEndOfFrame ();
		ScaleformAnimationCommon.loadAllGraphics (init);
	}

	public static void TurnOnMenuButton(bool on=true){
	}

	/// <summary>
	/// Waits one second after start, then turns vSync off and targets 30 frames per second; with
	/// vSync on, Unity ignores targetFrameRate.
	/// </summary>
	IEnumerator changeFramerate(){
		yield return new WaitForSeconds(1);
		QualitySettings.vSyncCount=0;
		Application.targetFrameRate = 30;
	}

	#region rotation
	public static void SetRotationInstances(){
		hide_instance.Add ("instance16204");
	}

	/// <summary>
	/// Per-door rotation vectors for four door instances, keyed 3 through CAREER_YEAR_END. The
	/// values mirror around key 9: keys 3 and 15, 4 and 14, 5 and 13, 6 and 12, and 7 and 11 share
	/// a vector, and keys 8 to 10 are identical.
	/// </summary>
	public static void SetDoorRotations(){
		// Each inner dictionary must exist before the indexed writes below, because reading a
		// missing outer key throws KeyNotFoundException.
		fixed_door_rotations["instance16202"]=new Dictionary<int, Vector3>();
		fixed_door_rotations["instance16206"]=new Dictionary<int, Vector3>();
		fixed_door_rotations["instance16208"]=new Dictionary<int, Vector3>();
		fixed_door_rotations["instance16210"]=new Dictionary<int, Vector3>();

		fixed_door_rotations["instance16202"][3]=new Vector3(299.57f,14.66f,347);
		fixed_door_rotations["instance16206"][3]=new Vector3(299.57f,14.66f,347);
		fixed_door_rotations["instance16208"][3]=new Vector3(299.57f,14.66f,347);
		fixed_door_rotations["instance16210"][3]=new Vector3(299.57f,14.66f,347);

		fixed_door_rotations["instance16202"][4]=new Vector3(312.4f,48.3f,321.1f);
		fixed_door_rotations["instance16206"][4]=new Vector3(312.4f,48.3f,321.1f);
		fixed_door_rotations["instance16208"][4]=new Vector3(312.4f,48.3f,321.1f);
		fixed_door_rotations["instance16210"][4]=new Vector3(312.4f,48.3f,321.1f);

		fixed_door_rotations["instance16202"][5]=new Vector3(62.91f,309.9f,313.6f);
		fixed_door_rotations["instance16206"][5]=new Vector3(62.91f,309.9f,313.6f);
		fixed_door_rotations["instance16208"][5]=new Vector3(62.91f,309.9f,313.6f);
		fixed_door_rotations["instance16210"][5]=new Vector3(62.91f,309.9f,313.6f);

		fixed_door_rotations["instance16202"][6]=new Vector3(8.8f,71.9f,30.77f);
		fixed_door_rotations["instance16206"][6]=new Vector3(8.8f,71.9f,30.77f);
		fixed_door_rotations["instance16208"][6]=new Vector3(8.8f,71.9f,30.77f);
		fixed_door_rotations["instance16210"][6]=new Vector3(8.8f,71.9f,30.77f);

		fixed_door_rotations["instance16202"][7]=new Vector3(356.63f,68.31f,17.9f);
		fixed_door_rotations["instance16206"][7]=new Vector3(356.63f,68.31f,17.9f);
		fixed_door_rotations["instance16208"][7]=new Vector3(356.63f,68.31f,17.9f);
		fixed_door_rotations["instance16210"][7]=new Vector3(356.63f,68.31f,17.9f);

		fixed_door_rotations["instance16202"][8]=new Vector3(0f,46.8f,17.9f);
		fixed_door_rotations["instance16206"][8]=new Vector3(0f,46.8f,17.9f);
		fixed_door_rotations["instance16208"][8]=new Vector3(0f,46.8f,17.9f);
		fixed_door_rotations["instance16210"][8]=new Vector3(0f,46.8f,17.9f);

		fixed_door_rotations["instance16202"][9]=new Vector3(0f,46.8f,17.9f);
		fixed_door_rotations["instance16206"][9]=new Vector3(0f,46.8f,17.9f);
		fixed_door_rotations["instance16208"][9]=new Vector3(0f,46.8f,17.9f);
		fixed_door_rotations["instance16210"][9]=new Vector3(0f,46.8f,17.9f);

		fixed_door_rotations["instance16202"][10]=new Vector3(0f,46.8f,17.9f);
		fixed_door_rotations["instance16206"][10]=new Vector3(0f,46.8f,17.9f);
		fixed_door_rotations["instance16208"][10]=new Vector3(0f,46.8f,17.9f);
		fixed_door_rotations["instance16210"][10]=new Vector3(0f,46.8f,17.9f);

		fixed_door_rotations["instance16202"][11]=new Vector3(356.63f,68.31f,17.9f);
		fixed_door_rotations["instance16206"][11]=new Vector3(356.63f,68.31f,17.9f);
		fixed_door_rotations["instance16208"][11]=new Vector3(356.63f,68.31f,17.9f);
		fixed_door_rotations["instance16210"][11]=new Vector3(356.63f,68.31f,17.9f);

		fixed_door_rotations["instance16202"][12]=new Vector3(8.8f,71.9f,30.77f);
		fixed_door_rotations["instance16206"][12]=new Vector3(8.8f,71.9f,30.77f);
		fixed_door_rotations["instance16208"][12]=new Vector3(8.8f,71.9f,30.77f);
		fixed_door_rotations["instance16210"][12]=new Vector3(8.8f,71.9f,30.77f);

		fixed_door_rotations["instance16202"][13]=new Vector3(62.91f,309.9f,313.6f);
		fixed_door_rotations["instance16206"][13]=new Vector3(62.91f,309.9f,313.6f);
		fixed_door_rotations["instance16208"][13]=new Vector3(62.91f,309.9f,313.6f);
		fixed_door_rotations["instance16210"][13]=new Vector3(62.91f,309.9f,313.6f);

		fixed_door_rotations["instance16202"][14]=new Vector3(312.4f,48.3f,321.1f);
		fixed_door_rotations["instance16206"][14]=new Vector3(312.4f,48.3f,321.1f);
		fixed_door_rotations["instance16208"][14]=new Vector3(312.4f,48.3f,321.1f);
		fixed_door_rotations["instance16210"][14]=new Vector3(312.4f,48.3f,321.1f);

		fixed_door_rotations["instance16202"][CAREER_YEAR_END]=new Vector3(299.57f,14.66f,347);
		fixed_door_rotations["instance16206"][CAREER_YEAR_END]=new Vector3(299.57f,14.66f,347);
		fixed_door_rotations["instance16208"][CAREER_YEAR_END]=new Vector3(299.57f,14.66f,347);
		fixed_door_rotations["instance16210"][CAREER_YEAR_END]=new Vector3(299.57f,14.66f,347);
	}
	
	/// <summary>
	/// Position overrides for the same four doors and keys, mirrored the same way; instance16206
	/// differs from the other three only in the 1.761 y value for keys 5, 6, 12 and 13.
	/// </summary>
	public static void SetInstancePositions(){
		
		_fixed_positions["instance16202"] = new Dictionary<int,Vector3>();
		_fixed_positions["instance16206"] = new Dictionary<int,Vector3>();
		_fixed_positions["instance16208"] = new Dictionary<int,Vector3>();
		_fixed_positions["instance16210"] = new Dictionary<int,Vector3>();
		
		_fixed_positions["instance16202"][3] = new Vector3(2.03f,1.795f,0);
		_fixed_positions["instance16206"][3] = new Vector3(2.03f,1.795f,0);
		_fixed_positions["instance16208"][3] = new Vector3(2.03f,1.795f,0);
		_fixed_positions["instance16210"][3] = new Vector3(2.03f,1.795f,0);

		_fixed_positions["instance16202"][4] = new Vector3(2.03f,1.611f,0);
		_fixed_positions["instance16206"][4] = new Vector3(2.03f,1.611f,0);
		_fixed_positions["instance16208"][4] = new Vector3(2.03f,1.611f,0);
		_fixed_positions["instance16210"][4] = new Vector3(2.03f,1.611f,0);

		_fixed_positions["instance16202"][5] = new Vector3(2.03f,1.76f,0);
		_fixed_positions["instance16206"][5] = new Vector3(2.03f,1.761f,0);
		_fixed_positions["instance16208"][5] = new Vector3(2.03f,1.76f,0);
		_fixed_positions["instance16210"][5] = new Vector3(2.03f,1.76f,0);

		_fixed_positions["instance16202"][6] = new Vector3(2.08f,1.76f,0);
		_fixed_positions["instance16206"][6] = new Vector3(2.08f,1.761f,0);
		_fixed_positions["instance16208"][6] = new Vector3(2.08f,1.76f,0);
		_fixed_positions["instance16210"][6] = new Vector3(2.08f,1.76f,0);

		_fixed_positions["instance16202"][7] = new Vector3(1.91f,1.67f,0);
		_fixed_positions["instance16206"][7] = new Vector3(1.91f,1.67f,0);
		_fixed_positions["instance16208"][7] = new Vector3(1.91f,1.67f,0);
		_fixed_positions["instance16210"][7] = new Vector3(1.91f,1.67f,0);

		_fixed_positions["instance16202"][8] = new Vector3(1.94f,1.63f,0);
		_fixed_positions["instance16206"][8] = new Vector3(1.94f,1.63f,0);
		_fixed_positions["instance16208"][8] = new Vector3(1.94f,1.63f,0);
		_fixed_positions["instance16210"][8] = new Vector3(1.94f,1.63f,0);

		_fixed_positions["instance16202"][9] = new Vector3(1.94f,1.63f,0);
		_fixed_positions["instance16206"][9] = new Vector3(1.94f,1.63f,0);
		_fixed_positions["instance16208"][9] = new Vector3(1.94f,1.63f,0);
		_fixed_positions["instance16210"][9] = new Vector3(1.94f,1.63f,0);

		_fixed_positions["instance16202"][10] = new Vector3(1.94f,1.63f,0);
		_fixed_positions["instance16206"][10] = new Vector3(1.94f,1.63f,0);
		_fixed_positions["instance16208"][10] = new Vector3(1.94f,1.63f,0);
		_fixed_positions["instance16210"][10] = new Vector3(1.94f,1.63f,0);

		_fixed_positions["instance16202"][11] = new Vector3(1.91f,1.67f,0);
		_fixed_positions["instance16206"][11] = new Vector3(1.91f,1.67f,0);
		_fixed_positions["instance16208"][11] = new Vector3(1.91f,1.67f,0);
		_fixed_positions["instance16210"][11] = new Vector3(1.91f,1.67f,0);

		_fixed_positions["instance16202"][12] = new Vector3(2.08f,1.76f,0);
		_fixed_positions["instance16206"][12] = new Vector3(2.08f,1.761f,0);
		_fixed_positions["instance16208"][12] = new Vector3(2.08f,1.76f,0);
		_fixed_positions["instance16210"][12] = new Vector3(2.08f,1.76f,0);

		_fixed_positions["instance16202"][13] = new Vector3(2.03f,1.76f,0);
		_fixed_positions["instance16206"][13] = new Vector3(2.03f,1.761f,0);
		_fixed_positions["instance16208"][13] = new Vector3(2.03f,1.76f,0);
		_fixed_positions["instance16210"][13] = new Vector3(2.03f,1.76f,0);

		_fixed_positions["instance16202"][14] = new Vector3(2.03f,1.611f,0);
		_fixed_positions["instance16206"][14] = new Vector3(2.03f,1.611f,0);
		_fixed_positions["instance16208"][14] = new Vector3(2.03f,1.611f,0);
		_fixed_positions["instance16210"][14] = new Vector3(2.03f,1.611f,0);

		_fixed_positions["instance16202"][CAREER_YEAR_END] = new Vector3(2.03f,1.795f,0);
		_fixed_positions["instance16206"][CAREER_YEAR_END] = new Vector3(2.03f,1.795f,0);
		_fixed_positions["instance16208"][CAREER_YEAR_END] = new Vector3(2.03f,1.795f,0);
		_fixed_positions["instance16210"][CAREER_YEAR_END] = new Vector3(2.03f,1.795f,0);
	}
	
	/// <summary>
	/// Scale overrides for the four doors, again mirrored around key 9; keys 6 to 12 use a negative
	/// x, which flips the sprite horizontally.
	/// </summary>
	public static void SetInstanceScales(){
		
		_fixed_scales["instance16202"] = new Dictionary<int,Vector3>();
		_fixed_scales["instance16206"] = new Dictionary<int,Vector3>();
		_fixed_scales["instance16208"] = new Dictionary<int,Vector3>();
		_fixed_scales["instance16210"] = new Dictionary<int,Vector3>();
		
		_fixed_scales["instance16202"][3] = new Vector3(0.74f,2.37f,1);
		_fixed_scales["instance16206"][3] = new Vector3(0.74f,2.37f,1);
		_fixed_scales["instance16208"][3] = new Vector3(0.74f,2.37f,1);
		_fixed_scales["instance16210"][3] = new Vector3(0.74f,2.37f,1);

		_fixed_scales["instance16202"][4] = new Vector3(0.60f,1.9f,1);
		_fixed_scales["instance16206"][4] = new Vector3(0.60f,1.9f,1);
		_fixed_scales["instance16208"][4] = new Vector3(0.60f,1.9f,1);
		_fixed_scales["instance16210"][4] = new Vector3(0.60f,1.9f,1);

		_fixed_scales["instance16202"][5] = new Vector3(0.37f,3.63f,1);
		_fixed_scales["instance16206"][5] = new Vector3(0.37f,3.63f,1);
		_fixed_scales["instance16208"][5] = new Vector3(0.37f,3.63f,1);
		_fixed_scales["instance16210"][5] = new Vector3(0.37f,3.63f,1);

		_fixed_scales["instance16202"][6] = new Vector3(-0.67f,1.33f,1);
		_fixed_scales["instance16206"][6] = new Vector3(-0.67f,1.33f,1);
		_fixed_scales["instance16208"][6] = new Vector3(-0.67f,1.33f,1);
		_fixed_scales["instance16210"][6] = new Vector3(-0.67f,1.33f,1);

		_fixed_scales["instance16202"][7] = new Vector3(-0.9f,1.105f,1);
		_fixed_scales["instance16206"][7] = new Vector3(-0.9f,1.105f,1);
		_fixed_scales["instance16208"][7] = new Vector3(-0.9f,1.105f,1);
		_fixed_scales["instance16210"][7] = new Vector3(-0.9f,1.105f,1);

		_fixed_scales["instance16202"][8] = new Vector3(-1,1.3f,1);
		_fixed_scales["instance16206"][8] = new Vector3(-1,1.3f,1);
		_fixed_scales["instance16208"][8] = new Vector3(-1,1.3f,1);
		_fixed_scales["instance16210"][8] = new Vector3(-1,1.3f,1);

		_fixed_scales["instance16202"][9] = new Vector3(-1,1.3f,1);
		_fixed_scales["instance16206"][9] = new Vector3(-1,1.3f,1);
		_fixed_scales["instance16208"][9] = new Vector3(-1,1.3f,1);
		_fixed_scales["instance16210"][9] = new Vector3(-1,1.3f,1);

		_fixed_scales["instance16202"][10] = new Vector3(-1,1.3f,1);
		_fixed_scales["instance16206"][10] = new Vector3(-1,1.3f,1);
		_fixed_scales["instance16208"][10] = new Vector3(-1,1.3f,1);
		_fixed_scales["instance16210"][10] = new Vector3(-1,1.3f,1);

		_fixed_scales["instance16202"][11] = new Vector3(-0.9f,1.105f,1);
		_fixed_scales["instance16206"][11] = new Vector3(-0.9f,1.105f,1);
		_fixed_scales["instance16208"][11] = new Vector3(-0.9f,1.105f,1);
		_fixed_scales["instance16210"][11] = new Vector3(-0.9f,1.105f,1);

		_fixed_scales["instance16202"][12] = new Vector3(-0.67f,1.33f,1);
		_fixed_scales["instance16206"][12] = new Vector3(-0.67f,1.33f,1);
		_fixed_scales["instance16208"][12] = new Vector3(-0.67f,1.33f,1);
		_fixed_scales["instance16210"][12] = new Vector3(-0.67f,1.33f,1);

		_fixed_scales["instance16202"][13] = new Vector3(0.37f,3.63f,1);
		_fixed_scales["instance16206"][13] = new Vector3(0.37f,3.63f,1);
		_fixed_scales["instance16208"][13] = new Vector3(0.37f,3.63f,1);
		_fixed_scales["instance16210"][13] = new Vector3(0.37f,3.63f,1);

		_fixed_scales["instance16202"][14] = new Vector3(0.60f,1.9f,1);
		_fixed_scales["instance16206"][14] = new Vector3(0.60f,1.9f,1);
		_fixed_scales["instance16208"][14] = new Vector3(0.60f,1.9f,1);
		_fixed_scales["instance16210"][14] = new Vector3(0.60f,1.9f,1);

		_fixed_scales["instance16202"][CAREER_YEAR_END] = new Vector3(0.74f,2.37f,1);
		_fixed_scales["instance16206"][CAREER_YEAR_END] = new Vector3(0.74f,2.37f,1);
		_fixed_scales["instance16208"][CAREER_YEAR_END] = new Vector3(0.74f,2.37f,1);
		_fixed_scales["instance16210"][CAREER_YEAR_END] = new Vector3(0.74f,2.37f,1);






		// Scale overrides for avatar_eyes under keys 601 to 655: x stays 0.99 while y falls from
		// 0.69, by about 0.009 per key from key 610 on, down to 0.207 at key 655.
		_fixed_scales["avatar_eyes"] = new Dictionary<int,Vector3>();

		_fixed_scales["avatar_eyes"][601] = new Vector3(0.99f,0.69f,1);
		_fixed_scales["avatar_eyes"][602] = new Vector3(0.99f,0.682f,1);
		_fixed_scales["avatar_eyes"][603] = new Vector3(0.99f,0.673f,1);
		_fixed_scales["avatar_eyes"][604] = new Vector3(0.99f,0.66f,1);
		_fixed_scales["avatar_eyes"][605] = new Vector3(0.99f,0.655f,1);
		_fixed_scales["avatar_eyes"][606] = new Vector3(0.99f,0.646f,1);
		_fixed_scales["avatar_eyes"][607] = new Vector3(0.99f,0.637f,1);
		_fixed_scales["avatar_eyes"][608] = new Vector3(0.99f,0.646f,1);
		_fixed_scales["avatar_eyes"][609] = new Vector3(0.99f,0.646f,1);


		_fixed_scales["avatar_eyes"][610] = new Vector3(0.99f,0.61f,1);
		_fixed_scales["avatar_eyes"][611] = new Vector3(0.99f,0.6f,1);
		_fixed_scales["avatar_eyes"][612] = new Vector3(0.99f,0.59f,1);
		_fixed_scales["avatar_eyes"][613] = new Vector3(0.99f,0.58f,1);
		_fixed_scales["avatar_eyes"][614] = new Vector3(0.99f,0.574f,1);
		_fixed_scales["avatar_eyes"][615] = new Vector3(0.99f,0.565f,1);
		_fixed_scales["avatar_eyes"][616] = new Vector3(0.99f,0.556f,1);
		_fixed_scales["avatar_eyes"][617] = new Vector3(0.99f,0.547f,1);
		_fixed_scales["avatar_eyes"][618] = new Vector3(0.99f,0.538f,1);
		_fixed_scales["avatar_eyes"][619] = new Vector3(0.99f,0.529f,1);
		_fixed_scales["avatar_eyes"][620] = new Vector3(0.99f,0.52f,1);
		_fixed_scales["avatar_eyes"][621] = new Vector3(0.99f,0.51f,1);
		_fixed_scales["avatar_eyes"][622] = new Vector3(0.99f,0.5f,1);
		_fixed_scales["avatar_eyes"][623] = new Vector3(0.99f,0.493f,1);
		_fixed_scales["avatar_eyes"][624] = new Vector3(0.99f,0.485f,1);
		_fixed_scales["avatar_eyes"][625] = new Vector3(0.99f,0.476f,1);
		_fixed_scales["avatar_eyes"][626] = new Vector3(0.99f,0.467f,1);
		_fixed_scales["avatar_eyes"][627] = new Vector3(0.99f,0.458f,1);
		_fixed_scales["avatar_eyes"][628] = new Vector3(0.99f,0.449f,1);
		_fixed_scales["avatar_eyes"][629] = new Vector3(0.99f,0.44f,1);
		_fixed_scales["avatar_eyes"][630] = new Vector3(0.99f,0.431f,1);
		_fixed_scales["avatar_eyes"][631] = new Vector3(0.99f,0.422f,1);
		_fixed_scales["avatar_eyes"][632] = new Vector3(0.99f,0.413f,1);
		_fixed_scales["avatar_eyes"][633] = new Vector3(0.99f,0.404f,1);
		_fixed_scales["avatar_eyes"][634] = new Vector3(0.99f,0.395f,1);
		_fixed_scales["avatar_eyes"][635] = new Vector3(0.99f,0.386f,1);
		_fixed_scales["avatar_eyes"][636] = new Vector3(0.99f,0.377f,1);
		_fixed_scales["avatar_eyes"][637] = new Vector3(0.99f,0.368f,1);
		_fixed_scales["avatar_eyes"][638] = new Vector3(0.99f,0.359f,1);
		_fixed_scales["avatar_eyes"][639] = new Vector3(0.99f,0.35f,1);
		_fixed_scales["avatar_eyes"][640] = new Vector3(0.99f,0.341f,1);
		_fixed_scales["avatar_eyes"][641] = new Vector3(0.99f,0.332f,1);
		_fixed_scales["avatar_eyes"][642] = new Vector3(0.99f,0.323f,1);
		_fixed_scales["avatar_eyes"][643] = new Vector3(0.99f,0.314f,1);
		_fixed_scales["avatar_eyes"][644] = new Vector3(0.99f,0.306f,1);
		_fixed_scales["avatar_eyes"][645] = new Vector3(0.99f,0.297f,1);
		_fixed_scales["avatar_eyes"][646] = new Vector3(0.99f,0.288f,1);
		_fixed_scales["avatar_eyes"][647] = new Vector3(0.99f,0.279f,1);
		_fixed_scales["avatar_eyes"][648] = new Vector3(0.99f,0.27f,1);
		_fixed_scales["avatar_eyes"][649] = new Vector3(0.99f,0.261f,1);
		_fixed_scales["avatar_eyes"][650] = new Vector3(0.99f,0.252f,1);
		_fixed_scales["avatar_eyes"][651] = new Vector3(0.99f,0.243f,1);
		_fixed_scales["avatar_eyes"][652] = new Vector3(0.99f,0.234f,1);
		_fixed_scales["avatar_eyes"][653] = new Vector3(0.99f,0.225f,1);
		_fixed_scales["avatar_eyes"][654] = new Vector3(0.99f,0.216f,1);
		_fixed_scales["avatar_eyes"][655] = new Vector3(0.99f,0.207f,1);

	}

	/// <summary>
	/// Rotation overrides by name and integer key. Writes run top to bottom, and a later write to
	/// the same key replaces an earlier one, so each key keeps its last assignment; for example,
	/// keys 1686 to 1695 get 341.5 from one loop and then 341 from the next.
	/// </summary>
	public static void SetRotations(){
		// The single value 339 is applied to instance1911 for every key from 270 to 301.
		float flat_textbox_rot=339;

		_fixed_rotations["instance1911"]=new Dictionary<int, float>();

		_fixed_rotations["instance1911"][270]=flat_textbox_rot;
		_fixed_rotations["instance1911"][271]=flat_textbox_rot;
		_fixed_rotations["instance1911"][272]=flat_textbox_rot;
		_fixed_rotations["instance1911"][273]=flat_textbox_rot;
		_fixed_rotations["instance1911"][274]=flat_textbox_rot;
		_fixed_rotations["instance1911"][275]=flat_textbox_rot;
		_fixed_rotations["instance1911"][276]=flat_textbox_rot;
		_fixed_rotations["instance1911"][277]=flat_textbox_rot;
		_fixed_rotations["instance1911"][278]=flat_textbox_rot;
		_fixed_rotations["instance1911"][279]=flat_textbox_rot;
		_fixed_rotations["instance1911"][280]=flat_textbox_rot;
		_fixed_rotations["instance1911"][281]=flat_textbox_rot;
		_fixed_rotations["instance1911"][282]=flat_textbox_rot;
		_fixed_rotations["instance1911"][283]=flat_textbox_rot;
		_fixed_rotations["instance1911"][284]=flat_textbox_rot;
		_fixed_rotations["instance1911"][285]=flat_textbox_rot;
		_fixed_rotations["instance1911"][286]=flat_textbox_rot;
		_fixed_rotations["instance1911"][287]=flat_textbox_rot;
		_fixed_rotations["instance1911"][288]=flat_textbox_rot;
		_fixed_rotations["instance1911"][289]=flat_textbox_rot;
		_fixed_rotations["instance1911"][290]=flat_textbox_rot;
		_fixed_rotations["instance1911"][290]=flat_textbox_rot;
		_fixed_rotations["instance1911"][291]=flat_textbox_rot;
		_fixed_rotations["instance1911"][292]=flat_textbox_rot;
		_fixed_rotations["instance1911"][293]=flat_textbox_rot;
		_fixed_rotations["instance1911"][294]=flat_textbox_rot;
		_fixed_rotations["instance1911"][295]=flat_textbox_rot;
		_fixed_rotations["instance1911"][296]=flat_textbox_rot;
		_fixed_rotations["instance1911"][297]=flat_textbox_rot;
		_fixed_rotations["instance1911"][298]=flat_textbox_rot;
		_fixed_rotations["instance1911"][299]=flat_textbox_rot;
		_fixed_rotations["instance1911"][300]=flat_textbox_rot;
		_fixed_rotations["instance1911"][301]=flat_textbox_rot;

		_fixed_rotations["avatar_eyes"]=new Dictionary<int, float>();

		_fixed_rotations["avatar_eyes"][217]=0;
		_fixed_rotations["avatar_eyes"][218]=352.7f;
		_fixed_rotations["avatar_eyes"][219]=345;
		_fixed_rotations["avatar_eyes"][220]=357.7f;
		_fixed_rotations["avatar_eyes"][221]=370.2f;
		_fixed_rotations["avatar_eyes"][222]=370.2f;
		_fixed_rotations["avatar_eyes"][223]=370.2f;
		_fixed_rotations["avatar_eyes"][224]=370.2f;
		_fixed_rotations["avatar_eyes"][225]=366.3f;
		_fixed_rotations["avatar_eyes"][226]=366.3f;
		_fixed_rotations["avatar_eyes"][227]=366.3f;
		_fixed_rotations["avatar_eyes"][228]=366.3f;


		_fixed_rotations["avatar_eyes"][237]=370.2f;
		_fixed_rotations["avatar_eyes"][238]=382.1f;
		_fixed_rotations["avatar_eyes"][239]=348.6f;
		_fixed_rotations["avatar_eyes"][240]=348.7f;
		_fixed_rotations["avatar_eyes"][241]=348.6f;
		_fixed_rotations["avatar_eyes"][242]=352.5f;
		_fixed_rotations["avatar_eyes"][243]=356.2f;
		_fixed_rotations["avatar_eyes"][244]=0;

		_fixed_rotations["avatar_eyes"][1316]=0;
		_fixed_rotations["avatar_eyes"][1317]=363.3f;
		_fixed_rotations["avatar_eyes"][1318]=366.9f;
		_fixed_rotations["avatar_eyes"][1319]=369.3f;
		_fixed_rotations["avatar_eyes"][1320]=369.3f;
		_fixed_rotations["avatar_eyes"][1321]=371.8f;
		_fixed_rotations["avatar_eyes"][1322]=371.8f;
		_fixed_rotations["avatar_eyes"][1323]=370.3f;
		_fixed_rotations["avatar_eyes"][1324]=368.7f;
		_fixed_rotations["avatar_eyes"][1325]=367.1f;
		_fixed_rotations["avatar_eyes"][1326]=365.8f;
		_fixed_rotations["avatar_eyes"][1327]=364.3f;
		_fixed_rotations["avatar_eyes"][1328]=362.8f;
		_fixed_rotations["avatar_eyes"][1329]=361.3f;
		_fixed_rotations["avatar_eyes"][1330]=0;
		_fixed_rotations["avatar_eyes"][1331]=0;
		_fixed_rotations["avatar_eyes"][1332]=356.2f;
		_fixed_rotations["avatar_eyes"][1333]=352.5f;
		_fixed_rotations["avatar_eyes"][1334]=348.6f;
		_fixed_rotations["avatar_eyes"][1335]=348.6f;
		_fixed_rotations["avatar_eyes"][1336]=348.6f;
		_fixed_rotations["avatar_eyes"][1337]=348.6f;
		_fixed_rotations["avatar_eyes"][1338]=348.6f;
		_fixed_rotations["avatar_eyes"][1339]=348.6f;
		_fixed_rotations["avatar_eyes"][1340]=348.6f;
		_fixed_rotations["avatar_eyes"][1341]=348.6f;
		_fixed_rotations["avatar_eyes"][1342]=348.6f;
		_fixed_rotations["avatar_eyes"][1343]=348.6f;
		_fixed_rotations["avatar_eyes"][1344]=348.6f;
		_fixed_rotations["avatar_eyes"][1345]=0;

		_fixed_rotations["avatar_eyes"][1485]=359;
		_fixed_rotations["avatar_eyes"][1486]=358;
		_fixed_rotations["avatar_eyes"][1487]=357;
		_fixed_rotations["avatar_eyes"][1488]=356;
		_fixed_rotations["avatar_eyes"][1489]=354.9f;
		_fixed_rotations["avatar_eyes"][1490]=353.7f;
		_fixed_rotations["avatar_eyes"][1490]=353.7f;
		_fixed_rotations["avatar_eyes"][1492]=352.7f;
		_fixed_rotations["avatar_eyes"][1493]=351.7f;
		_fixed_rotations["avatar_eyes"][1494]=350.7f;
		_fixed_rotations["avatar_eyes"][1495]=349.7f;
		_fixed_rotations["avatar_eyes"][1485]=348.7f;
		_fixed_rotations["avatar_eyes"][1496]=347.5f;
		_fixed_rotations["avatar_eyes"][1497]=346.5f;
		_fixed_rotations["avatar_eyes"][1498]=345.5f;
		_fixed_rotations["avatar_eyes"][1499]=344.5f;
		_fixed_rotations["avatar_eyes"][1500]=343.4f;
		_fixed_rotations["avatar_eyes"][1501]=342.3f;
		_fixed_rotations["avatar_eyes"][1502]=342.4f;
		_fixed_rotations["avatar_eyes"][1503]=342.4f;
		_fixed_rotations["avatar_eyes"][1504]=342.4f;
		_fixed_rotations["avatar_eyes"][1505]=342.5f;
		_fixed_rotations["avatar_eyes"][1506]=342.7f;
		_fixed_rotations["avatar_eyes"][1507]=342.7f;

		_fixed_rotations["avatar_eyes"][1508]=342.7f;
		_fixed_rotations["avatar_eyes"][1509]=342.7f;
		_fixed_rotations["avatar_eyes"][1510]=342.7f;
		_fixed_rotations["avatar_eyes"][1511]=342.7f;
		_fixed_rotations["avatar_eyes"][1512]=342.7f;
		_fixed_rotations["avatar_eyes"][1513]=342.7f;
		_fixed_rotations["avatar_eyes"][1514]=342.7f;
		_fixed_rotations["avatar_eyes"][1515]=342.7f;
		_fixed_rotations["avatar_eyes"][1516]=342.7f;
		_fixed_rotations["avatar_eyes"][1517]=342.7f;
		_fixed_rotations["avatar_eyes"][1518]=342.7f;
		_fixed_rotations["avatar_eyes"][1519]=342.7f;
		_fixed_rotations["avatar_eyes"][1520]=342.7f;
		_fixed_rotations["avatar_eyes"][1521]=342.7f;
		_fixed_rotations["avatar_eyes"][1522]=342.7f;
		_fixed_rotations["avatar_eyes"][1523]=342.7f;
		_fixed_rotations["avatar_eyes"][1524]=342.7f;
		_fixed_rotations["avatar_eyes"][1525]=342.7f;

		// Loop bounds are half-open: this loop covers keys 1526 to 1562, and the next range starts
		// at 1563.
		for(int ii=1526;ii<1563;ii++){
			_fixed_rotations["avatar_eyes"][ii]=342.9f;
		}

		for(int ii=1563;ii<1577;ii++){
			_fixed_rotations["avatar_eyes"][ii]=342.7f;
		}

		for(int ii=1577;ii<1588;ii++){
			_fixed_rotations["avatar_eyes"][ii]=342.5f;
		}

		for(int ii=1588;ii<1593;ii++){
			_fixed_rotations["avatar_eyes"][ii]=342.2f;
		}
		for(int ii=1593;ii<1597;ii++){
			_fixed_rotations["avatar_eyes"][ii]=342.0f;
		}

		for(int ii=1597;ii<1601;ii++){
			_fixed_rotations["avatar_eyes"][ii]=341.5f;
		}

		_fixed_rotations["avatar_eyes"][1601]=341.4f;
		_fixed_rotations["avatar_eyes"][1602]=341.4f;
		_fixed_rotations["avatar_eyes"][1603]=341.4f;
		_fixed_rotations["avatar_eyes"][1604]=341.2f;
		_fixed_rotations["avatar_eyes"][1605]=341.2f;
		_fixed_rotations["avatar_eyes"][1606]=341.2f;
		_fixed_rotations["avatar_eyes"][1607]=341;
		_fixed_rotations["avatar_eyes"][1608]=341;
		_fixed_rotations["avatar_eyes"][1609]=341;
		_fixed_rotations["avatar_eyes"][1610]=340.9f;
		_fixed_rotations["avatar_eyes"][1611]=340.7f;
		_fixed_rotations["avatar_eyes"][1612]=340.7f;
		_fixed_rotations["avatar_eyes"][1613]=340.7f;
		_fixed_rotations["avatar_eyes"][1614]=340.7f;
		_fixed_rotations["avatar_eyes"][1615]=340.4f;
		_fixed_rotations["avatar_eyes"][1616]=340.4f;
		_fixed_rotations["avatar_eyes"][1617]=340.4f;
		_fixed_rotations["avatar_eyes"][1618]=340.2f;
		_fixed_rotations["avatar_eyes"][1619]=340.2f;
		_fixed_rotations["avatar_eyes"][1620]=340.2f;
		_fixed_rotations["avatar_eyes"][1621]=340.2f;

		for(int ii=1622;ii<1631;ii++){
			_fixed_rotations["avatar_eyes"][ii]=340;
		}

		for(int ii=1631;ii<1634;ii++){
			_fixed_rotations["avatar_eyes"][ii]=340.2f;
		}
		for(int ii=1634;ii<1638;ii++){
			_fixed_rotations["avatar_eyes"][ii]=340.4f;
		}
		for(int ii=1638;ii<1643;ii++){
			_fixed_rotations["avatar_eyes"][ii]=340.7f;
		}
		for(int ii=1643;ii<1647;ii++){
			_fixed_rotations["avatar_eyes"][ii]=340.9f;
		}
		for(int ii=1647;ii<1651;ii++){
			_fixed_rotations["avatar_eyes"][ii]=341.2f;
		}
		for(int ii=1651;ii<1656;ii++){
			_fixed_rotations["avatar_eyes"][ii]=341.4f;
		}
		for(int ii=1651;ii<1656;ii++){
			_fixed_rotations["avatar_eyes"][ii]=341.4f;
		}
		for(int ii=1656;ii<1663;ii++){
			_fixed_rotations["avatar_eyes"][ii]=341.7f;
		}
		for(int ii=1663;ii<1675;ii++){
			_fixed_rotations["avatar_eyes"][ii]=342.2f;
		}
		for(int ii=1663;ii<1675;ii++){
			_fixed_rotations["avatar_eyes"][ii]=342.2f;
		}
		for(int ii=1675;ii<1686;ii++){
			_fixed_rotations["avatar_eyes"][ii]=342.0f;
		}
		for(int ii=1686;ii<1696;ii++){
			_fixed_rotations["avatar_eyes"][ii]=341.5f;
		}

		for(int ii=1686;ii<1721;ii++){
			_fixed_rotations["avatar_eyes"][ii]=341;
		}
		_fixed_rotations["avatar_eyes"][1721]=339;
		_fixed_rotations["avatar_eyes"][1722]=338.2f;
		_fixed_rotations["avatar_eyes"][1723]=337.2f;
		_fixed_rotations["avatar_eyes"][1724]=336.4f;
		_fixed_rotations["avatar_eyes"][1725]=336.5f;
		_fixed_rotations["avatar_eyes"][1726]=336.5f;
		_fixed_rotations["avatar_eyes"][1727]=336.5f;
		_fixed_rotations["avatar_eyes"][1728]=336.5f;
		_fixed_rotations["avatar_eyes"][1729]=336.5f;
		_fixed_rotations["avatar_eyes"][1730]=336.5f;
		_fixed_rotations["avatar_eyes"][1731]=337.2f;
		_fixed_rotations["avatar_eyes"][1732]=336.4f;
		_fixed_rotations["avatar_eyes"][1733]=336.5f;
		_fixed_rotations["avatar_eyes"][1734]=336.5f;
		_fixed_rotations["avatar_eyes"][1735]=337.2f;
		_fixed_rotations["avatar_eyes"][1736]=336.4f;
		_fixed_rotations["avatar_eyes"][1737]=336.5f;
		_fixed_rotations["avatar_eyes"][1738]=336.5f;
		_fixed_rotations["avatar_eyes"][1739]=337.2f;

		_fixed_rotations["avatar_eyes"][1740]=340.5f;
		_fixed_rotations["avatar_eyes"][1741]=343.7f;
		_fixed_rotations["avatar_eyes"][1742]=347;
		_fixed_rotations["avatar_eyes"][1743]=350.2f;
		_fixed_rotations["avatar_eyes"][1744]=353.5f;
		_fixed_rotations["avatar_eyes"][1745]=356.7f;


		// Keys 600 to 689 overlap the avatar_eyes scale table: 601–607 get 270.5, 608–614 get 271,
		// 615–616 get 271.5, 617–629 get 271.3, 631 gets 271.5 and 632–689 get 275.
		_fixed_rotations["avatar_eyes"][600]=343.4f;
		for(int ii=601;ii<608;ii++){
			_fixed_rotations["avatar_eyes"][ii]=270.5f;
		}

		_fixed_rotations["avatar_eyes"][608]=271;
		_fixed_rotations["avatar_eyes"][609]=271;
		for(int ii=610;ii<615;ii++){
			_fixed_rotations["avatar_eyes"][ii]=271;
		}

		_fixed_rotations["avatar_eyes"][615]=271.5f;
		_fixed_rotations["avatar_eyes"][616]=271.5f;

		for(int ii=617;ii<630;ii++){
			_fixed_rotations["avatar_eyes"][ii]=271.3f;
		}
		_fixed_rotations["avatar_eyes"][631]=271.5f;
		for(int ii=632;ii<690;ii++){
			_fixed_rotations["avatar_eyes"][ii]=275;
		}

		_fixed_rotations["avatar_eyes"][1870]=357;
		_fixed_rotations["avatar_eyes"][1871]=353.7f;
		_fixed_rotations["avatar_eyes"][1872]=353.7f;
		_fixed_rotations["avatar_eyes"][1873]=346.2f;
		_fixed_rotations["avatar_eyes"][1874]=344.9f;
		_fixed_rotations["avatar_eyes"][1875]=343.5f;
		_fixed_rotations["avatar_eyes"][1876]=342;

		for(int ii=1877;ii<1895;ii++){
			_fixed_rotations["avatar_eyes"][ii]=342.2f;
		}

		for(int ii=1895;ii<1908;ii++){
			_fixed_rotations["avatar_eyes"][ii]=342.4f;
		}

		_fixed_rotations["avatar_eyes"][1908]=344.5f;
		_fixed_rotations["avatar_eyes"][1909]=346.4f;
		_fixed_rotations["avatar_eyes"][1910]=348.4f;
		_fixed_rotations["avatar_eyes"][1911]=350.2f;
		_fixed_rotations["avatar_eyes"][1912]=352.2f;
		_fixed_rotations["avatar_eyes"][1913]=354.2f;
		_fixed_rotations["avatar_eyes"][1914]=356.2f;
		_fixed_rotations["avatar_eyes"][1915]=358.2f;

		_fixed_rotations["avatar_eyes"][1916]=0;

		_fixed_rotations["avatar_eyes"][1917]=358.2f;
		_fixed_rotations["avatar_eyes"][1918]=356.5f;
		_fixed_rotations["avatar_eyes"][1919]=354.7f;
		_fixed_rotations["avatar_eyes"][1920]=352.7f;
		_fixed_rotations["avatar_eyes"][1921]=351.0f;
		_fixed_rotations["avatar_eyes"][1922]=349.0f;
		_fixed_rotations["avatar_eyes"][1923]=350.4f;
		_fixed_rotations["avatar_eyes"][1924]=351.7f;
		_fixed_rotations["avatar_eyes"][1925]=352.7f;
		_fixed_rotations["avatar_eyes"][1926]=354.0f;
		_fixed_rotations["avatar_eyes"][1927]=355.2f;
		_fixed_rotations["avatar_eyes"][1928]=356.5f;
		_fixed_rotations["avatar_eyes"][1929]=357.7f;
		_fixed_rotations["avatar_eyes"][1930]=359.0f;
		_fixed_rotations["avatar_eyes"][1931]=0;


		_fixed_rotations["avatar_eyes"][162]=364.3f;
		_fixed_rotations["avatar_eyes"][163]=366.1f;
		_fixed_rotations["avatar_eyes"][164]=368.3f;
		_fixed_rotations["avatar_eyes"][165]=370.3f;
		_fixed_rotations["avatar_eyes"][166]=372.4f;
		_fixed_rotations["avatar_eyes"][167]=372.3f;
		_fixed_rotations["avatar_eyes"][168]=372.3f;
		_fixed_rotations["avatar_eyes"][169]=372.3f;
		_fixed_rotations["avatar_eyes"][170]=372.3f;
		_fixed_rotations["avatar_eyes"][171]=372.3f;
		_fixed_rotations["avatar_eyes"][172]=372.3f;
		_fixed_rotations["avatar_eyes"][173]=372.3f;
		_fixed_rotations["avatar_eyes"][174]=372.3f;
		_fixed_rotations["avatar_eyes"][175]=372.3f;
		_fixed_rotations["avatar_eyes"][176]=372.3f;
		_fixed_rotations["avatar_eyes"][177]=371.8f;
		_fixed_rotations["avatar_eyes"][178]=371.8f;
		_fixed_rotations["avatar_eyes"][179]=371.8f;
		_fixed_rotations["avatar_eyes"][180]=371.8f;
		_fixed_rotations["avatar_eyes"][181]=371.8f;
		_fixed_rotations["avatar_eyes"][182]=371.8f;
		_fixed_rotations["avatar_eyes"][183]=371.8f;
		_fixed_rotations["avatar_eyes"][184]=371.6f;
		_fixed_rotations["avatar_eyes"][185]=371.6f;
		_fixed_rotations["avatar_eyes"][186]=371.6f;
		_fixed_rotations["avatar_eyes"][187]=371.6f;
		_fixed_rotations["avatar_eyes"][188]=371.6f;
		_fixed_rotations["avatar_eyes"][189]=371.6f;
		_fixed_rotations["avatar_eyes"][190]=371.5f;
		_fixed_rotations["avatar_eyes"][191]=370.3f;
		_fixed_rotations["avatar_eyes"][192]=369.1f;
		_fixed_rotations["avatar_eyes"][193]=368.1f;
		_fixed_rotations["avatar_eyes"][194]=366.8f;
		_fixed_rotations["avatar_eyes"][195]=365.6f;
		_fixed_rotations["avatar_eyes"][196]=364.5f;
		_fixed_rotations["avatar_eyes"][196]=363.3f;
		_fixed_rotations["avatar_eyes"][197]=362.3f;
		_fixed_rotations["avatar_eyes"][198]=362.3f;
		_fixed_rotations["avatar_eyes"][199]=361;
		// Broad ranges 254–409 and 509–600 set flat values. Key 600 was set to 343.4 above, and
		// the second loop replaces it with 339.7.
		for(int ii=254;ii<410;ii++){
			_fixed_rotations["avatar_eyes"][ii]=341.1f;
		}
		for(int ii=509;ii<601;ii++){
			_fixed_rotations["avatar_eyes"][ii]=339.7f;
		}

		// instance9280 holds keys 861–867 and 910–1000; the loop fills 935–999, and key 1000 is
		// written after it.
		_fixed_rotations["instance9280"]=new Dictionary<int, float>();

		_fixed_rotations["instance9280"][861]=340;
		_fixed_rotations["instance9280"][862]=339.7f;
		_fixed_rotations["instance9280"][863]=339.5f;
		_fixed_rotations["instance9280"][864]=339.2f;
		_fixed_rotations["instance9280"][865]=339;
		_fixed_rotations["instance9280"][866]=339;
		_fixed_rotations["instance9280"][867]=339;
		_fixed_rotations["instance9280"][910]=340;
		_fixed_rotations["instance9280"][911]=339;
		_fixed_rotations["instance9280"][912]=338;
		_fixed_rotations["instance9280"][913]=336.9f;
		_fixed_rotations["instance9280"][914]=335.9f;
		_fixed_rotations["instance9280"][915]=334.9f;
		_fixed_rotations["instance9280"][916]=333.9f;
		_fixed_rotations["instance9280"][917]=332.7f;
		_fixed_rotations["instance9280"][918]=331.7f;
		_fixed_rotations["instance9280"][919]=334.9f;
		_fixed_rotations["instance9280"][920]=336.5f;
		_fixed_rotations["instance9280"][921]=339;
		_fixed_rotations["instance9280"][922]=341.4f;
		_fixed_rotations["instance9280"][923]=343.7f;
		_fixed_rotations["instance9280"][924]=346.1f;
		_fixed_rotations["instance9280"][925]=345.7f;
		_fixed_rotations["instance9280"][926]=345.2f;
		_fixed_rotations["instance9280"][927]=344.5f;
		_fixed_rotations["instance9280"][928]=344;
		_fixed_rotations["instance9280"][929]=343.4f;
		_fixed_rotations["instance9280"][930]=342.9f;
		_fixed_rotations["instance9280"][931]=342.2f;
		_fixed_rotations["instance9280"][932]=341.7f;
		_fixed_rotations["instance9280"][933]=341.2f;
		_fixed_rotations["instance9280"][934]=340.7f;
		_fixed_rotations["instance9280"][934]=340;

		for(int ii=935;ii<1000;ii++){
			_fixed_rotations["instance9280"][ii]=340.2f;
		}

		_fixed_rotations["instance9280"][1000]=340;

		//9282
		_fixed_rotations["instance9282"]=new Dictionary<int, float>();

		// instance9282 has only keys 861 to 871.
		_fixed_rotations["instance9282"][861]=340;
		_fixed_rotations["instance9282"][862]=339.7f;
		_fixed_rotations["instance9282"][863]=339.5f;
		_fixed_rotations["instance9282"][864]=339.2f;
		_fixed_rotations["instance9282"][865]=339;
		_fixed_rotations["instance9282"][866]=338.7f;
		_fixed_rotations["instance9282"][867]=338.3f;
		_fixed_rotations["instance9282"][868]=338.4f;
		_fixed_rotations["instance9282"][869]=338.4f;
		_fixed_rotations["instance9282"][870]=338.4f;
		_fixed_rotations["instance9282"][871]=338.4f;
	}
	#endregion
	/// <summary>
	/// Before startup finishes, only Escape is handled, and it quits the app; after that each frame
	/// runs mainGameLoop and then every main_update_events callback in list order.
	/// </summary>
	void Update () {
		
		if (!run_game_loop) { 
			if (Input.GetKeyDown (KeyCode.Escape)) {
				Application.Quit ();
			}
			return;
		}

		mainGameLoop ();
		// Count is read on every pass, so a callback added during the loop also runs in this
		// frame.
		for(int i=0;i<main_update_events.Count;i++){
			main_update_events [i] ();
		}
	
	}
	#endregion

	//called after sprites are loaded
	void init(bool _restarting=false){

		// Startup continuation passed to loadAllGraphics. It clears cached textures and movie
		// clips, resets the static interaction and skip flags, and replaces the scribing, boosts,
		// trophies, resources, NPC and book-of-secrets objects with fresh ones.
		phantasm = GetComponent<Phantasm> ();
		Assets.clearAllCachedTextures (true);
		Assets.clearGenericSpritesMovieclips ();

		controlDispatcher = GetComponent<ControlDispatcher>(); 

		Game_Weather.ResetSoundStates ();
		// Writes the backing field, so this reset skips the logging in the boost_room_data setter.
		__boost_room_data=null;
		book_of_secrets_discovered=false;
		ready_to_skip_scripted_event=false;
		waiting_for_scripted_event_skip_request=false;
		NPC.interacting=false;
		Doctor.interacting=false;
		Mayor.interacting=false;
		MoveDrop.interacting=false;
		talk_to_mayor=false;
		
		// loadCareerSpanningValues and loadGame later deserialize saved data into these exact
		// instances, so they must be created before either runs.
		scribing=new Scribing();
		
		boosts=new Boosts();
		trophies=new Trophies();
		resources=new DORLERIOResources();
		npcs=new NPCs ();
		book_of_secrets=new BookOfSecrets();
		
		ghost_child_was_shown=new JSONObject();
		setupUncaughtErrors();
		
		init_after_some_time();
		
	}

	/// <summary>
	/// Places the main camera and the UI camera, binds the interact control to skipScene, and
	/// starts loading external assets.
	/// </summary>
	void init_after_some_time(){
		layer_game.name="layer_game";

		// Takes the world point at the viewport's top-left corner and moves the camera to its
		// negation while keeping its z. Starting from x=y=0, this places that corner at the world
		// origin, matching layers drawn at positive x and negative y, such as the fade panel.
		Vector3 camera_position = Camera.main.ViewportToWorldPoint (new Vector3 (0,1, 0));
		camera_position.z = -Camera.main.transform.position.z;
		Camera.main.transform.position = -camera_position;
		
		// Screens narrower than 16:9 get a fixed camera x of 10.14 instead.
		if (Camera.main.aspect < 1.77f) {
			Vector3 a = Camera.main.gameObject.transform.position;
			a.x=10.14f;
			Camera.main.transform.position =a;
		}
		
		// The camera named "UI Camera" is moved to the same position so both views line up; only
		// the first match is moved.
		Camera[] childern = FindObjectsOfType<Camera> ();
		for (int i=0;i<childern.Length;i++) {
			if (childern[i].name=="UI Camera") {
				childern[i].transform.position=Camera.main.transform.position;
				break;
			}
		}



		// The interact control calls skipScene, which skips the current scene and also feeds the
		// scripted-event skip handshake.
		controlDispatcher.CreateKeyboardEvent(skipScene, ControlAction.interact);



		// Started by name, so the coroutine's method name must match this string.
		StartCoroutine ("LoadAllExternalCoroutine");
		
	}

	/// <summary>
	/// Sets the bar to 0.75 and waits one frame so the bar is drawn before LoadAllExternals blocks.
	/// </summary>
	IEnumerator LoadAllExternalCoroutine(){
		_loading_bar.width = 0.75f;
		yield return new WaitForEndOfFrame ();
		Assets.LoadAllExternals (null);
	}

	/// <summary>
	/// GenerateLists, AfterJson and CallInit2 are static hooks that continue loading through
	/// main_instance; each coroutine first widens the loading bar and waits a frame.
	/// </summary>
	public static void GenerateLists(){
		main_instance.StartCoroutine ("GenerateListsCoroutine");
	}

	IEnumerator GenerateListsCoroutine(){
		_loading_bar.width = 1.1f;
		yield return new WaitForEndOfFrame ();
		Assets.GenerateLists ();

	}

	public static void AfterJson(){
		main_instance.StartCoroutine ("AfterJsonCoroutine");
	}

	IEnumerator AfterJsonCoroutine(){
		_loading_bar.width = 1.7f;
		yield return new WaitForEndOfFrame ();
		Assets.afterJson (null);
	}

	public static void CallInit2(){
		main_instance.init2 ();
	}

	public void init2(){
		// Picks the UI language from the system language among those the translator offers, then
		// waits for the audio bundle.
		Assets.setCurrentLang (getBestSystemLanguage (Assets.translator.getLanguageNames ()));
		StartCoroutine(AudioWait());
	}

	/// <summary>
	/// Polls once per frame until the audio bundle is loaded, drawing the bar at 1.6 times progress
	/// (progress 0.5 gives width 0.8). It then starts Sounds, runs init3, disposes the bar,
	/// destroys both loading backgrounds and unloads unused assets.
	/// </summary>
	protected IEnumerator AudioWait(){
		while (!AssetLoader.IsLoaded ()) {
			_loading_bar.width = 1.6f * AssetLoader.Progress();
			yield return new WaitForEndOfFrame();
		}
		Sounds.init();
		init3 ();
		_loading_bar.dispose ();
		Destroy (_loading_background);
		Destroy (_loading_background_english_tvos);
		Resources.UnloadUnusedAssets ();
	}


	/// <summary>
	/// Last startup step. It loads career-wide settings, shows the title or the saved game, and
	/// only then lets Update run the game loop.
	/// </summary>
	public void init3(){
		
		if(!release){
			fpsInit();
		}

		
		// Must run before showTitle, which reads has_completed_tutorial and the scribing state
		// restored here.
		loadCareerSpanningValues ();
		showTitle ();
		
		run_game_loop=true;
	}

	
	#region FPS
	public void fpsInit(){
		GameObject fpsParent=new GameObject();
		fpsParent.name="Fps Meter";
		fpsParent.AddComponent<FPSDisplay>();
	}
	#endregion
	
	#region career spanning values
	/// <summary>
	/// Reads settings that outlive a single career from the save, giving each missing field a
	/// default: the tutorial and training flags false, the counters 0, and sound on. Sound is
	/// applied at once through Sounds, with snapVolume following soundsOn in both paths that turn
	/// it on. Scribing data is deserialized into the current instance when present.
	/// </summary>
	public static void loadCareerSpanningValues(){
		JSONObject _save=Persistance.getSaveObject("save");
		
		has_completed_tutorial=_save.HasField ("has_completed_tutorial")?_save.GetField("has_completed_tutorial").b:false;
		
		current_career=_save.HasField("current_career")?Funcs.JSONToInt(_save.GetField("current_career")):0;
		current_full_career=_save.HasField("current_full_career")?Funcs.JSONToInt(_save.GetField("current_full_career")):0;
		
		teleport_teach_state=_save.HasField("teleport_teach_state")?Funcs.JSONToInt(_save.GetField("teleport_teach_state")):0;
		
		energy_waste_chatter_was_shown=_save.HasField ("energy_waste_chatter_was_shown")?(bool)_save.GetField ("energy_waste_chatter_was_shown"):false;

		if(_save.HasField("training_complete")){
			training_complete=_save.GetField("training_complete").b;
		}else{
			training_complete=false;
		}
		if(_save.HasField("sounds_off")){
			if(_save.GetField("sounds_off").b){
				Sounds.soundsOff();
			}
			
			else{
				Sounds.soundsOn();
				Sounds.snapVolume();

			}
		}else{
			Sounds.soundsOn();
			Sounds.snapVolume();
		}
		
		if(_save.HasField("scribing")){
			scribing.deSerialize(_save["scribing"]);
		}
		
		_save=null;
	}
	

	#endregion
	
	/// <summary>
	/// True when the save has neither a game nor a current_config field; the checks rely on
	/// JSONObject converting a missing field to false.
	/// </summary>
	public static bool noGameAndNeverSavedBefore(){
		JSONObject _save=Persistance.getSaveObject("save");
		if(!_save.GetField("game") && !_save.GetField("current_config")){
			_save=null;
			return true;
		}
		_save=null;
		return false;
	}
	
	/// <summary>
	/// A player with no game and no config gets the title video and starts with hard mode still to
	/// earn and off the hard leaderboard; a returning player goes through loadGame. Scribing starts
	/// tracking a brand-new player only when the save already marks the tutorial done and scribing
	/// has no record of a tutorial start.
	/// </summary>
	public void showTitle(){
		if (noGameAndNeverSavedBefore ()) {
			must_earn_hard_mode=true;
			hard_leaderboard=false;
			Scenes.playVideo("VIDEO_TITLE",Scenes.playNewTitleSceneRecordAll);
			GameCenterHelper.init();
			JSONObject _save=Persistance.getSaveObject("save");
			if(_save.HasField("has_completed_tutorial") && _save.GetField("has_completed_tutorial").b){
				scribing.init();
				
				scribing.setDeaths(0);
				scribing.setWins(0);
				if(!scribing.hasEverStartedTutorial()){
					scribing.trackNewPlayer();
					scribing.trackCareerStart();
				}
			}
		} else {
			loadGame();
			scribing.init();
			// google_play_login is 1 only if the last save found the local user authenticated, so
			// other returning players are not prompted here.
			if (google_play_login==1) {
				GameCenterHelper.init();// log the player in
			}
		}
	}

	/// <summary>
	/// Returns the system language's code when _supported contains it, and otherwise the first
	/// supported entry: a French system with "fr" available gets "fr", while a Portuguese system
	/// gets _supported[0]. An empty list throws.
	/// </summary>
	public string getBestSystemLanguage(List<string> _supported){
		string _language=_supported[0];
		switch(Application.systemLanguage){
		case SystemLanguage.French:
			if(_supported.IndexOf("fr")!=-1)
				_language="fr";
			break;
		case SystemLanguage.German:
			if(_supported.IndexOf("de")!=-1)
				_language="de";
			break;
		case SystemLanguage.Spanish:
			if(_supported.IndexOf("es")!=-1)
				_language="es";
			break;
		case SystemLanguage.Italian:
			if(_supported.IndexOf("it")!=-1)
				_language="it";
			break;
		case SystemLanguage.Japanese:
			if(_supported.IndexOf("ja")!=-1)
				_language="ja";
			break;
		}
		return _language;
	}
	/// <summary>
	/// Bound to the interact control: skips the current scene and, if a scripted event is waiting
	/// for a skip, marks that event ready to skip.
	/// </summary>
	public void skipScene(){
		Scenes.skipScene();
		skipScriptedEvent();
	}

	public void toggleConsole(){
	}
	
	
	public void cheatMenu(){
		createCheatMenu();
	}
		
	
	
	#region logging
	// Logging
	public static void log(string _str){
	}
	
	public static void warn(string _str){
		Debug.LogWarning (_str);
	}

	public static string getSteamId(){
		return null;
	}
    void OnApplicationFocus(bool focusStatus)
    {
        // On regaining focus, clears buffered keyboard input so keys pressed while the app was
        // away do not act in the game.
        if (focusStatus && game != null && game.game_controls != null)
        {
            game.game_controls.resetKeyboardBuffer(false);
        }
    }
	public static void onControllerChanged (bool nowUsingController, string nowControllerType) {
	}
	
	
	public static void error(string _str, bool _force_show=true){
		Debug.Log (_str);
	}
	
	/// <summary>
	/// Halts the game loop and sets error_happened, after which save() refuses to write for the
	/// rest of the session.
	/// </summary>
	public static void stopGame(){
		error_happened=true;
		main_instance.run_game_loop=false;
	}
	
	public static void sendErrorToNinjaServer(string type,string error,string stacktrace=null, string target=null){
	}
	
	private static System.Collections.IEnumerator WaitForRequest(WWW www)
	{
		yield return www;
		
		// check for errors
		if (www.error != null)
		{
			Debug.LogError(www.error);
		}    
	}
	#endregion

	#region sizing and scaling
	
	public static float getScaleX(){
		return Main.getBestFitScale();
	}
	
	public static float getScaleY(){
		return Main.getBestFitScale();
	}
	
	/// <summary>
	/// Fits the 650x520 design area into the fixed 1920x1080 stage using the smaller ratio:
	/// 1920/650 ≈ 2.954 and 1080/520 ≈ 2.077, so both axes scale by about 2.077.
	/// </summary>
	public static float getBestFitScale(){
		float _wscale=getStageWidth()/650f;
		float _hscale=getStageHeight()/520f;
		if(_wscale<_hscale)return _wscale;
		return _hscale;
	}
	
	public static int getStageWidth(){
		return 1920;
	}
	
	public static int getStageHeight(){
		return 1080;
	}
	#endregion sizing


	/// <summary>
	/// Records where and when an object was registered: game mode, game id, call stack, year,
	/// career, room and time in milliseconds. Without a game, the mode is "null" and the room is
	/// -1,-1; registering the same object again replaces its entry.
	/// </summary>
	public static void addNonDestroyedObject(object _obj,string _name){
		
		string _mode="null";
		int _x=-1;
		int _y=-1;
		if(game!=null){
			_mode=game.game_mode;
			_x=game.room_x;
			_y=game.room_y;
		}
		non_destroyed_objects[_obj]=new ObjectTrace(_name, _mode, current_game_id,Funcs.getCallStack(8," - "),current_year,current_career,_x,_y,(int)(Time.time*1000));
	}


	
	
	public static bool useWideScreen(){
		return true;
	}
	
	/// <summary>
	/// Appends _wide only when useWideUI returns true, which it does not here, so names pass
	/// through unchanged.
	/// </summary>
	public static string maybeWiden(string _name){
		if(useWideUI()){
			return _name+"_wide";
		}
		return _name;
	}
	
	public static bool useWideUI(){
		return false;
	}
	
	/// <summary>
	/// Builds a Coords from the coords_&lt;name&gt; config. For each of x, y, width and height, it
	/// takes the _wide value when wide UI is on and that value exists, otherwise the plain value,
	/// and skips keys found in neither. x and width are scaled by getScaleX, and y and height by
	/// getScaleY, so a config x of 100 becomes (int)207.7 = 207.
	/// </summary>
	public static Coords getCoords(string _name){
		string _coords_name="coords_"+_name;
		JSONObject _config=Assets.getConfig(_coords_name);
		Coords _coords=new Coords();
		foreach(string _key in basic_coords){
			string _var_name=_key+"_wide";
			if(useWideUI() && _config[_var_name]!=null){
				_coords.SetProperty(_key,Convert.ToInt32(_config[_var_name].i));
			}else if(_config[_key]!=null){
				_coords.SetProperty(_key,Convert.ToInt32(_config[_key].i));
			}else{
				continue;
			}
			float _scale;
			if(_key=="x" || _key=="width"){
				_scale=getScaleX();
			}else{
				_scale=getScaleY();
			}
			// Truncation to int happens after scaling, so fractions of a pixel are dropped.
			_coords.SetProperty(_key,(int)(_coords.GetProperty(_key)*_scale));
		}
		return _coords;
	}
	
	/// <summary>
	/// (int)(650 × 2.077) = 1350 and (int)(520 × 2.077) = 1080, the design area in stage pixels;
	/// wideScreenExtraColumns uses the width: 1 + (1920 − 1350) / 270 truncates to 3.
	/// </summary>
	public static int getScreenWidth(){
		return (int)((float)650*getScaleX());
		
	}
	
	public static int getScreenHeight(){
		return (int)((float)520*getScaleY());
		
	}

	/// <summary>
	/// The overloads route by argument type: a Main goes to main_update_events, run by Update after
	/// the loop, while a sprite registers its callback in enter_frame_events under that sprite.
	/// Removal must use the same overload and the same delegate that was added.
	/// </summary>
	public static void addEnterFrameEvent(Main _main,CallbacksList.CallbackDelegate _callback){
		main_update_events.Add (_callback);
	}

	public static void addEnterFrameEvent(GFXSprite _spr,CallbacksList.CallbackDelegate _callback){

		enter_frame_events.add (_spr,_callback);
	}

	public static void removeEnterFrameEvent(Main _main,CallbacksList.CallbackDelegate _callback){
		main_update_events.Remove (_callback);
	}

	public static void removeEnterFrameEvent(GFXSprite _spr,CallbacksList.CallbackDelegate _callback){
		
		enter_frame_events.remove (_spr,_callback);
	}


	/// <summary>
	/// Per-frame order: sprite callbacks, sound, the game's own loop, dirty adjacency updates and
	/// the board tick, then the deferred new game and the options-menu countdown. A queued new game
	/// therefore starts only after the old game has finished this frame's loop.
	/// </summary>
	private void mainGameLoop(){
		processEnterFrameEvents ();
		Sounds.loop();
		
		if(game!=null){
			game.loop();
			game.updateDirtyAdjacencies();
			if(game.board!=null){
				game.board.onEnterFrame ();
			}
		}
		fpsUpdate();
		
		if(new_game_on_next_frame){
			// The flag is cleared before newGame runs, so a request set again during newGame waits
			// for the next frame.
			new_game_on_next_frame=false;
			newGame();
		}
		if(create_options_menu_timer>0){
			create_options_menu_timer--;
			if(create_options_menu_timer==0 && canCreateOptionsMenu()){
				createOptionsMenu();
			}
		}
	}

	public static void processEnterFrameEvents(){
		enter_frame_events.processAll ();
	}

	public static void forceStageFocus(){
		if(!shouldForceStageFocus){
			return ;
		}
	}
	
	public void checkBlurStatus(){
	}
	
	private void fpsUpdate(){
	}
	
	
	/// <summary>
	/// Tears down the current game and builds the next one from the pending flags, checked in this
	/// order: tutorial, forest test jump, forced level or boost room, and otherwise the town menu.
	/// Difficulty is set to EASY first, and only the hard-level branch changes it. Timed mode is
	/// ended before any new game is chosen.
	/// </summary>
	public static void newGame(){
		Funcs.removeAllChildren (main_instance.layer_menu);
		Resources.UnloadUnusedAssets();


		// Read before the game is destroyed, so that leaving the boost room is not tracked as the
		// start of a new year.
		bool _was_boost_room = game != null && game.game_mode == "boost_room";
		if (game!=null) {
			game.destroy();
		}
		game = null;
		
		
		if (timed_mode) {
			endTimedMode();
		}
		
		Assets.SetDifficulty (Assets.Difficulty.EASY);
		if (start_tutorial_on_new_game && !has_completed_tutorial) {
			start_tutorial_on_new_game=false;
			game = new Game (layer_game, "tutorial");
			game.start (true);
			return;
		}

		if(test_jump_to_forest){
			test_jump_to_forest=false;
			Assets.SetDifficulty (Assets.Difficulty.EASY);
			book_of_secrets_discovered=true;
			current_year=1;
			teleport_teach_state=3;
			game = new Game (layer_game, "normal");
			game.start (true);
			return;
		}
		
		
		
		// With boost_room set, any non-zero force_level gives the boost room; that branch returns
		// before force_level is reset, so force_level keeps its value. Otherwise 1 plays easy with
		// a new shrine checkpoint, CAREER_YEAR_END starts timed mode, and any other value plays
		// hard.
		if(force_level!=0){
			if(boost_room){
				boost_room=false;
				game = new Game (layer_game, "boost_room");
				game.start (true);
				scribing.trackMiscEvent ("enter_house");
				fadeToNull (0.1f);
				return;
			}
			if(force_level == 1){
				Assets.SetDifficulty (Assets.Difficulty.EASY);
				setShrineCheckpoint();			
			}else if(force_level == Main.CAREER_YEAR_END){
				Assets.SetDifficulty (Assets.Difficulty.EASY);
				startTimedMode();
			}else{
				Assets.SetDifficulty (Assets.Difficulty.HARD);
				// if we're playing hard mode, reset the shrine checkpoint
				// as we do at the beginning of easy mode
				if (shrine_year!=-1 && shrine_type==0){
					resetShrineCheckpoint(false);
				}
			}
			
			force_level=0;
			
			game = new Game (layer_game, "normal");
			game.start (true);
			return;
		}
		// The town is a Game in "menu" mode; returns through townNextFrame land here because they
		// leave force_level at 0.
		game = new Game (layer_game, "menu");
		game.start (true);
		scribing.setYear(current_year);
		scribing.setDifficulty (current_difficulty);

		if(!_was_boost_room){
			scribing.trackYearStart();
		}
		// A pending mayor talk opens as soon as the town is built, if a mayor object is on the
		// hero's board; the flag is cleared either way.
		if(talk_to_mayor){
			DORLERIO_GameObject _mayor=Funcs.findObjectInArrayByType(game.hero.board.objects_list, "mayor");
			if(_mayor!=null){
				_mayor.interact();
			}
			talk_to_mayor=false;
		}
	}
	/// <summary>
	/// Undoes startTimedMode: restores the stored year and difficulty and puts back the object-type
	/// values saved under _temp keys.
	/// </summary>
	public static void endTimedMode(){
		timed_mode=false;
		current_year=timed_temp_current_year;
		current_difficulty=timed_temp_current_difficulty;
		unloadTimedMode();
	}

	
	
	/// <summary>
	/// Tweens the fade layer's alpha to 0 with DOTween over 1/_speed/30 seconds, so a speed of 0.1
	/// takes about 0.33 s and 0.075 about 0.44 s. The tween's id is the layer itself, and _callback
	/// runs on completion when one is given.
	/// </summary>
	public static void fadeToNull(float _speed, CallbacksList.CallbackDelegate _callback=null){
		float _alpha_change=1.0f/_speed/30;
		if(_callback!=null){
			DOTween.To (()=>main_instance.layer_fadeout.alpha, (float xx)=>{
				main_instance.layer_fadeout.alpha=xx;
			}, 0, _alpha_change).OnComplete (_callback.Invoke).SetId (main_instance.layer_fadeout);
		}else{
			DOTween.To (()=>main_instance.layer_fadeout.alpha, (float xx)=>{
				main_instance.layer_fadeout.alpha=xx;
			}, 0, _alpha_change).SetId (main_instance.layer_fadeout);
		}
	}
	
	
	
	
	
	
	
	
	
	#region options menu
	/// <summary>
	/// Returns false while the book-of-secrets lesson runs, when there is no game or no game
	/// controls, or while another menu is open.
	/// </summary>
	private bool canCreateOptionsMenu(){
		if(teaching_book_of_secrets){
			return false;
		}
		return (game != null && game.game_controls != null && game.game_controls.getCurrentMenu() == null);
	}
	
	/// <summary>
	/// If the options dialog is flagged open, marks it closed and asks the UI to hide the arrow and
	/// the help box, passing _after to hideHelpBox. With no game or no UI, or with the dialog
	/// already closed, _after runs at once.
	/// </summary>
	public static void closeOptionsMenu(CallbacksList.CallbackDelegate _after=null){
		if(options_is_open){
			options_is_open=false;
			if(game == null || game.the_ui == null){
				if(_after != null){
					_after();
				}
				return ;
			}
			game.the_ui.hideOptionsMenuArrow();
			game.the_ui.hideHelpBox(_after,true);
		}else if(_after != null){
			_after();
		}
		
	}
	
	/// <summary>
	/// Lists each boost in use as an option that closes the menu and shows that boost's info
	/// through a temporary object, destroyed when the info closes. A last option reopens the
	/// options menu.
	/// </summary>
	public void showActiveBoostsMenu(){
		List<DialogOption> options=new List<DialogOption>();
		options_is_open=true;
		
		string boost_text;
		if(boosts.boosts_in_use.Count>0){
			boost_text=Assets.translate("boost_list_title");
			if(boosts.boosts_in_use!=null)
				foreach(string _boost_type in boosts.boosts_in_use){
					// Copied so that each closure keeps its own boost type.
					string _saved_boost_type=_boost_type;
					
					options.Add(new DialogOption(Assets.objectTextBoostTitle(_boost_type),
					                             delegate{
						closeOptionsMenu();
						DORLERIO_GameObject _info_obj=new DORLERIO_GameObject(_saved_boost_type);
						game.the_ui.showBoostInfo(_info_obj,null,true,delegate{_info_obj.destroy();},true);
					}));
				}
		}else{
			boost_text=Assets.translate("no_boosts");
		}
		options.Add(new DialogOption(Assets.translate("options_return_to_options"),delegate{closeOptionsMenu(createOptionsMenu);}));
		game.the_ui.showHelpBox(boost_text,-1,-1,options);
	}
	
	/// <summary>
	/// Confirmation dialog; choosing yes clears the shrine checkpoint as a manual reset and kills
	/// the hero, so the career restarts from the beginning rather than from a checkpoint.
	/// </summary>
	public void showRestartCareerMenu(){
		Sounds.play ("Menu_open_options");
		options_is_open=true;
		List<DialogOption> options=new List<DialogOption>();
		
		options.Add(new DialogOption(Assets.translate("restart_career_no"),delegate{
			closeOptionsMenu();
		}));

		options.Add(new DialogOption(Assets.translate("restart_career_yes"),delegate{
			closeOptionsMenu();
			if(game!=null){
				resetShrineCheckpoint(true);
				game.hero.dieNow(null);
			}
		}));
		
		game.the_ui.showHelpBox(Assets.translate("restart_career_title"),-1,-1,options,-9999,null,delegate{closeOptionsMenu();});
	}



	/// <summary>
	/// First step of the rating flow. It sets and saves the once-only flag for the current year (2
	/// or 6), then goes to askForRate on yes or askForFeedback on no, each opened only after the
	/// current dialog closes.
	/// </summary>
	public void askAboutFun(){
		if (current_year==2) {
			asked_rate_year_3=true;
			main_instance.save();
		}
		if (current_year==6) {
			asked_rate_year_7=true;
			main_instance.save();
		}
		options_is_open=true;
		List<DialogOption> options=new List<DialogOption>();
		options.Add(new DialogOption(Assets.translate("review_yes_have_fun"),delegate{
			closeOptionsMenu(delegate{main_instance.askForRate();});
		}));

		options.Add(new DialogOption(Assets.translate("review_no_have_fun"),delegate{
			closeOptionsMenu(delegate{main_instance.askForFeedback();});
		}));

		game.the_ui.showHelpBox(Assets.translate("review_having_fun"),-1,-1,options,-9999,null,delegate{closeOptionsMenu();});
	}

	public void askForRate(){
		options_is_open=true;
		List<DialogOption> options=new List<DialogOption>();

		options.Add(new DialogOption(Assets.translate("review_ask_response_yes"),delegate{
			closeOptionsMenu(delegate{main_instance.openStoreForRate();});
		}));
		options.Add(new DialogOption(Assets.translate("review_ask_response_no"),delegate{
			closeOptionsMenu();
		}));
		game.the_ui.showHelpBox(Assets.translate("review_ask_to_rate"),-1,-1,options,-9999,null,delegate{closeOptionsMenu();});
	}

	public void askForFeedback(){
		options_is_open=true;
		List<DialogOption> options=new List<DialogOption>();
		
		options.Add(new DialogOption(Assets.translate("review_ask_response_yes"),delegate{
			closeOptionsMenu(delegate{main_instance.openEmailForFeedback();});
		}));
		options.Add(new DialogOption(Assets.translate("review_ask_response_no"),delegate{
			closeOptionsMenu();
		}));
		game.the_ui.showHelpBox(Assets.translate("review_feedback_text"),-1,-1,options,-9999,null,delegate{closeOptionsMenu();});
	}
	/// <summary>
	/// Opens a mail draft whose body carries the iOS version string, with body and subject escaped
	/// by CustomEscapeURL.
	/// </summary>
	public void openEmailForFeedback()
	{
		string phoneSpecs = "\r\n\t\t\t\t\tUseful information:" + "\r\n\t\t\t\t\t- Road Not Taken version: " + iOS_Version;
		Application.OpenURL("mailto:support@mail.example?body=" + CustomEscapeURL (phoneSpecs) + "&subject=" + CustomEscapeURL ("Feedback about Road Not Taken"));
	}

	private static string CustomEscapeURL(string url){
		return WWW.EscapeURL (url).Replace ("+", "%20");
	}

	/// <summary>
	/// Marks the player as having rated and saves before the app leaves for the store page.
	/// </summary>
	public void openStoreForRate()
	{
		did_rate = true;
		main_instance.save ();
		Application.OpenURL("market://details?id=com.veldenia.roadnottaken/");
	}
	
	/// <summary>
	/// Builds the options dialog, but returns without showing anything if a dialog, boost info or
	/// leaderboard scoring screen is open, if the teleport lesson is at state 2, if animations are
	/// pending, if canCreateOptionsMenu refuses, or if a help box is up. An open book of secrets is
	/// closed and an open leaderboard menu is escaped before the dialog appears.
	/// </summary>
	public void createOptionsMenu(){
		if(game != null && game.the_ui != null){
			if(game.the_ui.isDialog() || game.the_ui.isBoostInfo() || game.the_ui.isLeaderboardScoring){
				return ;
			}
		}
		
		if(teleport_teach_state==2){
			return ;
		}

		if(game != null && game.waitingForAnimations()){
			return ;
		}
		if(!canCreateOptionsMenu()){
			return ;
		}
		if(game.the_ui.isHelpBox()){
			return ;
		}
		if(book_of_secrets.isOpen()){
			book_of_secrets.closeMenu();
		}
		
		if(game.game_controls.leaderboard_menu != null){
			game.game_controls.leaderboard_menu.escapePressed.Invoke();
		}
		
		Sounds.play ("Menu_open_options");
		options_is_open=true;
		List<DialogOption> options=new List<DialogOption>();
		


		// During the teleport lesson (state 1), only the teleport, save and version entries
		// remain.
		if(teleport_teach_state!=1){
			options.Add(new DialogOption(Assets.translate("options_exit_to_map"),delegate{closeOptionsMenu();}));
		}
		
		
		
		
		// Teleport-home is offered in normal, menu and boost-room games unless a victory sequence
		// has run or is running; the label names the destination for each mode.
		if(game.game_mode=="normal" || game.game_mode=="menu" || game.game_mode=="boost_room"){
			if(!game.victory_sequence_played && !game.playing_victory_sequence){
				string tele_str="options_teleport_to_mayor";
				if(game.game_mode=="menu"){
					tele_str="options_teleport_to_fountain";
				}
				if(game.game_mode=="boost_room"){
					tele_str="options_teleport_to_shrine";
				}
				options.Add(new DialogOption(Assets.translate(tele_str),delegate{closeOptionsMenu();game.hero.moveBackHome(true);}));
			}
		}
		
		if(teleport_teach_state!=1){

			if(game.game_mode!="tutorial"){
				options.Add(new DialogOption(Assets.translate("options_boosts"),delegate{
					closeOptionsMenu(showActiveBoostsMenu);
				}));
			}
			
			if(game.game_mode!="tutorial"){
				options.Add(new DialogOption(Assets.translate("options_resources"),delegate{closeOptionsMenu();game.the_ui.showInventoryUntilStep();}));
			}

			if(ModulesConfig.getState("leaderboards")){
				options.Add(new DialogOption(Assets.translate ("leaderboards"), delegate {closeOptionsMenu();game.the_ui.showLeaderboardsSelector(); }));
			}
			options.Add(new DialogOption(Assets.translate("achievements"),delegate{closeOptionsMenu();GameCenterHelper.ShowAchievements();}));
		
			if(!release){
				options.Add(new DialogOption("Cheat Menu",delegate{main_instance.cheatMenu();}));
			}
			options.Add(new DialogOption(Assets.translate("change_language"),delegate{closeOptionsMenu(showLanguageMenu);}));
			
			if(Sounds.sounds_on){
				options.Add(new DialogOption(Assets.translate("options_sound_off"), delegate{closeOptionsMenu();Sounds.soundToggle();}));
			}else{
				options.Add(new DialogOption(Assets.translate("options_sound_on"), delegate{closeOptionsMenu();Sounds.soundToggle();}));
			}
			options.Add(new DialogOption(Assets.translate("restart_career_option"),delegate{closeOptionsMenu(showRestartCareerMenu);}));
		}
		
		// Label-only entries with no action delegate: the save line and the platform version line.
		options.Add(new DialogOption(Assets.translate("save")));
		options.Add (new DialogOption (Assets.translate ("version") + "ANDROID - " + android_Version));

		game.the_ui.showHelpBox(Assets.translate("options_title"),-1,-1,options,-9999,null,delegate{closeOptionsMenu();},true,"center",2);
		
		// In the lesson, Escape cannot dismiss the menu, and the lesson moves to state 2 with the
		// pointer arrow moved from the options button to the menu.
		if(teleport_teach_state==1){
			game.game_controls.getCurrentMenu().ignore_esc_key=true;
		}

		if(teleport_teach_state==1){
			teleport_teach_state=2;
			game.the_ui.hideOptionsButtonArrow();
			game.the_ui.ui_options_gfx.removeFilters();
			
			game.the_ui.showOptionsMenuArrow();
		}
		
		
	}
	
	/// <summary>
	/// Stores the real year and difficulty, sets both to CAREER_YEAR_END, passes the year to
	/// scribing, and swaps the _timed object-type values in.
	/// </summary>
	public static void startTimedMode(){
		timed_mode=true;
		timed_temp_current_year=current_year;
		timed_temp_current_difficulty=current_difficulty;
		current_year=Main.CAREER_YEAR_END;
		current_difficulty=Main.CAREER_YEAR_END;
		scribing.setYear (current_year);
		loadTimedMode();
	}
	
	/// <summary>
	/// For every object type, copies each &lt;key&gt;_temp value back into &lt;key&gt;; keys
	/// without a _temp copy are left as they are.
	/// </summary>
	public static void unloadTimedMode(){
		JSONObject _config=Assets.getConfig ("object_types");
		foreach(string _ot in _config.keys){
			
			JSONObject _prop=_config[_ot];
			// Keys are copied into a list first, so writing fields does not change the collection
			// being iterated.
			List<string> _skeys=new List<string>(_prop.keys);
			for(int _i=0;_i<_skeys.Count;_i++){
				if(_prop.HasField(_skeys[_i]+"_temp")){
					_prop[_skeys[_i]]=_prop[_skeys[_i]+"_temp"];
				}
			}
			
		}
	}
	
	private void setupUncaughtErrors(){
	}
	
	public static void hideBorders(){
		
		if(hide_right_side_bitmap!=null){
			hide_right_side_bitmap.visible=false;
		}
		if(hide_sides!=null){
			hide_sides.visible=false;
		}
	}
	public static Phantasm getPhantasm(){
		return getMain().phantasm;
	}
	public static Main getMain(){
		return main_instance; 
	}







		

	#endregion


	/// <summary>
	/// Restores a saved session; with no save at all it starts the tutorial. Otherwise it clears
	/// the menu layer, destroys any game, and restores difficulty, the prompt flags, boost room
	/// data, every subsystem, the per-career counters, the shrine snapshot and the timed-mode
	/// values. A save without a game leads to the shrine travel scene or the tutorial, a dead
	/// player starts a new career, and anything else rebuilds the Game from its saved mode.
	/// </summary>
	public static void loadGame(){
		JSONObject _save=Persistance.getSaveObject("save");
		// Shared restart path: flags the tutorial, clears per-career values, and builds the game
		// at once rather than on the next frame.
		LoadingDelegate _startFromTut=new LoadingDelegate(delegate{start_tutorial_on_new_game=true; resetPerCareerValues(); newGame();});
		loadCareerSpanningValues();
		if(noGameAndNeverSavedBefore()){
			_startFromTut();
			TurnOnMenuButton(false);
			return ;
		}
		// removeChildAt(0, true) repeats until the layer is empty, since each removal shifts the
		// remaining children down.
		while(main_instance.layer_menu.numChildren>0){
			main_instance.layer_menu.removeChildAt(0,true);
		}
		if(game!=null)
			game.destroy();
		
		game=null;
		if(_save.HasField("current_config")){
			Assets.SetDifficultyString(_save.GetField("current_config").str);
		}
		if(_save.HasField("must_earn_hard_mode")){
			must_earn_hard_mode=_save.GetField("must_earn_hard_mode").b;
		}

		if (_save.HasField ("google_play_login")) {
			google_play_login = _save.GetField ("google_play_login").i;
		} else {
			google_play_login =-1;
		}

		if(_save.HasField("asked_rate_year_3")){
			asked_rate_year_3=_save.GetField("asked_rate_year_3").b;
		}

		if(_save.HasField("did_rate")){
			did_rate=_save.GetField("did_rate").b;
		}

		if(_save.HasField("asked_rate_year_7")){
			asked_rate_year_7=_save.GetField("asked_rate_year_7").b;
		}

		// Goes through the logging setter; a missing field leaves the data empty, and
		// initBoostRoom then builds a fresh room.
		boost_room_data=_save.GetField("boost_room_data");
		
		boosts.deSerialize(_save.GetField("boosts"));
		trophies.deSerialize(_save.GetField("trophies"));
		npcs.deSerialize(_save.GetField("npcs"));
		resources.deSerialize(_save.GetField("resources"));
		book_of_secrets.deSerialize(_save.GetField("book_of_secrets"));
		
		ghost_child_was_shown=_save.GetField("ghost_child_was_shown");
		cat_was_introduced=_save.GetField ("cat_was_introduced").b;
		
		current_year=Funcs.JSONToInt(_save.GetField("current_year"));
		current_difficulty=Funcs.JSONToInt(_save.GetField("current_difficulty"));
		
		if(_save.HasField("num_levels_where_not_all_kids_where_rescued")){
			num_levels_where_not_all_kids_where_rescued=Funcs.JSONToInt(_save.GetField("num_levels_where_not_all_kids_where_rescued"));
		}
		win_video_was_played=_save.GetField("win_video_was_played").b;
		loose_video_was_played=_save.GetField("loose_video_was_played").b;

		number_of_disasters = Funcs.JSONToInt (_save.GetField ("number_of_disasters"));
		shrine_number_of_disasters = Funcs.JSONToInt (_save.GetField ("shrine_number_of_disasters"));
		placed_custom_rooms=Funcs.JSONTo2DList<string>(_save.GetField("placed_custom_rooms"));

		unlocked_house_recently=(bool)(_save.GetField("unlocked_house_recently"));
		extra_energy_for_next_year=Funcs.JSONToInt(_save.GetField("extra_energy_for_next_year"));
		basement_used=_save.GetField("basement_used").b;
		basement_unlocked=_save.GetField("basement_unlocked").b;
		book_of_secrets_discovered=_save.GetField("book_of_secrets_discovered").b;
		
		shrine_year=Funcs.JSONToInt(_save.GetField("shrine_year"));
		shrine_difficulty=Funcs.JSONToInt(_save.GetField("shrine_difficulty"));
		shrine_type=Funcs.JSONToInt(_save.GetField("shrine_type"));
		shrine_placed_custom_rooms=Funcs.JSONTo2DList<string>(_save.GetField("shrine_placed_custom_rooms"));
		is_dead=_save.GetField("is_dead").b;
		shrine_first_year_after_resurrecting=_save.GetField("shrine_first_year_after_resurrecting").b;
		objects_rescued=Funcs.JSONToInt(_save.GetField("objects_rescued"));
		objects_to_rescue=Funcs.JSONToInt(_save.GetField("objects_to_rescue"));
		
		timed_mode=_save.GetField("timed_mode").b;
		timed_temp_current_year=Funcs.JSONToInt(_save.GetField("timed_temp_current_year"));
		timed_temp_current_difficulty=Funcs.JSONToInt(_save.GetField("timed_temp_current_difficulty"));
		
		// The current lists are kept when the saved arrays are absent.
		if(_save.GetField("persist_next_year").list != null){
			persist_next_year=_save.GetField("persist_next_year").list;
		}
		if(_save.GetField("shrine_persist_next_year").list != null){
			shrine_persist_next_year=_save.GetField("shrine_persist_next_year").list;
		}
		// serialize stores only the timed flag and the temp year and difficulty, not the swapped
		// config values, so the timed values are swapped into the object-type config again here.
		if(timed_mode){
			loadTimedMode();
		}
		if(_save.HasField("language")){
			Assets.setCurrentLang(_save.GetField("language").str);
		}
		if(!_save.HasField("game")){
			
			if(isShrineCheckpoint()){
				initShrineCheckpointAndPlayTravelScene(false);
				TurnOnMenuButton(false);
				return ;
			}
			
			_save=null;
			_startFromTut();
			TurnOnMenuButton(false);
			return ;
		}
		
		if(is_dead){
			_save=null;
			startNewCareer(false);
			TurnOnMenuButton(false);
			return ;
		}
		
		// The game_mode string inside the saved game chooses the Game mode before its state is
		// loaded into it.
		game=new Game(layer_game,_save.GetField("game").GetField("game_mode").str);
		game.load(_save.GetField("game"));
		
		_save=null;
		TurnOnMenuButton(false);
	}
	
	/// <summary>
	/// Clears and disposes anything on the fade layer, adds a full-stage bitmap of _color and, if
	/// given, _spr, then tweens the layer alpha from 0 to 1 and calls _callback at the end. The
	/// bitmap is 1920/100 by 1080/100 = 19.2 by 10.8 units, placed at x 0 and y -10.8 so it covers
	/// the view from the origin downward. The duration is 1/_speed/30 s, so a speed of 0.025 takes
	/// about 1.33 s.
	/// </summary>
	public static void fadeToColor(uint _color, float _speed, TweenCallback _callback, GFXSprite _spr=null){
		while(main_instance.layer_fadeout.numChildren>0){
			GFXObject tmp=main_instance.layer_fadeout.getChildAt(0);
			main_instance.layer_fadeout.removeChildAt(0,true);
			tmp.dispose();
		}
		GFXBitmap n_fade_to_black=GFXBitmap.GetGFXBitmap(_color);
		n_fade_to_black.width=getStageWidth()/100f;
		n_fade_to_black.height=getStageHeight()/100f;
		n_fade_to_black.x=0;
		n_fade_to_black.y=-n_fade_to_black.height;
		
		main_instance.layer_fadeout.addChild(n_fade_to_black,true);
		main_instance.layer_fadeout.visible=true;
		main_instance.layer_fadeout.alpha=0;
		if(_spr!=null){

			main_instance.layer_fadeout.addChild(_spr,true);

		}
		
		float _alpha_change=1.0f/_speed/30;

		DOTween.To (()=>main_instance.layer_fadeout.alpha, (float xx)=>{
			main_instance.layer_fadeout.alpha=xx;
		}, 1, _alpha_change).OnComplete (()=>{_callback();}).SetId (main_instance.layer_fadeout);
	}
	
	
	/// <summary>
	/// Zeroes the values that belong to one career; the shrine fields and career-spanning settings
	/// are left alone. persist_next_year is recreated if null and then emptied.
	/// </summary>
	public static void resetPerCareerValues(){
		current_year=0;
		current_difficulty=0;
		num_levels_where_not_all_kids_where_rescued=0;
		win_video_was_played=false;
		loose_video_was_played=false;
		energy_waste_chatter_was_shown=false;
		talk_to_mayor=false;
		cat_was_introduced=false;
		number_of_disasters=0;
		placed_custom_rooms.Clear();
		unlocked_house_recently=false;
		extra_energy_for_next_year=0;
		if(persist_next_year==null){
			persist_next_year=new List<JSONObject>();
		}
		persist_next_year.Clear();
		objects_rescued=0;
		objects_to_rescue=0;
	}
	
	/// <summary>
	/// Generates worlds without play, for testing, chained through world callbacks. Each finished
	/// world advances the year and difficulty until year 14, then per-career values reset and the
	/// next career begins. With _num_careers 1 starting at year 0, that is 15 worlds (years 0 to
	/// 14) before the call with 0 writes the doors, logs completion and restarts the current game.
	/// </summary>
	public static void generateTestWorlds(int _num_careers){
		int _start_time=(int)(Time.realtimeSinceStartup);
		
		
		// Captured on each call, so the finishing call reads the year after resetPerCareerValues.
		int old_year=current_year;
		if(_num_careers<=0){
			generating_test_worlds=false;
			scribing.writeDoors();
			scribing.trackMiscText("TestWorlds: Generation complete. Get it from options menu.");
			scribing.setYear(old_year);
			game.start(false);
			return ;
		}else{
			generating_test_worlds=true;
			
			Game _game=new Game(layer_game,"normal");
			_game.updateConfigByYears();
			scribing.setYear(current_year);
			// The recursion happens inside this callback, so the chain advances only as each world
			// finishes generating.
			World.DoneDelegate _callback=delegate{
				
				int _end_time=(int)(Time.realtimeSinceStartup);
				log ("World Test took "+(_end_time-_start_time)+" seconds.");
				
				if(current_year<14){
					current_year++;
					current_difficulty++;
					generateTestWorlds(_num_careers);
				}else{
					resetPerCareerValues();
					generateTestWorlds(_num_careers-1);
				}
			};
			_game.world.generate(_callback,Scenes.updateLoadingScreen);
		}
	}

	/// <summary>
	/// Without a world argument, stores a snapshot of the current game's world and reports an error
	/// if that game is not a boost room; with one, stores that world's snapshot instead.
	/// </summary>
	public static void updateBoostRoomData(World _world=null){
		if(game!=null && game.game_mode!="boost_room" && _world==null){
			error("updateBoostRoomData(): not in boost room");
			return ;
		}
		if(_world==null){
			boost_room_data=game.world.serialize();
		}else{
			boost_room_data=_world.serialize();
		}
	}

	/// <summary>
	/// Builds the save object, or calls Persistance.cancelOnce and returns null while a living hero
	/// is in a conversation or a light-together sequence. With onlyAnalytics, it starts from the
	/// stored save and overwrites only the sign-in flag, scribing and phantasm data, so tutorial
	/// play leaves the career fields as they were.
	/// </summary>
	public static JSONObject serialize(bool onlyAnalytics=false){
		if(!is_dead && (talk_to_mayor || NPC.interacting || Doctor.interacting || Game_UI.doingLightTogether)){
			Persistance.cancelOnce();	
			return null;
		}
		
		JSONObject _save = new JSONObject();

		if (onlyAnalytics) {
			_save=Persistance.getSaveObject("save");
			if (Social.localUser.authenticated) {
				_save.SetField ("google_play_login",1);
			} else {
				_save.SetField ("google_play_login",0);
			}
			
			_save.SetField("scribing",scribing.serialize());
			_save.SetField("phantasm",getMain().phantasm.getSaveData());
		} else {
			if (Social.localUser.authenticated) {
				_save.SetField ("google_play_login",1);
			} else {
				_save.SetField ("google_play_login",0);
			}
			
			// A null game leaves the field out, which loadGame treats as no game in progress and
			// answers with the shrine travel scene or the tutorial.
			if (game!=null) {
				_save.SetField ("game",game.serialize());
			} else if (_save.HasField ("game")) {
				_save.RemoveField ("game");
			}

			_save.SetField("asked_rate_year_3",asked_rate_year_3);
			_save.SetField("did_rate",did_rate);
			_save.SetField("asked_rate_year_7",asked_rate_year_7);
			_save.SetField("must_earn_hard_mode",must_earn_hard_mode);
			_save.SetField ("hard_leaderboard",hard_leaderboard);
			_save.SetField("current_year", current_year);
			_save.SetField("current_difficulty", current_difficulty);
			_save.SetField("current_career", current_career);
			_save.SetField("current_full_career", current_full_career);

			_save.SetField("boosts",boosts.serialize());
			_save.SetField("trophies",trophies.serialize());
			_save.SetField("npcs",npcs.serialize());
			_save.SetField("book_of_secrets",book_of_secrets.serialize());

			_save.SetField("scribing",scribing.serialize());
			_save.SetField("ghost_child_was_shown",ghost_child_was_shown);
			_save.SetField("cat_was_introduced",cat_was_introduced);
			
			// always save the config when the person will play again, to account for mod switching
			_save.SetField("current_config",Assets.GetDifficultyString()); 
			_save.SetField("boost_room_data",boost_room_data);
			_save.SetField("resources",resources.serialize());
			_save.SetField("num_levels_where_not_all_kids_where_rescued",num_levels_where_not_all_kids_where_rescued);
			_save.SetField("win_video_was_played",win_video_was_played);
			_save.SetField("loose_video_was_played",loose_video_was_played);
			_save.SetField("energy_waste_chatter_was_shown",energy_waste_chatter_was_shown);

			_save.SetField("number_of_disasters",number_of_disasters);
			_save.SetField("has_completed_tutorial",has_completed_tutorial);
			_save.SetField("placed_custom_rooms",Funcs.JSONFromList2D(placed_custom_rooms));
			_save.SetField("loading_tips_history",Funcs.JSONFromList(loading_tips_history));
			
			_save.SetField("unlocked_house_recently",unlocked_house_recently);
			_save.SetField("extra_energy_for_next_year",extra_energy_for_next_year);
			_save.SetField("basement_used",basement_used);
			_save.SetField("basement_unlocked",basement_unlocked);
			_save.SetField("book_of_secrets_discovered",book_of_secrets_discovered);
			
			_save.SetField("shrine_year",shrine_year);
			_save.SetField("shrine_difficulty",shrine_difficulty);
			_save.SetField("shrine_type",shrine_type);
			_save.SetField("shrine_placed_custom_rooms",Funcs.JSONFromList2D(shrine_placed_custom_rooms));
			_save.SetField("shrine_number_of_disasters",shrine_number_of_disasters);
			_save.SetField("is_dead",is_dead);
			_save.SetField("shrine_first_year_after_resurrecting",shrine_first_year_after_resurrecting);
			_save.SetField("training_complete",training_complete);
			_save.SetField("objects_rescued",objects_rescued);
			_save.SetField("objects_to_rescue",objects_to_rescue);
			// Stored inverted: true means sound is off.
			_save.SetField("sounds_off",!Sounds.sounds_on);
			
			_save.SetField("language",Assets.getCurrentLanguageName());
			
			_save.SetField("phantasm",getMain().phantasm.getSaveData());
			
			_save.SetField("timed_mode",timed_mode);
			_save.SetField("timed_temp_current_year",timed_temp_current_year);
			
			// The list is attached to the new JSONObject by reference, not copied.
			JSONObject _jobj=new JSONObject();
			_jobj.list=persist_next_year;
			_save.SetField("persist_next_year",_jobj);
			
			JSONObject _shrine_jobj=new JSONObject();
			_shrine_jobj.list=shrine_persist_next_year;
			_save.SetField("shrine_persist_next_year",_shrine_jobj);

			_save.SetField("timed_temp_current_difficulty",timed_temp_current_difficulty);

			// Teleport lesson states below 3 are saved as 0, so an interrupted lesson starts over;
			// states 3 and above are kept.
			if(teleport_teach_state<3){
				_save.SetField("teleport_teach_state",0);
			}else{
				_save.SetField("teleport_teach_state",teleport_teach_state);
			}

		}
		
		return _save;

		
		
	}

	/// <summary>
	/// Skips saving when saving is disabled, when there is no game, during or after the victory
	/// sequence, while important animations run, or after an error. It also writes only when
	/// Game.random_change_room differs from the value seen at the last save; closeTheApp randomizes
	/// that value to force a final write. Tutorial games save only the analytics part.
	/// </summary>
	public void save(bool urgent = false){
		if(dont_save || game==null || game.playing_victory_sequence ||game.victory_sequence_played ||  game.waiting_important_animation>0 || error_happened ||uncaught_error_happened){
			return ;
		}
		
		if(_random_change_room!=Game.random_change_room){
			_random_change_room=Game.random_change_room;
		}else{
			return ;
		}
		
		if(game.game_mode=="tutorial") {
			Persistance.saveObject(serialize (true), "save");
		} else {
			Persistance.saveObject(serialize (), "save");
		}
	}
	
	// graphics
	#region graphices
	public static void showBorders(){
		
		if(hide_right_side_bitmap!=null){
			hide_right_side_bitmap.visible=true;
		}
		if(hide_sides!=null){
			hide_sides.visible=true;
		}
	}
	
	public static float leftForegroundBorder(){
		return -3;
		
	}
	
	public static float rightForegroundBorder(){
		return 16;
	}
	
	
	public bool isInBrowser(){
		return false;
	}
	
	
	#endregion
	
	/// <summary>
	/// Fades to black over about 1.33 s (1/0.025/30) and then rebuilds the game.
	/// </summary>
	public static void fadeOutAndNewGame(){
		fadeToColor(0x0,0.025f,delegate{newGame();});
	}
	
	/// <summary>
	/// has_completed_tutorial is set before the fade, so the newGame that follows skips the
	/// tutorial branch.
	/// </summary>
	public static void tutorialCompleted(){
		has_completed_tutorial=true;
		scribing.trackTutorialEnd();
		fadeOutAndNewGame();
	}

	/// <summary>
	/// The band plays in year 0, or once every object is rescued.
	/// </summary>
	public static bool bandIsPlayingMusic(){
		return (current_year==0 || percentSaved()>=1);
	}

	/// <summary>
	/// Fraction of objects rescued; with nothing to rescue it reports 1, so 0 of 0 counts as
	/// complete, and 3 of 4 gives 0.75.
	/// </summary>
	public static float percentSaved(){
		if(objects_to_rescue==0){
			return 1;
		}
		return 1.0f*objects_rescued/objects_to_rescue;
	}
	
	public static void forceHeroPosition (int _room_x,int _room_y, int _cell_x, int _cell_y,bool _walk_from,int _walk_from_x=0,int _walk_from_y=0){
		force_hero_position=new JSONObject ();
		force_hero_position.SetField ("room_x",_room_x);
		force_hero_position.SetField ("room_y",_room_y);
		force_hero_position.SetField ("cell_x",_cell_x);
		force_hero_position.SetField ("cell_y",_cell_y);
		force_hero_position.SetField ("walk_from",_walk_from);
		force_hero_position.SetField ("walk_from_x",_walk_from_x);
		force_hero_position.SetField ("walk_from_y",_walk_from_y);
	}
	
	public static void resetForceHeroPosition ( ){
		force_hero_position = null;
	}
	
	public static JSONObject getForceHeroPosition (){
		return force_hero_position;
	}
	
	/// <summary>
	/// Copies the live game's counts into the static fields before the game is replaced.
	/// </summary>
	public static void keepObjectsRescued(){
		objects_rescued=game.objects_rescued;
		objects_to_rescue=game.world.objects_to_rescue;
	}
	
	/// <summary>
	/// Chooses where the hero appears in town next frame. Timed mode revives at room (2,0) cell
	/// (8,8), and the year-1 mayor key visit places the hero below the house door. Years 5 and 10,
	/// or a due hard-mode unlock, with a pending mayor talk use cell (4,7). Otherwise the hero goes
	/// to the town centre when a year passes, or walks from (6,4) to (6,5). jumpToYear(2) sets
	/// current_year to 1 with a mayor talk, so it takes the house-door branch.
	/// </summary>
	public static void returnToTown(bool _show_year_passing=false){
		if(timed_mode){
			is_dead=false;
			townNextFrame(_show_year_passing,2,0,8,8,false);
			return ;
		}
		
		if(willGetKeyFromMayor()){
			townNextFrame (_show_year_passing, 2, 0, World.HOUSE_DOOR_X, World.HOUSE_DOOR_Y+1,false);
			return ;
		}
		if(current_year==5 || current_year==10 || shouldUnlockHardMode() || forceUnlockHardMode ){
			if(talk_to_mayor){
				// Latches the unlock, so the year check above stays true on later calls even after
				// shouldUnlockHardMode stops returning true.
				if(shouldUnlockHardMode()){
					forceUnlockHardMode=true;
				}
				townNextFrame (_show_year_passing, 2, 0, 4, 7,false);
				return ;
			}
		}

		if (_show_year_passing){
			townCenterOnNextFrame(_show_year_passing);
		}else{
			townNextFrame(_show_year_passing,2,0,6, 5,true,6, 4);
		}
	}
	
	public static void townCenterOnNextFrame(bool _show_year_passing=false){
		townNextFrame(_show_year_passing,0,0,5, 4,false);
	}
	
	public static void bandStandRoomOnNextFrame(bool _show_year_passing=false){
		townNextFrame(_show_year_passing,1,0,5, 4,false);
	}
	
	
	/// <summary>
	/// Queues a town game: records the forced hero position, keeps rescue counts from the current
	/// game, saves the difficulty string into config and sets the new-game flag. With force_level
	/// at 0, newGame builds the "menu" town game; boost_room is set here, but newGame reads it only
	/// when force_level is non-zero.
	/// </summary>
	private static void townNextFrame (bool _show_year_passing, int _room_x,int _room_y,int _cell_x,int _cell_y,bool _walk_from, int _walk_from_x=0,int _walk_from_y=0){
		forceHeroPosition (_room_x,_room_y,_cell_x,_cell_y,_walk_from,_walk_from_x,_walk_from_y);
		
		Resources.UnloadUnusedAssets();
		
		force_level=0;
		boost_room=true;
		
		if(game!=null){
			keepObjectsRescued();
		}
		config=Assets.GetDifficultyString ();
		
		new_game_on_next_frame=true;
		
		show_year_passing=_show_year_passing;
		
	}
	
	/// <summary>
	/// In the tutorial, the hero is placed at room (0,0) cell (4,7) of the next game; elsewhere
	/// this is a normal town return.
	/// </summary>
	public static void visitMayorOnNextFrameIfNecessary(){
		if(game!=null && game.game_mode=="tutorial"){
			forceHeroPosition (0, 0, 4, 7, false);
			newGameOnNextFrame(0);
		}else{
			returnToTown();
		}
	}
	
	/// <summary>
	/// The list fields are assigned by reference, so the checkpoint shares the same list objects as
	/// the live career values until one side is replaced.
	/// </summary>
	public static void setShrineCheckpoint(bool easy=true){
		
		shrine_year=current_year;
		shrine_difficulty=current_difficulty;
		if(!easy){
			shrine_type=1;
		}else{
			shrine_type=0;
		}
		shrine_placed_custom_rooms=placed_custom_rooms;
		shrine_number_of_disasters=number_of_disasters;
		shrine_persist_next_year=persist_next_year;
	}
	
	/// <summary>
	/// Replaces the snapshot with new empty lists and, if a shrine_forest object is on stage in the
	/// current board, returns it to its idle animation. Only a manual reset is reported to
	/// scribing.
	/// </summary>
	public static void resetShrineCheckpoint(bool manual_reset){
		shrine_year=SHRINE_NOT_USED;
		shrine_difficulty=0;
		shrine_placed_custom_rooms=new List<List<string>>();
		shrine_number_of_disasters=0;
		shrine_persist_next_year=new List<JSONObject>();
		
		if(game!=null && game.board!=null){
			DORLERIO_GameObject _shrine=game.board.findObjectOfType("shrine_forest");
			if(_shrine!=null && _shrine.the_ani_sprite!=null && _shrine.the_ani_sprite.stage!=null){
				_shrine.setIdleAnimation();

			}
		}
		if(manual_reset){
			scribing.trackShrineReset();
		}
	}
	
	public static bool isShrineCheckpoint(){
		return (shrine_year!=SHRINE_NOT_USED);
	}
	
	public static bool isFirstYearAfterShrineResurrection(){
		return shrine_first_year_after_resurrecting;
	}
	
	public static bool wasShrineSetThisYear(){
		return (shrine_year==current_year);
	}
	
	/// <summary>
	/// Ends the current career and starts the next. After a win, the checkpoint is dropped and the
	/// win counted; a remaining checkpoint restores its snapshot, otherwise per-career values
	/// reset. current_career counts every career and deaths are current_career −
	/// current_full_career, so 5 careers with 2 wins gives 3. It then saves and plays the shrine
	/// travel scene, the title video after a win, or the title scene.
	/// </summary>
	public static void startNewCareer(bool _after_winning=true){
		//if we a placing a checkpoint, we should not reset between careers, obviously
		is_dead=false;
		if(_after_winning){
			resetShrineCheckpoint(false);
			current_full_career++;
			scribing.setWins(current_full_career);
			scribing.trackCareerWin();
		}
		scribing.trackCareerEnd();
		if(isShrineCheckpoint()){
			loadShrineCheckpoint();
		}else{
			resetPerCareerValues();
		}
		
		current_career++;
		scribing.setDeaths(current_career-current_full_career);
		
		boosts.startNewCareer(_after_winning,isShrineCheckpoint());
		trophies.startNewCareer(isShrineCheckpoint());

		npcs.startNewCareer(!isShrineCheckpoint());
		book_of_secrets.startNewCareer();
		
		if(!isShrineCheckpoint() || shrine_type==1){
			resources.startNewCareer();
		}
		
		
		// The game is null only while serializing, so the save holds no game field and loadGame
		// will not restore the finished run; the game is put back right after.
		Game _this_game=game;
		game=null;
		
		if(!isShrineCheckpoint()){
			scribing.setYear(0);
			
			//should only run this once, on the first career
			scribing.trackCareerStart();
		}
		
		Persistance.saveObject(serialize(), "save");
		
		game=_this_game;
		
		if(isShrineCheckpoint()){
			initShrineCheckpointAndPlayTravelScene(true);
		}else if(_after_winning){
			Scenes.playVideo("VIDEO_TITLE",Scenes.playNewTitleSceneRecordAll);
		}else{
			Scenes.playNewTitleSceneRecordAll();
		}
	}
	
	/// <summary>
	/// Grants the house key boost if the player lacks it, before playing the shrine travel scene.
	/// </summary>
	public static void initShrineCheckpointAndPlayTravelScene(bool _track_scribing){
		if(!boosts.hasBoost("boost_house_key")){
			boosts.addBoostToRoom("boost_house_key");
		}
		
		Scenes.playShrineTravelScene(false,true);
		
		
		
		if(_track_scribing){
			scribing.trackShrineRevive(shrine_year);
		}
	}
	
	/// <summary>
	/// force_level -1 together with boost_room makes newGame build the boost room on the next
	/// frame.
	/// </summary>
	public static void boostRoomOnNextFrame(bool _next_to_shrine=false){
		force_level=-1;
		boost_room=true;
		next_to_shrine=_next_to_shrine;
		new_game_on_next_frame=true;
	}
	
	/// <summary>
	/// Level 1 takes the player off the hard leaderboard, and level 2 from year 0 puts them back on
	/// it. boost_room is cleared, so a non-zero level builds a normal game rather than the boost
	/// room.
	/// </summary>
	public static void newGameOnNextFrame(int _force_level=0){
		
		if(_force_level == 1){
			hard_leaderboard=false;
		}
		if(_force_level==2 && current_year == 0){
			hard_leaderboard=true;
		}
		force_level=_force_level;
		boost_room=false;
		
		new_game_on_next_frame=true;
	}
	
	/// <summary>
	/// Clears the death and tutorial-completion flags so the next newGame takes the tutorial
	/// branch.
	/// </summary>
	public static void restartTutorial(){
		is_dead=false;
		start_tutorial_on_new_game=true;
		has_completed_tutorial=false;
		newGameOnNextFrame(0);
	}
	
	public static void askRestartTutorial(){
		Scenes.showElaborateDeathScene
			(Assets.translate("tutorial_game_over"),Assets.translate("tutorial_restart_yes"),game.hero,false,
			 delegate{restartTutorial();});
	}
	
	public static void askRestartGame(string _death_reason=null, DORLERIO_GameObject _hero=null){
		if(_death_reason==null){
			_death_reason=Assets.translate("game_over_text");
		}
		
		Scenes.showElaborateDeathScene
			(_death_reason,Assets.translate("game_over_permadeath_button"),_hero,true,
			 delegate{startNewCareer(false);});
	}
	
	/// <summary>
	/// Any reason passed in is replaced by the timed-mode text, and the button returns to town
	/// rather than ending the career.
	/// </summary>
	public static void askRestartTimedMode(string _death_reason=null, DORLERIO_GameObject _hero=null){
		_death_reason=Assets.translate("death_timed_mode");
		Scenes.showElaborateDeathScene
			(_death_reason,Assets.translate("game_over_permadeath_button"),_hero,false,
			 delegate{returnToTown (false);});
	}
	
	/// <summary>
	/// Restores the snapshot into the live fields by reference and marks the first year after
	/// resurrection; the cat counts as already introduced.
	/// </summary>
	public static void loadShrineCheckpoint(){
		shrine_first_year_after_resurrecting=true;
		current_year=shrine_year;
		current_difficulty=shrine_difficulty;
		placed_custom_rooms=shrine_placed_custom_rooms;
		number_of_disasters=shrine_number_of_disasters;
		persist_next_year=shrine_persist_next_year;
		cat_was_introduced=true;
	}



	/// <summary>
	/// For each object type in the config, every key k that has a k_timed partner gets its value
	/// saved under k_temp and replaced by the k_timed value. unloadTimedMode reverses this through
	/// the _temp copies.
	/// </summary>
	public static void loadTimedMode(){
		JSONObject _config=Assets.getConfig ("object_types");
		foreach(JSONObject _ot in _config.list){
			
			List<string> _skeys=new List<string>(_ot.keys);
			for(int _i=0;_i<_skeys.Count;_i++){
				if(_ot.HasField(_skeys[_i]+"_timed")){
					_ot.SetField(_skeys[_i]+"_temp",_ot.GetField(_skeys[_i]));
					_ot.SetField(_skeys[_i],_ot.GetField(_skeys[_i]+"_timed"));
				}
			}
			
		}
	}
	
	
	/// <summary>
	/// Adds every boost and trophy named in the order configs that the player does not yet have.
	/// </summary>
	public static void getAllBoosts (){
		List<JSONObject> boosts_order = Assets.getConfig("boosts_order").list;
		foreach (JSONObject _boost_type in boosts_order) {
			if (!boosts.hasBoost(_boost_type.str)) {
				boosts.addBoostToRoom(_boost_type.str);
			}
		}
		
		
		List<JSONObject> trophies_order = Assets.getConfig("trophies_order").list;
		foreach (JSONObject _trophy in trophies_order) {
			if (!trophies.hasTrophy(_trophy.str)) {
				trophies.addTrophyToRoom(_trophy.str);
			}
		}
	}
	
	/// <summary>
	/// Toggles the flag, so a second use closes the doors again, then refreshes door state on the
	/// board.
	/// </summary>
	public static void forceOpenDoors(){
		if(game!=null){
			game.force_all_doors_open=!game.force_all_doors_open;
			game.game_controls.board.updateDoors();
		}
	}
	
	#region cheat menu
	
	public static void addNPCMenu(){
		List<DialogOption> options=new List<DialogOption>();

		options.Add(new DialogOption("NPCs accept unlimited gifts",delegate{
			
			NPC.noMaxGiftsPerMission=true;
			main_instance.closeCheatMenu();
		}));

		options.Add(new DialogOption("force wedding on next gift",delegate{

			NPC.forceWedding=true;
			main_instance.closeCheatMenu();
		}));

		// Starts at index 2 and steps by 3, so entries 2, 5, 8 and so on are offered; _effect is
		// declared inside the loop, so each closure gets its own entry.
		for(int ii=2;ii<Assets.getConfig ("effect_pool").Count;ii+=3){
			JSONObject _effect=Assets.getConfig("effect_pool")[ii];
			options.Add(new DialogOption("Force effect: "+_effect["effect"].str,delegate{
				force_effect=_effect;
				main_instance.closeCheatMenu();
			}));
		}
		game.the_ui.showHelpBox("Cheat",-1,-1,options,-9999,null,delegate{},true);
	}

	public static void addObjectMenu(){
		// Object types the cheat menu never offers.
		List<string> black_list= new List<string>{"hero","boost_room_table_4", "boost_room_table_3","boost_room_table_autoselect","home_stairs_down","home_stairs_up","trophy_table_4",
			"town_dock","fence_horizontal_top","fence_horizontal_bottom","fence_vertical_left","fence_vertical_right","berrybarrow","house_2","npc_girl_flower","npc_girl_nature","npc_girl_archer","npc_boy_yodel","npc_boy_hunter","npc_boy_prodigy","lender","woodcutter","mayor","doctor","fisherman","petitioner_1","petitioner_2","petitioner_timed","door_deepforest","town_fountain","wall","door", "boost_yoyo", "boost_fork", "boost_ring", "boost_hat", "boost_goblet", "boost_eggboiler", "boost_socks", "boost_rope", "boost_ruler", "boost_crown", "boost_trousers", "boost_belt", "boost_journeyman_ranger", "boost_master_ranger", "boost_fedora", "boost_handcuffs", "boost_glasses", "boost_coffeemug", "boost_coffeemughuge",  "boost_house_key", "boost_watch_silver", "boost_watch_gold", "boost_unlock_easy", "boost_unlock_hard"
		
		};
		CheatDelegate _click_callback=delegate(string _s){
			game.addTestObject(_s);
			main_instance.closeCheatMenu();
		};
		addSubCheatMenu(0,"object_types",black_list,_click_callback);
	}

	public static void addRoomMenu(){
		CheatDelegate _click_callback=delegate(string _s){
			teleport_teach_state=3;
			loadCustomRoom(_s);
			main_instance.closeCheatMenu();
		};
		addSubCheatMenu(0,"custom_rooms",new List<string>(),_click_callback);
	}
	/// <summary>
	/// Paged list of config keys not in _black_list, sorted, with CAREER_YEAR_END (15) per page;
	/// changing page calls this method again with a new start index.
	/// </summary>
	public static void addSubCheatMenu(int _start_at,string _list_class,List<string> _black_list,CheatDelegate _click_callback){
		current_sub_cheat_menu_page=_start_at;
		
		List<string> ok_objects=new List<string>();
		
		
		JSONObject _object_types=Assets.getConfig(_list_class);
		foreach(string _otype in _object_types.keys){
			if(_black_list.IndexOf(_otype)==-1){
				ok_objects.Add(_otype);
			}
		}

		ok_objects.Sort();
		
		List<DialogOption> options=new List<DialogOption>();
		int _num_options=0;
		int _found_count=0;
		int _options_per_page=Main.CAREER_YEAR_END;
		
		if(_start_at>0){
			options.Add(new DialogOption("<- PREVIOUS PAGE",delegate{
				addSubCheatMenu(_start_at-_options_per_page,_list_class,_black_list,_click_callback);
			}));
		}
		
		foreach(string _otype in ok_objects){
			if(_found_count<_start_at){
				_found_count++;
			}else{
				// Reaching a 16th item adds NEXT PAGE with start _start_at + 16 − 1, so from 0 the
				// next page begins at item 15, and PREVIOUS PAGE goes back by 15. _num_options is
				// captured, but the loop breaks right after, so it stays 16.
				if(++_num_options>_options_per_page){
					options.Add(new DialogOption("NEXT PAGE ->",delegate{
						addSubCheatMenu(_start_at+_num_options-1,_list_class,_black_list,_click_callback);
					}));
					break;
				}else{
					
					// Per-iteration copy for the closure.
					string _saved_type=_otype;
					options.Add(new DialogOption(_otype,delegate{
						_click_callback(_saved_type);
					}));
				}
			}
		}
		
		
		game.the_ui.showHelpBox("Add Object",-1,-1,options,-9999,null,delegate{},true);
	}

	/// <summary>
	/// Sets year and difficulty one below the target and requests a mayor talk, so
	/// returnToTown(true) reacts as if that year had just ended; _year 6 gives current_year 5 and
	/// the mayor position at cell (4,7).
	/// </summary>
	public void jumpToYear(int _year){
		current_year=_year-1;
		current_difficulty=_year-1;
		talk_to_mayor=true;
		returnToTown(true);
	}
	public void jumpToYearMenu(){
		List<DialogOption> options=new List<DialogOption>();
		for(int ii=2;ii<=Main.CAREER_YEAR_END;ii++){

			// Copy of the loop counter; a for-loop variable is shared by all iterations, so each
			// closure must capture this copy instead.
			int _the_year = ii;
			options.Add(new DialogOption("Year " + ii.ToString() ,delegate{
				jumpToYear(_the_year);
			}));
		}
		game.the_ui.showHelpBox("Add Object",-1,-1,options,-9999,null,delegate{},true);
	}
	
	public static void forceShowLog(){
	}
	
	/// <summary>
	/// Each entry acts on the current game or on static flags, and entries that open a sub-menu
	/// replace this help box with their own.
	/// </summary>
	public void createCheatMenu(){
		
		List<DialogOption> options=new List<DialogOption>();
		options.Add(new DialogOption("Die Now",delegate{game.hero.dieNow("cheat");}));
		options.Add(new DialogOption("Clear persistance data",delegate{PlayerPrefs.DeleteAll();}));
		options.Add(new DialogOption("Overlay: "+(!has_overlay).ToString(),delegate{switchOverlay();}));
		options.Add(new DialogOption("Hurt Animation: "+(!no_hurt_animations).ToString(),delegate{no_hurt_animations=!no_hurt_animations;closeOptionsMenu();}));
		options.Add(new DialogOption("Wind Animations: "+(!no_weather_animations).ToString(),delegate{no_weather_animations=!no_weather_animations;closeOptionsMenu();}));
		options.Add(new DialogOption("Get all boosts",delegate{getAllBoosts();}));
		options.Add(new DialogOption("Force doors open",delegate{forceOpenDoors();}));
		options.Add(new DialogOption("Force level done",delegate{force_reached_goal=true;}));
		options.Add(new DialogOption("Force death scene",delegate{current_year=14;Scenes.playDeathScene(false);}));
		options.Add(new DialogOption("Force title scene",delegate{Scenes.playNewTitleScene(false);}));
		options.Add(new DialogOption("Save 10 kids",delegate{game.objects_rescued+=10;game.the_ui.update();}));
		options.Add(new DialogOption("get 50 resources of each",delegate{resources.addLotsOfResources();game.the_ui.setInventoryText();}));
		options.Add(new DialogOption("Get 1000 energy",delegate{game.hero.cheatEnergy(1000);}));
		options.Add(new DialogOption("Skip tutorial / Back to town",delegate{if(game != null){has_completed_tutorial = true;tutorialCompleted();}}));
		options.Add(new DialogOption("NPC cheats >>",delegate{if(game != null){addNPCMenu();}}));
		options.Add(new DialogOption("Add object to current board >>",delegate{if(game != null){addObjectMenu();}}));
		options.Add(new DialogOption("Load custom room >>",delegate{addRoomMenu();}, 0,0,"",true));
		options.Add(new DialogOption("Jump to year",delegate{jumpToYearMenu();}));
		options.Add(new DialogOption("Add ingredients for a recipe",delegate{main_instance.cheatIngredients();}));
		options.Add(new DialogOption("Complete training years",delegate{training_complete=true;}));
		options.Add(new DialogOption("Fill book of secrets",delegate{book_of_secrets.fillBook();}));
		options.Add(new DialogOption("Reset Achievements",delegate{AchievementWrapper.inst.resetAll();}));
		options.Add(new DialogOption("Close",delegate{main_instance.closeCheatMenu();}));
		game.the_ui.showHelpBox("Cheat",-1,-1,options,-9999,null,delegate{closeCheatMenu();},true);
	}
	
	private void closeCheatMenu(){
		isMenu = false;
		game.the_ui.hideHelpBox(null,true);
	}
	
	/// <summary>
	/// Adds three rock test objects to the current board.
	/// </summary>
	private void cheatIngredients(){
		game.addTestObject("rock");
		game.addTestObject("rock");
		game.addTestObject("rock");
	}
	#endregion
	/// <summary>
	/// Saving goes through save(), which writes only if Game.random_change_room has changed since
	/// the last save.
	/// </summary>
	public void changeLanguage(string _lang){
		Assets.setCurrentLang (_lang);
		save();
	}
	
	/// <summary>
	/// Each language name is written in its own language and paired with a font that can render it;
	/// choosing one saves the code and closes the menu, which refreshes the year text.
	/// </summary>
	public void showLanguageMenu(){
		
		Sounds.play("Menu_open_options");
		
		List<DialogOption> options = new List<DialogOption>();
		
		options.Add(new DialogOption("English",delegate{
			changeLanguage("en");closeLanguageMenu();
		},0,0,"VagRoundedLight"));
		options.Add(new DialogOption("Italiano",delegate{
			changeLanguage("it");closeLanguageMenu();
		},0,0,"VagRoundedLight"));
		options.Add(new DialogOption("Français",delegate{
			changeLanguage("fr");closeLanguageMenu();
		},0,0,"VagRoundedLight"));
		options.Add(new DialogOption("Deutsch",delegate{
			changeLanguage("de");closeLanguageMenu();
		},0,0,"VagRoundedLight"));
		options.Add(new DialogOption("Español",delegate{
			changeLanguage("es");closeLanguageMenu();
		},0,0,"VagRoundedLight"));
		options.Add(new DialogOption("日本語",delegate{
			changeLanguage("ja");closeLanguageMenu();
		},0,0,"mplus-2p-medium"));

		game.the_ui.showHelpBox("",-1,-1,options,-9999,null,delegate{closeLanguageMenu();},true);
	}

	
	public void closeLanguageMenu(){
		game.the_ui.updateYearText ();

		Sounds.play("Menu_open_options");
		game.the_ui.hideHelpBox(null,true);
	}
	
	public void deleteCheckpointMenu(){
		
		Sounds.play("Menu_open_options");
		
		List<DialogOption> options = new List<DialogOption>();
		options.Add(new DialogOption(Assets.translate("shrine_home_menu_cancel"),
		                             delegate{closeDeleteCheckpointMenu();}));
		
		options.Add(new DialogOption(Assets.translate("shrine_home_menu_delete_checkpoint"),
		                             delegate{resetShrineCheckpoint(true);closeDeleteCheckpointMenu();}));

		game.the_ui.showHelpBox(Assets.translate("confirm_delete_checkpoint"),-1,-1,options,-9999,null,delegate{closeDeleteCheckpointMenu();},true);
	}
	
	public void closeDeleteCheckpointMenu(){
		Sounds.play("Menu_open_options");
		game.the_ui.hideHelpBox(null,true);
	}
	
	/// <summary>
	/// Randomizes Game.random_change_room so save() sees a change and writes before the app quits.
	/// </summary>
	public void closeTheApp(){
		Game.random_change_room=UnityEngine.Random.value;
		getMain().save();
		Application.Quit();
	}
	
	
	
	#region quit menu
	private void applicationExit(){
		
		
	}
	public void closeGame(string _title = "Close game menu", bool _ignore_esc_key=true){
	}
	
	public void createBaseMenu(List<JSONObject> _options,string _menuName){
	}
	#endregion

	/// <summary>
	/// Has an effect only while a scripted event is waiting for a skip request.
	/// </summary>
	private static void skipScriptedEvent(){
		if(waiting_for_scripted_event_skip_request){
			ready_to_skip_scripted_event=true;
		}
	}
	/// <summary>
	/// Returns true once per skip request and clears the request.
	/// </summary>
	public static bool consumeScriptedEventSkipRequest(){
		if(ready_to_skip_scripted_event){
			ready_to_skip_scripted_event=false;
			return true;
		}
		return false;
	}







	#region loading functions
	/// <summary>
	/// When there is no stored boost room data, builds an empty world of the Boosts size constants,
	/// lays it out as a boost room and stores its snapshot.
	/// </summary>
	public static void initBoostRoom(){
		Game _game=game;
		
		// JSONObject's bool conversion makes this true when the data is null.
		if(!boost_room_data){
			log("clear boost room "+Funcs.getCallStack(5,"\n"));
			World _world=new World(_game,Boosts.BOOST_WORLD_WIDTH,Boosts.BOOST_WORLD_HEIGHT);
			_world.boostRoom(delegate{});
			updateBoostRoomData(_world);
		}
	}
	
	public static bool useWideScreenBorders(){
		return false;
	}
	
	public static int wideScreenExtraColumns(){
		return (int)(1 + (getStageWidth()-getScreenWidth()) / (130*getScaleX()));
	}
	#endregion
	/// <summary>
	/// True when the player lacks the hard-unlock boost and current_year has reached one below the
	/// config's unlock_hard_mode_after_year; with that value at 5, this holds from year 4.
	/// </summary>
	public static bool shouldUnlockHardMode(){
		return !boosts.hasBoost("boost_unlock_hard") && current_year>=Funcs.JSONToInt(Assets.getConfig ("unlock_hard_mode_after_year"))-1;
	}
	
	/// <summary>
	/// Uses level 1, so the custom room opens as an easy game that also sets a shrine checkpoint.
	/// </summary>
	public static void loadCustomRoom(string _room_name){
		force_custom_room=_room_name;
		newGameOnNextFrame (1);
	}
	
	public static bool willGetKeyFromMayor(){
		return (current_year==1  && talk_to_mayor);
	}
	
	public static void returnToTownAfterVideo(){
		returnToTown(true);
	}
	
	public static void fadeAndPlayDeathScene(){
		
		fadeToNull (0.075f);
		Scenes.playDeathScene (false);
	}
	/// <summary>
	/// Frees unused assets and clears the animation matrix cache.
	/// </summary>
	public void OnReceivedMemoryWarning() {
		Resources.UnloadUnusedAssets();
		ScaleformAnimationCommon.ClearMatrixDataCache(true);
	}
	private void OnApplicationQuit() {
		save();
	}
	/// <summary>
	/// Saving on pause covers platforms where the app may be closed without OnApplicationQuit
	/// running.
	/// </summary>
	void OnApplicationPause(bool pauseStatus) {
		if(pauseStatus){
			save();
		}
	}

	#region drop hint
	/// <summary>
	/// Starts a hint at most every 120 seconds: the first time, or once Time.time passes the last
	/// showing plus 120.
	/// </summary>
	public void startDropHint(){
		if(time_drop_hint_shown==0 || Time.time>time_drop_hint_shown+120){
			StartCoroutine(doDropHint());
		}
	}
	
	/// <summary>
	/// After 2 seconds, shows the hint only outside the tutorial and only if can_show_drop_hint is
	/// still set, then clears that flag and records the time.
	/// </summary>
	IEnumerator doDropHint(){
		yield return new WaitForSeconds (2);
		if(game.game_mode!="tutorial" && can_show_drop_hint){
			game.the_ui.hint(Assets.translate("drop_hint"),game.hero);
			time_drop_hint_shown=Time.time;
			can_show_drop_hint=false;
		}
	}
	#endregion

	#region overlay

	/// <summary>
	/// Flips the flag and shows or hides the current overlay object to match.
	/// </summary>
	public static void switchOverlay(){
		has_overlay=!has_overlay;
		if(current_overlay!=null && current_overlay.gameObject!=null){
			current_overlay.gameObject.SetActive(has_overlay);
		}
	}
		
	public static void loadMatrix(string path){
		main_instance.StartCoroutine (loadMatrixCoroutine(path));
	}

	/// <summary>
	/// Downloads the file at path, copies its bytes into a memory stream rewound to position 0 so
	/// reading starts at the first byte, and hands a BinaryReader over it to
	/// ScaleformAnimationCommon before calling endLoad. The reader and its stream stay open and are
	/// kept by ScaleformAnimationCommon afterwards.
	/// </summary>
	public static System.Collections.IEnumerator loadMatrixCoroutine(string path){		
		WWW data = new WWW (path);		
		yield return data;
		MemoryStream stream = new MemoryStream ();
		stream.Write (data.bytes, 0, data.bytes.Length);
		stream.Position = 0;
		ScaleformAnimationCommon.matrix_data = new BinaryReader (stream);
		ScaleformAnimationCommon.endLoad ();
	}
	#endregion

	/// <summary>
	/// Callback types: LoadingDelegate for the parameterless restart path in loadGame, and
	/// CheatDelegate for a cheat sub-menu pick, given the chosen key.
	/// </summary>
	public delegate void LoadingDelegate();

	public delegate void CheatDelegate(string _s);
}
