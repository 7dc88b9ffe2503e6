/*
 * Runs one play session on a grid of rooms. The constructor sets starting energy and world size
 * for the mode. start() loads or generates the world and then calls init2(), which builds the
 * display layers, UI and controls and enters the first room through initBoard(). changeRoom()
 * saves the board and carried items before initBoard() rebuilds the shared board for the next
 * room. After each move incMove() marks adjacency groups dirty, and doUpdateAdjacencies() later
 * counts same-type clusters, grows or collapses patches and redraws counters. Crafting runs
 * checkMatch() and then mergeMatched() or destroyMatched(); blocking effects are tracked through
 * waiting_important_animation and pa_important.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class Game : GFXSprite
{
    public const int HOUSE_DOOR_X = 5;
    public const int HOUSE_DOOR_Y = 6;
    /// <summary>
    /// Names of the victory sequence states. The frame callback in startVictoryAnimation steps
    /// through them in the order declared here, from STATE_START to STATE_KIDS_RUN_DONE, and
    /// compares them as strings in its switch.
    /// </summary>
    private const string STATE_START = "STATE_START";
    private const string STATE_FOG_REMOVE = "STATE_FOG_REMOVE";
    private const string STATE_DIALOG_SHOW = "STATE_DIALOG_SHOW";
    private const string STATE_WAIT_DIALOG = "STATE_WAIT_DIALOG";
    private const string STATE_FADE_DIALOG = "STATE_FADE_DIALOG";
    private const string STATE_FADE_DIALOG2 = "STATE_FADE_DIALOG2";
    private const string STATE_KIDS_RUN = "STATE_KIDS_RUN";
    private const string STATE_WAIT_KIDS_RUN = "STATE_WAIT_KIDS_RUN";
    private const string STATE_FOG_REMOVE_ALL = "STATE_FOG_REMOVE_ALL";
    private const string STATE_KIDS_RUN_DONE = "STATE_KIDS_RUN_DONE";
    public Game_Controls game_controls;
    public Game_UI the_ui;
    /// <summary>
    /// Size of the playable grid in pixels, set in the constructor from the configured board_width
    /// and board_height times the cell size; for example 10 columns of 80-pixel cells give a width
    /// of 800.
    /// </summary>
    public Rect playable_area = new Rect();
    /// <summary>
    /// Selects the setup path in start() and init2() and many room checks. start() handles "menu",
    /// "boost_room", "tutorial" and "normal", and reports any other value as an error.
    /// </summary>
    public string game_mode = "normal";
    /// <summary>
    /// Current room in the world grid, -1 until the first initBoard call. A normal room entry
    /// copies the old values into last_room_x and last_room_y first, so the first room entered has
    /// a previous room of (-1, -1).
    /// </summary>
    public int room_x = -1;
    public int room_y = -1;
    /// <summary>
    /// Computed in the constructor only when Main.useWideScreen() is true, as minus half the
    /// difference between stage and screen width; a stage of 1280 and a screen of 1024 give -128.
    /// Otherwise it stays 0.
    /// </summary>
    public int big_layer_dist;
    public World world;
    public int last_room_x = -1;
    public int last_room_y = -1;
    public Board board;
    private Floor floor;
    public GFXSprite floor_layer = GFXSprite.GetGFXSprite("Game Floor Layer");
    public GFXSprite extra_animations_layer = GFXSprite.GetGFXSprite("Game Extra Animations Layer");
    /// <summary>
    /// Walk-in options read by the next initBoard call and cleared at its end. walk_into_room
    /// animates the hero and its items from cell (start_room_from_x, start_room_from_y) to the cell
    /// where the hero was created. walking_out_of_house adds the house door animation and a
    /// fade-in, and mayor_walks slides the mayor sideways by the same distance.
    /// </summary>
    public bool walking_out_of_house;
    public bool mayor_walks;
    public bool walk_into_room;
    public int start_room_from_x;
    public int start_room_from_y;
    private Board_Borders board_borders;
    private GFXSprite layer_borders_on_top = GFXSprite.GetGFXSprite("Game Layer Boarders On Top");
    private GFXSprite hurt_layer = GFXSprite.GetGFXSprite("Game Hurt Layer");
    private GFXSprite victory_layer = GFXSprite.GetGFXSprite("Game Victory Layer");
    private SoundObject victory_music;
    public Hero hero;
    /// <summary>
    /// Energy carried across rooms and saves. The live value is hero.energy; changeRoom and
    /// serialize copy it back here before the board is rebuilt or saved, and initBoard hands it to
    /// the new hero.
    /// </summary>
    private float hero_energy;
    /// <summary>
    /// One entry per carried item, with fields data, offset_x and offset_y relative to the hero.
    /// saveHeroItems writes it, putHeroItems and serialize read it, and load replaces it with the
    /// saved list.
    /// </summary>
    private List<JSONObject> hero_items = new List<JSONObject>();
    public GFXSprite game_layer;
    private GFXSprite layer_adjancencies = GFXSprite.GetGFXSprite("Game Layer Adjancencies");
    /// <summary>
    /// playing_victory_sequence is true while the victory state machine runs.
    /// victory_sequence_played turns true when the sequence finishes; from then on it blocks a
    /// second run, and in normal mode the next changeRoom ends the year.
    /// </summary>
    public bool playing_victory_sequence;
    public bool victory_sequence_played;
    public List<CurrentAdjancency> current_adjancencies = new List<CurrentAdjancency>();
    /// <summary>
    /// Redraw state for adjacency counters. drawn_adjacencies holds keys of the form type_count_x_y
    /// for the counters on screen. last_num_adjacencies_groups starts at -1, so even a first pass
    /// with zero groups differs from it and clears the counter layer.
    /// </summary>
    private bool adjacencies_changed;
    private int last_num_adjacencies_groups = -1;
    private Dictionary<string, bool> drawn_adjacencies = new Dictionary<string, bool>();
    public int objects_rescued;
    /// <summary>
    /// Advanced by incMove only when the hero is not over a door. getHour, getDay and the
    /// grow_every timing in doUpdateAdjacencies are all derived from it.
    /// </summary>
    public int current_turn;
    public bool force_all_doors_open;
    public int energy_since_last_unlock;
    public int total_energy_used;
    public float energy_per_step;
    public float energy_per_step_holding_something;
    public JSONObject latest_rescued_kid_data;
    public DORLERIO_GameObject latest_rescued_kid;
    /// <summary>
    /// Both groups are advanced each frame by animationsHandler, but only pa_important counts
    /// toward waitingForAnimations. Collapse debris, growth and crafting effects mostly run in
    /// pa_extra.
    /// </summary>
    public PA_Group pa_important = new PA_Group();
    public PA_Group pa_extra = new PA_Group();
    /// <summary>
    /// Scaled to cell size in the constructor, as cell_width / 8 and cell_width / 2; 80-pixel cells
    /// give 10 and 40.
    /// </summary>
    public float generic_speed = 1;
    public float fast_speed = 1;
    public Game_Weather the_weather;
    public GFXSprite fullscreen_overlays;
    public GenericAnimationSprite overlay_vignete;
    public GenericAnimationSprite overlay_texture;
    public GhostChild ghost_child;
    public AmbientObjects ambient_objects;
    public JSONObject load_state;
    /// <summary>
    /// Cells queued for growth in the current adjacency pass. Each entry is an ArrayList of cell_x,
    /// cell_y, type, from_x and from_y; tryToGrow fills it and the end of doUpdateAdjacencies casts
    /// the items back in that order.
    /// </summary>
    public List<ArrayList> grow_list = new List<ArrayList>();
    public List<AdjancencyGroupObject> all_adjacency_groups = new List<AdjancencyGroupObject>();
    /// <summary>
    /// Set by updateAdjancencies and cleared by doUpdateAdjacencies. It starts true, so the first
    /// updateDirtyAdjacencies call after construction computes the groups.
    /// </summary>
    public bool adjacencies_dirty = true;
    /// <summary>
    /// Once any updateAdjancencies(true) call sets this, it stays set until the next
    /// doUpdateAdjacencies reads and clears it, even if later calls pass false.
    /// </summary>
    public bool do_grow;
    public List<DORLERIO_GameObject> adjacency_group;
    /// <summary>
    /// Visited cells keyed by x, then y. The adjacency fill stores the group's type in each cell,
    /// so a later group can tell it has reached another type; the match fill stores "1" in every
    /// cell it visits.
    /// </summary>
    private Dictionary<int, Dictionary<int, string>> tested_cells;
    private List<DORLERIO_GameObject> matched_cells;
    /// <summary>
    /// Matched objects from the last checkMatch call, grouped by type and returned by
    /// getCraftingObjects. Reset at the start of each checkMatch and in destroy.
    /// </summary>
    private Dictionary<string, List<DORLERIO_GameObject>> crafting_objects = new Dictionary<string, List<DORLERIO_GameObject>>();
    /// <summary>
    /// Holds the very object passed to checkMatch. recursiveCheckMatch decrements its per-type
    /// counts in place as objects are taken.
    /// </summary>
    private JSONObject _maxes = new JSONObject();
    public delegate bool NotTouchingAnythingDelegate();
    /// <summary>
    /// Unit steps for the four directions, plus a rotation and a horizontal scale sign for each.
    /// Board y grows downward, so "up" is -1. recursiveCheckMatch iterates it by key, and
    /// changeRoom indexes it to look at the hero's neighbours.
    /// </summary>
    public Dictionary<string, Dictionary<string, int>> directions = new Dictionary<string, Dictionary<string, int>>{
        {"left", new Dictionary<string, int>{
            {"x", -1},
            {"y", 0},
            {"rotation", 0},
            {"scalex", -1}}},

        {"right", new Dictionary<string, int>{
            {"x", 1},
            {"y", 0},
            {"rotation", 0},
            {"scalex", 1}}},

        {"up", new Dictionary<string, int>{
            {"x", 0},
            {"y", -1},
            {"rotation", 270},
            {"scalex", 1}}},

        {"down", new Dictionary<string, int>{
            {"x", 0},
            {"y", 1},
            {"rotation", 90},
            {"scalex", 1}}}
    };
    /// <summary>
    /// Static table with the same entries as directions, usable without a Game instance.
    /// </summary>
    public static Dictionary<string, Dictionary<string, int>> s_directions = new Dictionary<string, Dictionary<string, int>>{
        {"left", new Dictionary<string, int>{
            {"x", -1},
            {"y", 0},
            {"rotation", 0},
            {"scalex", -1}}},

        {"right", new Dictionary<string, int>{
            {"x", 1},
            {"y", 0},
            {"rotation", 0},
            {"scalex", 1}}},

        {"up", new Dictionary<string, int>{
            {"x", 0},
            {"y", -1},
            {"rotation", 270},
            {"scalex", 1}}},

        {"down", new Dictionary<string, int>{
            {"x", 0},
            {"y", 1},
            {"rotation", 90},
            {"scalex", 1}}}
    };
    /// <summary>
    /// Either flood fill clears this when a group borders an object of another type. It is read
    /// through notTouchingAnything right after a fill to decide whether the group stands alone.
    /// </summary>
    private bool not_touching_anything = true;
    /// <summary>
    /// Count of blocking effects that are not in pa_important, such as fades and crafting moves.
    /// Each increment in this class is paired with a decrement that runs when the effect ends, and
    /// waitingForAnimations reports busy while the count is above zero.
    /// </summary>
    public int waiting_important_animation;
    public int waiting_parent_rescue_animation;
    /// <summary>
    /// Kind of house room the hero is in, as given by getBoostRoomType. changeRoom compares it with
    /// the new room's kind to decide whether to call the_ui.boostTextMove.
    /// </summary>
    public string boost_room_type = "";
    /// <summary>
    /// A static random value in [0, 1]. It is drawn when the class loads and redrawn on each
    /// initBoard and changeRoom call, so other code can share one random number per room entry.
    /// </summary>
    public static float random_change_room = UnityEngine.Random.value;
    /// <summary>
    /// Prepares a game but builds no room: it sets starting energy and board dimensions for the
    /// mode and creates the world and an empty board. start() or load() must follow to fill the
    /// world, and init2() then builds the layers.
    /// </summary>
    public Game(GFXSprite _layer, string _game_mode) : base ("Game")
    {
        Main.log("Unity build version: " + Assets.getConfig("steam_build_version").str);
        Main.log("Time of unity build: " + Assets.getConfig("steam_build_time").str);
        ScaleformAnimationCommon.ClearMatrixDataCache();
        // Each Game gets a fresh id; destroy() records its end time under this id in
        // Main.game_destroyed_time.
        Main.current_game_id++;
        Main.book_of_secrets.seed();
        Assets.clearTemporaryCachedTextures();
        if (Main.useWideScreen())
        {
            big_layer_dist = -(Main.getStageWidth() - Main.getScreenWidth()) / 2;
        }

        game_layer = _layer;
        // Runs before the first Assets.getConfig read below, so start_energy and the world size
        // are read after the year keys for the current difficulty have been applied.
        updateConfigByYears();
        hero_energy = Assets.getConfig("start_energy").f;
        // The first normal game after a shrine resurrection starts from shrine_start_energy and
        // clears Main.shrine_first_year_after_resurrecting.
        if (_game_mode == "normal" && Main.isFirstYearAfterShrineResurrection())
        {
            Main.shrine_first_year_after_resurrecting = false;
            hero_energy = Assets.getConfig("shrine_start_energy").f;
        }

        // A percentage cut comes first, then flat bonuses. A start of 200 with a 10 percent cut
        // gives 200 * 90 / 100 = 180, and 5 extra energy plus 20 boost points bring it to 205.
        // Timed mode then replaces the whole result with a number of seconds, which the timer in
        // init2 counts down.
        hero_energy *= 100 - Main.boosts.getBoostsProperties("less_energy_percentage");
        hero_energy /= 100f;
        hero_energy += Main.extra_energy_for_next_year;
        hero_energy += Main.boosts.getBoostsProperties("more_energy_pts");
        if (Main.timed_mode)
        {
            hero_energy = Assets.getConfig("timed_mode_seconds").f;
        }

        game_mode = _game_mode;
        int _board_width = Funcs.JSONToInt(Assets.getConfig("world_width"));
        int _board_height = Funcs.JSONToInt(Assets.getConfig("world_height"));
        // World size in rooms depends on the mode: the house is 4 by 2 rooms, the menu town 3 by
        // 1, and a forced custom room 3 by 3. The custom-room check comes last, so it overrides
        // the mode sizes.
        if (game_mode == "boost_room")
        {
            _board_width = 4;
            _board_height = 2;
        }

        if (game_mode == "menu")
        {
            _board_width = 3;
            _board_height = 1;
        }

        if (Main.force_custom_room != null && Main.force_custom_room != "")
        {
            _board_width = 3;
            _board_height = 3;
        }

        // One board object is reused for every room; initBoard clears it and world.load refills
        // it.
        world = new World(this, _board_width, _board_height);
        addChild(world, true);
        board = Board.createEmptyBoard(this);
        generic_speed = board.cell_width / 8f;
        fast_speed = board.cell_width / 2f;
        // Offsets the board by two cells on each axis in world units (pixels divided by 100). With
        // 80-pixel cells both offsets are -1.6.
        board.x = -2 * board.cell_width / 100f;
        board.y = -2 * board.cell_height / 100f;
        playable_area.x = 0;
        playable_area.y = 0;
        playable_area.width = Funcs.JSONToInt(Assets.getConfig("board_width")) * board.cell_width;
        playable_area.height = Funcs.JSONToInt(Assets.getConfig("board_height")) * board.cell_height;
        if (ModulesConfig.getState("game_board_borders"))
        {
            board_borders = new Board_Borders(this, board, layer_borders_on_top);
        }

        // Only normal games show the loading screen here; init2 hides it once the world is ready.
        if (_game_mode == "normal")
        {
            Scenes.showLoadingScreen();
        }
    }

    /// <summary>
    /// Sizes a full-screen bitmap to the camera view. The height is 2 × orthographicSize, the full
    /// vertical extent of an orthographic camera, and the width follows the aspect ratio plus 20
    /// units, placed at x = -3. With orthographicSize 5 and aspect 1.6 that is 10 by 36.
    /// </summary>
    public void adaptBigLayer(GFXBitmap _layer, bool _force_wide_screen = false, bool assume_square = false)
    {
        _force_wide_screen = true;
        if (Main.useWideScreen() || _force_wide_screen)
        {
            _layer.height = Camera.main.orthographicSize * 2;
            _layer.width = _layer.height * Camera.main.aspect + 20;
            _layer.x = -3;
        }
        else
        {
            _layer.scaleX = Main.getScaleX();
            _layer.scaleY = Main.getScaleY();
        }
    }

    /// <summary>
    /// Sprite version, used for vignettes, overlays and hurt effects. Without assume_square the
    /// sprite is sized like the bitmap version but without the margin. With assume_square only the
    /// x scale changes, computed from a raw width of the current width divided by 1.5. For example,
    /// orthographicSize 5, aspect 1.6 and width 9 give a raw width of 6 and an x scale of 16 / 6 *
    /// 2 = 5.33 times the old one.
    /// </summary>
    public void adaptBigLayer(GFXSprite _layer, bool _force_wide_screen = false, bool assume_square = false)
    {
        _force_wide_screen = true;
        if (Main.useWideScreen() || _force_wide_screen)
        {
            if (!assume_square)
            {
                _layer.height = Camera.main.orthographicSize * 2;
                _layer.width = _layer.height * Camera.main.aspect;
            }
            else
            {
                float _raw_width = _layer.width / 1.5f;
                _layer.height = Camera.main.orthographicSize * 2;
                Vector3 _ls = _layer.gameObject.transform.localScale;
                _ls.x = Camera.main.orthographicSize * 2 * Camera.main.aspect / _raw_width * _ls.x * 2;  // multiply by 2 to avoid background or foreground edges
                _layer.transform.localScale = _ls;
            }
            // The left offset is chosen by aspect band. 16:9 (about 1.78) gives -3, 16:10 (1.6)
            // gives -1.9, and 4:3 (about 1.33) gives -0.46.
            var screenRatio = Camera.main.aspect;
            if (screenRatio > 1.7f)
            {
                _layer.x = -3;
            }
            else if (screenRatio > 1.4)
            {
                _layer.x = -1.9f;
            }
            else
            {
                _layer.x = -0.4600f;
            }
        }
        else
        {
            _layer.scaleX = Main.getScaleX();
            _layer.scaleY = Main.getScaleY();
        }
    }

    /// <summary>
    /// Builds the save snapshot. Without a hero there is no board to save, so the pending save is
    /// cancelled through Persistance.cancelOnce and null is returned. Carried items are recorded
    /// with saveHeroItems(false), which leaves them on the board. The board is written into the
    /// world before world.serialize, so the snapshot includes the current room.
    /// </summary>
    public JSONObject serialize()
    {
        if (hero == null)
        {
            Persistance.cancelOnce();
            return null;
        }

        JSONObject _data = new JSONObject();
        _data.SetField("game_mode", game_mode);
        hero_energy = hero.energy;
        saveHeroItems(false);
        worldSaveCurrentBoard();
        _data.SetField("world", world.serialize());
        _data.SetField("hero", hero.serialize());
        _data.SetField("hero_energy", hero_energy);
        JSONObject j_items = new JSONObject();
        foreach (JSONObject _item in hero_items)
        {
            j_items.Add(_item);
        }

        _data.SetField("hero_items", j_items);
        _data.SetField("objects_rescued", objects_rescued);
        _data.SetField("current_turn", current_turn);
        _data.SetField("room_x", room_x);
        _data.SetField("room_y", room_y);
        _data.SetField("board", board.serialize());
        return _data;
    }

    /// <summary>
    /// Restores the counters from a snapshot and keeps the snapshot in load_state, then runs
    /// start(). start and initBoard read the world, room and hero from load_state, and init2 clears
    /// it once the first room is built.
    /// </summary>
    public void load(JSONObject _state)
    {
        load_state = _state;
        hero_energy = _state["hero_energy"].f;
        hero_items = _state["hero_items"].list;
        objects_rescued = Funcs.JSONToInt(_state["objects_rescued"]);
        current_turn = Funcs.JSONToInt(_state["current_turn"]);
        start();
    }

    /// <summary>
    /// Calls Assets.SetYearKey once per year from 0 up to current_difficulty in ascending order,
    /// then refreshes module config. Before training is complete, year 0 uses "training_0" and year
    /// i uses "training_i" when the year config has that field, otherwise "year_i". At difficulty
    /// 2, with only training_1 defined, the keys are training_0, training_1 and year_2.
    /// </summary>
    public void updateConfigByYears()
    {
        for (int i = 0; i <= Main.current_difficulty; i++)
        {
            // In timed mode the counter jumps to 15 on entry, so the first key applied is for year
            // 15.
            if (Main.timed_mode)
            {
                i = 15;
            }

            string _year_string = "year_" + i;
            if (!Main.training_complete)
            {
                if (i == 0)
                {
                    _year_string = "training_0";
                }
                else if (Assets.YearConfigHasField("training_" + i))
                {
                    _year_string = "training_" + i;
                }
            }

            Assets.SetYearKey(_year_string);
        }

        ModulesConfig.updateFromJson();
        Main.log("version1 / current year " + Main.current_year + " career " + Main.current_career + " current difficulty " + Main.current_difficulty + " current full career " + Main.current_full_career);
    }

    /// <summary>
    /// Fills the world for the current mode and then runs init2. init2 runs directly after loading
    /// a saved state, or as the callback passed to world.menu, world.tutorial or world.generate. A
    /// positive generate_test_worlds config diverts to test world generation and returns before any
    /// of this.
    /// </summary>
    public void start(bool _allow_test_worlds = true)
    {
        if (_allow_test_worlds && Assets.getConfig("generate_test_worlds") != null && Assets.getConfig("generate_test_worlds").i > 0)
        {
            Main.resetPerCareerValues();
            Main.generateTestWorlds(Convert.ToInt32(Assets.getConfig("generate_test_worlds").i));
            return;
        }

        // Adds the hard-unlock boost to the house room when hard mode need not be earned and the
        // boost is not already held.
        if (!Main.must_earn_hard_mode && !Main.boosts.hasBoost("boost_unlock_hard"))
        {
            Main.boosts.addBoostToRoom("boost_unlock_hard");
        }

        Main.dont_save = false;
        updateConfigByYears();
        switch (game_mode)
        {
            case "menu":
                if (load_state != null)
                {
                    world.loadState(load_state["world"]);
                    init2();
                }
                else
                {
                    world.menu(init2);
                }

                break;
            case "boost_room":
                if (Main.boost_room_data)
                {
                    Main.log("load boost room data");
                    world.loadState(Main.boost_room_data);
                    init2();
                }
                else
                {
                    Main.log("DONT load boost room data");
                    world.loadState(Main.boost_room_data);
                    init2();
                }

                break;
            case "tutorial":
                world.tutorial(init2);
                break;
            case "normal":
                if (load_state != null)
                {
                    world.loadState(load_state["world"]);
                    init2();
                }
                else
                {
                    world.generate(init2, Scenes.updateLoadingScreen);
                }

                break;
            default:
                Main.error("unknown game mode: " + game_mode, true);
                break;
        }
    }

    /// <summary>
    /// Builds the session once the world exists: display layers under game_layer, weather, controls
    /// and UI. It then enters the first room through initBoard with a start cell chosen by mode,
    /// and finally fades in or shows the year-passing scene. destroy removes the layers added here.
    /// </summary>
    public void init2()
    {
        Scenes.hideLoadingScreen();
        Assets.clearTemporaryCachedTextures();
        if (game_mode == "boost_room")
        {
            Main.hideBorders();
        }
        else
        {
            Main.showBorders();
        }

        ghost_child = new GhostChild(this, board);
        ambient_objects = new AmbientObjects(this, board);
        floor_layer.name = "floor_layer";
        game_layer.addChild(floor_layer, true);
        board.name = "board";
        game_layer.addChild(board, true);
        layer_adjancencies.name = "layer_adjancencies";
        game_layer.addChild(layer_adjancencies, true);
        extra_animations_layer.name = "extra_animations_layer";
        game_layer.addChild(extra_animations_layer, true);
        ghost_child.name = "ghost_child";
        game_layer.addChild(ghost_child, true);
        ghost_child.SetLayer("UI");
        layer_borders_on_top.name = "layer_borders_on_top";
        game_layer.addChild(layer_borders_on_top, true);
        the_weather = Game_Weather.GetGameWeather(this, board, ModulesConfig.getState("weather_animations"));
        hurt_layer.name = "hurt_layer";
        game_layer.addChild(hurt_layer, true);
        hurt_layer.SetLayer("UI");
        boost_room_type = getBoostRoomType();
        if (ModulesConfig.getState("fullscreen_overlays"))
        {
            fullscreen_overlays = GFXSprite.GetGFXSprite("Fullscreen Overlays");
            fullscreen_overlays.name = "fullscreen_overlays";
            if (Camera.main.aspect < 1.4f)
            {
                fullscreen_overlays.x = 0;
                hurt_layer.x = 0;
            }
            else
            {
                fullscreen_overlays.x = 0;
            }

            game_layer.addChild(fullscreen_overlays, true);
            fullscreen_overlays.SetLayer("UI");
        }

        the_weather.name = "the_weather";
        game_layer.addChild(the_weather, true);
        the_weather.SetLayer("UI");
        // Controls are attached as a component on this game's GameObject; destroy() calls
        // game_controls.destroy.
        game_controls = gameObject.AddComponent<Game_Controls>();
        game_controls.init(this, board);
        the_ui = new Game_UI(this, board);
        the_ui.name = "the_ui";
        game_layer.addChild(the_ui, true);
        the_ui.SetLayer("UI");
        the_ui.init();
        victory_layer.name = "victory_layer";
        game_layer.addChild(victory_layer, true);
        victory_layer.SetLayer("UI");
        switch (game_mode)
        {
            case "menu":
                Main.scribing.trackTownSpawn();
                // A forced hero position picks the town room and cell, and can make the hero walk
                // in from another cell as when leaving the house. It is reset once used, so later
                // entries fall back to room (0, 0) and cell (4, 7).
                if (Main.getForceHeroPosition() != null)
                {
                    if (Main.getForceHeroPosition()["walk_from_position"] != null && Main.getForceHeroPosition()["walk_from_position"].b)
                    {
                        walk_into_room = true;
                        start_room_from_x = Funcs.JSONToInt(Main.getForceHeroPosition()["walk_from_x"]);
                        start_room_from_y = Funcs.JSONToInt(Main.getForceHeroPosition()["walk_from_y"]);
                        walking_out_of_house = true;
                    }

                    initBoard(Funcs.JSONToInt(Main.getForceHeroPosition()["room_x"]), Funcs.JSONToInt(Main.getForceHeroPosition()["room_y"]), Funcs.JSONToInt(Main.getForceHeroPosition()["cell_x"]), Funcs.JSONToInt(Main.getForceHeroPosition()["cell_y"]));
                    Main.resetForceHeroPosition();
                }
                else
                {
                    initBoard(0, 0, 4, 7);
                }

                if (Game_UI.do_light_together_callback != null && !Main.show_year_passing)
                {
                    Game_UI.do_light_together_callback();
                }

                break;
            case "boost_room":
                // After a shrine respawn the hero starts in house room (0, 0) at cell (9, 3) and
                // sees a one-button message whose text depends on Main.shrine_type.
                if (Main.next_to_shrine)
                {
                    Main.next_to_shrine = false;
                    int _next_to_shrine_x = 0;
                    int _next_to_shrine_y = 0;
                    initBoard(_next_to_shrine_x, _next_to_shrine_y, 9, 3);
                    List<DialogOption> _shrine_dialog_options = new List<DialogOption>();
                    _shrine_dialog_options.Add(new DialogOption(Assets.translate("shrine_home_respawn_message_ok"), () =>
					{
						the_ui.hideHelpBox();
					}));
                    string _text = "";
                    if (Main.shrine_type == 1)
                    {
                        _text = Assets.translate("shrine_home_respawn_message");
                    }
                    else
                    {
                        _text = Assets.translate("shrine_home_respawn_message_easy");
                    }

                    the_ui.showHelpBox(_text, 0, 0, _shrine_dialog_options);
                }
                else
                {
                    // Otherwise the hero walks in. With a pending dark-house or light-together
                    // callback it enters room (3, 0) at cell (5, 6), and the callback runs after
                    // the room is built. Without one it enters room (2, 0) four rows above the
                    // bottom edge, walking up from two rows lower; a board height of 13 gives row
                    // 9 entered from row 11.
                    walk_into_room = true;
                    if (Game_UI.dark_house_callback != null)
                    {
                        int _dark_house_x = 3;
                        int _dark_house_y = 0;
                        int _dark_house_cell_x = 5;
                        int _dark_house_cell_y = 6;
                        start_room_from_x = _dark_house_cell_x;
                        start_room_from_y = _dark_house_cell_y;
                        initBoard(_dark_house_x, _dark_house_y, _dark_house_cell_x, _dark_house_cell_y);
                        Game_UI.dark_house_callback();
                    }
                    else if (Game_UI.do_light_together_callback2 != null)
                    {
                        int _dark_house_x = 3;
                        int _dark_house_y = 0;
                        int _dark_house_cell_x = 5;
                        int _dark_house_cell_y = 6;
                        start_room_from_x = _dark_house_cell_x;
                        start_room_from_y = _dark_house_cell_y;
                        initBoard(_dark_house_x, _dark_house_y, _dark_house_cell_x, _dark_house_cell_y);
                        Game_UI.do_light_together_callback2();
                    }
                    else
                    {
                        int _cell_x = 6;
                        int _cell_y = board.board_height - 2 - 2;
                        start_room_from_x = _cell_x;
                        start_room_from_y = _cell_y + 2;
                        initBoard(2, 0, _cell_x, _cell_y);
                        if (!Main.cat_was_introduced)
                        {
                            world.introduceCat(hero);
                        }
                    }
                }

                break;
            default:
                // In normal mode the hero and the mayor walk in from cell (1, 6). Only a fresh
                // game, not a loaded one, is tracked as a forest entry.
                Main.scribing.setObjectsToRescue(world.objects_to_rescue);
                Main.scribing.setWorldSize(world.world_width, world.world_height);
                if (game_mode == "normal")
                {
                    mayor_walks = true;
                    walk_into_room = true;
                    start_room_from_x = 1;
                    start_room_from_y = 6;
                    if (load_state == null)
                    {
                        Main.scribing.trackForestEnter(Convert.ToInt32(hero_energy));
                    }
                }

                // The start cell is (5, 6), or (4, 7) in the tutorial, or (9, 6) while teleport
                // teaching is below state 3. Passing true lets initBoard move objects off the
                // walking route from the entry cell.
                int _cell_x2 = 5;
                int _cell_y2 = 6;
                if (game_mode == "tutorial")
                {
                    the_ui.hideEnergyImmediately();
                    _cell_x2 = 4;
                    _cell_y2 = 7;
                    Main.scribing.trackTutorialStart();
                }
                else if (Main.teleport_teach_state < 3)  	// hero starts in a different place at first game to allow to show how to use teleports
                {
                    _cell_x2 += 4;
                }

                initBoard(Funcs.JSONToInt(Assets.getConfig("start_room_x")), Funcs.JSONToInt(Assets.getConfig("start_room_y")), _cell_x2, _cell_y2, true);
                break;
        }

        // The saved state applies only to the first room; clearing it makes later initBoard calls
        // use their arguments.
        load_state = null;
        if (Main.show_year_passing)
        {
            Main.show_year_passing = false;
            hero.setIdleAnimation(-1);
            Scenes.showYearPassing();
        }
        else
        {
            // The fade-in counts as a blocking animation until its callback runs.
            waiting_important_animation++;
            hero.setIdleAnimation(-1);
            Main.fadeToNull(.1f, () =>
			{
				waiting_important_animation--;
			});
        }

        // Timed mode uses energy as a clock. A DOTween sequence with id "timer" waits one second,
        // runs the callback, and loops with no end (SetLoops(-1)). A tick removes one energy while
        // the hero has energy left, the goal is not reached and no doctor interaction is running.
        // The sequence kills itself once timed mode is off.
        if (Main.timed_mode)
        {
            Sequence s = DOTween.Sequence();
            s.id = "timer";
            s.AppendInterval(1f);
            s.AppendCallback(() =>
			{
				if (!Main.timed_mode)
				{
					DOTween.Kill("timer");
				}
				else if (Main.game != null && Main.game.hero != null && Main.game.hero.energy > 0 && !Main.game.creachedGoal() && !Doctor.interacting)
				{
					if (Main.game.hero_energy <= 1 && !Game_Controls._could_move)
					{
					}
					else
					{
						Main.game.hero.energy -= 1;
					}

					if (Main.game.the_ui != null)
					{
						Main.game.the_ui.update();
					}
				}
			});
            s.SetLoops(-1);
        }
    }

    /// <summary>
    /// Tears down the session: records the end time, empties and detaches each layer, and destroys
    /// the weather, UI, floor, board and world. It then removes anything still under game_layer and
    /// drops references and collections, so the Game holds no scene objects. Most fields are null
    /// afterwards, so nothing should call into it.
    /// </summary>
    public override void destroy()
    {
        Main.game_destroyed_time[Main.current_game_id] = Convert.ToInt32(Time.time);
        game_controls.destroy();
        game_layer.removeChild(the_ui);
        if (fullscreen_overlays != null)
        {
            Funcs.removeAllChildren(fullscreen_overlays);
            game_layer.removeChild(fullscreen_overlays);
        }

        Funcs.removeAllChildren(layer_adjancencies);
        game_layer.removeChild(layer_adjancencies);
        Funcs.removeAllChildren(extra_animations_layer);
        game_layer.removeChild(extra_animations_layer);
        Funcs.removeAllChildren(ghost_child);
        game_layer.removeChild(ghost_child);
        the_weather.Clear();
        Funcs.removeAllChildren(hurt_layer);
        game_layer.removeChild(hurt_layer);
        Funcs.removeAllChildren(floor_layer);
        game_layer.removeChild(floor_layer);
        Funcs.removeAllChildren(layer_borders_on_top);
        game_layer.removeChild(layer_borders_on_top);
        Funcs.removeAllChildren(victory_layer);
        game_layer.removeChild(victory_layer);
        if (board_borders != null)
        {
            board_borders.destroy();
        }

        the_weather.destroy();
        the_ui.destroy();
        floor.destroy();
        game_layer.removeChild(board);
        board.destroy();
        world.destroy();
        if (game_layer.numChildren > 0)
        {
            while (game_layer.numChildren > 0)
            {
                game_layer.removeChildAt(0);
            }
        }

        pa_important.destroy();
        pa_extra.destroy();
        hero_items = new List<JSONObject>();
        world = null;
        board = null;
        floor = null;
        floor_layer = null;
        extra_animations_layer = null;
        board_borders = null;
        layer_borders_on_top = null;
        hurt_layer = null;
        victory_layer = null;
        victory_music = null;
        hero = null;
        game_layer = null;
        layer_adjancencies = null;
        current_adjancencies = null;
        drawn_adjacencies = null;
        latest_rescued_kid_data = null;
        latest_rescued_kid = null;
        pa_important = null;
        pa_extra = null;
        the_ui = null;
        the_weather = null;
        fullscreen_overlays = null;
        overlay_vignete = null;
        overlay_texture = null;
        game_controls = null;
        ghost_child = null;
        ambient_objects = null;
        grow_list = new List<ArrayList>();
        all_adjacency_groups = new List<AdjancencyGroupObject>();
        adjacency_group = new List<DORLERIO_GameObject>();
        tested_cells = new Dictionary<int, Dictionary<int, string>>();
        matched_cells = new List<DORLERIO_GameObject>();
        crafting_objects = new Dictionary<string, List<DORLERIO_GameObject>>();
        Assets.clearTemporaryCachedTextures();
        dispose();
    }

    /// <summary>
    /// Plays a full-screen hurt effect unless it is switched off globally or by module config. Any
    /// effect still in hurt_layer is removed first, and removeHurtAnimations is passed as the end
    /// callback so the sprite clears itself.
    /// </summary>
    public void hurtAnimation(string _animation = "harm", float _alpha = 1)
    {
        if (Main.no_hurt_animations)
        {
            return;
        }

        if (!ModulesConfig.getState("fullscreen_hurt_animations"))
        {
            return;
        }

        removeHurtAnimations();
        GenericAnimationSprite _hurt = Assets.getGenericSprite(_animation, "modular", false);
        _hurt.alpha = _alpha;
        adaptBigLayer(_hurt);
        hurt_layer.addChild(_hurt, true);
        _hurt.playAnimation("idle1", 1, 0, 0, removeHurtAnimations);
    }

    public void removeHurtAnimations()
    {
        while (hurt_layer.numChildren > 0)
        {
            hurt_layer.removeChildAt(0, true);
        }
    }

    /// <summary>
    /// Runs the animations once controls exist. When every target is rescued and the hero is
    /// outside the start room, the hero is sent home; otherwise it checks whether the victory
    /// sequence should start. It then checks for hero death and updates the book of secrets.
    /// </summary>
    public void loop()
    {
        if (game_controls != null)
        {
            animationsHandler();
        }

        // objects_to_rescue > 0 keeps a world with nothing to rescue from counting as finished,
        // since creachedGoal would see 0 >= 0.
        if (world != null && world.objects_to_rescue > 0 && !isStartRoom() && creachedGoal())
        {
            if (hero != null)
            {
                hero.moveBackHome(false);
            }
        }
        else
        {
            testForVictoryAnimation(false);
        }

        if (hero != null)
        {
            hero.testDie();
        }

        Main.book_of_secrets.update();
    }

    /// <summary>
    /// True once objects_rescued reaches world.objects_to_rescue, for example 6 of 6.
    /// Main.force_reached_goal makes one call return true and is then cleared, so the override acts
    /// once.
    /// </summary>
    public bool creachedGoal()
    {
        if (Main.force_reached_goal)
        {
            Main.force_reached_goal = false;
            return true;
        }

        return objects_rescued >= world.objects_to_rescue;
    }

    /// <summary>
    /// Depth-sorts the board tiles by y, then advances both animation groups at the controls'
    /// animation speed; the UI animates at a fixed speed of 1.
    /// </summary>
    public void animationsHandler()
    {
        Funcs.sortChildrenByY(board.tiles_layer);
        if (pa_important != null)
        {
            pa_important.updateAnimations(game_controls.animation_speed);
        }

        if (pa_extra != null)
        {
            pa_extra.updateAnimations(game_controls.animation_speed);
        }

        if (the_ui != null)
        {
            the_ui.updateAnimations(1);
        }

        if (the_weather != null)
        {
            the_weather.updateParticles();
            the_weather.updateWind();
        }

        if (ambient_objects != null)
        {
            ambient_objects.update();
        }
    }

    /// <summary>
    /// Builds one room on the shared board and places the hero. The board is cleared and refilled
    /// from the world before obstacles are moved. The hero gets energy and items before adjacencies
    /// and UI update. Behaviours, weather and depth sorting run after all objects and floor
    /// decorations exist. With load_state set, the saved room and previous room replace the
    /// arguments and walk-in is turned off.
    /// </summary>
    public void initBoard(int _room_x, int _room_y, int _cell_x, int _cell_y, bool _move_object_if_over_place = false)
    {
        random_change_room = UnityEngine.Random.value;
        if (load_state != null)
        {
            _move_object_if_over_place = false;
            walk_into_room = false;
            last_room_x = Funcs.JSONToInt(load_state["last_room_x"]);
            last_room_y = Funcs.JSONToInt(load_state["last_room_y"]);
            room_x = Funcs.JSONToInt(load_state["room_x"]);
            room_y = Funcs.JSONToInt(load_state["room_y"]);
        }
        else
        {
            // A normal entry shifts the current room into last_room, which putHeroItems and the
            // tracking calls report as the room the objects came from.
            last_room_x = room_x;
            last_room_y = room_y;
            room_x = _room_x;
            room_y = _room_y;
            Main.scribing.setRoom(_room_x, _room_y);
        }

        // Ambient objects and borders belong to the previous room and are removed before the board
        // is cleared; both are rebuilt later in this method.
        ambient_objects.removeAllObjects();
        if (board_borders != null)
        {
            board_borders.removeBorders();
        }

        board.clear();
        if (!world.load(board, room_x, room_y))
        {
            Main.error("world not inited, or cant find room " + room_x + " " + room_y + " on it. World width " + world.world_width + " height " + world.world_height, true);
        }

        Main.book_of_secrets.createSortedObjectsList(board);
        // The previous room's floor is destroyed and its layer emptied; a new Floor is created
        // further down, after doors and hero are set up.
        if (floor != null)
        {
            floor.destroy();
            while (floor_layer.numChildren > 0)
            {
                floor_layer.removeChildAt(0);
            }
        }

        // While the basement is open but unused, the house stairs play their unlock animation once
        // and then hold on "new".
        if (game_mode == "boost_room" && canGoToBasement() && !basementUsed())  // must be after world.load
        {
            DORLERIO_GameObject _stairs = board.findObjectOfType("home_stairs_down");
            if (_stairs != null)
            {
                _stairs.the_ani_sprite.playAnimation("unlock", 1, 0, 0, () =>
				{
					_stairs.the_ani_sprite.playAnimation("new");  // must play new so sequence stops
				});
            }
        }

        // Clears the route from the entry cell to the hero's cell. For each cell from
        // getCellsBetween, the whole object there (its top parent) is moved off the route unless
        // it is the mayor, a door, a wall or an exclusion zone. The loop reuses _cell_x and
        // _cell_y, so afterwards they hold the last cell returned, where the hero is created
        // below.
        if (_move_object_if_over_place && game_mode != "tutorial")  // in tutorial initial positions never matter
        {
            List<string> _walking_out_obstacles = Board.getCellsBetween(start_room_from_x, start_room_from_y, _cell_x, _cell_y);
            foreach (string _from_pos_string in _walking_out_obstacles)
            {
                Point _from_pos = Funcs.stringToPoint(_from_pos_string);
                _cell_x = Convert.ToInt32(_from_pos.x);
                _cell_y = Convert.ToInt32(_from_pos.y);
                DORLERIO_GameObject _to_move = board.getObjectAt(_cell_x, _cell_y);
                while (_to_move != null && _to_move.the_parent != null)
                {
                    _to_move = _to_move.the_parent;  // move the parent object, not its part
                }

                if (_to_move != null && _to_move.type != "mayor" && _to_move.type != "door" && _to_move.type != "wall" && _to_move.type != "exclusion_zone")  
                {
                    Main.log("--------- moving " + _to_move.type + " out of the way...");
                    // Retries while the chosen cell is the cleared cell or the object touches a
                    // type listed in avoid_spawning_next_to; the counter allows at most 101 tries.
                    // A null from findEmptyCell stops the loop at once and leaves the object at
                    // its last position.
                    int _safeguard = 100;
                    List<string> _avoid_spawning_next_to = new List<string>();
                    JSONObject _aa = _to_move.getDetail("avoid_spawning_next_to");
                    if (_aa != null)
                    {
                        foreach (JSONObject _type in _aa.list)
                        {
                            _avoid_spawning_next_to.Add(_type.str);
                        }
                    }

                    Point _result;
                    do
                    {
                        _result = board.findEmptyCell(true, _to_move.type, _walking_out_obstacles);
                        if (_result != null)
                        {
                            _to_move.moveTo(Convert.ToInt32(_result.x), Convert.ToInt32(_result.y), 0);
                        }
                        else
                        {
                            break;
                        }
                    } while (_safeguard-- > 0 && (((_result.x == _cell_x && _result.y == _cell_y)) || (_to_move.getDetail("avoid_spawning_next_to") != null && _to_move.isTouchingType(_avoid_spawning_next_to))));
                    if (_result != null)
                    {
                        Main.log("--------- moved " + _to_move.type + " to " + _result.x.ToString() + " " + _result.y.ToString());
                    }
                    else
                    {
                        Main.log("-----couldn't move!");
                    }
                }
            }
        }

        if (load_state != null)
        {
            // Loading puts the hero back on its saved cell. Anything standing there except a door
            // is removed, and board.addObjectAtRandom adds a new object of its type; the old
            // object's data is not passed on.
            DORLERIO_GameObject _under_hero = board.getObjectAt(Funcs.JSONToInt(load_state["hero"]["tile"]["cell_x"]), Funcs.JSONToInt(load_state["hero"]["tile"]["cell_y"]));
            if (_under_hero != null && _under_hero.type == "door")  // hero during loading should stay in the map
            {
                _under_hero = null;
            }

            if(_under_hero != null) {
            	board.removeObject(_under_hero);
            }
            hero = board.createObjectAt(Funcs.JSONToInt(load_state["hero"]["tile"]["cell_x"]), Funcs.JSONToInt(load_state["hero"]["tile"]["cell_y"]), "hero") as Hero;
            if(_under_hero != null) {
            	board.addObjectAtRandom(_under_hero.type);
            }
            hero.load(load_state["hero"]);
        }
        else
        {
            hero = board.createObjectAt(_cell_x, _cell_y, "hero") as Hero;
        }

        the_ui.clearQueuedChatter();
        // Energy and carried items move onto the new hero before adjacencies are computed, so the
        // fills see the carried objects and skip them through hero.hasItem.
        hero.energy = hero_energy;
        hero.was_weak = hero.isWeak();
        putHeroItems();
        hero.setIdleAnimation(-1);  	// normal idle animation for all rooms
        // Marks the groups dirty and computes them at once, so the counters are right before the
        // room is shown.
        updateAdjancencies();
        updateDirtyAdjacencies();
        the_ui.update();
        ambient_objects.initBoard();
        setFullScreenOverlay();
        // Walk-in: the hero and its items are created at their final cells, shifted back by the
        // distance to the entry cell, and animated forward. Board rows grow downward while world y
        // grows upward, hence the -100 divisor for y. Entering from (1, 6) to (5, 6) with 80-pixel
        // cells shifts the hero 3.2 units left, and it walks 3.2 units right.
        if (walk_into_room)
        {
            // With a forced custom room and teleporting enabled, the hero is sent straight to that
            // room instead of walking in, and the force is cleared.
            if (World.TELEPORT_HERO_TO_CUSTOM_ROOM && Main.force_custom_room != null && Main.force_custom_room != "")
            {
                walk_into_room = false;
                Point _pos = World.getCustomRoomPosForCustomForce();
                hero.moveToRoom(Convert.ToInt32(_pos.x), Convert.ToInt32(_pos.y));
                Main.force_custom_room = null;
            }
            else
            {
                float _speed = generic_speed * 1.5f;
                float _dest_x = hero.x;
                float _dest_y = hero.y;
                float _move_x_by = (start_room_from_x - hero.tile.cell_x) * board.cell_width / 100f;
                float _move_y_by = (start_room_from_y - hero.tile.cell_y) * board.cell_height / -100f;
                hero.x += _move_x_by;   	// start from the entry position
                hero.y += _move_y_by;
                if (_move_x_by > 0 && hero.hasBehaviorType("Flip"))
                {
                    (hero.getBehaviourOfType("Flip") as Flip).faceRight(hero);
                }

                bool _walk_ani = walking_out_of_house;
                DORLERIO_GameObject _house_obj = null;
                // Leaving the house: house_2 opens now so it is visible before the hero fades in
                // from alpha 0, and the move's end callback closes it. _walk_ani captures the flag
                // because walking_out_of_house is reset at the end of this method, before the move
                // finishes.
                if (walking_out_of_house)
                {
                    _house_obj = board.findObjectOfType("house_2");
                    if (_house_obj != null)
                    {
                        if (_house_obj.the_parent != null)
                        {
                            _house_obj = _house_obj.the_parent;  // play the parent object, not its part
                        }

                        _house_obj.the_ani_sprite.playAnimation("open");  // needs to run here because hero must appear after it
                    }
                    else
                    {
                        Main.error("cant find object house_2", true);
                    }

                    hero.alpha = 0;  // hide hero;
                    ProceduralAnimationAlpha _a = new ProceduralAnimationAlpha(pa_important, hero, 1, 5);
                }

                ProceduralAnimationMove _m = new ProceduralAnimationMove(pa_important, hero, _dest_x, _dest_y, _speed, () =>
				{
					if (_walk_ani)
					{
						Sounds.play("Door_Close_Wood");
						_house_obj.the_ani_sprite.playAnimation("closing", 1);  // close house door after open animation
					}
				});
                foreach (DORLERIO_GameObject _item in hero.items)
                {
                    _dest_x = _item.x;
                    _dest_y = _item.y;
                    _item.x += _move_x_by;
                    _item.y += _move_y_by;
                    ProceduralAnimationMove _m2 = new ProceduralAnimationMove(pa_important, _item, _dest_x, _dest_y, _speed);
                }

                hero.setWalkAnimation();
                if (mayor_walks)
                {
                    // Only the mayor's x is shifted, so it slides sideways by the same amount as
                    // the hero, then mutters and idles on arrival.
                    DORLERIO_GameObject _mayor = board.findObjectOfType("mayor");
                    if (_mayor != null)
                    {
                        int _mayor_dest_x = Convert.ToInt32(_mayor.x);
                        _mayor.x += _move_x_by;
                        ProceduralAnimationMove _m_mayor = new ProceduralAnimationMove(pa_important, _mayor, _mayor_dest_x, _mayor.y, _speed, () =>
						{
							Mayor.maybeMutter(_mayor);
							_mayor.setIdleAnimation(-1);
						});
                        _mayor.the_ani_sprite.playAnimation("walk");
                    }
                    else
                    {
                        Main.error("cant find object mayor", true);
                    }
                }
            }
        }

        // Walk-in options apply to this entry only and are reset for the next one.
        mayor_walks = false;
        walking_out_of_house = false;
        walk_into_room = false;
        board.updateDoors();
        board.setDoorsSigns();
        board.updateDoorShadows(world);
        board.floorMessage();
        hero.showObjectsItCanGrab();
        floor = new Floor(Funcs.JSONToInt(Assets.getConfig("board_width")), Funcs.JSONToInt(Assets.getConfig("board_height")), board.cell_width, board.cell_height, board, game_mode, this);
        floor_layer.addChild(floor, true);
        GenericAnimationSprite _floor_decoration;
        // Tutorial rooms get a numbered path decoration: (0,0) is 1, (1,0) is 2, (1,1) is 3, (1,2)
        // is 4, (0,2) is 5 and (0,1) is 6, and any other room gives an empty id. Path 1 is left
        // out while the hero carries something. These checks use the arguments, not room_x and
        // room_y.
        if (game_mode == "tutorial")
        {
            string _path_id = "";
            if (_room_x == 0 && _room_y == 0)
            {
                _path_id = "1";
            }
            else if (_room_x == 1 && _room_y == 0)
            {
                _path_id = "2";
            }
            else if (_room_x == 1 && _room_y == 1)
            {
                _path_id = "3";
            }
            else if (_room_x == 1 && _room_y == 2)
            {
                _path_id = "4";
            }
            else if (_room_x == 0 && _room_y == 2)
            {
                _path_id = "5";
            }
            else if (_room_x == 0 && _room_y == 1)
            {
                _path_id = "6";
            }

            if (ModulesConfig.getState("tutorial_paths"))
            {
                if (!(_path_id == "1" && hero.numItems() > 0))
                {
                    _floor_decoration = Assets.getGenericGfx("tutorial_path_" + _path_id + "b");
                    _floor_decoration.x = board.cell_width / 100f;
                    _floor_decoration.y = board.cell_height / -100f;
                    floor_layer.addChild(_floor_decoration, true);
                }
            }
        }

        if (isHouseExterior() && ModulesConfig.getState("house_exterior_path"))
        {
            GenericAnimationSprite _hep = Assets.getGenericGfx("house_exterior_path_left");
            _hep.x = board.cell_width / 100f;
            _hep.y = board.cell_height / -100f;
            floor_layer.addChild(_hep, true);
            _hep = Assets.getGenericGfx("house_exterior_path_right");
            _hep.x = board.cell_width / 100f;
            _hep.y = board.cell_height / -100f;
            floor_layer.addChild(_hep, true);
        }

        // The bandstand is placed from cell sizes. With 80-pixel cells, x is (240 + 40) / 100 =
        // 2.8 and y is (240 + 20) / -100 = -2.6.
        if (isBandstandRoom())
        {
            _floor_decoration = Assets.getGenericSprite("bandstand");
            floor_layer.addChild(_floor_decoration, true);
            _floor_decoration.x = (board.cell_width * 3 + board.cell_height / 2) / 100f;
            _floor_decoration.y = (board.cell_height * 3 + board.cell_height / 4) / -100f;
        }

        if (game_mode == "boost_room")
        {
            // Once the cat has been introduced, each time a house room is built a cat that is not
            // being carried is removed and a sleeping one is added through
            // board.addObjectAtRandom.
            if (Main.cat_was_introduced)
            {
                DORLERIO_GameObject _svc = board.findObjectOfType("housecat_awake");
                if (_svc == null)
                {
                    _svc = board.findObjectOfType("housecat_sleeping");
                }

                if (_svc != null && _svc.grabed_by == null)
                {
                    board.removeObject(_svc);
                    board.addObjectAtRandom("housecat_sleeping");
                }
            }

            // Room-specific rugs are placed in cell units converted to world units. Room (2, 0)
            // gets two, and rooms (3, 0) and (3, 2) get one each.
            if (room_x == 2 && room_y == 0)
            {
                GenericAnimationSprite _hdr = Assets.getGenericSprite("house_deco_rugbear_left");
                floor_layer.addChild(_hdr, true);
                _hdr.x = 0.5f * board.cell_width / 100;
                _hdr.y = 6f * board.cell_height / -100;
                _hdr = Assets.getGenericSprite("house_deco_rugbear_right");
                floor_layer.addChild(_hdr, true);
                _hdr.x = 9.5f * board.cell_width / 100;
                _hdr.y = 6f * board.cell_height / -100;
            }

            if (room_x == 3 && room_y == 0)
            {
                GenericAnimationSprite _hdf = Assets.getGenericSprite("house_deco_flamerug");
                floor_layer.addChild(_hdf, true);
                _hdf.x = 4.5f * board.cell_width / 100;
                _hdf.y = 4.75f * board.cell_height / -100;
            }

            if (room_x == 3 && room_y == 2)
            {
                GenericAnimationSprite _hdb = Assets.getGenericSprite("house_deco_bearrug");
                floor_layer.addChild(_hdb, true);
                _hdb.x = 1.5f * board.cell_width / 100;
                _hdb.y = 5.8f * board.cell_height / -100;
            }

            // Objects resting on other objects start hopping when their unseen_highlight detail is
            // true.
            foreach (DORLERIO_GameObject _shc in board.objects_list)
            {
                if (_shc.objects_on_top != null)
                {
                    foreach (ObjectOnTop _objon in _shc.objects_on_top)
                    {
                        DORLERIO_GameObject _obj = _objon.game_object;
                        if (_obj.getDetail("unseen_highlight") != null && _obj.getDetail("unseen_highlight").b)
                        {
                            _obj.startHopping();
                        }
                    }
                }
            }
        }

        if (game_mode == "normal" && room_x == 0 && room_y == 0 && Main.teleport_teach_state < 3)  // first time forcing the player close to the mayor
        {
            // While teleport teaching is below state 3, entering the start room of a normal game
            // sets Main.talk_to_mayor and makes the mayor interact right away.
            Main.talk_to_mayor = true;  // (leaving barrier so that hero has a place to wait for teleport)
            DORLERIO_GameObject _mayor = board.findObjectOfType("mayor");
            if (_mayor != null)
            {
                _mayor.interact();
            }
        }

        if (board_borders != null)
        {
            board_borders.createBorders();
        }

        // Weather and behaviours are initialised only after every object, floor and border of the
        // room exists.
        the_weather.init();
        the_weather.update();
        board.initAllBehaviors();  	// initialize labels and behaviors
        ghost_child.enterRoom();
        hero.clearIdleAnimation();
        if ((game_mode == "tutorial") && (_room_x == 0 && _room_y == 0))
        {
            DORLERIO_GameObject _parent = board.findObjectOfType("parent");
            int _tutorial_state = Funcs.JSONToInt(_parent.getDetail("tutorial_1_state"));
            if (_parent != null && _tutorial_state != 2)
            {
                world.playFirstTutorialRoomAnimations(board);
            }
        }

        // A custom room hint takes priority; the persisted-objects hint shows only when
        // showCustomRoomHint returns false.
        if (!the_ui.showCustomRoomHint(_room_x, _room_y))
        {
            the_ui.showPersistedObjectsHint();
        }

        the_ui.testIfShouldGetBookOfSecretsOnThisCustomRoom(_room_x, _room_y);
        Funcs.sortChildrenByY(board.tiles_layer);  // sort after floor text creation, as text determines final gfx sort depth
        board.instantlyUpdateFloorText();
    }

    /// <summary>
    /// Bookkeeping after each hero move. Stepping onto a door does not count as a turn: growth is
    /// not requested, current_turn stays the same, and the board loop is told the hero is over a
    /// door. The dirty flag set here is handled later by updateDirtyAdjacencies.
    /// </summary>
    public void incMove()
    {
        updateAdjancencies(!hero.checkIfOverDoor());
        board.loop(hero.checkIfOverDoor());
        hero.showObjectsItCanGrab();
        if (!hero.checkIfOverDoor())
        {
            current_turn++;
        }

        the_ui.update();
        ghost_child.moveIfInBlizzard();
    }

    /// <summary>
    /// Whole hours from turns, wrapping every 24. With 10 turns per hour, turn 253 gives 253 / 10 =
    /// 25 and 25 % 24 = 1; integer division drops the partial hour.
    /// </summary>
    public int getHour()
    {
        return current_turn / Funcs.JSONToInt(Assets.getConfig("turns_per_hour")) % 24;
    }

    public float getFractionalHour()
    {
        // Float form of getHour: turn 253 at 10 turns per hour gives 25.3 % 24 = 1.3.
        return current_turn / Assets.getConfig("turns_per_hour").f % 24;
    }

    public int getDay()
    {
        // Days start at 1: turn 253 at 10 turns per hour gives 1 + 25 / 24 = 2.
        return 1 + current_turn / Funcs.JSONToInt(Assets.getConfig("turns_per_hour")) / 24;
    }

    /// <summary>
    /// Queues growth into an empty in-bounds cell and returns true; nothing is created yet. Several
    /// groups can queue the same cell in one pass, so the creation loop checks that the cell is
    /// still empty before using it.
    /// </summary>
    public bool tryToGrow(string _type, int _cell_x, int _cell_y, int _from_x, int _from_y)
    {
        if (!board.outOfLimits(_cell_x, _cell_y) && board.getObjectAt(_cell_x, _cell_y) == null)
        {
            grow_list.Add(new ArrayList { _cell_x, _cell_y, _type, _from_x, _from_y });
            return true;
        }

        return false;
    }

    /// <summary>
    /// Runs the deferred recalculation only if something has marked it dirty.
    /// </summary>
    public void updateDirtyAdjacencies()
    {
        if (adjacencies_dirty)
        {
            doUpdateAdjacencies();
        }
    }

    /// <summary>
    /// Only marks work to do. The recalculation runs on the next updateDirtyAdjacencies, so several
    /// calls within one move cost a single pass. Calling this during world generation is reported
    /// as an error.
    /// </summary>
    public void updateAdjancencies(bool _grow = false)
    {
        if (DORLERIO_GameObject.world_generation_stage)
        {
            Main.error("cant call updateAdjancencies when generating world", true);
        }

        adjacencies_dirty = true;
        if (_grow)
        {
            do_grow = true;
        }
    }

    /// <summary>
    /// Rebuilds all adjacency groups in three phases. A flood fill over the interior cells collects
    /// groups of types that have adjancencies_start_at. A second loop grows or collapses patches
    /// and records which groups earn a counter. The last step redraws counters if anything changed
    /// and creates queued growths. The scan covers columns and rows from 3 to the size minus 4; a
    /// 16-wide board scans columns 3 to 12.
    /// </summary>
    private void doUpdateAdjacencies()
    {
        // The grow request and dirty flag are cleared first, so calls to updateAdjancencies made
        // during this pass, such as the one for each new growth below, set them again for the next
        // pass.
        bool _grow = do_grow;
        do_grow = false;
        adjacencies_dirty = false;
        if (the_weather != null)
        {
            the_weather.update();  // after each player move colapsing objects may stop being obstacles for patches, must update patch color
        }

        current_adjancencies = new List<CurrentAdjancency>();
        adjacencies_changed = false;
        Dictionary<string, int> _num_objects_in_hoard = new Dictionary<string, int>();
        grow_list = new List<ArrayList>();
        tested_cells = new Dictionary<int, Dictionary<int, string>>();
        all_adjacency_groups = new List<AdjancencyGroupObject>();
        DORLERIO_GameObject _current_object;
        int _board_height = board.board_height;
        int _board_width = board.board_width;
        int _num_adjacencies = 0;
        for (int _j = 3; _j < _board_height - 2 - 1; _j++)
        {
            for (int _i = 3; _i < _board_width - 2 - 1; _i++)
            {
                if (!tested_cells.ContainsKey(_i) || !tested_cells.ContainsKey(_i) || !tested_cells[_i].ContainsKey(_j))  // save time by not testing already visited cells
                {
                    _current_object = board.getObjectAt(_i, _j);
                    // Only objects whose adjancencies_start_at is set and non-zero start a group,
                    // and carried objects are ignored. tested_cells is shared across the whole
                    // scan, so a cell already reached by an earlier group's fill is skipped.
                    if (_current_object != null && !hero.hasItem(_current_object) && _current_object.getDetail("adjancencies_start_at") != null && _current_object.getDetail("adjancencies_start_at").n != 0)
                    {
                        not_touching_anything = true;
                        adjacency_group = new List<DORLERIO_GameObject>();
                        _num_adjacencies = recursiveCheckAdjancencies(_current_object.type, _i, _j);
                        // The group's size, members, first-found object and isolation flag are
                        // stored now and handled in the second loop, once every group is known.
                        all_adjacency_groups.Add(new AdjancencyGroupObject(_num_adjacencies, adjacency_group, _current_object, notTouchingAnything()));
                    }
                }
            }
        }

        int _gen_ani_wait = 0;
        foreach (AdjancencyGroupObject _obj in all_adjacency_groups)
        {
            _current_object = _obj.gobject;
            if (_current_object.destroyed)  // some objects will destroy others during creation
            {
                continue;
            }

            adjacency_group = _obj.group;
            _num_adjacencies = _obj.num_adjacencies;
            if ((_current_object.getDetail("grow_every") != null && _current_object.getDetail("grow_every").n != 0) || (_current_object.getDetail("collapse_after") != null && _current_object.getDetail("collapse_after").n != 0))  // grow collapse nature
            {
                // find newest object in group, used below
                DORLERIO_GameObject _youngest_object = null;
                // The youngest member is the one with the highest creation_turn; on ties the first
                // one found wins, since the comparison is strict.
                foreach (DORLERIO_GameObject _gr in adjacency_group)
                {
                    if (_youngest_object == null || _youngest_object.creation_turn < _gr.creation_turn)
                    {
                        _youngest_object = _gr;
                    }
                }

                // Growth runs only on a growth pass when current_turn is a multiple of grow_every,
                // such as every third turn for 3. The youngest member tries left, right, up, then
                // down. If all four are blocked, each member is tried in group order and the first
                // free neighbour is queued. A group queues at most one cell per pass.
                if (_grow && _current_object.getDetail("grow_every") != null && _current_object.getDetail("grow_every").n != 0 && current_turn % Funcs.JSONToInt(_current_object.getDetail("grow_every")) == 0)  // patch type growing
                {
                    bool _grow_success = false;
                    if (tryToGrow(_current_object.type, _youngest_object.tile.cell_x - 1, _youngest_object.tile.cell_y, _youngest_object.tile.cell_x, _youngest_object.tile.cell_y))
                    {
                        _grow_success = true;
                    }
                    else if (tryToGrow(_current_object.type, _youngest_object.tile.cell_x + 1, _youngest_object.tile.cell_y, _youngest_object.tile.cell_x, _youngest_object.tile.cell_y))
                    {
                        _grow_success = true;
                    }
                    else if (tryToGrow(_current_object.type, _youngest_object.tile.cell_x, _youngest_object.tile.cell_y - 1, _youngest_object.tile.cell_x, _youngest_object.tile.cell_y))
                    {
                        _grow_success = true;
                    }
                    else if (tryToGrow(_current_object.type, _youngest_object.tile.cell_x, _youngest_object.tile.cell_y + 1, _youngest_object.tile.cell_x, _youngest_object.tile.cell_y))
                    {
                        _grow_success = true;
                    }
                    if (!_grow_success)  // if youngest object can't grow any more, try to grow other objects
                    {
                        foreach (DORLERIO_GameObject _gr in adjacency_group)
                        {
                            if (tryToGrow(_current_object.type, _gr.tile.cell_x - 1, _gr.tile.cell_y, _gr.tile.cell_x, _gr.tile.cell_y))
                            {
                                break;
                            }
                            else if (tryToGrow(_current_object.type, _gr.tile.cell_x + 1, _gr.tile.cell_y, _gr.tile.cell_x, _gr.tile.cell_y))
                            {
                                break;
                            }
                            else if (tryToGrow(_current_object.type, _gr.tile.cell_x, _gr.tile.cell_y - 1, _gr.tile.cell_x, _gr.tile.cell_y))
                            {
                                break;
                            }
                            else if (tryToGrow(_current_object.type, _gr.tile.cell_x, _gr.tile.cell_y + 1, _gr.tile.cell_x, _gr.tile.cell_y))
                            {
                                break;
                            }
                        }
                    }
                }

                // Collapse runs only on non-growth passes, when the group holds more than
                // collapse_after objects. Every member except the youngest leaves the board at
                // once. A sprite copy of each one flies into the youngest, jumping as it goes,
                // after a delay that grows by 2 per member. _num_adjacencies is zeroed, so the
                // collapsed group shows no counter.
                if (!_grow && _current_object.getDetail("collapse_after") != null && _current_object.getDetail("collapse_after").n != 0 && _num_adjacencies > Funcs.JSONToInt(_current_object.getDetail("collapse_after")))  // groups collapse when they get too big
                {
                    int _collapse_wait = 0;
                    foreach (DORLERIO_GameObject _kobj in adjacency_group)
                    {
                        if (_kobj != _youngest_object)  // keep one object from the group
                        {
                            GFXSprite _crumble = _kobj.createSpriteCopy(false);
                            extra_animations_layer.addChild(_crumble,true);
                            board.removeObject(_kobj);
                            DORLERIO_GameObject _keep_this = _youngest_object;
                            _collapse_wait += 2;
                            // _gen_ani_wait starts at 20 on the first removal and grows by 2 for
                            // each further one. The growth animations below wait this many steps,
                            // so new patches appear after the debris.
                            if (_gen_ani_wait == 0)
                            {
                                _gen_ani_wait = 20;
                            }
                            else
                            {
                                _gen_ani_wait += 2;
                            }

                            ProceduralAnimationDelay _d = new ProceduralAnimationDelay(pa_important, _crumble, _collapse_wait, () =>
							{
								int _move_steps = 20;
								// move...
								ProceduralAnimationMove _m = new ProceduralAnimationMove(pa_extra, _crumble, _keep_this.tile.getPosX() + board.x, _keep_this.tile.getPosY() + board.y, _move_steps * 2, () =>
								{
									extra_animations_layer.removeChild(_crumble);
								});
                                // jump in place
                                ProceduralAnimationJumpInPlace _j = new ProceduralAnimationJumpInPlace(pa_extra, _crumble, _move_steps * 10, 1, board.cell_height * 2f / 100f, _crumble.y);
                            });
                        }
                    }

                    _num_adjacencies = 0;
                }
            }

            if (_current_object.destroyed)  // some objects will destroy others during creation
            {
                continue;
            }

            // For count_by_group types, a qualifying group's counter shows its rank among
            // qualifying groups of that type in scan order, not its size; the third such group
            // shows 3.
            if (_current_object.getDetail("count_by_group") != null && _current_object.getDetail("count_by_group").b && _num_adjacencies >= Funcs.JSONToInt(_current_object.getDetail("adjancencies_start_at")))
            {
                if (_num_objects_in_hoard.ContainsKey(_current_object.type))
                {
                    _num_objects_in_hoard[_current_object.type]++;
                }
                else
                {
                    _num_objects_in_hoard[_current_object.type] = 1;
                }

                _num_adjacencies = _num_objects_in_hoard[_current_object.type];
            }

            bool _nta = _obj.not_touching_anything;  // needed for the loop below
            // A counter is recorded once the group reaches adjancencies_start_at; non_touching
            // types also need the group to be isolated. A key that was not drawn last time marks
            // the counters as changed.
            if (_num_adjacencies >= Funcs.JSONToInt(_current_object.getDetail("adjancencies_start_at")))
            {
                if (!((bool)_current_object.getDetail("non_touching")) || _nta)
                {
                    string _count_id = _current_object.type + "_" + _num_adjacencies + "_" + _current_object.tile.getPosX() + "_" + _current_object.tile.getPosY();
                    if (!drawn_adjacencies.ContainsKey(_count_id))
                    {
                        adjacencies_changed = true;
                    }

                    current_adjancencies.Add(new CurrentAdjancency(_current_object.type, _num_adjacencies, _current_object.tile.getPosX(), _current_object.tile.getPosY()));
                }
            }

            if (_current_object.getDetail("non_touching") != null && _current_object.getDetail("non_touching").b)  // patch type gfx switch
            {
                string _gfx_mutation = _current_object.getDetail("gfx").str;
                if (!_nta)  // patch touching other stuff gets its shy gfx
                {
                    _gfx_mutation = _current_object.getDetail("gfx").str + "_shy";
                }

                foreach (DORLERIO_GameObject _current_patch_object in adjacency_group)
                {
                    _current_patch_object.mutateGfx(_gfx_mutation);  // no transition
                }
            }
        }

        // Counters are redrawn only when a new key appears or the number of counters differs;
        // otherwise the existing sprites stay. A redraw clears the layer, recreates every counter
        // and rebuilds drawn_adjacencies to match.
        if (adjacencies_changed || current_adjancencies.Count != last_num_adjacencies_groups)
        {
            last_num_adjacencies_groups = current_adjancencies.Count;
            while (layer_adjancencies.numChildren > 0)
            {
                layer_adjancencies.removeChildAt(0);
            }

            drawn_adjacencies = new Dictionary<string, bool>();
            foreach (CurrentAdjancency _obj in current_adjancencies)
            {
                string _count_id = _obj.type + "_" + _obj.num + "_" + _obj.pos_x + "_" + _obj.pos_y;
                drawn_adjacencies[_count_id] = true;
                // The counter sits 0.3 cell right of and 0.7 cell above the group's first object;
                // with 80-pixel cells that is +0.24 and +0.56 world units.
                float _x = _obj.pos_x + board.cell_width / 100f * .3f + board.x;
                float _y = _obj.pos_y - board.cell_height / -100f * .7f + board.y;
                GenericAnimationSprite _counter = Assets.getGenericGfx("counter");
                _counter.x = _x;
                _counter.y = _y;
                layer_adjancencies.addChild(_counter, true);
                GFXTextField _my_field2 = Funcs.createQuickText(_obj.num.ToString(), _x - _counter.width / 2, _y + _counter.height / 3, 40, 40, 0xFFFFFF, 32, "VagRoundedBold", "center");
                layer_adjancencies.addChild(_my_field2, true);
            }
        }

        board.updateDoors();
        Main.book_of_secrets.createSortedObjectsList(board);
        // Each queued growth whose cell is still empty is created at 15 percent scale on its
        // source tile. It waits _gen_ani_wait steps, then slides to its own cell with two jumps
        // while scaling to full size.
        if (_grow)
        {
            foreach (ArrayList _node in grow_list)
            {
                int _cell_x = (int)_node[0];
                int _cell_y = (int)_node[1];
                string _type = (string)_node[2];
                int _from_x = (int)_node[3];
                int _from_y = (int)_node[4];
                if (board.getObjectAt(_cell_x, _cell_y) == null)
                {
                    updateAdjancencies();  // needed for correct alpha on new patch
                    Sounds.playIfExists("Grow_" + _type, "Grow_default_sound");
                    DORLERIO_GameObject _grow_object = board.createObjectAt(_cell_x, _cell_y, _type);
                    _grow_object.scaleX = _grow_object.scaleY = .15f;
                    float _dest_x = _grow_object.x;
                    float _dest_y = _grow_object.y;
                    Tile _from_tile = board.getTileAt(_from_x, _from_y);
                    _from_tile.setObjectPos(_grow_object);
                    float _speed = generic_speed / 3;
                    ProceduralAnimationDelay _d = new ProceduralAnimationDelay(pa_extra, _grow_object, _gen_ani_wait, () =>
					{
						// The callbacks check that the object is still on stage and on a tile,
						// because it can be removed during the delay.
						if (_grow_object.the_sprite.stage)
						{
							if (_grow_object.tile == null)
							{
								return;
							}

							ProceduralAnimationMove _m = new ProceduralAnimationMove(pa_extra, _grow_object, _dest_x, _dest_y, _speed, null, PA_Funcs.interpolationSineDeceleration);
							// With 80-pixel cells and a generic_speed of 10 the slide speed is
							// 3.33, giving 24 - 2 = 22 steps, so each jump and the scale-up take
							// 11.
							float _steps = Convert.ToInt32(board.cell_width / _speed) - 2;  // - 2 compensates the _jump = 1
							ProceduralAnimationJumpInPlace _j = new ProceduralAnimationJumpInPlace(pa_extra, _grow_object.the_sprite, _steps / 2f, 1, board.cell_height / 2 / 100f, _grow_object.the_sprite_ini_y, () =>
							{
								if (_grow_object.tile == null)
								{
									return;
								}

								if (_grow_object.the_sprite.stage)
								{
									ProceduralAnimationJumpInPlace _j2 = new ProceduralAnimationJumpInPlace(pa_extra, _grow_object.the_sprite, _steps / 2f, 1, board.cell_height / 5 / 100f, _grow_object.the_sprite_ini_y);
								}
							});
							ProceduralAnimationScale _s = new ProceduralAnimationScale(pa_extra, _grow_object, 1, 1, (int)_steps / 2);
						}
					});
                }
            }
        }
    }

    /// <summary>
    /// Depth-first fill from one cell over same-type neighbours, returning how many whole objects
    /// the group holds. Each member joins adjacency_group, and its cell is recorded in tested_cells
    /// with the type; cells holding other types are not recorded. Parts of multi-cell objects join
    /// the group but count 0, so a two-cell object counts 1, through its parent cell. Recursion
    /// depth grows with group size.
    /// </summary>
    public int recursiveCheckAdjancencies(string _type, int _cell_x, int _cell_y)
    {
        if (board.outOfLimits(_cell_x, _cell_y))  // don't test out of limits
        {
            return 0;
        }

        // don't test already tested cells
        if (!tested_cells.ContainsKey(_cell_x))
        {
            tested_cells[_cell_x] = new Dictionary<int, string>();
        }
        else if (tested_cells[_cell_x].ContainsKey(_cell_y))  // cell was tested already
        {
            // a cell tested with a different type means the group touches something else
            if (tested_cells[_cell_x][_cell_y] != _type)
            {
                // Carried objects, and those whose dont_affect_non_touching detail is true, do not
                // break isolation.
                DORLERIO_GameObject _just_checking_obj = board.getObjectAt(_cell_x, _cell_y);
                if (_just_checking_obj != null && !hero.hasItem(_just_checking_obj))
                {
                    if (_just_checking_obj.getDetail("dont_affect_non_touching") == null || !_just_checking_obj.getDetail("dont_affect_non_touching").b)
                    {
                        not_touching_anything = false;
                    }
                }
            }

            // Same-type cells already in a group return 0 here, so no object is counted twice.
            return 0;
        }

        // get the object and test it
        DORLERIO_GameObject _obj = board.getObjectAt(_cell_x, _cell_y);
        // Empty cells and carried objects end the branch without affecting isolation. An object of
        // another type ends it and clears not_touching_anything unless its
        // dont_affect_non_touching detail is true.
        if (_obj == null || hero.hasItem(_obj))
        {
            return 0;
        }

        if (_obj.type != _type)
        {
            if (_obj.getDetail("dont_affect_non_touching") == null || !_obj.getDetail("dont_affect_non_touching").b)
            {
                not_touching_anything = false;
            }

            return 0;
        }

        tested_cells[_cell_x][_cell_y] = _type;
        adjacency_group.Add(_obj);
        int _it_counts = _obj.the_parent != null ? 0 : 1;  // don't count parts
        _it_counts += recursiveCheckAdjancencies(_type, _cell_x + 1, _cell_y);
        _it_counts += recursiveCheckAdjancencies(_type, _cell_x - 1, _cell_y);
        _it_counts += recursiveCheckAdjancencies(_type, _cell_x, _cell_y + 1);
        _it_counts += recursiveCheckAdjancencies(_type, _cell_x, _cell_y - 1);
        return _it_counts;
    }

    /// <summary>
    /// Starts a crafting match from one cell: resets the visited cells, matched list, per-type
    /// lists and isolation flag, then runs recursiveCheckMatch. It returns the number of whole
    /// objects gathered, or -1 when a type would go past its max and _craft_first_n is false. The
    /// maxes object is kept by reference and its counts are decremented as objects are taken, so
    /// the caller's JSONObject is used up.
    /// </summary>
    public int checkMatch(List<string> _types, int _cell_x, int _cell_y, JSONObject maxes, bool _craft_first_n)
    {
        tested_cells = new Dictionary<int, Dictionary<int, string>>();
        matched_cells = new List<DORLERIO_GameObject>();
        crafting_objects = new Dictionary<string, List<DORLERIO_GameObject>>();
        not_touching_anything = true;
        _maxes = maxes;
        return recursiveCheckMatch(_types, _cell_x, _cell_y, _craft_first_n);
    }

    /// <summary>
    /// Depth-first fill over objects whose type is in _types. Every visited cell is marked,
    /// matching or not, so each cell is tested once. Carried objects, objects already merged, and
    /// rescue targets while in the start room are skipped. With a max of 2 for a type and three
    /// connected objects of it, the third finds its count at 0: the result is -1 when
    /// _craft_first_n is false, and only two are gathered when it is true.
    /// </summary>
    public int recursiveCheckMatch(List<string> _types, int _cell_x, int _cell_y, bool _craft_first_n)
    {
        if (board.outOfLimits(_cell_x, _cell_y))  // don't test out of limits
        {
            return 0;
        }

        // don't test already tested cells
        if (!tested_cells.ContainsKey(_cell_x))
        {
            tested_cells[_cell_x] = new Dictionary<int, string>();
        }
        else if (tested_cells[_cell_x].ContainsKey(_cell_y))  // cell was tested already
        {
            return 0;
        }

        tested_cells[_cell_x][_cell_y] = "1";
        // get the object and test it
        DORLERIO_GameObject _obj = board.getObjectAt(_cell_x, _cell_y);
        if (_obj == null || hero.hasItem(_obj) || (_obj.getDetail("rescue_this") != null && _obj.getDetail("rescue_this").b && isStartRoom()) || _obj.already_matched)
        {
  			return 0;
        }

        if (_types.IndexOf(_obj.type) == -1)
        {
            // Any non-matching neighbour other than the hero breaks isolation.
            if (_obj.type != "hero")
            {
                not_touching_anything = false;
            }

            return 0;
        }

        // create collection if needed...
        if (!crafting_objects.ContainsKey(_obj.type) || crafting_objects[_obj.type] == null)
        {
            crafting_objects[_obj.type] = new List<DORLERIO_GameObject>();
        }

        int _it_counts = 0;
        if (_obj.the_parent == null)  // don't count parts
        {
            if (_maxes != null && _maxes.HasField(_obj.type) && Funcs.JSONToInt(_maxes[_obj.type]) <= 0)
            {
                if (_craft_first_n)
                {
                    return 0;  // stop when first max is gathered
                }
                else
                {
                    return -1;  // fails if any max is exceeded
                }
            }

            matched_cells.Add(_obj);
            crafting_objects[_obj.type].Add(_obj);
            _it_counts = 1;
            if (_maxes != null && _maxes.HasField(_obj.type))  // if used item and if max is defined
            {
                _maxes[_obj.type].i--;
            }
        }

        // Neighbours are visited in the key order of directions. A -1 from any branch returns at
        // once, and matched_cells and crafting_objects keep what was gathered so far.
        foreach (string _dir in directions.Keys)
        {
            Dictionary<string, int> _mod = directions[_dir];
            int _returned = recursiveCheckMatch(_types, _obj.tile.cell_x + _mod["x"], _obj.tile.cell_y + _mod["y"], _craft_first_n);
            if (_returned == -1)  // fail on exceeding max
            {
                return -1;
            }

            _it_counts += _returned;
        }

        return _it_counts;
    }

    public List<DORLERIO_GameObject> getMatchedObjects()
    {
        return matched_cells;
    }

    public Dictionary<string, List<DORLERIO_GameObject>> getCraftingObjects()
    {
        return crafting_objects;
    }

    /// <summary>
    /// Turns the last match into a new object at the given cell. Ingredients, meaning types not in
    /// _catalyst_objects, fly into the cell, shrink, and are then removed, teleported, or for
    /// eternal types moved to another board. Catalysts only flash and stay. Each ingredient counts
    /// in waiting_important_animation until its animation ends, and each one marks adjacencies
    /// dirty when it finishes.
    /// </summary>
    public void mergeMatched(int _cell_x, int _cell_y, string _new_obj, List<string> _catalyst_objects, List<string> _teleport_objects, List<string> _other_objects, string _recipe_name)
    {
        Sounds.play("Craft_Item");
        DORLERIO_GameObject _new_gobject = board.createObjectAt(_cell_x, _cell_y, _new_obj);
        if (Main.book_of_secrets.canAddStuff())
        {
            Main.book_of_secrets.addRecipe(_new_obj, _recipe_name, _new_gobject, true);
        }

        Main.scribing.trackCraft(_new_obj, _recipe_name, _catalyst_objects, _teleport_objects, _other_objects);
        // A rescue target crafted in the start room counts as rescued at once and plays the home
        // reunion animation.
        if (_new_gobject.getDetail("rescue_this") != null && _new_gobject.getDetail("rescue_this").b && isStartRoom())
        {
            _new_gobject.setDetail("can_carry_between_rooms", new JSONObject(false));  //remove right after creation so hero doesn't carry it (if this happens in home room)
            _new_gobject.setDetail("can_walk_over", new JSONObject(false));  //remove right after creation so hero doesn't carry it (if this happens in home room)
            _new_gobject.incObjectRescued(false);
            homeRoomRescueAnimation(_new_gobject);
        }

        Funcs.myColorTransform(_new_gobject, 255, 255, 255);
        float _ani_scale_pos = 0;
        int _ani_scale_stage = 0;
        float _ani_color_pos = 0;
        int _ani_wait = 20;
        ProceduralAnimationFunction _ani_new_object = null;
        // The new object's effect advances one step per animation update. Stage 0 scales from 0 to
        // 1 in 4 steps, and stage 1 fades the colour transform from 255 to 0 over 20 steps and
        // marks adjacencies dirty. Stage 2 waits 22 steps, as _ani_wait counts from 20 down to -1.
        // Stage 3 pulses along a sine over 20 steps, then removes the transform and its own
        // listener.
        _ani_new_object = new ProceduralAnimationFunction(pa_extra, _new_gobject, (float _speed) =>
		{
			switch (_ani_scale_stage)
			{
				case 0:  // scale up
					_ani_scale_pos += .25f;
					if (_ani_scale_pos >= 1)
					{
						_ani_scale_pos = 1;
						_ani_scale_stage = 1;
					}

					_new_gobject.scaleX = _new_gobject.scaleY = PA_Funcs.interpolationQuadricSineDeceleration(0, 1, _ani_scale_pos);
					break;
				case 1:  // white to 0 transition
					_ani_color_pos += .05f;
					int _white = (int)PA_Funcs.interpolationLinear(255, 0, _ani_color_pos);
					Funcs.myColorTransform(_new_gobject, _white, _white, _white);
					if (_ani_color_pos >= 1)
					{
						_ani_color_pos = 0;
						_ani_scale_stage = 2;
						updateAdjancencies();  // needed to update shaders pulsate effect
					}
					break;
				case 2:
					if (_ani_wait-- < 0)
					{
						_ani_scale_stage = 3;
					}
					break;
				case 3: // 0 to white transition
					_ani_color_pos += .05f;
					if (_ani_color_pos >= 1)
					{
						_new_gobject.removeColorTransform();
						_ani_new_object.removeListeners();
					}
					else
					{
						int _white2 = (int)(255 * Mathf.Sin(3.14f * _ani_color_pos));  // sine 0 to max 1 and back to 0
						Funcs.myColorTransform(_new_gobject, _white2, _white2, _white2);
					}
					break;
			}
		});
        int _num_removed = 0;
        foreach (DORLERIO_GameObject _current in matched_cells)
        {
            DORLERIO_GameObject _gobject_scope = _current;
            if (_catalyst_objects.IndexOf(_current.type) == -1)  // ingredient, not catalyst
            {
                // already_matched makes later checkMatch calls skip this ingredient while it is
                // still animating on the board.
                _current.already_matched = true;
                Rect _bounds = _gobject_scope.getBounds(_gobject_scope);
                float _offset_y = 0;
                float _e2 = 0;
                float _height_adjust = 0;
                // Objects taller than one cell add -cell_height / 2 to the target y. Wider objects
                // have their sprite shifted by -cell_width / 2, and _e2 cancels that shift in
                // _end_x, so every ingredient ends at the target tile's x.
                if (_current.getPartsHeight() > 1)
                {
                    _height_adjust = -board.cell_height / 2f;
                }

                float _width_adjust;
                if (_current.getPartsWidth() == 1)
                {
                    _width_adjust = 0;
                    _e2 = 0;
                }
                else
                {
                    _width_adjust = -board.cell_width / 2f;
                    _e2 = -_width_adjust;
                }

                _gobject_scope.the_sprite.x = _width_adjust;
                _gobject_scope.shadow.visible = false;
                float _ani_ingredient_move_pos = 0;
                float _ani_ingredient_color_pos = 0;
                float _ani_ingredient_scale_pos = 0;
                float _start_x = _gobject_scope.x - _width_adjust;
                float _start_y = _gobject_scope.y - _offset_y;
                float _end_x = board.getTileAt(_cell_x, _cell_y).getPosX() - _width_adjust - _e2;
                float _end_y = board.getTileAt(_cell_x, _cell_y).getPosY() + _offset_y + _height_adjust + .25f;
                float _speed_rotation = 25;
                if (Funcs.randomNumber(0, 1) != 0)
                {
                    _speed_rotation = -_speed_rotation;  // clock wise
                }

                waiting_important_animation++;
                // animate to new gobject then destroy it
                ProceduralAnimationFunction _ani_ingredient = null;
                // At each step the colour transform rises from 0 to 255 over 10 steps while the
                // object moves to the target in 10 steps with sine deceleration. It then shrinks
                // to nothing over 5 more steps before it is removed or relocated.
                _ani_ingredient = new ProceduralAnimationFunction(pa_extra, _gobject_scope, (float _thing) =>
				{
					_gobject_scope.the_sprite.y = _gobject_scope.the_sprite_ini_y + _offset_y;
					_gobject_scope.rotation += (_speed_rotation);
					if (_ani_ingredient_color_pos < 1)
					{
						_ani_ingredient_color_pos += .1f;
						if (_ani_ingredient_color_pos > 1)
						{
							_ani_ingredient_color_pos = 1;
						}

						int _white = (int)PA_Funcs.interpolationLinear(0, 255, _ani_ingredient_color_pos);
						Funcs.myColorTransform(_gobject_scope, _white, _white, _white);
					}

					if (_ani_ingredient_move_pos < 1)
					{
						_ani_ingredient_move_pos += .1f;
						if (_ani_ingredient_move_pos > 1)
						{
							_ani_ingredient_move_pos = 1;
						}

						_gobject_scope.x = PA_Funcs.interpolationSineDeceleration(_start_x, _end_x, _ani_ingredient_move_pos);
						_gobject_scope.y = PA_Funcs.interpolationSineDeceleration(_start_y, _end_y, _ani_ingredient_move_pos);
					}
					else
					{
						_ani_ingredient_scale_pos += .2f;
						if (_ani_ingredient_scale_pos > 1)
						{
							_ani_ingredient_scale_pos = 1;
						}

						_gobject_scope.scaleX = _gobject_scope.scaleY = PA_Funcs.interpolationLinear(1, 0, _ani_ingredient_scale_pos);
						if (_ani_ingredient_scale_pos >= 1)
						{
							_ani_ingredient_scale_pos = 1;
							_ani_ingredient.removeListeners();
							_gobject_scope.removeColorTransform();
							if (_teleport_objects.IndexOf(_gobject_scope.type) != -1)
							{
								_gobject_scope.moveToRandomBoard();  // teleport objects
							}
							else
							{
								// An eternal ingredient is removed only if it is of the crafted
								// type and no ingredient has been removed yet; every other eternal
								// ingredient goes through moveToRandomBoard. _num_removed is
								// shared by all ingredient callbacks, so the outcome depends on
								// the order in which they finish.
								if (_gobject_scope.getDetail("eternal") != null)
								{
									if (_gobject_scope.type != _new_obj || _num_removed != 0)
									{
										_gobject_scope.moveToRandomBoard();  // eternal objects are moved instead of removed
									}
									else
									{
										board.removeObject(_gobject_scope);  // first eternal ingredient of the crafted type is removed
										_num_removed++;
									}
								}
								else
								{
									board.removeObject(_gobject_scope);
									_num_removed++;
								}
							}

							updateAdjancencies();
							hero.showObjectsItCanGrab();
							waiting_important_animation--;
						}
					}
				});  // end ani_ingredient
            }
            else  // catalyst, animate once and then kill animation
            {
                // Catalysts pulse along a sine over 40 steps, after which their transform and
                // listener are removed; they stay on the board.
                float _catalyst_color_pos = 0;
                ProceduralAnimationFunction _catalyst_animation = null;
                _catalyst_animation = new ProceduralAnimationFunction(pa_extra, _gobject_scope, (float _thing) =>
				{
					_catalyst_color_pos += .025f;
					if (_catalyst_color_pos >= 1)
					{
						_gobject_scope.removeColorTransform();
						_catalyst_color_pos = 1;
						_catalyst_animation.removeListeners();
					}
					else
					{
						int _color = (int)(255 * Mathf.Sin(3.14f * _catalyst_color_pos));  // sine 0 to max 1 and back to 0
						Funcs.myColorTransform(_gobject_scope, _color, _color, _color);
					}
				});
            }
        }
    }

    /// <summary>
    /// Removes every matched object after a blink animation in pa_important and marks adjacencies
    /// dirty after each removal. waitingForAnimations stays true while the blinks run.
    /// </summary>
    public void destroyMatched()
    {
        foreach (DORLERIO_GameObject _current in matched_cells)
        {
            DORLERIO_GameObject _gobject_scope = _current;
            ProceduralAnimationBlink _a_blink = new ProceduralAnimationBlink(pa_important, _current, 3, 1, () =>
			{
				board.removeObject(_gobject_scope);
				updateAdjancencies();
			});
        }
    }

    /// <summary>
    /// Gives the opposite of a direction name, or null for anything other than the four names.
    /// </summary>
    public string getOpositeDirection(string _direction)
    {
        if (_direction == "left")
        {
            return "right";
        }
        else if (_direction == "right")
        {
            return "left";
        }
        else if (_direction == "up")
        {
            return "down";
        }
        else if (_direction == "down")
        {
            return "up";
        }

        return null;
    }

    /// <summary>
    /// Quarter turn counter-clockwise on screen: left to down to right to up to left; null for
    /// unknown names.
    /// </summary>
    public string getTurnLeft(string _direction)
    {
        if (_direction == "left")
        {
            return "down";
        }
        else if (_direction == "down")
        {
            return "right";
        }
        else if (_direction == "right")
        {
            return "up";
        }
        else if (_direction == "up")
        {
            return "left";
        }

        return null;
    }

    /// <summary>
    /// Quarter turn clockwise: left to up to right to down to left; null for unknown names.
    /// </summary>
    public string getTurnRight(string _direction)
    {
        if (_direction == "left")
        {
            return "up";
        }
        else if (_direction == "up")
        {
            return "right";
        }
        else if (_direction == "right")
        {
            return "down";
        }
        else if (_direction == "down")
        {
            return "left";
        }

        return null;
    }

    public bool notTouchingAnything()
    {
        return not_touching_anything;
    }

    /// <summary>
    /// Compares the room with the configured start room. loop, the victory check, the match rules
    /// and crafted rescues all depend on this test.
    /// </summary>
    public bool isStartRoom()
    {
        return room_x == Funcs.JSONToInt(Assets.getConfig("start_room_x")) && room_y == Funcs.JSONToInt(Assets.getConfig("start_room_y"));
    }

    /// <summary>
    /// True while pa_important holds animations or waiting_important_animation is above zero. After
    /// destroy, pa_important is null and the result is false.
    /// </summary>
    public bool waitingForAnimations()
    {
        if (pa_important == null)
        {
            return false;
        }

        return pa_important.numAnimations() + waiting_important_animation > 0;
    }

    /// <summary>
    /// Writes the current board back into the world, with the carried items, or null when there is
    /// no hero.
    /// </summary>
    public void worldSaveCurrentBoard()
    {
        world.save(board, room_x, room_y, hero != null ? hero.items : null);
    }

    /// <summary>
    /// Compares against half the rescue target as a float. With 7 targets the bar is 3.5, so 4
    /// rescues are needed, or 3 with an offset of 1.
    /// </summary>
    public bool rescuedEnoughKids(int _offset = 0)  // kids rescued + offset (0 or 1)
    {
        return objects_rescued + _offset >= (world.objects_to_rescue / 2f);
    }

    /// <summary>
    /// Ends the year: advances current_year and sets the difficulty to it, then runs fade_done
    /// after a fade or at once. The counter increment here is matched by the decrement in
    /// fade_done.
    /// </summary>
    public void playVideoOrBackToTown(bool _fade_to_black = false)
    {
        Main.current_year += 1;
        Main.current_difficulty = Main.current_year;
        waiting_important_animation++;
        if (_fade_to_black)
        {
            Main.fadeToColor(0xffffff, .05f, fade_done);
        }
        else
        {
            fade_done();
        }
    }

    /// <summary>
    /// Chooses the scene that follows a year. At Main.CAREER_YEAR_END, a career in which every
    /// level had all kids rescued plays the win video and then the death scene; otherwise the death
    /// scene plays directly. Earlier years with a victory show their video the first time and go
    /// back to town after that. A year without victory goes back to town and counts as a level
    /// where not all kids were rescued.
    /// </summary>
    public void fade_done()
    {
        if (victory_music != null)
        {
            victory_music.stop();
        }

        waiting_important_animation--;
        the_weather.stopWeatherSounds();  // in case weather layer is being displayed during this cutscene
        if (!victory_sequence_played)
        {
            Main.num_levels_where_not_all_kids_where_rescued += 1;
        }

        if (Main.current_year == Main.CAREER_YEAR_END)
        {
            if (Main.num_levels_where_not_all_kids_where_rescued == 0)
            {
                Main.fadeToNull(.075f);
                Main.win_video_was_played = true;
                Scenes.playVideo("VIDEO_HARD_1", Main.fadeAndPlayDeathScene);
            }
            else
            {
                Main.fadeAndPlayDeathScene();
            }
        }
        else
        {
            if (victory_sequence_played)
            {
                if (!Main.loose_video_was_played)
                {
                    Main.loose_video_was_played = true;
                    Scenes.playVideo("VIDEO_EASY_1", Main.returnToTownAfterVideo);
                }
                else
                {
                    Main.returnToTown(true);
                }
            }
            else
            {
                Main.returnToTown(true);
            }
        }
    }

    /// <summary>
    /// Moves the hero to another room, with early exits. The house ignores the call while a forced
    /// hero position is pending, and a normal game whose victory has played ends the year instead.
    /// Leaving the house from room (2, 0) to (2, 1) returns to town only with empty hands, and two
    /// tutorial rooms cannot be left until their task is done. Otherwise the game is saved,
    /// following needy kids and carried items are lifted off the board, the board is saved, and
    /// initBoard builds the new room.
    /// </summary>
    public void changeRoom(int _room_x, int _room_y, int _cell_x, int _cell_y, bool is_teleport = false, bool _check_needy_kids = true)
    {
        if (game_mode == "boost_room" && Main.getForceHeroPosition() != null)
        {
            return;
        }

        random_change_room = UnityEngine.Random.value;
        Main.main_instance.save(false);
        Persistance.flush();
        int _last_room_x = room_x;
        int _last_room_y = room_y;
        the_ui.hideChatter();
        if (game_mode == "menu")
        {
            Assets.clearTemporaryCachedTextures(false);
            the_ui.updateBoostsGFX(Main.boosts.boosts_in_use);
        }

        if (game_mode == "normal" && victory_sequence_played)
        {
            Assets.clearDisposableTextures();
            playVideoOrBackToTown(true);
            return;
        }

        if (game_mode == "boost_room")
        {
            worldSaveCurrentBoard();
            Main.boost_room_data = world.serialize();
            if (room_x == 2 && room_y == 0 && _room_x == 2 && _room_y == 1)  // return to town clicked
            {
                // Carrying anything keeps the hero in the house; the exit does nothing.
                if (hero.numItems() > 0)
                {
                    return;
                }

                // The fade counts as blocking until its callback clears textures and either goes
                // back to town or, after a recent house unlock, recentres the town.
                waiting_important_animation++;
                Main.fadeToColor(0x000000, .1f, () =>
				{
					Assets.clearDisposableTextures();
					waiting_important_animation--;
					if (Main.unlocked_house_recently)
					{
						Main.unlocked_house_recently = false;
						Main.townCenterOnNextFrame();
					}
					else
					{
						Main.returnToTown(false);
					}
					Main.boost_room = false;
				});
                Main.scribing.trackMiscEvent("exit_house");
                return;
            }
        }

        if (game_mode == "tutorial" && room_x == 0 && room_y == 1 && !hero.hasItemOfType("kid"))
        {
            Sounds.play("Eat_web");
            board.temporarlyChangeFloorText(Assets.translate("tutorial_dont_leave_without_child"), .7f, -.8f, 15, 0xff0000);
            return;
        }

        if (!World.TEST_TUTORIAL_BOARDS)
        {
            if (game_mode == "tutorial" && room_x == 0 && room_y == 0)
            {
                DORLERIO_GameObject _parent = board.findObjectOfType("parent");
                if (_parent != null && Funcs.JSONToInt(_parent.getDetail("tutorial_1_state")) != 2)
                {
                    GFXSprite _aniparent = _parent.the_ani_sprite;
                    ProceduralAnimationBlink _a_blink = new ProceduralAnimationBlink(pa_important, _aniparent, 2, 2);
                    return;
                }
            }
        }

        Assets.clearDisposableTextures();
        game_controls.resetKeyboardBuffer();
        the_ui.removeHint();
        hero_energy = hero.energy;
        List<string> _directions = new List<string> { "left", "right", "up", "down" };
        List<NeedyKidsObject> _needy_kids_to_move = new List<NeedyKidsObject>();
        // Needy kids in the four neighbouring cells that are not carried follow the hero, unless
        // it teleports. Their save data and offsets are kept and they are removed now. After
        // initBoard they are recreated at the same offsets from the hero in the new room.
        if (_check_needy_kids)
        {
            foreach (string _dir in _directions)
            {
                if (!is_teleport && !board.outOfNormalLimits(hero.tile.cell_x + directions[_dir]["x"], hero.tile.cell_y + directions[_dir]["y"]))
                {
                    DORLERIO_GameObject _following_object = board.getObjectAt(hero.tile.cell_x + directions[_dir]["x"], hero.tile.cell_y + directions[_dir]["y"]);
                    if (_following_object != null && _following_object.type == "needy_kid" && !hero.hasItem(_following_object))
                    {
                        _needy_kids_to_move.Add(new NeedyKidsObject(_following_object, directions[_dir]["x"], directions[_dir]["y"], _following_object.generateSaveData(), _following_object.type));
                    }
                }
            }

            foreach (NeedyKidsObject _obj in _needy_kids_to_move)
            {
                board.removeObject(_obj.obj);
            }
        }

        foreach (DORLERIO_GameObject _svc in board.objects_list)  // if needy kid ended up in bad location, like border room, move it to a random location
        {
            if (_svc.type == "needy_kid" && !hero.hasItem(_svc))
            {
                // The border band is three cells deep on each side; on a 16-wide board, columns 0
                // to 2 and 13 to 15 count as bad.
                if (_svc.tile.cell_x <= 2 || _svc.tile.cell_x >= board.board_width - 2 - 1 || _svc.tile.cell_y <= 2 || _svc.tile.cell_y >= board.board_height - 2 - 1)
                {
                    Point _posasd = board.findEmptyCell(false, _svc.type);
                    if (_posasd != null)
                    {
                        _svc.moveTo(Convert.ToInt32(_posasd.x), Convert.ToInt32(_posasd.y), 0);
                    }
                }
            }
        }

        // Carried items are saved and taken off the board before the board is saved; putHeroItems
        // recreates them in the new room.
        saveHeroItems();
        worldSaveCurrentBoard();
        initBoard(_room_x, _room_y, _cell_x, _cell_y);
        foreach (NeedyKidsObject _obj in _needy_kids_to_move)
        {
            DORLERIO_GameObject _new_obj = board.createObjectAt(hero.tile.cell_x + _obj.x, hero.tile.cell_y + _obj.y, _obj.type);
            Main.scribing.trackObjectRoomChange(_new_obj.type, last_room_x, last_room_y, room_x, room_y, "follow");
            _new_obj.getLoadData(_obj.data);
        }

        // A teleport arrival blocks input until the landing animation ends.
        if (is_teleport)
        {
            game_controls.ignoreInput();
            game_controls.acceptInput(0);
            Sounds.play("Teleport_Arrive");
            hero.requestAnimation("teleport_land", 1, 0, 0, () =>
			{
				game_controls.acceptInput();
			}, false, true);
        }

        // Once the tutorial is past room (0, 0), that room is loaded into a scratch board, its
        // doors are replaced by walls and it is saved back, so the first room cannot be entered
        // again through its doors.
        if (game_mode == "tutorial")
        {
            if (room_x != 0 || room_y != 0)
            {
                Board _temp_board = Board.createEmptyBoard(this);
                world.load(_temp_board, 0, 0, true, false);
                for (int _i = 0; _i < _temp_board.board_width; _i++)
                {
                    for (int _j = 0; _j < _temp_board.board_height; _j++)
                    {
                        DORLERIO_GameObject _temp_obj = _temp_board.getObjectAt(_i, _j);
                        if (_temp_obj != null && _temp_obj.type == "door")
                        {
                            _temp_board.removeObjectAt(_i, _j);
                            _temp_board.createObjectAt(_i, _j, "wall");
                        }
                    }
                }

                world.save(_temp_board, 0, 0);
                _temp_board.destroy();
            }
        }

        if (game_mode == "tutorial" && room_x == 0 && room_y == 0 && hero.numItems() > 0)
        {
            board.changeFloorText(Assets.translate("tutorial_drop_kid"), 220, 100, 0x31675E);
        }

        if (game_mode == "boost_room" && getBoostRoomType() != boost_room_type)
        {
            boost_room_type = getBoostRoomType();
            the_ui.boostTextMove();
        }

        Main.scribing.trackRoomChange(_last_room_x, _last_room_y);
        testForVictoryAnimation(is_teleport);
    }

    public void testForVictoryAnimation(bool is_teleport)  // only called from changeRoom and loop
    {
        if (!playing_victory_sequence && !victory_sequence_played && game_mode == "normal" && isStartRoom() && creachedGoal())  // going home, all kids found
        {
            Main.getMain().save(false);  // to make sure we won't repeat if game crashes
            startVictoryAnimation(is_teleport);
        }
    }

    /// <summary>
    /// Plays the reunion scene as a state machine that _ani_fog steps once per pa_important update.
    /// Fog fades in over 50 steps. The board is replaced by parents and kids, and copies of the
    /// hero, victory parent and kid are shown in an overlay layer. The fog clears and the dialog
    /// fades in and holds for 92 steps. A quick fog flash removes the copies, then the kids run to
    /// their parents. When the last kid arrives, the background fades and lastStageDone ends the
    /// scene. skip_fog_fadein starts the fog fully opaque.
    /// </summary>
    public void startVictoryAnimation(bool skip_fog_fadein = false)
    {
        playing_victory_sequence = true;
        waiting_important_animation++;  // paired with -- in lastStageDone
        the_ui.clearQueuedChatter();
        GFXBitmap _victory_background = GFXBitmap.GetGFXBitmap(0xffffff);
        adaptBigLayer(_victory_background, true, false);  // force wide screen

        GFXSprite _background = GFXSprite.GetGFXSprite("Game Victory Background");
        victory_layer.addChild(_background,true);
        _background.addChild(_victory_background, true);
        _victory_background.y = -_victory_background.height;
        _background.alpha = 0;

        GenericAnimationSprite _dialog_back = Assets.getGenericSprite("ui_bubble_leveling_conversation");
        victory_layer.addChild(_dialog_back, true);
        _dialog_back.x = Main.getScreenWidth() / 100f / 2f - _dialog_back.width / 2;
        _dialog_back.y = -Camera.main.orthographicSize + _dialog_back.height / 2;
        GenericAnimationSprite _dialog_pointer = Assets.getGenericSprite("ui_bubble_leveling_conversation_pointer");
        _dialog_back.addChild(_dialog_pointer, true);
        _dialog_back.alpha = 0;

        GFXTextField _success_text_field = Funcs.createQuickText(Assets.translate("all_kids_returned_home"), 0, 0, _dialog_back.width * 100, _dialog_back.height * 100, 0x294142, Convert.ToInt32(18f * Main.getScaleX()), Assets.REGULAR_FONT, "left");
        _dialog_back.addChild(_success_text_field, true);
        _success_text_field.x = _dialog_back.width / 2 - ((float)_success_text_field.textWidth / 100) / 2;
        _success_text_field.y = -_dialog_back.height / 2 + (float)_success_text_field.textHeight / 100 * 2 / 3;
        _success_text_field.alpha = 0;
        GFXSprite _overlay_characters = GFXSprite.GetGFXSprite("Game Victory Overlay Characters");
        victory_layer.addChild(_overlay_characters, true);
        GFXBitmap _ol = GFXBitmap.GetGFXBitmap(0xffffff);
        adaptBigLayer(_ol, true, false);  // force wide screen

        _ol.y = -_ol.height;
        GFXSprite _fog_foreground = GFXSprite.GetGFXSprite("Game Victory Fog Foreground");
        victory_layer.addChild(_fog_foreground, true);
        _fog_foreground.addChild(_ol, true);
        if (skip_fog_fadein)
        {
            _fog_foreground.alpha = 1;
        }
        else
        {
            _fog_foreground.alpha = 0;
        }

        // Carried items are dropped here first; the setup step later removes every object that is
        // not of a kept type.
        bool was_dropped = hero.dropCarriedItemsInCurrentRoom();
        Funcs.assert(was_dropped, "");
        hero.setIdleAnimation(-1);
        Main.keepObjectsRescued();  // must keep these obj rescued / permanent throughout parents
        // Counts the STATE_WAIT_DIALOG hold. The check is a post-decrement compared against below
        // zero, so 90 gives 92 steps.
        int _wait = 90;  // pause frames on fog removed - dialog screen
        string _state = STATE_START;
        DORLERIO_GameObject _overlay_hero = null;
        DORLERIO_GameObject _overlay_child = null;
        DORLERIO_GameObject _overlay_parent = null;
        DORLERIO_GameObject _victory_parent = null;
        DORLERIO_GameObject _victory_child = null;
        bool _victory_setup_finished = false;
        bool _kid_run_started = false;
        bool _overlay_active = false;
        bool _first_frame = true;
        List<VictoryParentsObject> _victory_parents = new List<VictoryParentsObject>();
        // Seven fixed parent and kid spots, given without the two-cell border and shifted by 2
        // when created. At most objects_to_rescue of them are used, in list order, and the first
        // is the victory parent. A kid destination of -1 means one cell right of its parent: a
        // parent_x of 6 and parent_y of 6 put the parent at (8, 8) and send the kid to (9, 8).
        _victory_parents.Add(new VictoryParentsObject(4, 5, 7, 4, true, -1, -1));
        _victory_parents.Add(new VictoryParentsObject(9, 3, 8, 2, false, 9, 4));
        _victory_parents.Add(new VictoryParentsObject(6, 6, 7, 3, false));
        _victory_parents.Add(new VictoryParentsObject(2, 6, 8, 5, false));
        _victory_parents.Add(new VictoryParentsObject(5, 2, 8, 3, false));
        _victory_parents.Add(new VictoryParentsObject(1, 5, 7, 5, false));
        _victory_parents.Add(new VictoryParentsObject(4, 1, 8, 1, false));
        int _running_kids = 0;
        List<JSONObject> _kids_data = new List<JSONObject>();
        // Clears the board except hero, door, wall, berrybarrow and mayor objects, keeping the
        // save data of every removed kid other than latest_rescued_kid. It puts the hero at cell
        // (10, 6) and adds the parent and kid pairs. The kid of pair n takes the extra_parts of
        // _kids_data[n] when that entry exists; the victory kid takes latest_rescued_kid_data
        // instead when it is present. _running_kids ends equal to the number of pairs added.
        ProceduralAnimationFunction.proceduralAnimationDelegate victorySetupParentsKids = (float _speed) =>
		{
			// 1st remove all objects on board except the kept types
			List<DORLERIO_GameObject> _objs_to_remove = new List<DORLERIO_GameObject>();
			List<string> _keep_types = new List<string> { "hero", "door", "wall", "berrybarrow", "mayor" };
			foreach (DORLERIO_GameObject _obj in board.objects_list)
			{
				if (_keep_types.IndexOf(_obj.type) == -1)
				{
					_objs_to_remove.Add(_obj);
					if (_obj.type == "kid" && _obj != latest_rescued_kid)
					{
						_kids_data.Add(_obj.generateSaveData());
					}
				}
			}

			foreach (DORLERIO_GameObject _obj in _objs_to_remove)
			{
				board.removeObject(_obj);
			}

			hero.moveTo(10, 6);
			// 2nd add parents...
			for (int _ii = 0; _ii < _victory_parents.Count; _ii++)
			{
				_victory_parents[_ii].was_added = false;
				if (_running_kids < world.objects_to_rescue)
				{
					DORLERIO_GameObject _dad = board.createObjectAt(_victory_parents[_ii].parent_x + 2, _victory_parents[_ii].parent_y + 2, "parent");
					_dad.the_ani_sprite.playAnimation("idle1");
					_dad.setDetail("can_grab", new JSONObject(false));
					_victory_parents[_ii].parent_object = _dad;
					if (_victory_parents[_ii].is_victory_parent)
					{
						_victory_parent = _dad;
					}

					DORLERIO_GameObject _child = board.createObjectAt(_victory_parents[_ii].kid_x + 2, _victory_parents[_ii].kid_y + 2, "kid");
					_child.the_ani_sprite.playAnimation("idle1");
					_child.setDetail("can_grab", new JSONObject(false));
					if (_victory_parents[_ii].is_victory_parent && (bool)latest_rescued_kid_data)
					{
						_child.setExtraParts(latest_rescued_kid_data["extra_parts"]);
					}
					else if (_running_kids < _kids_data.Count)
					{
						_child.setExtraParts(_kids_data[_running_kids]["extra_parts"]);
					}

					_victory_parents[_ii].kid_object = _child;
					_victory_parents[_ii].was_added = true;
					if (_victory_parents[_ii].is_victory_parent)
					{
						_victory_child = _child;
					}

					_running_kids++;
				}
			}

			_victory_setup_finished = true;
		};
        // Removes and destroys the overlay copies and shows the real hero, victory parent and kid
        // again. Both STATE_FADE_DIALOG and the skip path can reach it, and _overlay_active tells
        // the skip path whether it still has work to do.
        ProceduralAnimationFunction.proceduralAnimationDelegate undoOverlay = (float _speed) =>
		{
			_overlay_characters.removeChild(_overlay_parent);
			_overlay_characters.removeChild(_overlay_child);
			_overlay_characters.removeChild(_overlay_hero);
			_overlay_parent.destroy();
			_overlay_hero.destroy();
			_overlay_child.destroy();
			_victory_child.visible = true;
			_victory_parent.visible = true;
			hero.visible = true;
			_overlay_active = false;
		};
        // Starts each added pair's happy turn. Each kid then walks to its destination, and each
        // arrival decrements _running_kids, so the last one switches the state to
        // STATE_FOG_REMOVE_ALL.
        ProceduralAnimationFunction.proceduralAnimationDelegate victoryKidsRun = (float _speed) =>
		{
			foreach (VictoryParentsObject pp in _victory_parents)
			{
				if (pp.was_added)
				{
					VictoryParentsObject _scope_parent = pp;
					DORLERIO_GameObject _parent_object = _scope_parent.parent_object;
					_parent_object.the_ani_sprite.playAnimation("turn_happy", 1, 0, 0, () =>
					{
						_parent_object.the_ani_sprite.playAnimation("happy" + Funcs.randomNumber(1, 4));
					});
					DORLERIO_GameObject _kid_object = _scope_parent.kid_object;
					_kid_object.the_ani_sprite.playAnimation("turn_happy", 1, 0, 0, () =>
					{
						_kid_object.the_ani_sprite.playAnimation("happy1");
						// move kid to final pos
						int _kid_dx = _scope_parent.kid_dest_x != -1 ? _scope_parent.kid_dest_x + 2 : _scope_parent.parent_x + 2 + 1;
						int _kid_dy = _scope_parent.kid_dest_y != -1 ? _scope_parent.kid_dest_y + 2 : _scope_parent.parent_y + 2;
						_kid_object.moveTo(_kid_dx, _kid_dy, generic_speed / 2, () =>
						{
							_kid_object.setIdleAnimation(-1);
							_running_kids--;
							if (_running_kids <= 0)
							{
								_state = STATE_FOG_REMOVE_ALL;
							}
						}, pa_important);
					});
				}
			}
		};
        ProceduralAnimationFunction.proceduralAnimationDelegate lastStageDone = null;
        ProceduralAnimationFunction.proceduralAnimationDelegate finalizeCelebration = null;
        // release with fog finish
        ProceduralAnimationFunction _ani_fog = new ProceduralAnimationFunction(pa_important, victory_layer, (float _s) =>
		{
			// From the second step on, the scene accepts a skip request; a consumed skip jumps to
			// finalizeCelebration, which ends the machine through lastStageDone.
			if (!_first_frame)
			{
				Main.waiting_for_scripted_event_skip_request = true;
			}

			_first_frame = false;
			if (Main.consumeScriptedEventSkipRequest())
			{
				finalizeCelebration(0);
				Main.waiting_for_scripted_event_skip_request = false;
				return;
			}

			switch (_state)
			{
				case STATE_START:
					_fog_foreground.alpha += .02f;
					if (_fog_foreground.alpha >= 1)
					{
						the_weather.stopWeatherSounds();  // in case weather layer is being displayed during this cutscene
						victory_music = Sounds.play("Children_Reunited_Music", true);
						_fog_foreground.alpha = 1;
						_background.alpha = .5f;
						_state = STATE_FOG_REMOVE;
						// remove all objects and add parent and board kids
						victorySetupParentsKids(0);
						// create parent overlays
						_overlay_parent = new DORLERIO_GameObject("parent");
						_overlay_parent.x = -board.tiles_layer.x + 4.5f * board.cell_width / 100f;
						_overlay_parent.y = -board.tiles_layer.y + 6f * board.cell_height / -100f;
						_overlay_parent.setExtraParts(_victory_parent.extra_parts);
						_overlay_hero = new DORLERIO_GameObject("hero");
						_overlay_hero.x = -board.tiles_layer.x + 8.5f * board.cell_width / 100f;
						_overlay_hero.y = -board.tiles_layer.y + 5f * board.cell_height / -100f;
						_overlay_child = new DORLERIO_GameObject("kid");
						_overlay_child.x = -board.tiles_layer.x + 7.5f * board.cell_width / 100f;
						_overlay_child.y = -board.tiles_layer.y + 5f * board.cell_height / -100f;
						_overlay_child.setExtraParts(_victory_child.extra_parts);
						_overlay_characters.addChild(_overlay_parent, true);
						_overlay_characters.addChild(_overlay_child, true);
						_overlay_characters.addChild(_overlay_hero, true);
						_overlay_hero.the_ani_sprite.playAnimation("idle1");
						hero.visible = false;
						_overlay_active = true;
					}

					break;
				case STATE_FOG_REMOVE:
					_fog_foreground.alpha -= .02f;
					if (_fog_foreground.alpha <= 0)
					{
						_fog_foreground.alpha = 0;
						_state = STATE_DIALOG_SHOW;
					}

					_fog_foreground.SetActive(false);
					break;
				case STATE_DIALOG_SHOW:
					_dialog_back.alpha += .03f;
					if (_dialog_back.alpha >= 1)
					{
						_dialog_back.alpha = 1;
						_state = STATE_WAIT_DIALOG;
					}
					break;
				case STATE_WAIT_DIALOG:
					if (_wait-- < 0)
					{
						_state = STATE_FADE_DIALOG;
					}
					break;
				case STATE_FADE_DIALOG:
					_fog_foreground.alpha += .2f;
					if (_fog_foreground.alpha >= 1)
					{
						_fog_foreground.alpha = 1;
						undoOverlay(0);
						_dialog_back.alpha = 0;
						_background.alpha = 0;
						_state = STATE_FADE_DIALOG2;
					}
					break;
				case STATE_FADE_DIALOG2:
					_fog_foreground.alpha -= .2f;
					if (_fog_foreground.alpha <= 0)
					{
						_fog_foreground.alpha = 0;
						_state = STATE_KIDS_RUN;
					}
					break;
				case STATE_KIDS_RUN:
					_kid_run_started = true;
					Sounds.play("Children_Reunited_Voices");
					victoryKidsRun(0);
					_state = STATE_WAIT_KIDS_RUN;
					break;
				// Waiting state; the kids' move callbacks switch the state to
				// STATE_FOG_REMOVE_ALL.
				case STATE_WAIT_KIDS_RUN:
					break;
				case STATE_FOG_REMOVE_ALL:
					// The background fades from 0.5 to 0 at 0.02 per step, which takes 25 steps.
					_background.alpha -= .02f;
					if (_background.alpha <= 0)
					{
						_background.alpha = 0;
						_state = STATE_KIDS_RUN_DONE;
					}

					victory_layer.removeChild(_fog_foreground);
					victory_layer.removeChild(_background);
					break;
				case STATE_KIDS_RUN_DONE:
					lastStageDone(0);
					Main.waiting_for_scripted_event_skip_request = false;
					break;
				default:
					Main.error("victory sequence unknown state " + _state, true);
					break;
			}
		});
        // Ends the scene: syncs the hero's Flip behaviour with its cell, stops the state machine
        // and marks the victory as played. It then releases the counter taken at the start and
        // turns input back on. In timed mode the score screen runs and the game then fades out and
        // returns to town; in other modes the year ends on the next changeRoom.
        lastStageDone = (float _speed) =>
		{
			Flip _fh = hero.getBehaviourOfType("Flip") as Flip;
			if (_fh != null)
			{
				_fh.lastX = hero.tile.cell_x;
			}

			_ani_fog.removeListeners();
			_ani_fog = null;
			playing_victory_sequence = false;
			victory_sequence_played = true;
			victoryKidsRun = null;
			finalizeCelebration = null;
			victorySetupParentsKids = null;
			waiting_important_animation--;
			game_controls.acceptInput();
            for (int _ii = 0; _ii < _victory_parents.Count; _ii++)
            {
                _victory_parents[_ii].parent_object = null;
                _victory_parents[_ii].kid_object = null;
            }

            if (Main.timed_mode)
            {
                the_ui.doTimedScoring(() =>
				{
					Main.fadeToColor(0x000000, 0.025f, () =>
					{
						if (victory_music != null)
						{
							victory_music.stop();
						}

						Main.returnToTown(false);
					});
				});
            }
        };
        // Skip path: does whatever setup has not happened yet, hides fog, background and dialog,
        // and places each kid directly on its destination tile in its happy pose, then runs
        // lastStageDone.
        finalizeCelebration = (float _speed) =>
		{
			ProceduralAnimationFunction.proceduralAnimationDelegate happyPositions = (float _s) =>
			{
				for (int _ii = 0; _ii < _victory_parents.Count; _ii++)
				{
					if (_victory_parents[_ii].was_added)
					{
						_victory_parents[_ii].parent_object.the_ani_sprite.playAnimation("happy" + Funcs.randomNumber(1, 4));  // pre load ani to avoid sprite squash
						_victory_parents[_ii].kid_object.finishCurrentMoveAnimation(true, true);  // to move even while paused
						int _kid_dx = _victory_parents[_ii].kid_dest_x != -1 ? _victory_parents[_ii].kid_dest_x + 2 : _victory_parents[_ii].parent_x + 2 + 1;
						int _kid_dy = _victory_parents[_ii].kid_dest_y != -1 ? _victory_parents[_ii].kid_dest_y + 2 : _victory_parents[_ii].parent_y + 2;
						Tile _kid_tile = board.getTileAt(_kid_dx, _kid_dy);
						_victory_parents[_ii].kid_object.tile.moveObject(_victory_parents[_ii].kid_object, _kid_tile);
						_victory_parents[_ii].kid_object.tile.setObjectPos(_victory_parents[_ii].kid_object);
						_victory_parents[_ii].kid_object.the_ani_sprite.playAnimation("happy1");
						_victory_parents[_ii].kid_object.setIdleAnimation(-1);
					}
				}
			};
			if (!_victory_setup_finished)  // victory animation skipped during first frame, must do parts of setup here
			{
				the_weather.stopWeatherSounds();  // in case weather layer is being displayed during this cutscene
				victory_music = Sounds.play("Children_Reunited_Music", true);
				victorySetupParentsKids(0);
			}

			if (_overlay_active)
			{
				undoOverlay(0);
			}

			_fog_foreground.alpha = 0;
			_background.alpha = 0;
			_dialog_back.alpha = 0;
			if (!_kid_run_started)
			{
				Sounds.play("Children_Reunited_Voices");
			}
			happyPositions(0);
			lastStageDone(0);
		};
    }

    /// <summary>
    /// Records each carried item with its save data and its offset from the hero; an item at (7, 5)
    /// with the hero at (6, 5) is stored with offset (1, 0). By default the items are also removed
    /// from the board, and serialize passes false to keep them. Items without a tile are skipped
    /// after the asserts.
    /// </summary>
    private void saveHeroItems(bool _remove = true)
    {
		Funcs.assert (hero != null && hero.tile != null, "");

		hero_items = new List<JSONObject>();
        foreach (DORLERIO_GameObject _item in hero.items)
        {
			Funcs.assert (_item != null, "");
			Funcs.assert (_item.tile != null, "");

            if(_item.tile == null)
            	continue;
            
            JSONObject _sava_data = new JSONObject();
            _sava_data.SetField("data", _item.generateSaveData());
            _sava_data.SetField("offset_x", _item.tile.cell_x - hero.tile.cell_x);
            _sava_data.SetField("offset_y", _item.tile.cell_y - hero.tile.cell_y);
            hero_items.Add(_sava_data);
            if (_remove)
            {
                board.removeObject(_item);
            }
        }
    }

    /// <summary>
    /// Recreates the saved items around the new hero at their stored offsets, restores their data
    /// and has the hero grab each one; bringing_it_from_other_room marks them as carried in.
    /// </summary>
    private void putHeroItems()
    {
        if (hero_items != null)
        {
            foreach (JSONObject _item in hero_items)
            {
                JSONObject _data = _item["data"];
                DORLERIO_GameObject _new_object = board.createObjectAt(hero.tile.cell_x + Funcs.JSONToInt(_item["offset_x"]), hero.tile.cell_y + Funcs.JSONToInt(_item["offset_y"]), _data["type"].str);
                _new_object.getLoadData(_data);
                hero.grabOneObject(_new_object);
                _new_object.bringing_it_from_other_room = true;
                Main.scribing.trackObjectRoomChange(_data["type"].str, last_room_x, last_room_y, room_x, room_y, "carry");
            }
        }
    }

    /// <summary>
    /// Tuning values given as a base plus or minus boost properties. The bases are 10 for the
    /// spirit mutation threshold, 40 spirits and 8 parents per map unless configured, 2 boosts, 2
    /// bans, 0 extra kids and 0 strength. For example, 40 spirits with more_spirits_in_map 5 and
    /// less_spirits_in_map 0 gives 45. Unknown names are reported as errors and return 0.
    /// </summary>
    public float getSpecialVar(string _name)
    {
        switch (_name)
        {
            case "spirits_mutation_threshold":
                int _spirits_mutation_threshold = 10;
                return _spirits_mutation_threshold + Main.boosts.getBoostsProperties("spirits_turn_dark_earlier") - Main.boosts.getBoostsProperties("spirits_turn_dark_later");
            case "num_spirits_per_map":
                int _def_num_spirits_per_map = Assets.getConfig("num_spirits_per_map") == null ? 40 : Funcs.JSONToInt(Assets.getConfig("num_spirits_per_map"));
                return _def_num_spirits_per_map + Main.boosts.getBoostsProperties("more_spirits_in_map") - Main.boosts.getBoostsProperties("less_spirits_in_map");
            case "num_parents_per_map":
                int _def_num_parents_per_map = Assets.getConfig("num_parents_per_map") == null ? 8 : Funcs.JSONToInt(Assets.getConfig("num_parents_per_map"));
                return _def_num_parents_per_map + Main.boosts.getBoostsProperties("more_parents_in_map") - Main.boosts.getBoostsProperties("less_parents_in_map");
            case "max_boosts":
                int _max_boosts = 2;
                return _max_boosts + Main.boosts.getBoostsProperties("add_one_boost");
            case "max_bans":
                int _max_bans = 2;
                return _max_bans + Main.boosts.getBoostsProperties("add_one_object_ban");
            case "num_extra_kids":
                int _num_extra_kids = 0;
                return _num_extra_kids + Main.boosts.getBoostsProperties("more_kids_in_map") - Main.boosts.getBoostsProperties("less_kids_in_map");
            case "hero_strength":
                int _hero_strength = 0;
                return _hero_strength + Main.boosts.getBoostsProperties("more_strength");
            default:
                Main.error("getSpecialVar, unknown: " + _name, true);
                break;
        }

		return 0;
    }

    /// <summary>
    /// Every house room in row 2 counts as a trophy room.
    /// </summary>
    public bool isTrophyRoom()
    {
        if (game_mode == "boost_room" && room_y == 2)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Town rooms along row 0 of the menu world: (0, 0) is the town, (1, 0) the bandstand room and
    /// (2, 0) the house exterior.
    /// </summary>
    public bool isHouseExterior()
    {
        if (game_mode == "menu" && room_y == 0 && room_x == 2)
        {
            return true;
        }

        return false;
    }

    public bool isBandstandRoom()
    {
        if (game_mode == "menu" && room_y == 0 && room_x == 1)
        {
            return true;
        }

        return false;
    }

    public bool isTown()
    {
        if (game_mode == "menu" && room_y == 0 && room_x == 0)
        {
            return true;
        }

        return false;
    }

    public bool isAutoselectedBoostsRoom()
    {
        if (game_mode == "boost_room" && room_x == 3 && room_y == 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The trophy check takes priority over the autoselected check. Every other house room, and any
    /// room outside the house, gives "normal_boosts".
    /// </summary>
    public string getBoostRoomType()
    {
        if (isTrophyRoom())
        {
            return "trophy_room";
        }
        else if (isAutoselectedBoostsRoom())
        {
            return "autoselected_boosts";
        }

        return "normal_boosts";
    }

    public DORLERIO_GameObject addTestObject(string _type)
    {
        return board.addObjectAtRandom(_type);
    }

    /// <summary>
    /// Rebuilds the full-screen overlays for the current terrain and weather: a vignette sprite and
    /// a solid colour layer with its own blend mode and alpha. For each, a field named with the
    /// current weather appended, such as fullscreen_vignette_ followed by the weather name, is
    /// preferred over the generic field. With neither field there is no overlay, and nothing
    /// happens when overlays are disabled.
    /// </summary>
    public void setFullScreenOverlay()
    {
        if (fullscreen_overlays == null)
        {
            return;
        }

        while (fullscreen_overlays.numChildren > 0)
        {
            fullscreen_overlays.removeChildAt(0, true);
        }

        JSONObject _terrain_obj = board.getTerrainObject();
        string _overlay_name = "";
        if (_terrain_obj.HasField("fullscreen_vignette_" + the_weather.current_weather))
        {
            _overlay_name = _terrain_obj["fullscreen_vignette_" + the_weather.current_weather].str;
        }
        else if (_terrain_obj.HasField("fullscreen_vignette"))
        {
            _overlay_name = _terrain_obj["fullscreen_vignette"].str;
        }

        if (_overlay_name != "")
        {
            overlay_vignete = Assets.getGenericSprite(_overlay_name, "modular", false);
            fullscreen_overlays.addChild(overlay_vignete, true);
            adaptBigLayer(overlay_vignete);
            Main.current_overlay = overlay_vignete;
        }

        JSONObject _overlay_solid_color = null;
        if (_terrain_obj.HasField("solid_color_fullscreen_layer_" + the_weather.current_weather))
        {
            _overlay_solid_color = _terrain_obj["solid_color_fullscreen_layer_" + the_weather.current_weather];
        }
        else if (_terrain_obj.HasField("solid_color_fullscreen_layer"))
        {
            _overlay_solid_color = _terrain_obj["solid_color_fullscreen_layer"];
        }

        if (_overlay_solid_color != null)
        {
            GFXSprite _container = GFXSprite.GetGFXSprite("Full Screen Overlay Full Color");
            GFXBitmap _overlay_full_color = GFXBitmap.GetGFXBitmap(Convert.ToUInt32(Funcs.JSONToInt(_overlay_solid_color["color"])));
            adaptBigLayer(_overlay_full_color, true, false);
            _container.addChild(_overlay_full_color, true);
            _container.blendMode = _overlay_solid_color["blend_mode"].str;
            _container.alpha = _overlay_solid_color["alpha"].f;
            fullscreen_overlays.addChild(_container, true);
        }
    }

    public bool canGoToBasement()  // new home stairs unlocked button available in the house
    {
        // The unlock only goes one way: once current_year + 1 reaches unlock_basement_at_year the
        // flag is set, and nothing here clears it. With unlock_basement_at_year 3, year 2 already
        // unlocks.
        if ((Main.current_year + 1) >= Funcs.JSONToInt(Assets.getConfig("unlock_basement_at_year")))
        {
            Main.basement_unlocked = true;
        }

        return Main.basement_unlocked;
    }

    public bool basementUsed()
    {
        return Main.basement_used;
    }

    /// <summary>
    /// Home-room reunion feedback: a heart drawn one and a half cells above the rescued object, and
    /// happy animations for the mayor, every parent and parent_dummy, and every kid.
    /// </summary>
    public void homeRoomRescueAnimation(DORLERIO_GameObject _rescued)
    {
        Sounds.play("Parent_Child_Reunion");
        the_ui.showHeartAnimation(Convert.ToInt32(board.x + _rescued.x), Convert.ToInt32(board.y + _rescued.y - board.cell_height * 1.5f));  // 1.5 to put the heart above the two kids (parent and actually rescued one)

        DORLERIO_GameObject _mayor = board.findObjectOfType("mayor");
        if (_mayor != null)
        {
            _mayor.requestAnimation("happy1", 1);
        }

        List<DORLERIO_GameObject> _parents = board.findAllObjectsOfType("parent");
        foreach (DORLERIO_GameObject _parent in board.findAllObjectsOfType("parent_dummy"))
        {
            _parents.Add(_parent);
        }

        foreach (DORLERIO_GameObject _parent in _parents)
        {
            _parent.requestAnimation("happy1", 5);
        }

        List<DORLERIO_GameObject> _kids = board.findAllObjectsOfType("kid");
        foreach (DORLERIO_GameObject _kid in _kids)
        {
            _kid.requestAnimation("happy1", 3);
        }
    }

    /// <summary>
    /// A room is custom only in normal games, when world.placedCustomRooms has a field named by the
    /// room's Point string.
    /// </summary>
    public bool inCustomRoom()
    {
        string _k = new Point(Convert.ToInt32(room_x), Convert.ToInt32(room_y)).ToString();
        return game_mode == "normal" && world.placedCustomRooms.HasField(_k);
    }

    /// <summary>
    /// Stores the current room's persisting objects for next year. Ages are ticked first, so each
    /// saved entry carries the new age. The list is cleared beforehand, so only this room's objects
    /// remain; parts, carried objects and objects without a tile are left out.
    /// </summary>
    public void recordPersistingObjects()
    {
        tickAgesInCurrentRoom();
        Main.persist_next_year.Clear();
        foreach (DORLERIO_GameObject _obj in board.objects_list)
        {
            if (_obj.tile != null && _obj.the_parent == null && !hero.hasItem(_obj) && _obj.getDetail("persists") != null && _obj.getDetail("persists").b)
            {
                JSONObject _entry = new JSONObject(JSONObject.Type.OBJECT);
                _entry.AddField("type", _obj.type);
                _entry.AddField("room_x", Convert.ToInt32(room_x));
                _entry.AddField("room_y", Convert.ToInt32(room_y));
                _entry.AddField("cell_x", _obj.tile.cell_x);
                _entry.AddField("cell_y", _obj.tile.cell_y);
                _entry.AddField("data", _obj.generateSaveData());
                Main.persist_next_year.Add(_entry);
            }
        }
    }

    /// <summary>
    /// Scans every cell and adds one to the age detail of each persisting object found, starting at
    /// 1 when it has no age yet.
    /// </summary>
    public void tickAgesInCurrentRoom()
    {
        for (int _i = 0; _i < board.board_width; _i++)
        {
            for (int _j = 0; _j < board.board_height; _j++)
            {
                DORLERIO_GameObject _current_object = board.getObjectAt(_i, _j);
                JSONObject _new_age = new JSONObject(1);
                _new_age.i = 1;
                if (_current_object != null && _current_object.getDetail("persists") != null && _current_object.getDetail("persists").b)
                {
                    if (_current_object.getDetail("age") != null)
                    {
                        _new_age = _current_object.getDetail("age");
                        _new_age.i+=1;
                        _current_object.setDetail("age", _new_age);
                    }
                    else
                    {
                        _current_object.setDetail("age", _new_age);
                    }
                }
            }
        }
    }
}
