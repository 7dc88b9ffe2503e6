/*
 * Collects gameplay telemetry, achievement progress and leaderboard bests, and forwards them to a
 * Phantasm analytics instance and to static achievement and leaderboard wrappers. Gameplay code
 * calls the public track and set methods. Short-lived context values live in contexts, counters
 * that must survive restarts live in saved_vars, and getInt and getString read both by name. init
 * must run after Main's Phantasm exists, and after deSerialize when a save is loaded, so the
 * stored user id and install time are reused. Phantasm events go out only through maybePhantasm,
 * and the send callback registered in init adds shared career, mode, energy and run fields.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

/// <summary>
/// init and trackGeneratedWorld call other methods through Main.scribing rather than this, so they
/// assume this instance is the one Main holds.
/// </summary>
public class Scribing {

  /// <summary>
  /// Analytics sink assigned in init; until then maybePhantasm and maybeSetPhantasmProperty drop
  /// what they are given.
  /// </summary>
  private Phantasm phantasm;

  /// <summary>
  /// getInt and getString check this before saved_vars, so a context key hides a saved field of the
  /// same name. It is not written by serialize, so init rebuilds it from Main.
  /// </summary>
  private Dictionary<string, int> contexts; // Variables in volatile memory.
  /// <summary>
  /// Its public fields are looked up by name through reflection in getInt and getString, and
  /// through GetValue and SetValue in increment. Renaming a field makes the string lookups fall
  /// back to NONE_FOUND or fail.
  /// </summary>
  DORLERIO_SavedVars saved_vars = new DORLERIO_SavedVars(); // Variables stored to disk.

  /// <summary>
  /// Counts per item type from trackWalkOver. resetCareerVars replaces it with an empty map, and
  /// noMeatEaten and noSpiritsWalkedOver read it.
  /// </summary>
  private  Dictionary<string, int> walk_over_counts_this_career;
  /// <summary>
  /// completeAchievement checks whether a key is present, not the bool value stored under it.
  /// </summary>
  private  Dictionary<string, bool> completed_achievements;
  /// <summary>
  /// Highest value seen per leaderboard key; updateLeaderboard replaces an entry only with a
  /// strictly larger value.
  /// </summary>
  private  Dictionary<string, int> maximizing_leaderboards;
  /// <summary>
  /// Lifetime bump count per type; trackBump sends first_bumps only while a type's count is missing
  /// or not positive.
  /// </summary>
  private  Dictionary<string, int> bump_counts_ever;
  private List<string> logged_text = new List<string>(); // For logging to disk.
  /// <summary>
  /// Seeded randomly in the constructor and written as the first column of the test-world CSV rows
  /// built by trackGeneratedWorld.
  /// </summary>
  private int generated_worlds_tracked; // An ID of the worlds recorded.

  /// <summary>
  /// Sentinel returned by getInt when a name is in neither store. getPretty turns it into
  /// PRETTY_NONE_FOUND and leaveRoomParameters turns it into 0.
  /// </summary>
  private static int NONE_FOUND               = -9999;
  private static string PRETTY_NONE_FOUND     = "??";
  /// <summary>
  /// init overwrites SHOW_BANS and SHOW_SECRETS from config. SHOW_TELEPORTS is never assigned here,
  /// so it stays false unless something outside sets it.
  /// </summary>
  public static bool SHOW_BANS                = false;
  public static bool SHOW_SECRETS             = false;
  public static bool SHOW_TELEPORTS           = false;
  /// <summary>
  /// Static, so every Scribing instance shares these wrappers; they are called only when
  /// Social.localUser is authenticated.
  /// </summary>
  private static AchievementWrapper achievementWrapper = new AchievementWrapper();
  private static LeaderboardWrapper leaderboardWrapper = new LeaderboardWrapper();
  /// <summary>
  /// CSV rows, one per tracked door, added by trackGeneratedWorld when test-world generation is on
  /// and emitted by writeDoors.
  /// </summary>
  private List<string> all_door_strings = new List<string>();

  private string user_id;
  private Dictionary<string, int> achievement_ids;
  /// <summary>
  /// updateLeaderboard indexes this map directly, so every leaderboard key it receives must be
  /// registered in the constructor.
  /// </summary>
  private Dictionary<string, string> android_leaderboard_keys = new Dictionary<string, string>();
  /// <summary>
  /// completeAchievement reports only keys found here; other achievement keys are recorded locally
  /// and go no further.
  /// </summary>
  private Dictionary<string, string> android_achievement_keys = new Dictionary<string, string>();

  /// <summary>
  /// updateLeaderboard sets this to the beaten key when the leaderboards module is on, and
  /// trackCareerEnd sets it back to null.
  /// </summary>
  public string new_leaderboard_score; // Used by gameplay code to highlight new records.

  /// <summary>
  /// Only allocates empty stores and fills the platform key maps; no event or property goes out
  /// until init assigns phantasm.
  /// </summary>
  public Scribing() {
    contexts = new Dictionary<string, int>();
    completed_achievements = new Dictionary<string, bool>();
    maximizing_leaderboards = new Dictionary<string, int>();
    walk_over_counts_this_career = new Dictionary<string, int>();
    bump_counts_ever = new Dictionary<string, int>();

    // Backfilled map of achievement keys.
    android_achievement_keys["beat_career"]              = "ACHIEVEMENT_ID_BEAT_CAREER";
    android_achievement_keys["beat_3_careers"]            = "ACHIEVEMENT_ID_BEAT_3_CAREERS";
    android_achievement_keys["beat_career_no_teleport"]   = "ACHIEVEMENT_ID_BEAT_CAREER_NO_TELEPORT";
    android_achievement_keys["beat_career_no_spirits"]    = "ACHIEVEMENT_ID_BEAT_CAREER_NO_SPIRITS";
    android_achievement_keys["beat_career_no_meat"]       = "ACHIEVEMENT_ID_BEAT_CAREER_NO_MEAT";
    android_achievement_keys["find_100_secrets"]          = "ACHIEVEMENT_ID_FIND_100_SECRETS";
    android_achievement_keys["find_all_secrets"]          = "ACHIEVEMENT_ID_FIND_ALL_SECRETS";
    android_achievement_keys["finish_year"]               = "ACHIEVEMENT_ID_FINISH_YEAR";
    android_achievement_keys["get_married"]               = "ACHIEVEMENT_ID_GET_MARRIED";
    android_achievement_keys["find_50_secrets"]           = "ACHIEVEMENT_ID_FIND_50_SECRETS";
    android_achievement_keys["rescue_30_kids"]            = "ACHIEVEMENT_ID_RESCUE_30_KIDS";
    android_achievement_keys["savior"]                    = "ACHIEVEMENT_ID_SAVIOR";
    android_achievement_keys["cure_npc"]                  = "ACHIEVEMENT_ID_CURE_NPC";
    android_achievement_keys["grab_goat_poop"]            = "ACHIEVEMENT_ID_GRAB_GOAT_POOP";
    android_achievement_keys["banner"]                    = "ACHIEVEMENT_ID_BANNER";
    android_achievement_keys["earn_silver_watch"]         = "ACHIEVEMENT_ID_EARN_SILVER_WATCH";
    android_achievement_keys["earn_gold_watch"]           = "ACHIEVEMENT_ID_EARN_GOLD_WATCH";
    android_achievement_keys["craft_angry_ghost"]         = "ACHIEVEMENT_ID_CRAFT_ANGRY_GHOST";
    android_achievement_keys["chop_wood"]                 = "ACHIEVEMENT_ID_CHOP_WOOD";
    android_achievement_keys["craft_fire"]                = "ACHIEVEMENT_ID_CRAFT_FIRE";
    android_achievement_keys["eat_raccoon_stew"]          = "ACHIEVEMENT_ID_EAT_RACCOON_STEW";
    android_achievement_keys["indomitable"]               = "ACHIEVEMENT_ID_INDOMITABLE";


    android_leaderboard_keys["children_rescued_in_career"]         = "LEADERBOARD_ID_CHILDREN_RESCUED_IN_CAREER";
    android_leaderboard_keys["remaining_energy_year_5"]            = "LEADERBOARD_ID_REMAINING_ENERGY_YEAR_5";
    android_leaderboard_keys["remaining_energy_year_10"]           = "LEADERBOARD_ID_REMAINING_ENERGY_YEAR_10";
    android_leaderboard_keys["remaining_energy_year_15"]           = "LEADERBOARD_ID_REMAINING_ENERGY_YEAR_15";
    android_leaderboard_keys["timed_mode"]                         = "LEADERBOARD_ID_TIMED_MODE";

    // Hard leaderboards.
    android_leaderboard_keys["children_rescued_in_career_hard"]   = "LEADERBOARD_ID_CHILDREN_RESCUED_IN_CAREER_HARD";
    android_leaderboard_keys["remaining_energy_year_5_hard"]      = "LEADERBOARD_ID_REMAINING_ENERGY_YEAR_5_HARD";
    android_leaderboard_keys["remaining_energy_year_10_hard"]     = "LEADERBOARD_ID_REMAINING_ENERGY_YEAR_10_HARD";
    android_leaderboard_keys["remaining_energy_year_15_hard"]     = "LEADERBOARD_ID_REMAINING_ENERGY_YEAR_15_HARD";

    // Random.value lies in [0,1], so the base is a multiple of 100 no larger than 1,000,000,000,
    // which fits in an int. For example, 0.25 gives 2,500,000 * 100 = 250,000,000.
    generated_worlds_tracked = (int)(UnityEngine.Random.value * 10000000) * 100;
    // init treats a null or empty id as a new user and asks Phantasm to create one; a deSerialize
    // call before init can fill it instead.
    user_id = null;
  }

  #region Firehose

  /// <summary>
  /// Sends one book_of_secrets_views event; the field names are what the analytics side receives,
  /// so renaming them changes the reported data.
  /// </summary>
  public void trackBookOfSecretsView(bool _is_item_page, string _item_name, int _page_num,
      int _num_secrets, bool _is_book_tutorial
  ) {
    JSONObject evt = new JSONObject();
    evt.AddField("is_item_page", _is_item_page);

    evt.AddField("item_name", _item_name);
    evt.AddField("page_num", _page_num);
    evt.AddField("num_secrets", _num_secrets);
    evt.AddField("is_book_tutorial", _is_book_tutorial);
    maybePhantasm("book_of_secrets_views", evt);
  }

  /// <summary>
  /// Uses Phantasm's conversion to bool, so before init assigns phantasm every event is dropped
  /// rather than queued.
  /// </summary>
  void maybePhantasm(string _name, JSONObject _params) {
    if (phantasm) phantasm.track(_name, _params);
  }

  // Track misc events which don't fit into other types.
  public void trackMiscEvent(string _event_type, string _string_field = null) {
    // All misc_events share this shape and are told apart by event_type. string_field may be null
    // when the caller has no detail.
    JSONObject evt = new JSONObject();
    evt.AddField("event_type", _event_type);
    evt.AddField("string_field", _string_field);
    maybePhantasm("misc_events", evt);
  }

  #endregion

  #region Contexts
  // Context values are used for storing data that may not immediately be shown.
  // For example, they are used to build player achievement/leaderboard values.

  public void setYear(int _year) {
    // Main counts years from 0 and contexts from 1, so current_year 0 is stored as year 1. The
    // same value is also pushed as a Phantasm user property.
    contexts["year"] = _year + 1;
    maybeSetPhantasmProperty("year", contexts["year"]);
  }

  void maybeSetPhantasmProperty(string _name, int _val) {
    // Properties are sent as strings. Like maybePhantasm, this drops the value while phantasm is
    // unset.
    if (phantasm) phantasm.setProperty(_name, _val.ToString());
  }

  public void setDifficulty(int _difficulty) {
    // Stored one higher than given, like year, so difficulty index 0 is reported as 1.
    contexts["difficulty"] = _difficulty + 1;
  }

  public void trackYearStart() {
    // Per-year counters are cleared before the start line is formatted, so the year's secrets and
    // rescues begin at zero.
    resetYearVars();
    write("Start Year {0}.", getPretty("year"));
  }

  private void resetYearVars() {
    saved_vars.unseeded_secrets_this_year = 0;
    saved_vars.rescues_this_year = 0;
    saved_vars.rescues_by_parent_this_year = 0;
    // Clearing run_id ends the current run; trackForestEnter or trackTutorialStart creates the
    // next one.
    saved_vars.run_id = null;
  }

  #endregion

  // ------
  // private
  // ------

  void write(string base_str, params string[] vals) {
  }

  /// <summary>
  /// Looks in contexts first, then in a public field of saved_vars found by reflection. That field
  /// must hold an int or the cast throws. A name found in neither, such as "no_such", yields
  /// NONE_FOUND (-9999).
  /// </summary>
  int getInt(string _name) {
    if (contexts.ContainsKey(_name)) return contexts[_name];
    if (saved_vars.GetType().GetField(_name) != null) {
      return (int)saved_vars.GetType().GetField(_name).GetValue(saved_vars);
    }
    return NONE_FOUND;
  }

  /// <summary>
  /// Same lookup order as getInt, but a saved field must be a string such as run_id. Context ints
  /// are converted with ToString, and unknown names give PRETTY_NONE_FOUND.
  /// </summary>
  string getString(string _name) {
    if (contexts.ContainsKey(_name)) return contexts[_name].ToString();
    if (saved_vars.GetType().GetField(_name) != null) {
      return (string)saved_vars.GetType().GetField(_name).GetValue(saved_vars);
    }
    return PRETTY_NONE_FOUND;
  }

  /// <summary>
  /// Display form of getInt: year 3 gives "3", and an unknown name gives "??".
  /// </summary>
  string getPretty(string _name) {
    int x = getInt(_name);
    if (x == NONE_FOUND) return PRETTY_NONE_FOUND;
    return "" + x;
  }

  #region Trackable events

  /// <summary>
  /// Order matters here. phantasm must be set before the context setters run, so their properties
  /// reach it. user_id comes from an earlier deSerialize when there is one.
  /// </summary>
  public void init() {
    // Be really careful adding stuff to this function! Any exceptions generated here
    // will bubble up into game crashes with no information if we're not careful!
    // The pattern to follow is:
    //   * create a function accepting all required parameters
    //   * use a try/catch inside that function to catch and nicely report problems
    //   * call the function plainly from here with no try/catch
    //
    phantasm = Main.getPhantasm();
    // Stops early when Main has no Phantasm, since the lines below call phantasm directly without
    // checking it.
    Funcs.assert(phantasm, "Phantasm must be loaded before Scribing.");
    if (String.IsNullOrEmpty(user_id)) {
      // A new id is created only when none is stored, so a deserialized id keeps the same user
      // across sessions.
      user_id = phantasm.createUserId();
    }
    phantasm.identify(user_id);
    // After this, events that Phantasm sends go through phantasmSendCallback, which adds the
    // shared fields.
    phantasm.sendCallback = phantasmSendCallback;
    phantasm.flushInterval = Convert.ToInt32(Assets.getConfig("phantasm_flush_rate").i);

    // Overwritten on every init, so the config values replace any earlier assignment to these
    // static flags.
    SHOW_BANS      = Assets.getConfig("show_bans_in_analytics");
    SHOW_SECRETS   = Assets.getConfig("show_secrets_in_analytics");

    // Context variables.
    setYear(Main.current_year);
    setDifficulty(Main.current_difficulty);
    setNumDisasters(Main.number_of_disasters);
    // The rescue target and world size are taken only from normal or tutorial games that already
    // have a world; in other modes contexts keeps its earlier values for these keys.
    if (Main.game != null) {
      if (Main.game.game_mode == "normal" || Main.game.game_mode == "tutorial") {
        if (Main.game.world != null) {
          setObjectsToRescue(Main.game.world.objects_to_rescue);
          setWorldSize(Main.game.world.world_width, Main.game.world.world_height);
        }
      }
    }
    // Room position needs only a game with a world, whatever the mode.
    if (Main.game != null && Main.game.world != null) {
      setRoom(Main.game.room_x, Main.game.room_y);
    }
    // current_full_career is treated as wins and the rest of current_career as deaths: 7 careers
    // with 4 full ones give 4 wins and 3 deaths.
    setDeaths(Main.current_career - Main.current_full_career);
    setWins(Main.current_full_career);

    // Send the version as a Phantasm property for future events.
    maybeSetPhantasmProperty("version", Convert.ToInt32(Assets.getConfig("steam_build_version").i));

    // Install time and app version tracking.
    if (saved_vars.install_time == 0) {
      // install_time 0 means saved_vars has no install recorded, so this is treated as the first
      // run. Otherwise the stored install details are re-sent as properties.
      initInstall();
    } else {
      
      maybeSetPhantasmProperty("install_time", saved_vars.install_time);
      maybeSetPhantasmProperty("install_app_version", saved_vars.install_app_version);
    }
    // A zero stored version is set to the current build before the comparison below, so that start
    // never reports an upgrade.
    if (saved_vars.current_app_version == 0) {
      saved_vars.current_app_version = Convert.ToInt32(Assets.getConfig("steam_build_version").i);
    }
    // A stored version that differs from the build is reported once as app_upgrades and then
    // overwritten, so the next start compares against the new build.
    if (saved_vars.current_app_version != Convert.ToInt32(Assets.getConfig("steam_build_version").i)) {
      trackAppUpgrade(saved_vars.current_app_version, Convert.ToInt32(Assets.getConfig("steam_build_version").i));
      saved_vars.current_app_version = Convert.ToInt32(Assets.getConfig("steam_build_version").i);
    }

    // When was the app started?
    Main.scribing.trackAppStart();
  }

  /// <summary>
  /// Runs on each event Phantasm sends and overwrites these fields, so same-named values set by the
  /// track methods are replaced. cur_energy is the exception: it is filled only when the event
  /// lacks it.
  /// </summary>
  public void phantasmSendCallback(ref JSONObject evt) {
    // Values that cannot be known at compile time go here.
    evt.SetField("career_start_year", getInt("started_career_from_year"));
    evt.SetField("fresh_careers", getInt("fresh_careers"));
    evt.SetField("shrine_careers", getInt("shrine_careers"));
    // Normal-mode games report the running count from the current game; every other case uses
    // Main's count.
    evt.SetField("objects_rescued", Main.game != null && 
        Main.game.game_mode == "normal" ? Main.game.objects_rescued : Main.objects_rescued);
    
    evt.SetField("mode",                (Main.game != null) ? Main.game.game_mode : null);
    // Joins the finished-career count and the user id: with 3 finished careers the value is "3:"
    // followed by the id. It changes each time trackCareerEnd increments num_careers_finished.
    evt.SetField("game_id",             getInt("num_careers_finished") + ":" + user_id);
    
    if (!evt.HasField("cur_energy")) {
      // -1 marks events sent while there is no game or no hero.
      evt.SetField("cur_energy", (Main.game != null && Main.game.hero != null) ? Main.game.hero.getEnergy() : -1);
    }
    // run_id is null between runs, because the town, tutorial end, year start and career reset all
    // clear it.
    evt.SetField("run_id",              getString("run_id"));

    evt.SetField("hard_config",         false);
  }

  /// <summary>
  /// Read back only through getPretty in trackDisasterOneMoreChance.
  /// </summary>
  public void setNumDisasters(int _num_disasters) {
    contexts["num_disasters"] = _num_disasters;
  }

  public void setDeaths(int _deaths) {
    contexts["deaths"] = _deaths;
  }

  public void setWins(int _wins) {
    contexts["wins"] = _wins;
    // Also pushed as the num_wins Phantasm property so later events carry it.
    maybeSetPhantasmProperty("num_wins", contexts["wins"]);
  }

  public void setObjectsToRescue(int _objects_to_rescue) {
    contexts["objects_to_rescue"] = _objects_to_rescue;
    maybeSetPhantasmProperty("objects_to_rescue", contexts["objects_to_rescue"]);
  }

  public void setWorldSize(int _world_width, int _world_height) {
    contexts["world_width"] = _world_width;
    contexts["world_height"] = _world_height;
  }

  public void setRoom(int _room_x, int _room_y) {
    contexts["room_x"] = _room_x;
    contexts["room_y"] = _room_y;
    maybeSetPhantasmProperty("room_x", _room_x);
    maybeSetPhantasmProperty("room_y", _room_y);
  }

  /// <summary>
  /// trackYearWin reads this for the energy leaderboards, and trackYearEnd and getProgressText read
  /// it for display.
  /// </summary>
  public void setEnergyRemaining(int _energy_remaining) {
    contexts["energy_remaining"] = _energy_remaining;
  }

  /// <summary>
  /// Read only by getProgressText, for the carry-over line of a year win.
  /// </summary>
  public void setExtraEnergyForNextYear(int _extra_energy_for_next_year) {
    contexts["extra_energy_for_next_year"] = _extra_energy_for_next_year;
  }

  #region Install Tracking

  // Called when app is first started.
  public void initInstall() {
    // Seconds since the Unix epoch, truncated to int; one day after the epoch would give 86400.
    System.DateTime epochStart = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
    int timestamp = (int) (System.DateTime.UtcNow - epochStart).TotalSeconds;

    // Once install_time is non-zero, later init calls take the else branch and do not call this
    // again.
    saved_vars.install_time = timestamp;
    saved_vars.install_app_version = Convert.ToInt32(Assets.getConfig("steam_build_version").i);
    // Setting current_app_version here keeps init's upgrade check from firing on the install run.
    saved_vars.current_app_version = Convert.ToInt32(Assets.getConfig("steam_build_version").i);

    maybeSetPhantasmProperty("install_time", saved_vars.install_time);
    maybeSetPhantasmProperty("install_app_version", saved_vars.install_app_version);

    trackInstall();
  }

  // Track a brand new install.
  public void trackInstall() {
    JSONObject evt = new JSONObject();
    // Apart from the fields the send callback adds, the install event carries only the Steam id
    // from Main.
    evt.AddField("steam_id", Main.getSteamId());
    maybePhantasm("app_installs", evt);
  }

  // Track an upgrade from one app version to another.
  public void trackAppUpgrade(int oldVersion, int newVersion) {
    write("Upgrade detected from " + oldVersion + " to " + newVersion + ".");
    // The old version goes in string_field and the new one in int_field: 41 to 42 gives
    // string_field "41" and int_field 42.
    trackMiscEventWithInt("app_upgrades", "" + oldVersion, newVersion);
  }

  /// <summary>
  /// Same as trackMiscEvent plus an int_field, used for numeric details such as the new version, a
  /// resource quantity or a relationship level.
  /// </summary>
  public void trackMiscEventWithInt(string _event_type, string _string_field, int _int_field) {
    JSONObject evt = new JSONObject();
    evt.AddField("event_type", _event_type);
    evt.AddField("string_field", _string_field);
    evt.AddField("int_field", _int_field);
    maybePhantasm("misc_events", evt);
  }

  #endregion
  
  public void trackAppStart() {
    write("Started application. Version " + Assets.getConfig("steam_build_version") + ", compiled " + Assets.getConfig("steam_build_time"));

    JSONObject evt = new JSONObject();
    evt.AddField("steam_id",        Main.getSteamId());
    evt.AddField("os",              SystemInfo.operatingSystem);

    // Determine the system language.
    SystemLanguage lang = Application.systemLanguage;
    string language;
    // Maps Unity's SystemLanguage to short language tags. Any language not listed is reported as
    // "Unity - " followed by the enum's integer value, so each stays distinct.
    switch (lang) {
      case SystemLanguage.Czech:
          language = "cs";
          break;
      case SystemLanguage.Danish:
          language = "da";
          break;
      case SystemLanguage.Dutch:
          language = "nl";
          break;
      case SystemLanguage.English:
          language = "en";
          break;
      case SystemLanguage.Finnish:
          language = "fi";
          break;
      case SystemLanguage.French:
          language = "fr";
          break;
      case SystemLanguage.German:
          language = "de";
          break;
      case SystemLanguage.Hungarian:
          language = "hu";
          break;
      case SystemLanguage.Italian:
          language = "it";
          break;
      case SystemLanguage.Japanese:
          language = "ja";
          break;
      case SystemLanguage.Korean:
          language = "ko";
          break;
      case SystemLanguage.Norwegian:
          language = "nb";
          break;
      case SystemLanguage.Polish:
          language = "pl";
          break;
      case SystemLanguage.Portuguese:
          language = "pt";
          break;
      case SystemLanguage.Russian:
          language = "ru";
          break;
      case SystemLanguage.ChineseSimplified:
          language = "zh-CN";
          break;
      case SystemLanguage.Spanish:
          language = "es";
          break;
      case SystemLanguage.Swedish:
          language = "sv";
          break;
      case SystemLanguage.Turkish:
          language = "tr";
          break;
      case SystemLanguage.ChineseTraditional:
          language = "zh-TW";
          break;
      default:
          language = "Unity - "+((int)lang);
          break;

    }
    evt.AddField("system_language", language);
    
    // Determine the widest and tallest monitor.
    var resolutions = Screen.resolutions;
    int width = 0;
    int height = 0;
    // Width and height are maximised separately: modes of 1920x1080 and 1280x1440 report 1920 by
    // 1440, even though no single mode has both. An empty list reports 0 by 0.
    for (int i = 0; i < resolutions.Length; i++) {
      if (resolutions[i].width > width)   width = resolutions[i].width;
      if (resolutions[i].height > height) height = resolutions[i].height;
    }
    evt.AddField("resolution_x", width);
    evt.AddField("resolution_y", height);
    // Checked for null because this public method can run before init assigns phantasm; in that
    // case maybePhantasm drops the event anyway.
    evt.AddField("sdk", phantasm == null ? null : phantasm.getSDK());

    maybePhantasm("proc_starts", evt);
  }

  /// <summary>
  /// True once saved_vars records any lifetime rescue or trackTutorialStart has set the tutorial
  /// flag.
  /// </summary>
  public bool hasEverStartedTutorial() {
    return saved_vars.rescues_ever > 0 || saved_vars.has_ever_started_tutorial;
  }

  public void trackNewPlayer() {
    write("New Player Start.");
  }

  /// <summary>
  /// Career counters are reset first, so this career's events and the callback fields start from
  /// zero.
  /// </summary>
  public void trackCareerStart() {
    resetCareerVars();
    int wins = getInt("wins");
    int deaths = getInt("deaths");
    string life = PRETTY_NONE_FOUND;
    // The life number is wins plus deaths plus one: 2 wins and 3 deaths make this life 6. If
    // either value is missing, the text is "??".
    if (wins != NONE_FOUND && deaths != NONE_FOUND) {
      life = "" + (wins + deaths + 1);
    }
    write("Start new career. Life {0}, with {1} wins and {2} deaths.",
      life, getPretty("wins"), getPretty("deaths"));
    // fresh_careers counts careers started from the beginning, and trackShrineRevive counts
    // shrine_careers. The send callback attaches both to every event.
    increment(saved_vars, "fresh_careers");
    maybePhantasm("game_starts", new JSONObject());
  }

  /// <summary>
  /// Shared by trackCareerStart and trackShrineRevive; when reviving, the caller sets year and
  /// started_career_from_year again afterwards.
  /// </summary>
  private void resetCareerVars() {
    saved_vars.unseeded_secrets_this_career = 0;
    saved_vars.rescues_this_career = 0;
    saved_vars.bans_this_career = 0;
    saved_vars.non_tutorial_teleports_this_career = 0;
    // A fresh map, so the walk-over checks behind the no-meat and no-spirit achievements see only
    // this career.
    walk_over_counts_this_career = new Dictionary<string, int>();
    saved_vars.started_career_from_year = 1;
    saved_vars.started_career_from_year = 1;
    // Year goes back to 1 directly in contexts, without going through setYear, so no Phantasm
    // property update is sent.
    contexts["year"] = 1;
    saved_vars.run_id = null;
    Debug.Log("Career reset to zero");
    // Zeroing this ends any hard-mode streak that trackYearWin was building.
    saved_vars.hard_career_years = 0;
  }

  /// <summary>
  /// Read-modify-write through saved_vars' named accessors. _amount may be negative, since
  /// trackEnergyChange passes signed deltas.
  /// </summary>
  private void increment(DORLERIO_SavedVars _map, string _name, int _amount = 1) {
    int val = _map.GetValue(_name);
    _map.SetValue(_name, val + _amount);
  }

  /// <summary>
  /// Emits a header line, then each stored door row in the order trackGeneratedWorld added it.
  /// </summary>
  public void writeDoors() {
    Main.scribing.trackMiscText("Scribing doors.");
    foreach (string door in all_door_strings) {
      Main.scribing.trackMiscText(door);
    }
  }

  public void trackMiscText(string _text) {
    write(_text);
  }

  /// <summary>
  /// Visits every room, column by column. For each room it reports the object mix, the difficulty
  /// against its target, and the locked doors. CSV rows are built only when generate_test_worlds is
  /// positive. Needs Main.game to be set, because room coordinates are read from it first.
  /// </summary>
  public void trackGeneratedWorld(World _world, int _year, int _difficulty) {

    int off_rx = Main.game.room_x;
    int off_ry = Main.game.room_y;

    for (int rx = 0; rx < _world.world_width; rx++) {
      for (int ry = 0; ry < _world.world_height; ry++) {

        // Set parameters like position, difficulty and custom room.
        string custom_room_name = "null";
        // Custom rooms are looked up by the Point's string form; rooms without an entry are
        // labelled "null".
        string positionKey      = new Point(rx, ry).ToString();
        if (_world.placedCustomRooms.HasField(positionKey)) {
          custom_room_name = _world.placedCustomRooms[positionKey].str;
        }
        string terrain = _world.getTerrain(rx, ry);

        // Calculate room min and target difficulties.
        int target_difficulty = 0;
        // Room (0,0) targets 0, and other rooms grow with rx + ry. With min_difficulty 10 and
        // inc_difficulty 5, room (2,1) targets 10 + 2 * 5 = 20.
        if (rx + ry > 0) {
          target_difficulty = Convert.ToInt32(Assets.getConfig("min_difficulty").i +
              (rx + ry - 1) * Assets.getConfig("inc_difficulty").i);
        }

        // Count kids, objects and difficulty of the room.
        List<JSONObject> objects_array = new List<JSONObject>();
        int total_difficulty = 0;
        JSONObject types = Assets.getConfig("object_types");
        // Every configured object type is counted, and types with none in the room are skipped, so
        // objects_array lists only types that are present.
        foreach (string type in types.keys) {
          int c = _world.countObjectsOfType(rx, ry, type);
          if (c == 0) continue;
          if (Assets.getConfig("generate_test_worlds") != null &&
              Assets.getConfig("generate_test_worlds").i > 0) {
            // CSV columns are: world id, year, room x, room y, custom room, object type, count,
            // terrain.
            List<string> items = new List<string> {
              (generated_worlds_tracked).ToString(),
              _year.ToString(),
              rx.ToString(),
              ry.ToString(),
              custom_room_name,
              type,
              c.ToString(),
              terrain,
            };
            Main.scribing.trackMiscText(string.Join(",", items.ToArray()));
          }
          JSONObject objData = new JSONObject();
          objData.AddField("type", type);
          objData.AddField("quantity", c);
          objects_array.Add(objData);
          // Types without a difficulty still appear in objects_array but add nothing. Three
          // objects of a difficulty-2 type add 6.
          if (types[type].HasField("difficulty")) {
            total_difficulty += Convert.ToInt32(types[type]["difficulty"].i * c);
          }
        }

        // Track room generation.
        Main.scribing.trackRoomGeneration(rx, ry, custom_room_name, objects_array, total_difficulty, target_difficulty);

        // Track doors.
        List<JSONObject> keys_pages_array = new List<JSONObject>();
        List<JSONObject> all_doors = _world.getDoors(rx, ry);
        List<JSONObject> seen_doors = new List<JSONObject>();
        // A door next to one already seen is skipped, so a door spanning two neighbouring cells is
        // counted once. Which cell represents it depends on the order getDoors returns.
        foreach (JSONObject door in all_doors) {

          // Track each door only once, skipping ones adjacent to a door already seen.
          if (adjacentToSeenDoor(door, seen_doors)) continue;
          seen_doors.Add(door);

          string lockType = null;
          int lockQuantity = 0;
          // Only a door's first key spec is recorded. Doors without keys add nothing to
          // keys_pages_array but can still add a CSV row; string.Join writes their null lock
          // columns as empty.
          if (door["data"].HasField("keys") && door["data"]["keys"].list.Count > 0) {
            JSONObject keySpec = door["data"]["keys"].list[0];
            lockType = keySpec["type"].str;
            lockQuantity = Funcs.JSONToInt(keySpec["num"]);

            JSONObject doorObj = new JSONObject();
            doorObj.SetField("cardinality", door["data"]["cardinality"]);
            doorObj.SetField("type", lockType);
            doorObj.SetField("quantity", lockQuantity);
            keys_pages_array.Add(doorObj);
          }
          if (Assets.getConfig("generate_test_worlds").b &&
              Assets.getConfig("generate_test_worlds").i > 0) {
            List<string> items = new List<string> {
              (generated_worlds_tracked).ToString(),
              _year.ToString(),
              rx.ToString(),
              ry.ToString(),
              custom_room_name,
              terrain.ToString(),
              lockType,
              lockQuantity == 0 ? null : lockQuantity.ToString(),
            };
            // Rows are kept for writeDoors rather than emitted here.
            all_door_strings.Add(string.Join(",", items.ToArray()));
          }
        }

        // Track all the locks and keypages.
        Main.scribing.trackLocksGeneration(rx, ry, custom_room_name, keys_pages_array);
      }
    }

    // The world id advances only when Main.current_year is 14; worlds tracked in other years keep
    // the current id.
    if (Main.current_year == 14) generated_worlds_tracked++;
  }

  /// <summary>
  /// A door is adjacent when it shares one coordinate with a seen door and differs by exactly one
  /// in the other. If (4,2) was seen, (4,3) and (5,2) are adjacent, but (5,3) and (4,2) itself are
  /// not.
  /// </summary>
  private bool adjacentToSeenDoor(JSONObject _check_door, List<JSONObject> _doors_so_far) {
    foreach (JSONObject door in _doors_so_far) {

      // Check horizontally.
      if (door["cell_x"].i == _check_door["cell_x"].i && Mathf.Abs(
          Funcs.JSONToInt(door["cell_y"])- Funcs.JSONToInt(_check_door["cell_y"])) == 1) {
        return true;
      }

      // Check vertically            
      if (door["cell_y"].i == _check_door["cell_y"].i && Mathf.Abs(
          Funcs.JSONToInt(door["cell_x"])- Funcs.JSONToInt(_check_door["cell_x"])) == 1) {
        return true;
      }
    }
    return false;
  }

  public void initAchievements() {
  }

  public void initLeaderboards() {
  }

  // Save all important data, so it stays when the player leaves and re-opens the game.
  public JSONObject serialize() {
    // Each dictionary is written as a JSON object under its own keys. contexts is not saved, so
    // init has to rebuild it from Main after a load.
    JSONObject state = new JSONObject();
    state.SetField("logged_text", Funcs.JSONFromList(logged_text));

    state.SetField("saved_vars", saved_vars.serialize());

    JSONObject achievements = new JSONObject();
    foreach (string key in completed_achievements.Keys) {
      achievements.SetField(key, completed_achievements[key]);
    }
    state.SetField("completed_achievements", achievements);

    JSONObject leaderboards = new JSONObject();
    foreach (string key in maximizing_leaderboards.Keys) {
      leaderboards.SetField(key, maximizing_leaderboards[key]);
    }
    state.SetField("maximizing_leaderboards", leaderboards);

    JSONObject thisCareer = new JSONObject();
    foreach (string key in walk_over_counts_this_career.Keys) {
      thisCareer.SetField(key, walk_over_counts_this_career[key]);
    }
    state.SetField("walk_over_counts_this_career", thisCareer);

    JSONObject banCounts = new JSONObject();
    foreach (string key in bump_counts_ever.Keys) {
      banCounts.SetField(key, bump_counts_ever[key]);
    }
    state.SetField("bump_counts_ever", banCounts);

    state.SetField("user_id", user_id);

    return state;
  }

  // Load previous state so analytics start where they were last exit.
  public void deSerialize(JSONObject _state) {
    // A null state leaves everything as constructed. Each dictionary section found is merged into
    // the existing map, so keys that are present but missing from the save keep their current
    // values.
    if (_state != null) {
      logged_text = Funcs.JSONToList<string>(_state.GetField("logged_text"));
      saved_vars.deSerialize(_state["saved_vars"]);
      if (_state.HasField("completed_achievements") && _state["completed_achievements"] != null &&
          _state["completed_achievements"].keys != null) {
        foreach (string key in _state["completed_achievements"].keys) {
          completed_achievements[key] = _state["completed_achievements"][key].b;
        }
      }
      if (_state.HasField("maximizing_leaderboards") && _state["maximizing_leaderboards"] != null &&
          _state["maximizing_leaderboards"].keys != null) {
        foreach (string key in _state["maximizing_leaderboards"].keys) {
          maximizing_leaderboards[key] = Funcs.JSONToInt(_state["maximizing_leaderboards"][key]);
        }
      }
      if (_state.HasField("walk_over_counts_this_career") &&
          _state["walk_over_counts_this_career"] != null &&
          _state["walk_over_counts_this_career"].keys != null) {
        foreach (string key in _state["walk_over_counts_this_career"].keys) {
          walk_over_counts_this_career[key] = Funcs.JSONToInt(_state["walk_over_counts_this_career"][key]);
        }
      }
      if (_state.HasField("bump_counts_ever") && _state["bump_counts_ever"] != null &&
          _state["bump_counts_ever"].keys != null) {
        foreach (string key in _state["bump_counts_ever"].keys) {
          bump_counts_ever[key] = Funcs.JSONToInt(_state["bump_counts_ever"][key]);
        }
      }

      // Restores the id that init would otherwise create, which keeps identify and game_id the
      // same across restarts.
      user_id = _state.GetField("user_id").str;
    }
  }

  /// <summary>
  /// The bool is sent in string_field as its ToString form, "True" or "False".
  /// </summary>
  public void trackShrineOfferCancel(bool _has_affordable_option) {
    trackMiscEvent("shrine_offer_cancels", _has_affordable_option.ToString());
  }

  public void trackShrineOfferSuccess(string _resource_type, int _resource_quantity) {
    trackMiscEventWithInt("shrine_offer_successes", _resource_type, _resource_quantity);
  }

  public void trackShrineOfferFail(bool _has_affordable_option) {
    trackMiscEvent("shrine_offer_fails", _has_affordable_option.ToString());
  }

  public void trackShrineSet() {
    write("Shrine set to year {0}.", getPretty("year"));
  }

  public void trackShrineReset() {
    trackMiscEvent("shrine_resets", null);
  }

  /// <summary>
  /// A revive counts as a new career. Counters reset, then year resumes one past the given 0-based
  /// shrine year: shrine year 4 resumes at year 5 with started_career_from_year 5. The from-year-1
  /// achievements in trackCareerWin therefore cannot be earned on this career.
  /// </summary>
  public void trackShrineRevive(int _shrine_year) {
    resetCareerVars();
    setYear(_shrine_year);
    saved_vars.started_career_from_year = _shrine_year + 1;
    write("Shrine used to revive to year {0} (1-indexed).", (_shrine_year + 1).ToString());
    increment(saved_vars, "shrine_careers");
    maybePhantasm("game_starts", new JSONObject());
  }

  /// <summary>
  /// first_bumps fires while this type's lifetime count is missing or not positive, which in
  /// practice means its first bump. The count is then raised, so the next bump of the same type
  /// sends nothing.
  /// </summary>
  public void trackBump(string _type) {
    if (bump_counts_ever == null || !bump_counts_ever.ContainsKey(_type) ||
        bump_counts_ever[_type] <= 0) {
      trackMiscEvent("first_bumps", _type);
    }
    if (!bump_counts_ever.ContainsKey(_type)) bump_counts_ever.Add(_type, 0);
    bump_counts_ever[_type]++;
  }

  /// <summary>
  /// num_careers_finished is incremented last, so game_id in events sent before this call still
  /// uses the old count.
  /// </summary>
  public void trackCareerEnd() {
    write("End of career. {0} secrets this career. {1} kids rescued this career.",
        getPretty("unseeded_secrets_this_career"), getPretty("rescues_this_career"));
    updateCareerEndLeaderboard();
    new_leaderboard_score = null;
    increment(saved_vars, "num_careers_finished");
  }

  /// <summary>
  /// Only careers with at least one rescue post a score. The _hard suffix selects the separate hard
  /// board.
  /// </summary>
  public void updateCareerEndLeaderboard() {
    if (getInt("rescues_this_career") > 0) {
      updateLeaderboard("children_rescued_in_career" + (Main.hard_leaderboard ? "_hard" : ""), getInt("rescues_this_career"));
    }
  }

  /// <summary>
  /// Achievements use num_careers_won after the increment: the 2nd win reports beat_3_careers at
  /// 2/3 progress, and the 3rd completes it. The challenge achievements also require a career
  /// started at year 1, so shrine revives never qualify.
  /// </summary>
  public void trackCareerWin() {
    write("Career Won.");
    increment(saved_vars, "num_careers_won");
    int wins = getInt("num_careers_won");

    completeAchievement("beat_career",                  wins);
    completeAchievement("beat_3_careers",               wins / 3.0f);
    // Only teleports from the options menu outside tutorials are counted, so automatic teleports
    // do not spoil this.
    if (getInt("non_tutorial_teleports_this_career") == 0 && getInt("started_career_from_year") == 1) {
      completeAchievement("beat_career_no_teleport",      1f);
    }
    if (noSpiritsWalkedOver() && getInt("started_career_from_year") == 1) {
      completeAchievement("beat_career_no_spirits",       1f);
    }
    if (noMeatEaten() && getInt("started_career_from_year") == 1) {
      completeAchievement("beat_career_no_meat",          1f);
    }

    JSONObject evt = new JSONObject();
    evt.SetField("score", getInt("rescues_this_career"));
    evt.SetField("rounds", getInt("year"));
    evt.SetField("reason", "win");
    maybePhantasm("game_ends", evt);
  }

  /// <summary>
  /// The meats config is a list of type strings. Walking over any of them this career fails the
  /// check; an empty list passes.
  /// </summary>
  bool noMeatEaten()
  {
    JSONObject meatItems = Assets.getConfig("meats");
    foreach (JSONObject itemType in meatItems.list)
    {
      if (walk_over_counts_this_career.ContainsKey(itemType.str) && walk_over_counts_this_career[itemType.str] > 0) {
        return false;
      }
    }
    return true;
  }

  /// <summary>
  /// Checks both spirit and spirit_red, treating a missing key as zero.
  /// </summary>
  bool noSpiritsWalkedOver()
  {
    return (!walk_over_counts_this_career.ContainsKey("spirit")
       || walk_over_counts_this_career["spirit"] == 0)
    && (!walk_over_counts_this_career.ContainsKey("spirit_red")
       || walk_over_counts_this_career["spirit_red"] == 0);
  }

  /// <summary>
  /// Starts a fresh run_id, so tutorial events are grouped until trackTutorialEnd or trackTownSpawn
  /// clears it.
  /// </summary>
  public void trackTutorialStart() {
    write("Tutorial start.");
    saved_vars.has_ever_started_tutorial = true;
    saved_vars.run_id = phantasm == null ? null : phantasm.generateRandomId();
    trackMiscEvent("tutorial_start");
  }

  public void trackTownSpawn() {
    write("Enter town.");
    saved_vars.run_id = null;
  }

  /// <summary>
  /// Three cases. Tutorial teleports send nothing. Menu teleports count toward
  /// non_tutorial_teleports_this_career and report "menu". Other teleports report "auto" without
  /// being counted.
  /// </summary>
  public void trackTeleport(bool _is_teleport_tutorial, bool _from_options_menu) {
    if (SHOW_TELEPORTS) write("Player teleported home{0}",
        _is_teleport_tutorial ? ", for teleport tutorial" : ".");
    if (!_is_teleport_tutorial && _from_options_menu) {
      increment(saved_vars, "non_tutorial_teleports_this_career");
      trackMiscEvent("teleports", "menu");
    } else if (!_is_teleport_tutorial) {
      trackMiscEvent("teleports", "auto");
    }
  }

  /// <summary>
  /// Only secrets that create a new sticker count toward the year and career totals. Every secret
  /// counts toward the lifetime total that drives the 50, 100 and 200 thresholds. Passing a
  /// threshold again does nothing, because completeAchievement skips recorded achievements.
  /// </summary>
  public void trackSecretFound(string _type, bool _creates_new_sticker, bool _is_recipe) {
    if (_creates_new_sticker) {
      increment(saved_vars, "unseeded_secrets_this_year");
      increment(saved_vars, "unseeded_secrets_this_career");
    }
    increment(saved_vars, "all_secrets_ever");
    int allSecrets = getInt("all_secrets_ever");
    if (allSecrets >= 50)  completeAchievement("find_50_secrets");
    if (allSecrets >= 100) completeAchievement("find_100_secrets");
    if (allSecrets >= 200) completeAchievement("find_all_secrets");

    JSONObject evt = new JSONObject();
    evt.SetField("type", _type);
    evt.SetField("new_sticker", _creates_new_sticker);
    evt.SetField("is_recipe", _is_recipe);
    maybePhantasm("secrets_found", evt);  
  }

  /// <summary>
  /// Per-room step counters, reported and zeroed by leaveRoomParameters.
  /// </summary>
  public void trackCarryStep() {
    increment(saved_vars, "carry_steps_in_room");
  }

  public void trackNoCarryStep() {
    increment(saved_vars, "no_carry_steps_in_room");
  }

  /// <summary>
  /// Sends two events. A forest_exits event carries the room counters, which leaveRoomParameters
  /// zeroes. A game_ends event gives type and id joined by a colon as the reason, so type "a" with
  /// id "b" gives "a:b".
  /// </summary>
  public void trackDeath(string _death_id, string _death_type) {
    write("Player Died by {0} - {1}.", _death_id, _death_type);

    Dictionary<string, int> params_out = leaveRoomParameters();

    JSONObject phantom_evt = new JSONObject();
    // A death by mayor sends false for is_success and one_more_chance; other deaths send an empty
    // JSONObject in those fields.
    if (_death_id == "mayor") phantom_evt.SetField("is_success", false);
    else phantom_evt.SetField("is_success", new JSONObject());
    phantom_evt.SetField("is_death", true);
    if (_death_id == "mayor") phantom_evt.SetField("one_more_chance", false);
    else phantom_evt.SetField("one_more_chance", new JSONObject());
    phantom_evt.SetField("room_energy_change", params_out["energy_change"]);
    phantom_evt.SetField("room_no_carry_steps", params_out["no_carry_steps"]);
    phantom_evt.SetField("room_carry_steps", params_out["carry_steps"]);
    phantom_evt.SetField("hard_leaderboard", Main.hard_leaderboard);
    maybePhantasm("forest_exits", phantom_evt);

    JSONObject phantom_game_end = new JSONObject();
    phantom_game_end.SetField("score", getInt("rescues_this_career"));
    phantom_game_end.SetField("rounds", getInt("year"));
    phantom_game_end.SetField("reason", _death_type + ":" + _death_id);
    maybePhantasm("game_ends", phantom_game_end);
  }

  /// <summary>
  /// The percentage is rescued * 100 / target as a float: 7 of 10 gives "70", and 1 of 3 gives
  /// about 33.33.
  /// </summary>
  public void trackYearEnd(int _objects_rescued) {
    int total = getInt("objects_to_rescue");
    string total_rescued = PRETTY_NONE_FOUND;
    if (total != NONE_FOUND) total_rescued = "" + (_objects_rescued * 100f / total);
    write("End Year {0}, difficulty {1}. {2} of {3} kids rescued. ({4}%). {5} energy remaining. {6} secrets discovered.",
        getPretty("year"), getPretty("difficulty"), _objects_rescued.ToString(),
        getPretty("objects_to_rescue"), total_rescued, getPretty("energy_remaining"),
        getPretty("unseeded_secrets_this_year"));
  }

  /// <summary>
  /// Same forest_exits shape as deaths and year wins, marked as neither success nor death, with
  /// one_more_chance true.
  /// </summary>
  public void trackDisasterOneMoreChance() {
    write("Disaster # {0}.", getPretty("num_disasters"));    
    Dictionary<string, int> params_out = leaveRoomParameters();

    JSONObject phantom_evt = new JSONObject();
    phantom_evt.SetField("is_success", false);
    phantom_evt.SetField("is_death", false);
    phantom_evt.SetField("one_more_chance", true);
    phantom_evt.SetField("room_energy_change", params_out["energy_change"]);
    phantom_evt.SetField("room_no_carry_steps", params_out["no_carry_steps"]);
    phantom_evt.SetField("room_carry_steps", params_out["carry_steps"]);
    phantom_evt.SetField("hard_leaderboard", Main.hard_leaderboard);
    maybePhantasm("forest_exits", phantom_evt);
  }

  /// <summary>
  /// Leaderboards are posted only when the year's target was met. Years 5, 10 and 15 post
  /// energy_remaining, and year 16 posts the timed-mode score.
  /// </summary>
  public void trackYearWin(int _objects_rescued) {
    write("Year completed safely.");
    completeAchievement("finish_year");
    int year = getInt("year");
    if (_objects_rescued >= getInt("objects_to_rescue")) {
      if (year == 5 || year == 10 || year == 15) {
        updateLeaderboard("remaining_energy_year_" + year + (Main.hard_leaderboard ? "_hard":""), getInt("energy_remaining"));
      }
      if (year == 16) {
        updateLeaderboard("timed_mode", Game_UI.timed_score);
      }
    }
    Dictionary<string, int> params_out = leaveRoomParameters();

    JSONObject phantom_evt = new JSONObject();
    phantom_evt.SetField("is_success", true);
    phantom_evt.SetField("is_death", false);
    // one_more_chance is the string "null" here, not a JSON null.
    phantom_evt.SetField("one_more_chance", "null");
    phantom_evt.SetField("room_energy_change", params_out["energy_change"]);
    phantom_evt.SetField("room_no_carry_steps", params_out["no_carry_steps"]);
    phantom_evt.SetField("room_carry_steps", params_out["carry_steps"]);
    phantom_evt.SetField("hard_leaderboard", Main.hard_leaderboard);
    maybePhantasm("forest_exits", phantom_evt);

    // Track hard career years
    if (Assets.GetDifficulty() == Assets.Difficulty.HARD &&
        saved_vars.hard_career_years == contexts["year"] - 1) {
      // The hard streak grows only when it already equals the previous year. A streak of 3 with a
      // win in year 4 becomes 4 and reports indomitable at 4/15, about 0.27. A break, or a win not
      // on hard difficulty, resets it to 0. contexts must already hold year, which init sets.
      saved_vars.hard_career_years = contexts["year"];
      completeAchievement("indomitable", saved_vars.hard_career_years / 15.0f); 
    } else {
      saved_vars.hard_career_years = 0;
    }
  }

  /// <summary>
  /// The signed delta is summed per room until leaveRoomParameters reports it and resets it.
  /// </summary>
  public void trackEnergyChange(int _amount) {
    increment(saved_vars, "energy_change_in_room", _amount);
  }

  /// <summary>
  /// Each forest entry opens a new run_id, which all events carry until something clears it.
  /// </summary>
  public void trackForestEnter(int _hero_energy) {
    saved_vars.run_id = phantasm == null ? null : phantasm.generateRandomId();
    write("Entering forest. Year {0}, difficulty {1}. {2} kids to rescue, width {3}, height {4}. Starting with {5} energy.",
        getPretty("year"), getPretty("difficulty"), getPretty("objects_to_rescue"), getPretty("world_width"), getPretty("world_height"), _hero_energy.ToString());
    
    List<string> _boosts_in_use = null;
    // Boosts are sent only when the list is non-empty; banned objects are sent whenever the list
    // exists, even if it is empty.
    if (Main.boosts != null && Main.boosts.boosts_in_use.Count > 0) {
      _boosts_in_use = Main.boosts.boosts_in_use;
    }
    List<string> _trophies_in_use = null;
    if (Main.trophies != null && Main.trophies.banned_objects != null) {
      _trophies_in_use = Main.trophies.banned_objects;
    }
    JSONObject resources = new JSONObject();
    // resources becomes a JSON array of {type, num} entries: 3 wood gives {"type":"wood","num":3}.
    // Without resource data, an empty object is sent.
    if (Main.resources != null && Main.resources.resources != null)
    {
      Dictionary<string, int> _resources = Main.resources.resources;

      resources = new JSONObject();
      resources.list = new List<JSONObject>();
      
      foreach(string key in _resources.Keys){
        JSONObject resourceData = new JSONObject();
        resourceData.SetField("type", key);
        resourceData.SetField("num", _resources[key]);
        resources.list.Add(resourceData);
      }
    }

    JSONObject evt = new JSONObject();
    evt.SetField("world_width", getInt("world_width"));
    evt.SetField("world_height", getInt("world_height"));
    evt.SetField("_cur_energy",  _hero_energy);
    if (_boosts_in_use != null) evt.SetField("_boosts_in_use", Funcs.JSONFromList<string>(_boosts_in_use));
    if (_trophies_in_use != null) evt.SetField("trophies_in_use", Funcs.JSONFromList<string>(_trophies_in_use));
    evt.SetField("resources", resources);
    evt.SetField("hard_leaderboard", Main.hard_leaderboard);
    maybePhantasm("forest_entrances", evt);
  }

  public void trackTutorialEnd() {
    trackMiscEvent("tutorial_end");
    saved_vars.run_id = null;
  }

  /// <summary>
  /// Reads the three per-room counters, then zeroes them, so each exit event reports only the room
  /// just left. Missing values count as 0. A second call straight afterwards reports zeros.
  /// </summary>
  private Dictionary<string, int> leaveRoomParameters() {
    int temp = getInt("energy_change_in_room");
    if (temp == NONE_FOUND) temp = 0;
    int temp_carry_steps = getInt("carry_steps_in_room");
    if (temp_carry_steps == NONE_FOUND) temp_carry_steps = 0;
    int temp_no_carry_steps = getInt("no_carry_steps_in_room");
    if (temp_no_carry_steps == NONE_FOUND) temp_no_carry_steps = 0;

    Dictionary<string, int> params_out = new Dictionary<string, int> {
      {"energy_change",  temp},
      {"no_carry_steps", temp_no_carry_steps},
      {"carry_steps",    temp_carry_steps}
    };

    saved_vars.energy_change_in_room = 0;
    saved_vars.carry_steps_in_room = 0;
    saved_vars.no_carry_steps_in_room = 0;

    return params_out;
  }

  /// <summary>
  /// The caller supplies the previous room's coordinates. The counters cover steps and energy since
  /// the last leaveRoomParameters call.
  /// </summary>
  public void trackRoomChange(int _prev_room_x, int _prev_room_y) {
    Dictionary<string, int> params_out = leaveRoomParameters();
    JSONObject phantom_evt = new JSONObject();
    phantom_evt.SetField("prev_room_x", _prev_room_x);
    phantom_evt.SetField("prev_room_y", _prev_room_y);
    phantom_evt.SetField("prev_room_energy_change", params_out["energy_change"]);
    phantom_evt.SetField("prev_room_no_carry_steps", params_out["no_carry_steps"]);
    phantom_evt.SetField("room_carry_steps", params_out["carry_steps"]);
    maybePhantasm("room_changes", phantom_evt);
  }

  //Inc drop Amount
  public void incrementDropFail() {
    // drop_fail and drop_hints are lifetime counters in saved_vars, read back by the getters
    // below.
    increment(saved_vars, "drop_fail");
  }

  public int getDropFailAmount() {
    return saved_vars.GetValue("drop_fail");
  }

  public void incrementDrop() {
    increment(saved_vars, "drop_hints");
  }

  public int getDropAmmount() {
    return saved_vars.GetValue("drop_hints");
  }


  public void trackRoomLeave() {
  }

  public void trackCustomRoomSpawn() {
  }

  public void trackRelationshipUpgrade(string _npc, int _level) {
    trackMiscEventWithInt("relationship_level_up", _npc, _level);
  }

  public void trackMarriage() {
    completeAchievement("get_married");
  }

  public void trackBoostReceived(string _boost_name) {
    trackMiscEvent("boosts_received", _boost_name);
  }

  public void trackTrophyReceived(string _boost_name) {
    // Do nothing for now.
  }

  /// <summary>
  /// Boost equips and ban changes share loadout_changes and are told apart by kind. is_from_table
  /// is a real bool only for boost equips and the string "null" otherwise.
  /// </summary>
  public void trackBoostEquip(string _boost_name, bool _is_from_table) {
    JSONObject evt = new JSONObject();
    evt.SetField("is_equip", true);
    evt.SetField("object_name", _boost_name);
    evt.SetField("is_from_table", _is_from_table);
    evt.SetField("kind", "boost");
    maybePhantasm("loadout_changes", evt);
  }

  public void trackBoostUnequip(string _boost_name) {
    JSONObject evt = new JSONObject();
    evt.SetField("is_equip", false);
    evt.SetField("object_name", _boost_name);
    evt.SetField("is_from_table", "null");
    evt.SetField("kind", "boost");
    maybePhantasm("loadout_changes", evt);
  }

  /// <summary>
  /// Crafting only drives achievements; _teleport_objects and _other_objects are not read.
  /// _catalyst_objects must be non-null, because Contains is called on it.
  /// </summary>
  public void trackCraft(string _crafted_name, string _recipe_name, List<string> _catalyst_objects,
      List<string> _teleport_objects, List<string> _other_objects) {
    if (_crafted_name == "ghost_angry") completeAchievement("craft_angry_ghost");
    if (_catalyst_objects.Contains("ax"))          completeAchievement("chop_wood");
    if (_crafted_name == "fire"         )          completeAchievement("craft_fire");
  }

  /// <summary>
  /// Each walk-over is sent as an event and counted for the career; noMeatEaten and
  /// noSpiritsWalkedOver later read these counts in trackCareerWin.
  /// </summary>
  public void trackWalkOver(string _type) {
    // eat_pork_roast has no entry in android_achievement_keys, so completeAchievement only records
    // it locally.
    if (_type == "porkroast")   completeAchievement("eat_pork_roast");
    if (_type == "raccoonstew") completeAchievement("eat_raccoon_stew");
    trackMiscEvent("walk_overs", _type);
    if (!walk_over_counts_this_career.ContainsKey(_type)) walk_over_counts_this_career.Add(_type, 0);
    walk_over_counts_this_career[_type]++;
  }

  /// <summary>
  /// In timed mode nothing is counted or sent. Otherwise the year, career and lifetime counters all
  /// rise, and rescue_30_kids reports lifetime/30 progress: 12 lifetime rescues report 0.4.
  /// </summary>
  public void trackRescue(int _num_rescued, int _room_x, int _room_y,
      int _cur_energy, bool _by_parent) {
    if (Main.timed_mode) return;
    increment(saved_vars, "rescues_this_career");
    increment(saved_vars, "rescues_this_year");
    increment(saved_vars, "rescues_ever");
    if (_by_parent) {
      increment(saved_vars, "rescues_by_parent_this_year");
    }
    write("Child {0} of {1} rescued, in room x={2},y={3}, with {4} energy.",
        _num_rescued.ToString(), getPretty("objects_to_rescue"), _room_x.ToString(),
        _room_y.ToString(), _cur_energy.ToString());
    // This achievement, rescue_100_kids and rescue_500_kids have no platform keys, so each is only
    // recorded locally once it reaches full progress.
    completeAchievement("6_kids_rescued_by_parents", getInt("rescues_by_parent_this_year") / 6);
    int ever = getInt("rescues_ever");
    completeAchievement("rescue_30_kids",             ever / 30.0f);
    completeAchievement("rescue_100_kids",            ever / 100.0f);
    completeAchievement("rescue_500_kids",            ever / 500.0f);
    trackMiscEvent("rescues", _by_parent.ToString());
  }

  public void trackCureNPC() {
    write("Cured an NPC.");
    completeAchievement("cure_npc");
  }

  public void trackGrab(string _type) {
    if (_type == "goat_poop") completeAchievement("grab_goat_poop");
  }

  public void trackScreenOpening() {
  }

  /// <summary>
  /// Bans count per career and over the lifetime. The loadout event uses kind trophy with is_equip
  /// true, and trackUnbanObject sends the same shape with false.
  /// </summary>
  public void trackBanObject(string _type) {
    increment(saved_vars, "bans_this_career");
    increment(saved_vars, "bans_ever");
    completeAchievement("ban_object");
    if (SHOW_BANS) write("Banned item {0}.", _type);
    JSONObject evt = new JSONObject();
    evt.SetField("is_equip", true);
    evt.SetField("object_name", _type);
    evt.SetField("is_from_table", "null");
    evt.SetField("kind", "trophy");
    maybePhantasm("loadout_changes", evt);
  }

  public void trackUnbanObject(string _type) {
    if (SHOW_BANS) write("Unbanned item {0}.", _type);
    JSONObject evt = new JSONObject();
    evt.SetField("is_equip", false);
    evt.SetField("object_name", _type);
    evt.SetField("is_from_table", "null");
    evt.SetField("kind", "trophy");
    maybePhantasm("loadout_changes", evt);
  }

  public void trackEarnSpecialReward(string _type) {
    if (_type == "boost_watch_silver") completeAchievement("earn_silver_watch");
    if (_type == "boost_watch_gold") completeAchievement("earn_gold_watch");
  }

  public void copyToClipboard() {
    // Disabled until we can copy to clipboard.
  }

  /// <summary>
  /// Builds the translated summary as lines joined by newlines. A loss shows rescues, energy and
  /// career secrets. A win shows the energy carried over and uses the year's secrets. Timed mode
  /// returns only the rescue line.
  /// </summary>
  public string getProgressText(bool is_loss = false) {
    int child_rescues = Main.objects_rescued;
    if (is_loss && Main.game != null) {
      child_rescues = Main.game.objects_rescued; // Use partial count when death-screen.
    }

    string year_children_rescued = Assets.translate("year_children_rescued", new List<string> { child_rescues.ToString(), getPretty("objects_to_rescue") });
    if (Main.timed_mode) return year_children_rescued;
    string year_energy_remaining = Assets.translate("year_energy_remaining", new List<string> { getPretty("energy_remaining") });
    string secrets_discovered;
    if (is_loss) {
      // Exactly 1 picks the singular string; 0 and values above 1 use the plural one.
      if (getInt("unseeded_secrets_this_career") == 1)secrets_discovered = Assets.translate("career_secrets_discovered_singular", new List<string> { getPretty("unseeded_secrets_this_career") });
      else secrets_discovered = Assets.translate("career_secrets_discovered", new List<string> { getPretty("unseeded_secrets_this_career") });

      return year_children_rescued + "\n" + year_energy_remaining + "\n" + secrets_discovered;
    } else {
      string year_energy_carryover = Assets.translate("year_energy_carryover", new List<string> { getPretty("extra_energy_for_next_year") });
      if (getInt("unseeded_secrets_this_year") == 1)secrets_discovered = Assets.translate("year_secrets_discovered_singular", new List<string> { getPretty("unseeded_secrets_this_year") });
      else secrets_discovered = Assets.translate("year_secrets_discovered", new List<string> { getPretty("unseeded_secrets_this_year") });

      return year_children_rescued + "\n" + year_energy_remaining + "\n" + year_energy_carryover + "\n" + secrets_discovered;
    }
  }

  /// <summary>
  /// Progress is a fraction, with 1 meaning done. Once an achievement is recorded at full progress,
  /// later full reports return early, but partial reports are still passed on. The key is swapped
  /// for its platform id, and keys without one stop after the local record.
  /// </summary>
  public void completeAchievement(string _achievement, float progress = 1) {
    if (progress >= 1 && completed_achievements.ContainsKey(_achievement)) {
      // Don't send AchievementProgressed events once the Progressed event
      // has already been emitted.
      return;
    }
    if (progress >= 1) completed_achievements[_achievement] = true;
    if (android_achievement_keys.ContainsKey(_achievement)) {
      _achievement = android_achievement_keys[_achievement];
    }
    else return;

    // Without an authenticated Social.localUser, nothing is sent to the platform wrapper.
    if (Social.localUser.authenticated) {
      achievementWrapper.complete(_achievement, progress);
    }
  }

  /// <summary>
  /// Logs progress as a whole percentage: 0.667 prints 66%.
  /// </summary>
  public void trackFakeAchievement(string _achievement, float progress) {
    Debug.Log("ACHIEVEMENT: " + _achievement + " " + (int)(progress * 100) + "%");
  }

  /// <summary>
  /// Keeps the highest value per key. With 12 stored, a new 12 is not beaten; a new 15 replaces it
  /// and is beaten. The platform update is sent either way, together with the beaten flag.
  /// </summary>
  public void updateLeaderboard(string _leaderboard_key, int _leaderboard_value) {
    bool beaten = false;

    if (maximizing_leaderboards.ContainsKey(_leaderboard_key) &&
        _leaderboard_value <= maximizing_leaderboards[_leaderboard_key]) {
    } else {
      maximizing_leaderboards[_leaderboard_key] = _leaderboard_value;
      beaten = true;
    }
    if (beaten && ModulesConfig.getState("leaderboards")) {
      // Report new records in the pause menu.
      new_leaderboard_score = _leaderboard_key;
    }

    // The indexer throws if the key has no entry, so callers may pass only keys registered in the
    // constructor.
    _leaderboard_key = android_leaderboard_keys[_leaderboard_key];

    if (Social.localUser.authenticated) {
      leaderboardWrapper.update(_leaderboard_key, _leaderboard_value, beaten);
    } 
  }

  /// <summary>
  /// Looks up a translated name and description by key prefix; _id is only printed.
  /// </summary>
  public void trackFakeLeaderboard(int _id, string _achievement, int _new_val) {
    string leaderboard = Assets.translate("leaderboard_name_" + _achievement, null);
    string description = Assets.translate("leaderboard_description_" + _achievement, null);
    write("LEADERBOARD {0} updated to value {1}. {2}. {3}", _id.ToString(), _new_val.ToString(), leaderboard, description);
  }

  public void trackNPCInteraction(string _npc, string _type, string _subtype) {
    JSONObject evt = new JSONObject();
    evt.SetField("npc_name", _npc);
    evt.SetField("type", _type);
    evt.SetField("subtype", _subtype);
    maybePhantasm("npc_interactions", evt);
  }

  /// <summary>
  /// extra_progress is sent as a float, next to the gift's type and quantity.
  /// </summary>
  public void trackGiftGiven(string _npc, string _type, int _quantity, float _extra_progress) {
    JSONObject evt = new JSONObject();
    evt.SetField("npc_name", _npc);
    evt.SetField("type", _type);
    evt.SetField("quantity", _quantity);
    evt.SetField("extra_progress", _extra_progress);
    maybePhantasm("gifts_given", evt);
  }

  public void trackGiftReceived(string _npc, string _kind, string _type, int _quantity) {
    JSONObject evt = new JSONObject();
    evt.SetField("npc_name", _npc);
    evt.SetField("type", _type);
    evt.SetField("kind", _kind);
    evt.SetField("quantity", _quantity);
    maybePhantasm("gifts_received", evt);
  }

  public void trackObjectRoomChange(string _type, int _from_room_x, int _from_room_y, int _to_room_x, int _to_room_y, string _method) {
  }

  // Track a world-creation event, including the number and type of items placed
  public void trackRoomGeneration(int _rx, int _ry, string _custom_room_name, List<JSONObject> _objects_array, int _total_difficulty, int _target_difficulty) {
  }

  // Track the keys and keypages which are generated in a world
  public void trackLocksGeneration(int _rx, int _ry, string _custom_room_name, List<JSONObject> _locks_array) {
  }

  // Track world, item, and village defaults (like item years-to-spawn)
  public void trackObjectProperties() {
  }

  #endregion
}
