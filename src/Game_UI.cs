/*
 * Builds and runs the in-game HUD for one game session: the energy gauge, rescue counter,
 * lower-left buttons, sliding hint tip, boost icons and texts, help box, and white overlay. The
 * constructor creates the white and effects layers and registers the skip handler; init must run
 * next, because it creates layer_ui, which most other methods draw into. Each frame, update
 * refreshes texts and the energy frame, and updateAnimations drives the low-energy heartbeat.
 * Animations are closures with small state machines run by ProceduralAnimationFunction on
 * game.pa_extra; they stop by removing their listeners and clearing the field that holds them.
 * destroy hides the overlays while game is still set, then empties the layers and drops the
 * references.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;


public partial class Game_UI : GFXSprite
{
	/// <summary>
	/// Energy text colour in normal state and the year text colour; the same literal appears in
	/// init and updateHeartbeat, so keep all three in step when changing it.
	/// </summary>
	public const int ENERGY_TEXT_COLOR = 0x222537;

	/// <summary>
	/// Static, so this and the callbacks below are shared by every Game_UI instance and are not
	/// reset by destroy.
	/// </summary>
	public static bool doingLightTogether = false;
	public static Game_UI.GameUICallback do_light_together_callback;
	public static Game_UI.GameUICallback do_light_together_callback2;
	public static Game_UI.GameUICallback dark_house_callback;
	public static int timed_score = 0;

	public Game game;
	public Board board;

	public GFXSprite layer_ui;
	public GFXSprite layer_ui_effects;
	public GFXSprite layer_ui_white;
	public GFXSprite layer_ui_white_objects;
	public GFXSprite transition_layer;
	public GFXSprite boosts_layer;

	public GenericAnimationSprite ui_energy_gfx;
	public GFXTextField ui_energy_text;
	/// <summary>
	/// Resting centre of the energy graphic; init places the graphic's x/y at this point minus half
	/// its size.
	/// </summary>
	public float ui_energy_gfx_ini_x;
	public float ui_energy_gfx_ini_y;
	public ProceduralAnimationFunction animated_energy_text;
	public GenericAnimationSprite ui_score_gfx;
	public GFXTextField ui_rescue_text;
	public GFXSprite ui_lower_left_gfx;
	public GFXSprite ui_year_gfx;
	public GFXTextField ui_year_text;
	public GenericAnimationSprite ui_book_gfx;
	public GenericAnimationSprite ui_book_counter_gfx;
	public GFXTextField ui_book_counter_text;
	public GenericAnimationSprite ui_options_gfx;
	public GenericAnimationSprite ui_options_button_arrow;
	public GenericAnimationSprite ui_options_menu_arrow;
	public GenericAnimationSprite ui_tip;
	public ProceduralAnimationFunction ui_tip_move_func;
	public GFXTextField ui_hints;
	public DORLERIO_GameObject ui_hint_obj;
	/// <summary>
	/// Reset to 0 by hint each time a new hint opens.
	/// </summary>
	public int hint_timer;
	public GFXSprite overlay_low_energy;
	public SoundObject heartbeat_sound;
	public bool hasFlashedEnergyArrow = false;
	public bool playing_win_animation = false;

	public GFXSprite help_box;

	public GFXSprite boosts_text;
	public GFXTextField boosts_text_tf;
	public ProceduralAnimationBlink boosts_text_ani;
	public GFXSprite boost_message_text;
	public ProceduralAnimationFunction boost_message_func;
	/// <summary>
	/// Scale of boost icons and their spacing: 1 for fewer than 3 boosts, then 0.85 for 3, 0.70 for
	/// 4, and so on, set by updateBoostsGFX.
	/// </summary>
	public float boosts_shrink_scale = 1f;

	public GFXSprite trophy_info;
	public DORLERIO_GameObject trophy_obj;
	public SimpleMenu trophy_menu;
	public bool trophy_is_waiting_for_skip = false;
	public Game_UI.GameUICallback trophy_skip_animation_done;

	public GFXSprite boost_info;
	public DORLERIO_GameObject boost_obj;
	public SimpleMenu boosts_menu;
	public bool boost_is_waiting_for_skip = false;
	public Game_UI.GameUICallback boost_skip_animation_done;

	public GFXSprite white;
	/// <summary>
	/// Objects shown above the white overlay; showWhite re-adds every entry to white_object_layer
	/// each time it runs.
	/// </summary>
	public List<DORLERIO_GameObject> white_objects = new List<DORLERIO_GameObject>();
	public GFXSprite white_object_layer;
	public GFXSprite white_object_layer_top;

	public GFXSprite cut_scene_container;
	public GFXSprite cut_scene_black_layer;
	public GenericAnimationSprite cut_scene_back;
	public Rect cut_scene_back_bounds;
	public GFXTextField cut_scene_text_field;
	public GFXSprite cut_scene_overlay;
	public bool cut_scene_waiting_for_skip = false;
	public Game_UI.GameUICallback cut_scene_skip_animation_done;
	public GFXSprite call_to_action_arrow;
	public Game_UI.NextTextCallback multilineNextText;

	public bool _is_dialog = false;
	public GFXSprite dialog;
	public GFXSprite center;
	public GFXSprite character_container;
	public GenericAnimationSprite dialog_back;
	public List<DialogOption> dialog_options;
	public SimpleMenu dialog_menu;
	public bool dialog_waiting_for_skip = false;
	public Game_UI.GameUICallback dialog_skip_animation_done;

	public GFXSprite inventory_sprite;
	public GenericAnimationSprite inventory_sprite_background;
	public Point inventory_on_screen_point;
	public Point inventory_off_screen_point;
	public DORLERIOResources inventory_resources;
	public Dictionary<string, GFXSprite> resource_list = new Dictionary<string, GFXSprite>();
	public bool showing_inventory = false;
	public bool hideInventoryOnStep = false;
	public GFXSprite float_sprite;
	public int control = 0;

	public GFXSprite chatter_text_container;
	public bool showing_chatter = false;
	public List<Chatter> queuedChatter = new List<Chatter>();

	/// <summary>
	/// Targets whose tweens skipTween marked skippable; each target is stored once.
	/// </summary>
	public List<GFXObject> skipTargets = new List<GFXObject>();

	public bool hero_sad = false;
	public DORLERIO_EventDispatcher _dialog_over_dispatcher;
	public DORLERIO_EventDispatcher _cancel_effect_dispatcher;

	public GFXSprite _dark_house_container;
	public string _dark_house_text;
	public bool dark_house_waiting_for_skip = false;
	public TweenCallback dark_house_skip_animation_done;

	public bool isLeaderboardScoring = false;
	public GFXSprite _timed_scoring_container;
	public bool _timed_scoring_waiting_for_skip = false;
	public Game_UI.GameUICallback timed_scoring_done;

	/// <summary>
	/// The white, white-objects and effects layers are added to this sprite in that order. The
	/// transition and boosts layers are only created here; init parents them under layer_ui.
	/// </summary>
	public Game_UI(Game _game, Board _board)
	{
		this.game = _game;
		this.board = _board;
		this._dialog_over_dispatcher = new DORLERIO_EventDispatcher();
		this._cancel_effect_dispatcher = new DORLERIO_EventDispatcher();
		this.layer_ui_white = GFXSprite.GetGFXSprite("Layer UI White");
		base.addChild(this.layer_ui_white, true);
		this.layer_ui_white_objects = GFXSprite.GetGFXSprite("Layer UI White Objects");
		base.addChild(this.layer_ui_white_objects, true);
		this.layer_ui_effects = GFXSprite.GetGFXSprite("Layer UI Effects");
		base.addChild(this.layer_ui_effects, true);
		this.transition_layer = GFXSprite.GetGFXSprite("Transition Layer");
		this.boosts_layer = GFXSprite.GetGFXSprite("Boosts Layer");
		// Routes the game's skip input to this UI's handleSkip.
		this.game.game_controls.skip_handler = new Game_Controls.Handler(this.handleSkip);
	}

	/// <summary>
	/// The overlay hide methods run first because they call game.game_controls, and game is nulled
	/// further down. The loop on layer_ui.numChildren expects init to have run.
	/// </summary>
	public override void destroy()
	{
		this.hideBoostsText();
		this.hideTrophyInfo(null);
		this.hideBoostInfo(null);
		this.hideBoostRoomTexts();
		if (this.heartbeat_sound != null)
		{
			this.heartbeat_sound.stop();
		}
		this.removeHint();
		// Removes index 0 repeatedly until empty, so indices never shift past the loop.
		while (this.layer_ui.numChildren != 0)
		{
			this.layer_ui.removeChildAt(0, true);
		}
		this.ui_hint_obj = null;
		this.trophy_obj = null;
		this.boost_obj = null;
		this.ui_energy_gfx = null;
		this.ui_energy_text = null;
		this.ui_lower_left_gfx = null;
		this.ui_year_gfx = null;
		this.ui_year_text = null;
		this.ui_book_gfx = null;
		this.ui_book_counter_gfx = null;
		this.ui_book_counter_text = null;
		this.ui_options_gfx = null;
		if (this.ui_tip != null)
		{
			Funcs.removeAllChildren(this.ui_tip);
			this.ui_tip = null;
		}
		this.ui_score_gfx = null;
		this.ui_rescue_text = null;
		this.ui_hints = null;
		this.boosts_layer = null;
		this.layer_ui_white = null;
		this.layer_ui_white_objects = null;
		this.layer_ui_effects = null;
		this.layer_ui = null;
		this.transition_layer = null;
		this.game = null;
		this.board = null;
		this.queuedChatter.Clear();
		this.overlay_low_energy = null;
		if (this.chatter_text_container != null)
		{
			Funcs.removeAllChildren(this.chatter_text_container);
			this.chatter_text_container = null;
		}
		// Detaches onInventoryChange so the resources object stops calling into this UI once it is
		// torn down.
		if (this.inventory_resources != null)
		{
			this.inventory_resources.removeEventListener(new DORLERIOResources.Callback(this.onInventoryChange));
		}
		this.inventory_resources = null;
		this.trophy_info = null;
		this.trophy_obj = null;
		this.trophy_menu = null;
		this.trophy_skip_animation_done = null;
		this.boost_info = null;
		this.boost_obj = null;
		this.boosts_menu = null;
		this.boost_skip_animation_done = null;
		this.white_objects.Clear();
		this.white_object_layer = null;
		this.white_object_layer_top = null;
		this.white = null;
		this.cut_scene_container = null;
		this.cut_scene_black_layer = null;
		this.cut_scene_back = null;
		this.cut_scene_text_field = null;
		this.cut_scene_overlay = null;
		this.cut_scene_skip_animation_done = null;
		this.dialog = null;
		this.center = null;
		this.character_container = null;
		this.dialog_back = null;
		this.dialog_skip_animation_done = null;
		this.dialog_options = null;
		this.dialog_menu = null;
		this.skipTargets.Clear();
		this.float_sprite = null;
		// Clears whatever is still parented directly under this sprite, including the white and
		// effects layers.
		Funcs.removeAllChildren(this);
	}

	/// <summary>
	/// Does nothing if the trophy panel was never built. Otherwise it releases menu focus and the
	/// keyboard buffer, destroys the menu, and empties and hides the panel. The callback runs
	/// before disposable textures are cleared.
	/// </summary>
	public void hideTrophyInfo(Game_UI.GameUICallback _animation_done = null)
	{
		if (this.trophy_info == null)
		{
			return;
		}
		this.game.game_controls.setCurrentMenu(null);
		this.game.game_controls.resetKeyboardBuffer(false);
		if (this.trophy_menu != null)
		{
			this.trophy_menu.destroy();
			this.trophy_menu = null;
		}
		while (this.trophy_info.numChildren > 0)
		{
			this.trophy_info.removeChildAt(0, true);
		}
		this.trophy_info.visible = false;
		if (_animation_done != null)
		{
			_animation_done();
		}
		Assets.clearDisposableTextures();
	}

	/// <summary>
	/// Same teardown as hideTrophyInfo, plus turning off the glow and float on the boost object.
	/// The gameObject check skips an object whose Unity object is already gone.
	/// </summary>
	public void hideBoostInfo(Game_UI.GameUICallback _animation_done = null)
	{
		if (this.boost_info == null)
		{
			return;
		}
		this.game.game_controls.setCurrentMenu(null);
		this.game.game_controls.resetKeyboardBuffer(false);
		if (this.boosts_menu != null)
		{
			this.boosts_menu.destroy();
			this.boosts_menu = null;
		}
		while (this.boost_info.numChildren > 0)
		{
			this.boost_info.removeChildAt(0, true);
		}
		this.boost_info.visible = false;
		if (this.boost_obj != null && this.boost_obj.gameObject != null)
		{
			this.boost_obj.glowOff();
			this.boost_obj.stopFloating(true);
		}
		if (_animation_done != null)
		{
			_animation_done();
		}
		Assets.clearDisposableTextures();
	}

	public void setShadowGlow(GFXSprite _sprite)
	{
	}

	public void setHighlightGlow(GFXSprite _sprite)
	{
	}

	/// <summary>
	/// Builds layer_ui and the HUD on it. Call after the constructor and before update, removeHint
	/// or the boost methods, which all read fields set here.
	/// </summary>
	public void init()
	{
		this.layer_ui = GFXSprite.GetGFXSprite("Layer UI Sprite");
		base.addChild(this.layer_ui, true);
		this.layer_ui.addChild(this.transition_layer, true);
		this.layer_ui.addChild(this.boosts_layer, true);

		ui_energy_gfx = Assets.getGenericGfx("ui_energy_2");
		ui_energy_gfx.name = "Energy Graphic";

		// cell_width is divided by 100 to match the units of width and x used here; for example,
		// cell_width 120 gives a 0.2 margin, so the centre is 0.2 plus half the graphic's width
		// from the left.
		this.ui_energy_gfx_ini_x = board.cell_width / 6.0f / 100.0f + this.ui_energy_gfx.width / 2;
		// The same margin applied downward; y grows upward in these coordinates, so the offset is
		// negative.
		this.ui_energy_gfx_ini_y = board.cell_width / 6.0f / -100.0f + this.ui_energy_gfx.height / 2;
		this.ui_energy_gfx.x = this.ui_energy_gfx_ini_x - this.ui_energy_gfx.width / 2;
		this.ui_energy_gfx.y = this.ui_energy_gfx_ini_y - this.ui_energy_gfx.height / 2;

		layer_ui.addChild(this.ui_energy_gfx, true);

		// Menu and boost-room modes keep the energy gauge, its text, the score graphic and the
		// rescue text hidden; each element checks the mode separately below.
		if (game.game_mode == "menu" || game.game_mode == "boost_room")
		{
			this.ui_energy_gfx.visible = false;
		}

		// The text is a child of the energy graphic, so it moves and pulses with it during the
		// heartbeat animation.
		GFXTextField ui_energy_text = Funcs.createQuickText("99", 0.3f * Main.getScaleX(), 0.03f * Main.getScaleY(), 200, 200, 0x222537, (int)(22 * Main.getScaleX()), Assets.REGULAR_BOLD_FONT, "center");
		ui_energy_text.name = "Energy Text";
		int w = (int)(board.cell_width / 7);
		if(w < 1) w = 1;
		// Moves the text up by half its height to centre it vertically; for Japanese it moves back
		// down by a quarter height.
		ui_energy_text.y -= ui_energy_text.textHeight / 2 / 100.0f;
		if (Assets.getCurrentLanguageName() == "ja") ui_energy_text.y += ui_energy_text.textHeight / 4 / 100.0f;
		
		this.ui_energy_gfx.addChild(ui_energy_text, true);
		this.ui_energy_text = ui_energy_text;
		
		if (game.game_mode == "menu" || game.game_mode == "boost_room")
		{
			this.ui_energy_text.visible = false;
		}

		

		this.ui_score_gfx = Assets.getGenericGfx("ui_score");
		ui_score_gfx.name = "Score Counter";

		// Aligns the score graphic so its centre is half its width left of the playable area's
		// right edge.
		this.ui_score_gfx.x = (game.playable_area.x + game.playable_area.width) / 100.0f - this.ui_score_gfx.width / 2;
		this.ui_score_gfx.y = board.cell_height / -100.0f / 6.0f;

		this.layer_ui.addChild(this.ui_score_gfx, true);

		if (game.game_mode == "menu" || game.game_mode == "boost_room")
		{
			this.ui_score_gfx.visible = false;
		}

		// The local ui_energy_text is reused here; the field it ends up in is ui_rescue_text,
		// placed 0.45×scaleX left of the score graphic on the same row.
		float x2 = this.ui_score_gfx.x - 0.15f * Main.getScaleX() * 3;
		float y = this.ui_score_gfx.y;
		
		ui_energy_text = Funcs.createQuickText("0/0", x2, y, board.cell_width * 2, board.cell_height, (uint)this.getRescueTextColor(), (int)(20 * Main.getScaleX()), Assets.REGULAR_BOLD_FONT, "left");
		ui_energy_text.y -= ui_energy_text.textHeight / 2 / 100.0f;
		if (Assets.getCurrentLanguageName() == "ja") ui_energy_text.y += ui_energy_text.textHeight / 4 / 100.0f;
		ui_energy_text.name = "Score Text";
		
		this.layer_ui.addChild(ui_energy_text, true);
		this.ui_rescue_text = ui_energy_text;

		if (game.game_mode == "menu" || game.game_mode == "boost_room")
		{
			this.ui_rescue_text.visible = false;
		}
		
		// The idle loop is chosen only when the score graphic is shown; win_idle is used once
		// enough kids are rescued.
		if (this.ui_score_gfx.visible)
		{
			if (game.rescuedEnoughKids(0))
			{
				this.ui_score_gfx.playAnimation("win_idle", 0, 0, 0, null);
			}
			else
			{
				this.ui_score_gfx.playAnimation("idle", 0, 0, 0, null);
			}
		}

		// In tutorial mode, unless TEST_TUTORIAL_BOARDS is set, ui_lower_left_gfx stays null, so
		// the show/hide HUD, book and options-arrow methods return early.
		if (game.game_mode != "tutorial" || World.TEST_TUTORIAL_BOARDS)
		{
			this.initLowerLeftGfx();
		}

		this.initInventory();

		// Parks the tip one full screen height (2×orthographicSize) below the layer origin.
		// Because the screen is 2×orthographicSize×aspect wide, -y×aspect/2 is half that width,
		// and subtracting half the tip width centres it horizontally.
		ui_tip = Assets.getGenericGfx("ui_tip_light_wide");
		ui_tip.name = "TIP OBJECT";
		ui_tip.visible = false;
		this.layer_ui.addChild(ui_tip, true);
		ui_tip.y = -(Camera.main.orthographicSize * 2);
		ui_tip.x = -ui_tip.y * Camera.main.aspect / 2 - ui_tip.width / 2;

		if (this.game.game_mode == "boost_room")
		{
			this.showBoostsText();
		}

		// Draws one icon for each boost currently in use.
		this.updateBoostsGFX(Main.boosts.boosts_in_use);
	}

	/// <summary>
	/// Restores the hinted object's visibility and stops any running tip slide. The HUD is shown
	/// again only if hint text was on screen. ui_tip is used without a check, so init must have
	/// run.
	/// </summary>
	public void removeHint()
	{
		if (this.ui_hint_obj != null)
		{
			this.ui_hint_obj.visible = true;
			this.ui_hint_obj = null;
		}
		if (this.ui_tip_move_func != null)
		{
			this.ui_tip_move_func.removeListeners(null, false, false, false);
			this.ui_tip_move_func = null;
		}
		if (this.ui_hints != null && this.ui_hints.visible)
		{
			this.showLowerLeftHud();
			this.ui_hints.visible = false;
		}
		this.ui_tip.visible = false;
		if (this.game.hero != null)
		{
			this.game.hero.current_hint_object = null;
		}
	}

	/// <summary>
	/// Rebuilds the hint text field when it is missing or its font no longer matches
	/// Assets.REGULAR_FONT. The old field is first removed from the tip.
	/// </summary>
	private void initUIHintsText()
	{
		if (this.ui_hints == null || this.ui_hints.getFontName() != Assets.REGULAR_FONT)
		{
			if (this.ui_hints != null)
			{
				Funcs.safeRemoveChild(this.ui_tip, this.ui_hints);
			}
			// The placeholder is replaced by hint. The width is the tip width in pixels minus a
			// 10×scaleX margin on each side.
			this.ui_hints = Funcs.createQuickText("------------------", 10f * Main.getScaleX() / 100f, 10f * Main.getScaleY() / -100f, this.ui_tip.width * 100f - 20f * Main.getScaleX(), 80f * Main.getScaleX(), 0u, 24f * Main.getScaleY(), Assets.REGULAR_FONT, "center");
			this.ui_tip.addChild(this.ui_hints, true);
		}
	}

	/// <summary>
	/// A negative _seconds reads hint_open_seconds from config. Tutorials show no hint. During or
	/// after the victory sequence, the only output is a random parent line in the help box, and
	/// only when the hero's current hint object is a parent.
	/// </summary>
	public void hint(string _str, DORLERIO_GameObject _hint_obj, int _seconds = -1)
	{
		if (_seconds < 0)
		{
			_seconds = Funcs.JSONToInt(Assets.getConfig("hint_open_seconds"));
		}
		if (this.game != null && this.game.game_mode == "tutorial")
		{
			return;
		}
		if (this.game != null && (this.game.victory_sequence_played || this.game.playing_victory_sequence))
		{
			if (this.game.hero.current_hint_object != null && this.game.hero.current_hint_object.type == "parent")
			{
				if (!Assets.isTranslateText("victory_sequence_parents_texts"))
				{
					Main.error("missing victory_sequence_parents_texts in language file", true);
					return;
				}
				string _str2 = Funcs.randomArrayElement(Assets.translator.getElement("victory_sequence_parents_texts").list).str;
				// Places the help box half a cell left of and a quarter cell above the hint
				// object's world position.
				this.showHelpBox(_str2, _hint_obj.transform.position.x - this.board.cell_width / 100f / 2f, _hint_obj.transform.position.y + this.board.cell_width / 100f / 4f, new List<DialogOption>(), 100, null, null, false, "left", 0);
			}
			return;
		}
		else
		{
			// Clears any previous hint and its animation so only one tip slide runs at a time.
			this.removeHint();
			this.ui_hint_obj = _hint_obj;
			// Climbs one level to the_parent, then from a door to its parent_door, so the stored
			// object is the containing one.
			if (this.ui_hint_obj != null && this.ui_hint_obj.the_parent != null)
			{
				this.ui_hint_obj = this.ui_hint_obj.the_parent;
			}
			if (this.ui_hint_obj != null && this.ui_hint_obj.type == "door")
			{
				Door door = this.ui_hint_obj as Door;
				if (door.parent_door != null)
				{
					this.ui_hint_obj = door.parent_door;
				}
			}
			this.initUIHintsText();
			// Turns literal backslash-n pairs from text data into real line breaks.
			_str = _str.Replace("\\n", "\n");
			this.ui_hints.text = _str;
			this.hint_timer = 0;
			this.ui_hints.alpha = 1f;
			this.ui_hints.visible = true;
			this.ui_tip.visible = true;
			this.ui_tip.alpha = 1f;
			int _state = 0;
			this.ui_tip.x = 0f;
			// The tip starts low, rises to _dest_y2, which overshoots by 0.2×scaleY, then settles
			// at _dest_y. _dest_y sits (28×scaleY + textHeight)/100 above the start, so taller
			// text rises further.
			this.ui_tip.y = Funcs.centerScreenPos().y * 4.0f;
			float _start_y = Funcs.centerScreenPos().y * 4.0f;
			float _dest_y = _start_y + (28f * Main.getScaleY() + this.ui_hints.textHeight) / 100f;
			float _dest_y2 = _dest_y + 0.2f * Main.getScaleY();
			float _pos = 0f;
			float _wait = 0f;
			this.ui_tip.y = _start_y;
			this.hideLowerLeftHud();
			this.hideBoostRoomTexts();
			// State 0 rises in 7 calls of 0.15 steps, clamped at 1. State 1 settles back in 7
			// calls. State 2 waits about _seconds×30 calls, so 5 seconds is roughly 150 calls.
			// State 3 restores the HUD and sinks over 25 calls, then removes itself.
			ProceduralAnimationFunction.proceduralAnimationDelegate _func = delegate(float speed)
			{
				switch (_state)
				{
				case 0:
					_pos += 0.15f;
					if (_pos >= 1f)
					{
						_pos = 1f;
					}
					this.ui_tip.y = PA_Funcs.interpolationLinear(_start_y, _dest_y2, _pos);
					if (_pos >= 1f)
					{
						_pos = 0f;
						_state = 1;
					}
					break;
				case 1:
					_pos += 0.15f;
					if (_pos >= 1f)
					{
						_pos = 1f;
						_state = 2;
					}
					this.ui_tip.y = PA_Funcs.interpolationLinear(_dest_y2, _dest_y, _pos);
					break;
				case 2:
					if (_wait++ > _seconds * 30)
					{
						_pos = 0f;
						_state = 3;
					}
					break;
				case 3:
					this.showLowerLeftHud();
					this.showBoostRoomTexts();
					_pos += 0.04f;
					if (_pos >= 1f)
					{
						_pos = 1f;
						// Clearing the field stops removeHint from removing listeners a second
						// time.
						this.ui_tip_move_func.removeListeners(null, false, false, false);
						this.ui_tip_move_func = null;
						this.ui_hints.visible = false;
					}
					this.ui_tip.y = PA_Funcs.interpolationQuadricSineAcceleration(_dest_y, _start_y, _pos);
					break;
				}
			};
			this.ui_tip_move_func = new ProceduralAnimationFunction(this.game.pa_extra, this.ui_tip, _func, null, null);
			return;
		}
	}

	public void showBoostRoomTexts()
	{
		if (this.boost_message_text != null)
		{
			this.boost_message_text.visible = true;
		}
	}

	public void hideBoostRoomTexts()
	{
		if (this.boost_message_text != null)
		{
			this.boost_message_text.visible = false;
		}
	}

	/// <summary>
	/// Per-frame refresh. In timed mode the energy value is read as seconds and shown as m:ss;
	/// otherwise it is the whole-number energy.
	/// </summary>
	public void update()
	{
		if(Main.timed_mode)
		{
			this.ui_energy_text.text = this.secondsToTimeString((int)this.game.hero.getEnergy());
		}
		else
		{
			this.ui_energy_text.text = "" + (int)this.game.hero.getEnergy();
		}
		
		int energy_visual = Funcs.JSONToInt(Assets.getConfig("max_energy_visual"));

		float curr_energy = this.game.hero.getEnergy();
		int frames = 100;
		// The cast applies to curr_energy before the multiply, so the maths is integer. For
		// example, energy 37.8 with max_energy_visual 100 gives 1 + 37×100/100 = 38. The result is
		// clamped to frames 1 to 99, so energy above the visual maximum shows frame 99.
		int frameit = (1 + (int)curr_energy * frames / energy_visual);

		if (frameit < 1)
		{
			frameit = 1;
		}
		if (frameit >= frames)
		{
			frameit = frames - 1;
		}
		this.ui_energy_gfx.setFrame(frameit);
		// Drops the spaces around the slash once the target has two digits, e.g. "3 / 8" but
		// "3/12".
		string _s = " / ";
		if (this.game.world.objects_to_rescue > 9)
		{
			_s = "/";
		}
		this.ui_rescue_text.text = string.Concat(new object[]
		{
			this.game.objects_rescued,
			_s,
			this.game.world.objects_to_rescue
		});
		// Also keeps the boost text, chatter queue and book button current every frame.
		this.updateBoostsText();
		this.tryNextChatter();
		this.updateBookOfSecretsButton();
	}

	/// <summary>
	/// Integer minutes and a zero-padded remainder; 125 gives "2:05" and 59 gives "0:59".
	/// </summary>
	public string secondsToTimeString(int _seconds)
	{
		int minutes = _seconds / 60;
		_seconds %= 60;
		return "" + minutes + ":" + (_seconds < 10 ? "0" : string.Empty) + _seconds;
	}

	/// <summary>
	/// At energy 10 or below, inc_opacity = (11 − energy)/10, so energy 10 gives 0.1, energy 1
	/// gives 1.0, and energy 0 gives 1.1. That feeds an overlay alpha of 0.5 + 0.5×inc (0.55 at
	/// energy 10) and a heartbeat volume of 0.3 + 0.7×inc (0.37 at energy 10).
	/// </summary>
	public void updateHeartbeat()
	{
		float inc_opacity = 0.0f;
		if (this.game == null || this.game.hero == null)
		{
			return;
		}
		// A dead hero fades the loop out over 0.5 and drops the reference, leaving the overlay as
		// it is.
		if (this.game.hero.dead)
		{
			Funcs.fadeOutSound(this.heartbeat_sound, 0.5f, null);
			this.heartbeat_sound = null;
			return;
		}
		if (this.game.hero.energy <= 10.0f)
		{
			inc_opacity = (11.0f - this.game.hero.energy) / 10.0f;
			this.ui_energy_text.textColor = 0xdb1c1c;
			// The pulse is created only once while energy stays low. The graphic's scale follows
			// _heartbeat as 1 + v/10×0.15, peaking at 1.15 over 10 calls. After the tenth call it
			// rests until Funcs.getTimer has advanced by more than 1500, then repeats.
			if (this.animated_energy_text == null)
			{
				GenericAnimationSprite _obj = this.ui_energy_gfx;
				int _pos = 0;
				bool _wait = false;
				float[] _heartbeat = new float[]
				{
					2f,
					4f,
					6f,
					8f,
					10f,
					8f,
					6f,
					4f,
					2f,
					0f
				};
				int _last_time = 0;
				ProceduralAnimationFunction.proceduralAnimationDelegate _func = delegate(float _func_speed)
				{
					if (_wait)
					{
						if (Funcs.getTimer() - _last_time > 1500)
						{
							_wait = false;
						}
					}
					else
					{
						GenericAnimationSprite energy_gfx = this.ui_energy_gfx;
						float heartbeat_scale = 1f + _heartbeat[_pos] / 10f * 0.15f;
						this.ui_energy_gfx.scaleY = heartbeat_scale;
						energy_gfx.scaleX = heartbeat_scale;
						_pos++;
						if (_pos >= _heartbeat.Length)
						{
							_pos = 0;
							_wait = true;
							_last_time = Funcs.getTimer();
						}
					}
				};
				this.animated_energy_text = new ProceduralAnimationFunction(this.game.pa_extra, _obj, _func, null, null);
			}
		}
		else
		{
			inc_opacity = 0f;
			// Back above 10: the text colour is reset and the pulse removed, leaving the graphic
			// at whatever scale its last step set.
			if (this.ui_energy_text != null)
			{
				this.ui_energy_text.textColor = 0x222537;
			}
			if (animated_energy_text != null)
			{
				this.animated_energy_text.removeListeners(null, false, false, false);
				this.animated_energy_text = null;
			}
		}
		float dest_alpha = 0.5f + inc_opacity * 0.5f;
		float dest_hearbeat_seconds_volume = 0.3f + inc_opacity * 0.7f;

		// Without this, an inc_opacity of 0 would still give alpha 0.5 and volume 0.3; zeroing
		// both is what makes the overlay fade away and the loop stop.
		if (inc_opacity == 0)
		{
			dest_alpha = 0.0f;
			dest_hearbeat_seconds_volume = 0.0f;
		}

		// The overlay is built lazily on the first low-energy call: four corner pieces tinted to
		// black at alpha 0, stretched by adaptBigLayer.
		if (this.overlay_low_energy == null && dest_alpha > 0f)
		{
			
			this.overlay_low_energy = getEventEffectColor(0, 0, 0, 1, 1, 1);
			this.overlay_low_energy.alpha = 0f;
			this.layer_ui_effects.addChild(this.overlay_low_energy, true);
			Main.game.adaptBigLayer(this.overlay_low_energy, false, true);
		}
		if (this.overlay_low_energy != null)
		{
			if (!this.overlay_low_energy.visible && dest_alpha > 0)
			{
				this.overlay_low_energy.visible = true;
			}
			// Alpha moves 0.025 per call toward dest_alpha and is clamped so it never overshoots;
			// going from 0 to 0.55 takes 22 calls.
			float y = 0.025f;
			if (this.overlay_low_energy.alpha < dest_alpha)
			{
				this.overlay_low_energy.alpha += y;
				if (this.overlay_low_energy.alpha > dest_alpha)
				{
					this.overlay_low_energy.alpha = dest_alpha;
				}
			}
			if (this.overlay_low_energy.alpha > dest_alpha)
			{
				this.overlay_low_energy.alpha -= y;
				if (this.overlay_low_energy.alpha < dest_alpha)
				{
					this.overlay_low_energy.alpha = dest_alpha;
				}
				// Once fully faded the overlay is hidden, and it is made visible again when
				// dest_alpha rises above 0.
				if (this.overlay_low_energy.alpha == 0f)
				{
					this.overlay_low_energy.visible = false;
				}
			}
			// The looping heartbeat starts at volume 0, then takes the target volume on every call
			// while energy is low.
			if (dest_hearbeat_seconds_volume > 0f)
			{
				if (this.heartbeat_sound == null)
				{
					this.heartbeat_sound = Sounds.play("Heartbeat", true, 0f, 1f, true, null);
				}
				if (this.heartbeat_sound != null)
				{
					this.heartbeat_sound.setVolume(dest_hearbeat_seconds_volume);
				}
			}
			// At zero volume the loop fades over 0.25 and the reference is dropped, so the next
			// low-energy call starts a fresh loop. All sound handling here sits inside the overlay
			// check.
			if (dest_hearbeat_seconds_volume == 0f)
			{
				Funcs.fadeOutSound(this.heartbeat_sound, 0.25f, null);
				this.heartbeat_sound = null;
			}
		}
	}
	
	/// <summary>
	/// Builds the corner-piece effect from four generic graphics. The same colour transform is
	/// applied to each piece and to its first child, which is cast to GFXSprite.
	/// </summary>
	private GFXSprite getEventEffectColor(int r, int g, int b, float rm = 1,float gm = 1,float bm = 1)
	{
		GFXSprite gfxsprite = GFXSprite.GetGFXSprite("Event Effect Color");
		string[] gfx_ids = new string[]
		{
			"eventeffect_color_tl",
			"eventeffect_color_tr",
			"eventeffect_color_bl",
			"eventeffect_color_br"
		};
		string[] array = gfx_ids;
		foreach (string id in array)
		{
			GenericAnimationSprite gen_spr = Assets.getGenericGfx(id);
			gen_spr.setColorTransform(r, g, b, rm, gm, bm);
			(gen_spr.getChildAt(0) as GFXSprite).setColorTransform(r, g, b, rm, gm, bm);
			gfxsprite.addChild(gen_spr, true);
		}
		return gfxsprite;
	}

	/// <summary>
	/// Per-frame animation hook; currently it only advances the low-energy overlay and heartbeat.
	/// </summary>
	public void updateAnimations(float _speed)
	{
		this.updateHeartbeat();
	}

	/// <summary>
	/// Remaining bans = max_bans minus banned objects. More than 1 shows the count, exactly 1 uses
	/// the singular key, and 0 or less says none are left; e.g. max 3 and 1 banned shows
	/// "trophy_object_ban" with "2". In the boost room, boosts_text is created first if missing.
	/// </summary>
	public void updateTrophyText()
	{
		if (this.boosts_text == null && this.game.game_mode == "boost_room")
		{
			this.showBoostsText();
		}
		int room_ban_n = (int)this.game.getSpecialVar("max_bans");
		int n = room_ban_n - Main.trophies.numBannedObjects();
		if (n > 1)
		{
			this.boosts_text_tf.text = Assets.translate("trophy_object_ban", new List<string>
			{
				n + string.Empty
			});
			return;
		}
		if (n == 1)
		{
			this.boosts_text_tf.text = Assets.translate("trophy_object_ban_1", null);
			return;
		}
		this.boosts_text_tf.text = Assets.translate("trophy_object_no_bans_left", null);
	}

	/// <summary>
	/// Priority: trophy rooms show ban text, auto-selected rooms a fixed line, and other rooms a
	/// count. Returns early while there is no text field to write to.
	/// </summary>
	public void updateBoostsText()
	{
		if (this.boosts_text == null && this.game.game_mode == "boost_room")
		{
			this.showBoostsText();
		}
		if (this.boosts_text_tf == null)
		{
			return;
		}
		if (this.game.isTrophyRoom())
		{
			this.updateTrophyText();
			return;
		}
		if (this.game.isAutoselectedBoostsRoom())
		{
			this.boosts_text_tf.text = Assets.translate("autoselected_boosts", null);
			return;
		}
        int room_boosts_n = (int)this.game.getSpecialVar("max_boosts");
        int n = room_boosts_n - Main.boosts.numBoostsInUse();
		int selectable_boosts = Main.boosts.getNumSelectableBoosts();
		// Caps the count at what can actually be picked; e.g. max 3, 1 in use and 1 selectable
		// gives n = 1 and the singular message.
		n = Mathf.Min(n, selectable_boosts);
		if (n > 1)
		{
			this.boosts_text_tf.text = Assets.translate("select_boosts", new List<string>
			{
				n + string.Empty
			});
			return;
		}
		if (n == 1)
		{
			this.boosts_text_tf.text = Assets.translate("select_1_boost", null);
			return;
		}
		// When n is 0 or less, the message depends on whether any boost is selectable at all:
		// "can't select more" versus "none to select yet".
		if (selectable_boosts != 0)
		{
			this.boosts_text_tf.text = Assets.translate("cant_select_more_boosts", null);
			return;
		}
		this.boosts_text_tf.text = Assets.translate("no_boosts_to_select_yet", null);
	}

	/// <summary>
	/// Rebuilds every boost icon from scratch on boosts_layer. Rows start 115×scaleY pixels down
	/// and step by 47×scaleY.
	/// </summary>
	public void updateBoostsGFX(List<string> _boosts)
	{
		while (this.boosts_layer.numChildren != 0)
		{
			this.boosts_layer.removeChildAt(0, true);
		}
		float y = 115f * Main.getScaleY();
		float y_jump = 47f * Main.getScaleY();
		this.boosts_shrink_scale = 1f;
		// With 3 or more boosts, icons and spacing shrink by 0.15 per extra boost and the column
		// moves up. For example, 4 boosts at scale 1 give shrink 0.7, a step of 32.9, and a start
		// of 115 − 32.9×2/4 = 98.55.
		if (_boosts.Count >= 3)
		{
			this.boosts_shrink_scale = 0.85f - 0.15f * (_boosts.Count - 3);
			y_jump *= this.boosts_shrink_scale;
			y -= y_jump * (float)(_boosts.Count - 2) / 4f;
		}
		for (int i = 0; i < _boosts.Count; i++)
		{
			string boost = _boosts[i];
			GFXSprite whole_boost = GFXSprite.GetGFXSprite("Boost Icon");
			this.boosts_layer.addChild(whole_boost, true);
			whole_boost.x = 38 * Main.getScaleX() / 100f;
			// Pixel offsets are divided by −100 so rows go downward.
			whole_boost.y = y / -100f;
			y += y_jump;
			GenericAnimationSprite _back = Assets.getGenericGfx("ui_boost");
            _back.scaleY = _back.scaleX = this.boosts_shrink_scale;
            whole_boost.addChild(_back, true);
			GFXSprite _spr_holder = GFXSprite.GetGFXSprite("Boost Sprite Holder");
			whole_boost.addChild(_spr_holder, true);
			GenericAnimationSprite ani_spr = Assets.getOneFrameCachedImage(boost, 1f);
			float boost_width = ani_spr.width;
			float boost_height = ani_spr.height;
			_spr_holder.addChild(ani_spr, true);
			float _scale_x = 1f;
			float _scale_y = 1f;
			// Fits the image inside a square of 0.3×scale using the smaller of the two ratios,
			// keeping its aspect; images already small enough keep scale 1. For example, width 0.6
			// against a maximum of 0.3 gives 0.5.
			float max_width = 0.3f * Main.getScaleX() * this.boosts_shrink_scale;
			float max_height = 0.3f * Main.getScaleY() * this.boosts_shrink_scale;
			if (ani_spr.width > max_width)
			{
				_scale_x = max_width / ani_spr.width;
			}
			if (ani_spr.height > max_height)
			{
				_scale_y = max_height / ani_spr.height;
			}
			float _scale = (_scale_x < _scale_y) ? _scale_x : _scale_y;
            _spr_holder.scaleY = _spr_holder.scaleX = _scale;
            boost_width *= _scale;
			boost_height *= _scale;
			float _axisx = ani_spr.getRegisteringX();
			float _axisy = ani_spr.getRegisteringY();
			ani_spr.x = 0f;
			ani_spr.y = -boost_height * 3.2f;
			// Only the last icon animates, and only once: the flag is cleared right away so later
			// rebuilds place it directly.
			if (Main.boosts.justAddedBoost && i == _boosts.Count - 1)
			{
				float _dest_scale = _scale;
				Main.boosts.justAddedBoost = false;
				
				float _start_scale = 1f;
                _spr_holder.scaleY = _spr_holder.scaleX = _start_scale;
                _back.alpha = 0f;
				float _dest_x2 = _spr_holder.x;
				float _dest_y2 = _spr_holder.y;
				// Starts the holder at the point stored in justAddedBoost_x/_y, subtracting the
				// icon's and sprite's offsets and adding the registration point, so the icon flies
				// from there.
				_spr_holder.x = Main.boosts.justAddedBoost_x + _axisx - whole_boost.x - ani_spr.x;
				_spr_holder.y = Main.boosts.justAddedBoost_y + _axisy - whole_boost.y - ani_spr.y;
				float _start_y1 = _spr_holder.y;
				float _dest_y1 = _start_y1 - this.board.cell_height;
				float _dest_x1 = _spr_holder.x;
				int _state = 0;
				float _pos = 0f;
				// Declared before the delegate so the closure can remove its own listeners in the
				// final state; it is assigned before the first call.
				ProceduralAnimationFunction _ani = null;
				// State 0 rises one cell while the background fades in (10 calls). State 1 flies
				// to the slot and shrinks from 1 to the fitted scale (10 calls). States 2 and 3
				// squash and then stretch the icon against its background (5 calls each), then the
				// animation removes itself.
				ProceduralAnimationFunction.proceduralAnimationDelegate _func = delegate(float _f)
				{
					switch (_state)
					{
					case 0:
						_pos += 0.1f;
						if (_pos > 1f)
						{
							_pos = 1f;
						}
						_spr_holder.y = PA_Funcs.interpolationSineDeceleration(_start_y1, _dest_y1, _pos);
						_back.alpha = PA_Funcs.interpolationSineDeceleration(0f, 1f, _pos);
						if (_pos >= 1f)
						{
							_state = 1;
							_pos = 0f;
						}
						break;
					case 1:
						_pos += 0.1f;
						if (_pos > 1f)
						{
							_pos = 1f;
						}
						_spr_holder.x = PA_Funcs.interpolationSineDeceleration(_dest_x1, _dest_x2, _pos);
						_spr_holder.y = PA_Funcs.interpolationSineDeceleration(_dest_y1, _dest_y2, _pos);
                        float _current_scale = PA_Funcs.interpolationSineDeceleration(_start_scale, _dest_scale, _pos);
                        _spr_holder.scaleY = _spr_holder.scaleX = _current_scale;
						if (_pos >= 1f)
						{
							_pos = 0f;
							_state = 2;
						}
						break;
					case 2:
						_pos += 0.2f;
						if (_pos > 1f)
						{
							_pos = 1f;
						}
						// sin(pos×3.14) goes from 0 up to about 1 and back to about 0, so each
						// bounce ends near its resting scale; the exact values are then set at the
						// end.
						_current_scale = _dest_scale * (1f - 0.25f * Mathf.Sin(_pos * 3.14f));
						_spr_holder.scaleY = _spr_holder.scaleX = _current_scale;
                        _back.scaleY = _back.scaleX = this.boosts_shrink_scale * (1f + 0.1f * Mathf.Sin(_pos * 3.14f));
                        if (_pos >= 1f)
						{
                            _spr_holder.scaleY = _spr_holder.scaleX = _dest_scale;
                            _back.scaleY = _back.scaleX = this.boosts_shrink_scale;
                            _state = 3;
                            _pos = 0f;
						}
						break;
					case 3:
						_pos += 0.2f;
						if (_pos > 1f)
						{
							_pos = 1f;
						}
						_current_scale = _dest_scale * (1f + 0.2f * Mathf.Sin(_pos * 3.14f));
						_spr_holder.scaleY = _spr_holder.scaleX = _current_scale;
                        _back.scaleY = _back.scaleX = this.boosts_shrink_scale * (1.0f - 0.1f * Mathf.Sin(_pos * 3.14f));
                        if (_pos >= 1f)
						{
                            _spr_holder.scaleY = _spr_holder.scaleX = _dest_scale;
                            _back.scaleY = _back.scaleX = this.boosts_shrink_scale;
                            _state = 4;
							_ani.removeListeners(null, false, false, false);
						}
						break;
					default:
						Main.error("wrong state for boost : " + _state, true);
						break;
					}
				};
				_ani = new ProceduralAnimationFunction(this.game.pa_extra, _spr_holder, _func, null, null);
			}
		}
		// Refreshes the counter text to match the new number of icons.
		this.updateBoostsText();
	}

	/// <summary>
	/// Cancels any running blink before starting a new one, so repeated calls don't stack; the done
	/// callback clears the field.
	/// </summary>
	public void blinkBoostsText()
	{
		if (this.boosts_text_ani != null)
		{
			this.boosts_text_ani.removeListeners(null, false, false, false);
		}
		ProceduralAnimationFunction.proceduralAnimationDoneDelegate _e = delegate ()
		{
			this.boosts_text_ani = null;
		};
		this.boosts_text_ani = new ProceduralAnimationBlink(this.game.pa_extra, this.boosts_text, 2, 2, _e);
	}

	/// <summary>
	/// Does nothing without a boost message. Otherwise it restarts the slide: state 0 waits about
	/// 30 calls, state 1 rises to an overshoot 20×scaleY pixels above the target in 7 calls, and
	/// state 2 settles in 7 calls and stops. The message stays on screen afterward.
	/// </summary>
	public void boostTextMove()
	{
		if (this.boost_message_text == null)
		{
			return;
		}
		if (this.boost_message_func != null)
		{
			this.boost_message_func.removeListeners(null, false, false, false);
			this.boost_message_func = null;
		}
		int _state = 0;
		float _start_y = Main.getScreenHeight();
		this.initUIHintsText();
		// The target depends on boosts_text_tf's text height, so the text must already be set;
		// showBoostsText calls updateBoostsText first for this reason.
		float _dest_y = -Main.getScreenHeight() / 100f + (28f * Main.getScaleY() + this.boosts_text_tf.textHeight) / 100f;
		float _dest_y2 = _dest_y + 20f * Main.getScaleY() / 100f;
		float _pos = 0f;
		float _wait = 0f;
		this.boost_message_text.y = _start_y;
		ProceduralAnimationFunction.proceduralAnimationDelegate _func = delegate(float _speed)
		{
			switch (_state)
			{
			case 0:
				if (_wait++ > 30)
				{
					_state = 1;
				}
				break;
			case 1:
				_pos += 0.15f;
				if (_pos >= 1f)
				{
					_pos = 1f;
				}
				this.boost_message_text.y = PA_Funcs.interpolationLinear(_start_y, _dest_y2, _pos);
				if (_pos >= 1f)
				{
					_pos = 0f;
					_state = 2;
				}
				break;
			case 2:
				_pos += 0.15f;
				if (_pos >= 1f)
				{
					_pos = 1f;
					this.boost_message_func.removeListeners(null, false, false, false);
					this.boost_message_func = null;
				}
				this.boost_message_text.y = PA_Funcs.interpolationLinear(_dest_y2, _dest_y, _pos);
				break;
			}
		};
		this.boost_message_func = new ProceduralAnimationFunction(this.game.pa_extra, this.ui_tip, _func, null, null);
	}

	/// <summary>
	/// Shown only after the cat introduction. hideBoostsText empties the container first so
	/// repeated calls don't stack messages. The container itself is created once and reused.
	/// </summary>
	public void showBoostsText()
	{
		if (!Main.cat_was_introduced)
		{
			return;
		}
		this.hideBoostsText();
		if (this.boosts_text == null)
		{
			this.boosts_text = GFXSprite.GetGFXSprite("UI Boost Text");
			this.layer_ui.addChild(this.boosts_text, true);
		}
		this.boosts_text.visible = true;
		this.boost_message_text = Assets.getGenericGfx("ui_tip_light_wide");
		this.boost_message_text.x = 0f;
		this.boosts_text.addChild(this.boost_message_text, true);
		this.boosts_text_tf = Funcs.createQuickText("aaa", 0f, -10f * Main.getScaleY() / 100f, this.boost_message_text.width * 100f, 80f * Main.getScaleY(), 0u, 20f * Main.getScaleX(), Assets.REGULAR_FONT, "center");
		this.boost_message_text.addChild(this.boosts_text_tf, true);
		this.updateBoostsText();
		this.boostTextMove();
	}

	/// <summary>
	/// Removes the message graphic and text but keeps the empty container, so showBoostsText can
	/// reuse it.
	/// </summary>
	public void hideBoostsText()
	{
		if (this.boosts_text == null)
		{
			return;
		}
		while (this.boosts_text.numChildren > 0)
		{
			this.boosts_text.removeChildAt(0, true);
		}
		this.boosts_text.visible = false;
	}

	/// <summary>
	/// True only when the container exists and is visible.
	/// </summary>
	public bool isBoostsText()
	{
		return !(this.boosts_text == null || !this.boosts_text.visible);
	}

	/// <summary>
	/// Brings up a coloured overlay that fades from 0 to 0.4 alpha over 0.5 in a skippable tween.
	/// White objects are then drawn on a layer above it.
	/// </summary>
	public void showWhite(uint _color = 16777215u)
	{
		this.moveWhiteObjectsBack();
		if (this.white != null)
		{
			this.white.dispose();
		}
		this.white = this.createWhiteLayer(_color);
		this.white.alpha = 0f;
		this.addChildAt(this.white, 0, true);
		this.skipTween(this.white, 0.5f, () => white.alpha, x => white.alpha = x, 0.4f, true);
		this.layer_ui_white.addChild(this.white, true);
		if (this.white_object_layer == null)
		{
			this.white_object_layer = GFXSprite.GetGFXSprite("White Object Layer");
			this.layer_ui_white_objects.addChild(this.white_object_layer, true);
		}
		// Offsets the object layer by the board tiles layer's position relative to layer_ui, so
		// objects keep their board positions when moved here.
		Vector3 pos = this.board.tiles_layer.transform.position - this.layer_ui.transform.position;
		Point p = new Point(pos.x, pos.y);
		this.white_object_layer.x = p.x;
		this.white_object_layer.y = p.y;
		foreach (DORLERIO_GameObject gobj in this.white_objects)
		{
			this.white_object_layer.addChild(gobj, true);
		}
	}

	/// <summary>
	/// Requires showWhite to have created white_object_layer. forceDontRemoveFromStage is set only
	/// around the reparent. The object is stored so the next showWhite re-adds it.
	/// </summary>
	public void addWhiteObject(DORLERIO_GameObject _gobject)
	{
		_gobject.forceDontRemoveFromStage = true;
		this.white_object_layer.addChild(_gobject, true);
		_gobject.forceDontRemoveFromStage = false;
		if (_gobject.board != null)
		{
			_gobject.board.setSpecialAnimations(_gobject);
		}
		this.white_objects.Add(_gobject);
	}

	/// <summary>
	/// With both getter and setter this tweens a float to _end_value over _duration. Otherwise it
	/// returns an empty Sequence delayed by _duration, which works as a timer. The target becomes
	/// the tween id, so tweens can be looked up or killed by target.
	/// </summary>
	public Tween skipTween(GFXObject _target, float _duration, Game_UI.getter _getter = null, Game_UI.setter _setter = null, float _end_value = 0f, bool _skippable = false)
	{
		Tween _tween;
		if (_getter != null && _setter != null)
		{
			_tween = DOTween.To(() => _getter(), (float x) => _setter(x), _end_value, _duration);
		}
		else
		{
			_tween = DOTween.Sequence().SetDelay(_duration);
		}
		if (_target != null)
		{
			_tween.SetId(_target);
			if (_skippable && !this.skipTargets.Contains(_target))
			{
				this.skipTargets.Add(_target);
			}
		}
		return _tween;
	}

	public bool isDialog()
	{
		return this._is_dialog;
	}

	/// <summary>
	/// If a multi-page text is running and the callback is the dialog's own skip callback, this
	/// shows the next page instead of closing. When that was the last page and there are options,
	/// the choice menu appears instead.
	/// </summary>
	public void hideDialog(Game_UI.GameUICallback _animation_done = null)
	{
		if (this.multilineNextText != null && this.dialog != null && _animation_done != null && _animation_done == this.dialog_skip_animation_done)
		{
			this.dialog_waiting_for_skip = true;
			this.multilineNextText();
			if (this.multilineNextText == null && this.dialog_options != null && this.dialog_options.Count > 0)
			{
				this.dialog_waiting_for_skip = false;
				this.showDialogChoice();
			}
			return;
		}
		// Full close: clears dialog state, releases menu focus only if the dialog menu holds it,
		// and removes the sprite. The caller's callback runs last.
		this.multilineNextText = null;
		this._is_dialog = false;
		this.dialog_waiting_for_skip = false;
		this.dialog_skip_animation_done = null;
		this.dialog_options = null;
		if (this.dialog_menu != null)
		{
			if (this.game.game_controls.getCurrentMenu() == this.dialog_menu)
			{
				this.game.game_controls.setCurrentMenu(null);
			}
			this.dialog_menu.destroy();
			this.dialog_menu = null;
		}
		if (this.dialog != null)
		{
			Funcs.safeRemoveChild(this.layer_ui, this.dialog);
			this.dialog = null;
			this.center = null;
			this.character_container = null;
			this.dialog_back = null;
		}
		this.game.game_controls.resetKeyboardBuffer(false);
		this.showLowerLeftHud();
		if (_animation_done != null)
		{
			_animation_done();
		}
	}

	public bool isBoostInfo()
	{
		return this.boost_info != null && this.boost_info.visible;
	}

	/// <summary>
	/// Height grows from the top margin by: the title plus 10, the text plus 10, 45 per option, and
	/// a bottom margin. For example, at scale 1, no title, text 40 high and 2 options give 20 + 50
	/// + 90 + 20 = 180. Any previous box is removed first.
	/// </summary>
	public void showHelpBox(string _text, float _x, float _y, List<DialogOption> _options, int _offset_y = DORLERIO_GameObject.LAUNCHED_TO_NEXT_ROOM, string _name = null, Game_UI.GameUICallback _on_escape = null, bool _no_exit = false, string _align = "center", int _non_buttons = 0)
	{
		this.hideHelpBox(null, true);
		if (_options == null)
		{
			_options = new List<DialogOption>();
		}
		float _width = 400f * Main.getScaleX();
		float _margin = 20f * Main.getScaleX();
		float _text_width = _width - _margin * 2f;
		float _height = _margin;
		this.help_box = GFXSprite.GetGFXSprite("UI Help Box");
		this.layer_ui.addChild(this.help_box, true);
		if (!string.IsNullOrEmpty(_name))
		{
			GFXTextField _title = Funcs.createQuickText(_name, _margin / 100f, -_height / 100f, _text_width, 40f * Main.getScaleY(), 2703682u, 22f * Main.getScaleX(), Assets.REGULAR_BOLD_FONT, _align);
			this.help_box.addChild(_title, true);
			_height += _title.textHeight + 10f * Main.getScaleY();
		}
		if (!string.IsNullOrEmpty(_text))
		{
			GFXTextField _tf = Funcs.createQuickText(_text.Replace("\\n", "\n"), _margin / 100f, -_height / 100f, _text_width, 200f * Main.getScaleY(), 2703682u, 18f * Main.getScaleX(), Assets.REGULAR_FONT, _align);
			this.help_box.addChild(_tf, true);
			_height += _tf.textHeight + 10f * Main.getScaleY();
		}
		GFXSprite _options_layer = GFXSprite.GetGFXSprite("UI Help Box Options");
		this.help_box.addChild(_options_layer, true);
		SimpleMenu _menu = null;
		// Escape runs _on_escape if given. Otherwise it closes the box unless _no_exit is set and
		// the menu has options. _menu is assigned just below, before escape can fire.
		SimpleMenu.EscapeFunction _escape = delegate
		{
			if (_on_escape != null)
			{
				_on_escape();
			}
			else if (!_no_exit || _menu.numOptions() == 0)
			{
				this.hideHelpBox(null, true);
			}
		};
		_menu = new SimpleMenu(_options_layer, null, _escape);
		bool _has_default = false;
		for (int i = 0; i < _options.Count; i++)
		{
			DialogOption _option = _options[i];
			// An option is display-only if it has no func or is among the last _non_buttons
			// entries. The first real button becomes the default selection.
			bool _non_button = _option.func == null || i >= _options.Count - _non_buttons;
			DORLERIO_MenuOption.MenuTriggered _func = null;
			if (!_non_button)
			{
				_func = delegate
				{
					if (_option.close_before)
					{
						this.hideHelpBox(null, true);
					}
					_option.func();
				};
			}
			// A colour of 0 in the option means "use the default".
			uint _selected = (_option.color_selected != 0) ? _option.color_selected : 16777215u;
			uint _unselected = (_option.color_unselected != 0) ? _option.color_unselected : 2703682u;
			string _font = string.IsNullOrEmpty(_option.font) ? Assets.REGULAR_FONT : _option.font;
			DORLERIO_MenuOption _menu_option = _menu.addOption(_option.text, _margin / 100f, -_height / 100f, _func, _font, (int)(20f * Main.getScaleX()), (int)_text_width, "center", _selected, _unselected, null, _non_button);
			if (!_non_button && !_has_default)
			{
				_menu_option.select_this = true;
				_has_default = true;
			}
			_height += 45f * Main.getScaleY();
		}
		_height += _margin;
		this.help_box.addChildAt(Funcs.nineGridSprite(_width, _height, "speechbox_tile"), 0, true);
		// Centred on screen by default. With any other _offset_y, the box is centred horizontally
		// on the given point (in layer_ui space) and raised by offset plus height. It is then
		// clamped so it stays within the screen edges.
		float _box_x = (Main.getScreenWidth() - _width) / 2f / 100f;
		float _box_y = -(Main.getScreenHeight() - _height) / 2f / 100f;
		if (_offset_y != DORLERIO_GameObject.LAUNCHED_TO_NEXT_ROOM)
		{
			Vector3 _p = this.layer_ui.transform.InverseTransformPoint(new Vector3(_x, _y, 0f));
			_box_x = Mathf.Max(0f, Mathf.Min(_p.x - _width / 2f / 100f, (Main.getScreenWidth() - _width) / 100f));
			_box_y = Mathf.Min(0f, Mathf.Max(_p.y + (_offset_y + _height) / 100f, -(Main.getScreenHeight() - _height) / 100f));
		}
		this.help_box.x = _box_x;
		this.help_box.y = _box_y;
		// With no options, a time half a second ahead is stored in Game_Controls.hint_box_wait.
		if (_options.Count == 0)
		{
			Game_Controls.hint_box_wait = Time.realtimeSinceStartup + 0.5f;
		}
		this.game.game_controls.setCurrentMenu(_menu);
		this.game.game_controls.resetKeyboardBuffer(false);
	}

	/// <summary>
	/// _after runs even when no box is open.
	/// </summary>
	public void hideHelpBox(CallbacksList.CallbackDelegate _after = null, bool _instant = false)
	{
		if (this.help_box != null)
		{
			this.game.game_controls.setCurrentMenu(null);
			this.game.game_controls.resetKeyboardBuffer(false);
			Funcs.safeRemoveChild(this.layer_ui, this.help_box);
			this.help_box = null;
		}
		if (_after != null)
		{
			_after();
		}
	}

	/// <summary>
	/// Click handler for the book button. It ignores clicks when the button is missing, the book is
	/// undiscovered or already open, or another menu holds focus.
	/// </summary>
	public void showBookOfSecrets()
	{
		if (this.ui_book_gfx == null || !Main.book_of_secrets_discovered || Main.book_of_secrets.isOpen())
		{
			return;
		}
		if (this.game.game_controls.getCurrentMenu() != null)
		{
			return;
		}
		Main.book_of_secrets.enterBook(this.layer_ui, this.game, 0);
	}

	/// <summary>
	/// Positions the group one-sixth of a cell from the left and one cell above the bottom;
	/// −2×orthographicSize is the bottom edge. The book sits at 0.8×scaleX and options at
	/// 1.8×scaleX. The counter badge starts hidden.
	/// </summary>
	public void initLowerLeftGfx()
	{
		this.ui_lower_left_gfx = GFXSprite.GetGFXSprite("UI Lower Left HUD");
		this.layer_ui.addChild(this.ui_lower_left_gfx, true);
		this.ui_lower_left_gfx.x = this.board.cell_width / 6.0f / 100.0f;
		this.ui_lower_left_gfx.y = -(Camera.main.orthographicSize * 2) + this.board.cell_height / 100.0f;

		this.ui_year_gfx = GFXSprite.GetGFXSprite("UI Year");
		this.ui_lower_left_gfx.addChild(this.ui_year_gfx, true);
		this.updateYearText();

		this.ui_book_gfx = Assets.getGenericSprite("ui_hud_book");
		this.ui_book_gfx.name = "Book of Secrets Button";
		this.ui_book_gfx.x = 80f * Main.getScaleX() / 100f;
		this.ui_lower_left_gfx.addChild(this.ui_book_gfx, true);
		this.ui_book_gfx.addClickEvent(new ClickEvent(this.showBookOfSecrets));

		this.ui_book_counter_gfx = Assets.getGenericGfx("ui_book_counter");
		this.ui_book_counter_gfx.x = 40f * Main.getScaleX() / 100f;
		this.ui_book_counter_gfx.y = 40f * Main.getScaleY() / 100f;
		this.ui_book_gfx.addChild(this.ui_book_counter_gfx, true);
		this.ui_book_counter_text = Funcs.createQuickText("0", 0f, 0f, 40f * Main.getScaleX(), 30f * Main.getScaleY(), 16777215u, 16f * Main.getScaleX(), Assets.REGULAR_BOLD_FONT, "center");
		this.ui_book_counter_gfx.addChild(this.ui_book_counter_text, true);
		this.ui_book_counter_gfx.visible = false;

		this.ui_options_gfx = Assets.getGenericSprite("ui_hud_options");
		this.ui_options_gfx.name = "Options Button";
		this.ui_options_gfx.x = 180f * Main.getScaleX() / 100f;
		this.ui_lower_left_gfx.addChild(this.ui_options_gfx, true);
		this.ui_options_gfx.addClickEvent(new ClickEvent(Main.main_instance.createOptionsMenu));

		this.updateBookOfSecretsButton();
	}

	/// <summary>
	/// Rebuilds the text when its font no longer matches REGULAR_BOLD_FONT, then shows
	/// Main.current_year plus one, so 0 displays as 1.
	/// </summary>
	public void updateYearText()
	{
		if (this.ui_year_gfx == null)
		{
			return;
		}
		if (this.ui_year_text == null || this.ui_year_text.getFontName() != Assets.REGULAR_BOLD_FONT)
		{
			if (this.ui_year_text != null)
			{
				Funcs.safeRemoveChild(this.ui_year_gfx, this.ui_year_text);
			}
			this.ui_year_text = Funcs.createQuickText(string.Empty, 0f, 0f, 60f * Main.getScaleX(), 40f * Main.getScaleY(), (uint)ENERGY_TEXT_COLOR, 22f * Main.getScaleX(), Assets.REGULAR_BOLD_FONT, "center");
			this.ui_year_text.name = "Year Text";
			this.ui_year_gfx.addChild(this.ui_year_text, true);
		}
		this.ui_year_text.text = (Main.current_year + 1).ToString();
	}

	public void updateBookOfSecretsButton()
	{
		if (this.ui_book_gfx == null)
		{
			return;
		}
		// Assigns only when the value differs.
		if (this.ui_book_gfx.visible != Main.book_of_secrets_discovered)
		{
			this.ui_book_gfx.visible = Main.book_of_secrets_discovered;
		}
	}

	public void showLowerLeftHud()
	{
		if (this.ui_lower_left_gfx != null)
		{
			this.ui_lower_left_gfx.visible = true;
		}
	}

	public void hideLowerLeftHud()
	{
		if (this.ui_lower_left_gfx != null)
		{
			this.ui_lower_left_gfx.visible = false;
		}
	}

	/// <summary>
	/// Replaces any existing arrow. It is positioned at the options button plus 1×scaleY up and the
	/// raw _x/_y offsets. scaleY −1 mirrors the up-arrow graphic vertically.
	/// </summary>
	public void showOptionsButtonArrow(int _x, int _y)
	{
		if (this.ui_options_gfx == null)
		{
			return;
		}
		this.hideOptionsButtonArrow();
		this.ui_options_button_arrow = Assets.getGenericGfx("ui_arrow_up");
		this.ui_lower_left_gfx.addChild(this.ui_options_button_arrow, true);
		this.ui_options_button_arrow.x = this.ui_options_gfx.x + _x;
		this.ui_options_button_arrow.y = this.ui_options_gfx.y + 100f * Main.getScaleY() / 100f + _y;
		this.ui_options_button_arrow.scaleY = -1;
		this.ui_options_button_arrow.playAnimation("idle1");
	}

	public void hideOptionsButtonArrow()
	{
		if (this.ui_options_button_arrow != null)
		{
			Funcs.safeRemoveChild(this.ui_lower_left_gfx, this.ui_options_button_arrow);
			this.ui_options_button_arrow = null;
		}
	}

	/// <summary>
	/// This arrow is parented to layer_ui, unlike the button arrow, which sits under the lower-left
	/// HUD.
	/// </summary>
	public void hideOptionsMenuArrow()
	{
		if (this.ui_options_menu_arrow != null)
		{
			Funcs.safeRemoveChild(this.layer_ui, this.ui_options_menu_arrow);
			this.ui_options_menu_arrow = null;
		}
	}
}
