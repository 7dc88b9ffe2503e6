/*
 * Drives a ghost child that appears at most once per room visit. enterRoom resets every layer and
 * was_shown, then tries each kind of appearance in a fixed order, and the first one whose checks
 * pass sets was_shown, so every later attempt returns. Random appearances count room entries, key
 * taps, bumps or blizzard rooms against per-kind countdowns before they fire. Scripted scenes go
 * through setupAnim, record themselves in visit_history and run as a per-frame delegate that steps
 * anim_state. The anim* helpers move that state forward through incState callbacks and act on
 * whichever animation set the sprite field points to.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.XPath;
using Rewired;
using DG.Tweening;

public class GhostChild : GFXSprite
{
	/// <summary>
	/// Bounds for the random countdowns below: blizzard rooms, room entries, key taps and bumps
	/// that must pass before the matching appearance. Each countdown is rerolled between its MIN
	/// and MAX after it fires.
	/// </summary>
	public const int MIN_BLIZZARDS = 3;
	public const int MAX_BLIZZARDS = 6;
	public const int MIN_WALK_OFF_SCREEN = 40;
	public const int MAX_WALK_OFF_SCREEN = 100;
	public const int MIN_KEYS_LEFT = 300;
	public const int MAX_KEYS_LEFT = 600;
	public const int MIN_BUMPS = 50;
	public const int MAX_BUMPS = 100;
	
	public Game game;
	public Board board;
	
	/// <summary>
	/// Whichever of sprites_basic or sprites_watching the current appearance uses; all anim*
	/// helpers move and fade it, so it must be set before any of them run.
	/// </summary>
	public GenericAnimationSprite sprite;
	public GenericAnimationSprite sprites_basic;
	public GenericAnimationSprite sprites_watching;
	public GFXTextField text;
	public GFXSprite text_container;
	/// <summary>
	/// Dimming layer faded in behind scripted scenes; it holds the big bitmap built in the
	/// constructor and stays hidden until enterRoom or a scene makes it visible.
	/// </summary>
	public GFXSprite background = GFXSprite.GetGFXSprite("Ghost Child Background");
	
	/// <summary>
	/// Set by whichever appearance fires first after enterRoom; every entry point except
	/// moveIfInBlizzard checks it, which limits the ghost to one appearance per room.
	/// </summary>
	public bool was_shown = false;
	
	/// <summary>
	/// Room entries left before walkOffScreen fires; -1 means not yet rolled.
	/// </summary>
	public int next_screen_transition = -1;
	
	/// <summary>
	/// Per-frame driver of the current appearance; enterRoom, animEnd and dispose remove its
	/// listeners to stop it.
	/// </summary>
	public ProceduralAnimationFunction animation_function;
	public bool say_something = false;
	/// <summary>
	/// anim_wait counts frames inside animDelay; anim_state is the step of the scripted scene, and
	/// 99 means a clip started by animPlayAnimation is still running.
	/// </summary>
	public int anim_wait = 0;
	public int anim_state = 0;
	
	public bool play_doll = false;
	
	/// <summary>
	/// Maps a scene name to true once that scene reached its recording step; setupAnim reads it to
	/// skip scenes already seen.
	/// </summary>
	public JSONObject visit_history;
	
	/// <summary>
	/// Countdowns for key taps, bumps and blizzard rooms; -1 means not yet rolled, and the next
	/// check rolls a value between the matching MIN and MAX constants.
	/// </summary>
	public int num_keys_left = -1;
	public int num_bumps_left = -1;
	/// <summary>
	/// Bump type of the last bump-triggered appearance; bumps of that same type are ignored and not
	/// counted.
	/// </summary>
	public string latest_bump_type = string.Empty;
	public int num_blizzards_left = -1;
	
	/// <summary>
	/// Loaded from config by setAnimationParams: frame counts and the background target alpha
	/// shared by the scripted scenes.
	/// </summary>
	public int initial_delay;
	public int fade_in_frames;
	public float background_alpha;
	public int drop_fade_out_delay_frames;
	public int fade_out_frames;
	
	/// <summary>
	/// Set by initBlizzard: in_blizzard marks a pending blizzard appearance, and moves_in_blizzard
	/// is how many moveIfInBlizzard calls pass before the ghost walks toward the hero.
	/// </summary>
	public int moves_in_blizzard = 0;
	public bool in_blizzard = false;
	
	private GFXBitmap _bit;
	
	/// <summary>
	/// Builds the display tree: the background with its bitmap, both animation sets, and a speech
	/// box with pointer and text, all hidden or transparent until an appearance uses them. It then
	/// picks where the visit history lives and loads timing config.
	/// </summary>
	public GhostChild(Game _game, Board _board) : base("Ghost Child")
	{
		game = _game;
		board = _board;
		
		_bit = GFXBitmap.GetGFXBitmap(5729);
		game.adaptBigLayer(_bit, false, false);
		
		// The bitmap is offset on y by minus its own height inside the background.
		float yoffset = -_bit.height;
		
		background.visible = false;
		background.addChild(_bit, true);
		_bit.y = yoffset;
		
		addChild(background, true);
		
		sprites_basic = Assets.getGenericGfx("ghostchild");
		sprites_watching = Assets.getGenericGfx("ghostchild_fg");
		addChild(sprites_basic, true);
		addChild(sprites_watching, true);
		
		text_container = GFXSprite.GetGFXSprite("Ghost Child Text Container");
		
		// The speech box is two cells wide and 0.4 cell tall; the pointer sits at its horizontal
		// middle, one box height away on y.
		GFXSprite speechbox = Funcs.nineGridSprite((int)(board.cell_width * 2), board.cell_width * 0.4f, "speechbox_tile");
		GFXSprite speechbox_pointer = Assets.getGenericSprite("speechbox_tile_pointer", null, true, 1.0f, -1, -1);
		speechbox_pointer.x = speechbox.width / 2.0f;
		speechbox_pointer.y = -speechbox.height;
		
		text_container.addChild(speechbox, true);
		text_container.addChild(speechbox_pointer, true);
		
		// Placeholder text; walkOffScreen and setupText replace it before it is shown.
		text = new GFXTextField((int)speechbox.width * 120, (int)(board.cell_width * 0.35f), "Mom....?", Assets.REGULAR_FONT, (int)(board.cell_width * 0.25f), 0x000000, false, "center");
		
		text.x = 0;
		text.y = -0.08f;
		text_container.addChild(text, true);
		
		addChild(text_container, true);
		
		text_container.alpha = 0.0f;
		
		// With the config flag set, seen-scene flags come from the per-career NPC state; otherwise
		// they are kept in the shared Main.ghost_child_was_shown object.
		if (Assets.getConfig("reset_ghost_child_each_career").b)
		{
			visit_history = Main.npcs.getNPCState("ghost_child");
		}
		else
		{
			visit_history = Main.ghost_child_was_shown;
		}
		
		setAnimationParams();
	}
	
	/// <summary>
	/// Releases the background bitmap, then runs dispose for everything else.
	/// </summary>
	public override void destroy()
	{
		_bit.dispose();
		dispose();
	}
	
	public void playSound()
	{
		Sounds.play("Ghost_Child_Variants", false);
	}
	
	public void setAnimationParams()
	{
		initial_delay = Funcs.JSONToInt(Assets.getConfig("ghost_child_initial_delay_frames"));
		fade_in_frames = Funcs.JSONToInt(Assets.getConfig("ghost_child_fade_in_frames"));
		background_alpha = Assets.getConfig("ghost_child_background_alpha").f;
		drop_fade_out_delay_frames = Funcs.JSONToInt(Assets.getConfig("ghost_child_drop_fade_out_delay_frames"));
		fade_out_frames = Funcs.JSONToInt(Assets.getConfig("ghost_child_fade_out_frames"));
	}
	
	/// <summary>
	/// Call on each room entry. It stops the previous appearance and makes every layer transparent;
	/// the background is made visible at zero alpha so later fades can raise it. It then tries the
	/// appearances in priority order, and because each returns once was_shown is set, only the
	/// first that passes runs and the countdowns of later ones do not tick. Timed mode skips all of
	/// them.
	/// </summary>
	public void enterRoom()
	{
		was_shown = false;
		
		if (animation_function != null)
			animation_function.removeListeners();
		
		sprites_basic.stopAnimation();
		sprites_basic.alpha = 0.0f;
		
		sprites_watching.stopAnimation();
		sprites_watching.alpha = 0.0f;
		
		text_container.alpha = 0.0f;
		
		background.alpha = 0.0f;
		background.visible = true;
		
		if (!Main.timed_mode)
		{
			newFirstTime("right");
			doll();
			shoe();
			backpack();
			initBlizzard();
			walkOffScreen();
			watching();
			glitch();
		}
	}
	
	/// <summary>
	/// Once every MIN..MAX room entries, the ghost appears near the bottom on the side chosen by
	/// putSpriteFarFromHero. It walks half a cell further that way, then fades by 0.05 alpha per
	/// frame (20 frames) and stops.
	/// </summary>
	public void walkOffScreen()
	{
		
		if (was_shown)
			return;
		
		if (forbidInCurrentRoom())
			return;
		
		if (next_screen_transition == -1)
			next_screen_transition = Funcs.randomNumber(MIN_WALK_OFF_SCREEN, MAX_WALK_OFF_SCREEN);
		
		// Post-decrement: with a roll of 40, the first 40 calls return and the 41st fires, leaving
		// the counter at -1 just before it is rerolled.
		if (next_screen_transition-- > 0)
			return;
		
		sprite = sprites_basic;
		next_screen_transition = Funcs.randomNumber(MIN_WALK_OFF_SCREEN, MAX_WALK_OFF_SCREEN);
		
		was_shown = true;
		playSound();
		
		sprite.alpha = 1.0f;
		sprite.scaleX = 1.0f;
		
		string walk_direction = putSpriteFarFromHero(true);
		
		// Only a roll of 1 from randomNumber(1, 4) shows one of the translated phrases, at half
		// alpha above the sprite.
		if (Funcs.randomNumber(1, 4) == 1)
		{
			say_something = true;
			
			text.text = Assets.translate("ghost_child_phrase_" + Funcs.randomNumber(1, 3));
		}
		else
		{
			say_something = false;
			text_container.alpha = 0.0f;
		}
		
		// Per-frame step in the same 1/100-scaled units as the positions, negated for a leftward
		// walk. dest_x is half a cell past the start, so with cell_width 100 the ghost walks 0.5
		// before it fades.
		float speed_x = game.generic_speed / 7f / 100f;
		
		float dest_x = 0;
		
		if (walk_direction == "right")
		{
			dest_x = sprite.x + (board.cell_width / 2) / 100f;
			// scaleX -1 mirrors the sprite so it faces right.
			sprite.scaleX = -1;
		}
		else
		{
			dest_x = sprite.x - (board.cell_width / 2) / 100f;
			speed_x = -speed_x;
		}
		
		if (say_something)
		{
			text_container.x = sprite.x - text.width / 100 / 2;
			text_container.y = sprite.y - (board.cell_width * 1.7f) / 100;
			text_container.alpha = 0.5f;
		}
		
		sprite.playAnimation("walk_1");
		
		animation_function = new ProceduralAnimationFunction(game.pa_extra, sprite, delegate(float _speed)
		{
			
			sprite.x += speed_x;
			
			if (say_something)
			{
				text_container.x = sprite.x - text.width / 2 / 100;
				text_container.y = (int)(sprite.y - (board.cell_width * 1.7f) / -100);
			}
			
			// Past the destination the sprite fades 0.05 per frame, with the text at half the
			// sprite's alpha, and at zero the listener removes itself.
			if (walk_direction == "right" && sprite.x > dest_x || walk_direction == "left" && sprite.x < dest_x)
			{
				sprite.alpha -= 0.05f;
				
				if (say_something)
					text_container.alpha = sprite.alpha / 2;
				
				if (sprite.alpha <= 0)
				{
					sprite.stopAnimation();
					animation_function.removeListeners();
				}
			}
			
		}
		);
		
	}
	
	/// <summary>
	/// True where no appearance may start: any mode but "normal", the start room, timed mode, or a
	/// custom room unless the config allows it.
	/// </summary>
	public bool forbidInCurrentRoom()
	{
		return game.game_mode != "normal" || game.isStartRoom() || Main.timed_mode || (!Assets.getConfig("allow_ghost_child_in_custom_rooms").b && game.inCustomRoom());
	}
	
	
	/// <summary>
	/// Called per key tap. After MIN..MAX taps, the ghost flickers once on a random tile away from
	/// the hero and ends invisible.
	/// </summary>
	public void flickerWhenTappingKeys()
	{
		
		if (board == null)
			return;
		
		if (was_shown)
			return;
		
		if (forbidInCurrentRoom())
			return;
		
		if (num_keys_left == -1)
			num_keys_left = Funcs.randomNumber(MIN_KEYS_LEFT, MAX_KEYS_LEFT);
		
		if (num_keys_left-- > 0)
			return;
		
		sprite = sprites_basic;
		
		num_keys_left = Funcs.randomNumber(MIN_KEYS_LEFT, MAX_KEYS_LEFT);
		
		sprite.scaleX = 1;
		sprite.alpha = 1;
		
		int tries = 200;
		int rx = 0;
		int ry = 0;
		
		// Repicks inside a three-cell margin until the tile is more than 3 columns and more than 2
		// rows from the hero; after 200 failed repicks, the last pick is used as it is.
		do
		{
			rx = Funcs.randomNumber(3, board.board_width - 4);
			ry = Funcs.randomNumber(3, board.board_height - 4);	
		}
		while (tries-- > 0 && (Mathf.Abs(game.hero.tile.cell_x - rx) <= 3 || Mathf.Abs(game.hero.tile.cell_y - ry) <= 2));
		
		Tile _rt = board.getTileAt(rx, ry);
		
		sprite.x = _rt.getPosX() + board.x;
		sprite.y = _rt.getPosY() + board.y;
		
		// The clip plays once, and its completion callback hides the sprite by zeroing its alpha.
		sprite.playAnimation("flicker_1", 1, 0, 0, delegate()
			{
				sprite.alpha = 0;
			}
		);
		
		was_shown = true;
		playSound();
	}
	
	/// <summary>
	/// Called per bump at a cell. It counts bumps the way flickerWhenTappingKeys counts taps and
	/// flickers the ghost on the bumped tile itself.
	/// </summary>
	public void bumpObject(int _cell_x, int _cell_y, string _type)
	{
		
		if (was_shown)
			return;
		
		if (forbidInCurrentRoom())
			return;
		
		// Returns before the countdown, so repeat bumps of the last shown type neither show the
		// ghost nor count.
		if (latest_bump_type == _type)
			return;
		
		if (num_bumps_left == -1)
			num_bumps_left = Funcs.randomNumber(MIN_BUMPS, MAX_BUMPS);
		
		if (num_bumps_left-- > 0)
			return;
		
		sprite = sprites_basic;
		
		latest_bump_type = _type;
		
		num_bumps_left = Funcs.randomNumber(MIN_BUMPS, MAX_BUMPS);
		
		sprite.scaleX = 1;
		sprite.alpha = 1;
		
		Tile _rt = board.getTileAt(_cell_x, _cell_y);
		
		sprite.x = _rt.getPosX() + board.x;
		sprite.y = _rt.getPosY() + board.y;
		
		sprite.playAnimation("flicker_1", 1, 0, 0, delegate()
			{
				sprite.alpha = 0;
			}
		);
		
		was_shown = true;
		playSound();
		
	}
	
	/// <summary>
	/// Called repeatedly while a blizzard appearance is pending. The ghost waits moves_in_blizzard
	/// calls, or starts at once when the hero comes within six cells, then walks toward the hero
	/// and fades out. This step also rerolls the blizzard countdown.
	/// </summary>
	public void moveIfInBlizzard()
	{
		
		if (!in_blizzard)
			return;
		
		sprite = sprites_basic;
			
		float hero_x = game.hero.x + board.x;
		float hero_y = game.hero.y + board.y;
		
		float dist = Mathf.Sqrt((hero_x - sprite.x) * (hero_x - sprite.x) + (hero_y - sprite.y) * (hero_y - sprite.y));
		
		if (dist < board.cell_width * 6)
		{
			moves_in_blizzard = 0;
		}
		
		if (moves_in_blizzard-- > 0)
			return;
		
		in_blizzard = false;
		
		num_blizzards_left = Funcs.randomNumber(MIN_BLIZZARDS, MAX_BLIZZARDS);
		
		float follow_speed = game.generic_speed * 0.1f;
		
		float timer = 300;
		
		sprite.playAnimation("walk_2");
		
		animation_function = new ProceduralAnimationFunction(game.pa_extra, sprite, delegate(float _speed)
		{
			float new_hero_x = game.hero.x + board.x;
			float new_hero_y = game.hero.y + board.y;
			
			if (new_hero_x < sprite.x)
				sprite.scaleX = 1; // facing left
			else
			   sprite.scaleX = -1; // facing right
			
			// Steps follow_speed straight toward the hero's current position each frame.
			float a = Funcs.angleBetweenPoints(sprite.x, sprite.y, new_hero_x, new_hero_y);
			sprite.x += Mathf.Cos(a) * follow_speed;
			sprite.y += Mathf.Sin(a) * follow_speed;
			
			float new_dist = Mathf.Sqrt((new_hero_x - sprite.x) * (new_hero_x - sprite.x) + (new_hero_y - sprite.y) * (new_hero_y - sprite.y));
			
			float new_alpha = 0;
			
			// Inside four cells, alpha follows (dist - 2 cells) / 2 cells: with cell_width 100,
			// dist 300 gives 0.5 and 200 gives 0. It only ever lowers alpha.
			if (new_dist < board.cell_width * 4)
			{
				new_alpha = (new_dist - board.cell_width * 2) / (board.cell_width * 2);
				
				if (new_alpha < sprite.alpha)
					sprite.alpha = new_alpha;
			}
			
			bool remove = false;
			
			if (new_dist < board.cell_width * 2)
			{
				remove = true;
			}
			
			// Post-decrement compares the old value: fading starts when it reads 44 (alpha 43/45),
			// and removal comes when it reaches 0, 300 frames after the start.
			if (timer-- < 45)
			{
				new_alpha = timer / 45;
				
				if (new_alpha < sprite.alpha)
					sprite.alpha = new_alpha;
				
				if (timer == 0)
					remove = true;
			}
			
			if (remove)
			{
				animation_function.removeListeners();
				sprite.stopAnimation();
				sprite.alpha = 0;
			}
			
		}
		);
		
	}
	
	/// <summary>
	/// Called from enterRoom and acts only in blizzard weather. Each blizzard room rolls
	/// moves_in_blizzard between 4 and 10 and ticks the blizzard countdown. When the countdown
	/// fires, the ghost is placed idle and in_blizzard hands control to moveIfInBlizzard; the
	/// countdown is left at -1 here and rerolled when the walk starts.
	/// </summary>
	public void initBlizzard()
	{
		
		if (was_shown)
			return;
		
		if (forbidInCurrentRoom())
			return;
		
		if (game.the_weather.current_weather == "blizzard")
		{
			moves_in_blizzard = Funcs.randomNumber(4, 10);
			
			if (num_blizzards_left == -1)
				num_blizzards_left = Funcs.randomNumber(MIN_BLIZZARDS, MAX_BLIZZARDS);
			
			if (num_blizzards_left-- > 0)
				return;
			
			putSpriteFarFromHero(false);
			
			was_shown = true;
			playSound();
			
			in_blizzard = true;
		}
		
	}
	
	/// <summary>
	/// Resets the basic sprite to a visible idle and places it according to the last room move.
	/// After a horizontal move it goes to the side the player moved toward, on a random row. After
	/// a vertical move the side is random, and the row is bottom when room_y increased. Returns the
	/// side.
	/// </summary>
	public string putSpriteFarFromHero(bool _force_bottom)
	{
		
		sprite = sprites_basic;
		
		sprite.playAnimation("idle3");
		
		sprite.alpha = 1;
		sprite.scaleX = 1;
		
		string start_direction = null;
		string start_vert_direction = "top";
		
		if (game.last_room_x == game.room_x)
		{
			start_direction = Funcs.randomArrayElement(new List<string>(){"left", "right"});
			start_vert_direction = "top";
			
			if (game.last_room_y < game.room_y)
				start_vert_direction = "bottom";
		}
		else
		{
			if (game.last_room_x < game.room_x)
				start_direction = "right";
			else
				start_direction = "left";
			
			start_vert_direction = Funcs.randomArrayElement(new List<string>(){"top", "bottom"});
		}
		
		if (_force_bottom)
			start_vert_direction = "bottom";
			
		// Uses rows 7 or 2 and columns 8 or 1, plus half a cell to center on the column:
		// cell_width 100 gives x 8.5 on the right or 1.5 on the left.
		if (start_vert_direction == "bottom")
		{
			sprite.y = board.cell_height * 7 / -100f;
		}
		else
		{
			sprite.y = board.cell_height * 2 / -100f;
		}
		
		if (start_direction == "right")
		{
			sprite.x = board.cell_width * 8 / 100f;
		}
		else
		{
			sprite.x = board.cell_width * 1 / 100f;
		}
		
		sprite.x += (board.cell_width / 2) / 100f;
		
		return start_direction;
		
	}
	
	/// <summary>
	/// Gate and setup shared by the scripted scenes. It fails if something was shown this room, if
	/// the room forbids it, or if the scene is already flagged in visit_history while replays are
	/// off. "initial" is always checked, so it plays once per history. On success it claims
	/// was_shown, resets the state machine and switches sprite to the requested set.
	/// </summary>
	public bool setupAnim(string _name, string _sprite_name)
	{
		
		if (was_shown)
			return false;
		
		if (forbidInCurrentRoom())
			return false;
		
		if (!(bool)Assets.getConfig("allow_infinite_ghost_child_replays") || _name == "initial")
		{
			if (visit_history.HasField(_name) && visit_history[_name].b)
				return false;
		}
		
		was_shown = true;
		
		anim_state = 0;
		anim_wait = 0;
		
		GenericAnimationSprite _mani = sprites_basic;
		
		if (_sprite_name == "watching")
			_mani = sprites_watching;
		
		// animEnd hides the old sprite and removes the current animation_function's listeners
		// before the switch.
		if (sprite != _mani)
			animEnd();
		
		sprite = _mani;
		sprite.scaleX = 1;
		
		return true;
		
	}
	
	/// <summary>
	/// Loads the translated text and places the speech box on the sprite at alpha 0, for
	/// animFadeTextIn or a caller to reveal. say_something lets animFadeOutText act on it.
	/// </summary>
	public void setupText(string _text_key)
	{
		say_something = true;
		
		text.text = Assets.translate(_text_key);
		
		text_container.x = sprite.x - text.width / 100 / 2;
		text_container.y = sprite.y + board.cell_width / 100f * 1.7f;
		text_container.alpha = 0.0f;
	}
	
	/// <summary>
	/// Positions the sprite _cells_walked cells beside an object so it can walk toward it. Objects
	/// in the left half of the board get a leftward walk from the right. Others get a rightward
	/// walk, with the sprite and any Flip behavior facing right. Returns the speed (negated for
	/// left), the target x and the direction in a JSONObject.
	/// </summary>
	public JSONObject prepWalkToObject(DORLERIO_GameObject _dest_obj, float _input_speed_x, int _cells_walked = 2)
	{
		float speed_x = _input_speed_x;
		
		string walk_direction = "right";
		
		// With board_width 10, cell_x 4 gives a leftward walk and cell_x 5 a rightward one.
		if (_dest_obj.tile.cell_x < board.board_width/2)
		{
			walk_direction = "left";
		}
		else if (_dest_obj.hasBehaviorType("Flip"))
		{
			((Flip) _dest_obj.getBehaviourOfType("Flip")).faceRight(_dest_obj);
		}
		
		float dest_x = _dest_obj.tile.getPosX() + board.x;
		float dest_y = _dest_obj.tile.getPosY() + board.y;
		
		sprite.y = dest_y;
		
		if (walk_direction == "right")
		{
			sprite.x = dest_x - board.cell_width * _cells_walked / 100f;
			sprite.scaleX = -1;
		}
		else
		{
			sprite.x = dest_x + board.cell_width * _cells_walked / 100f;
			speed_x = -speed_x;
		}
		
		JSONObject _out = new JSONObject();
		
		_out.AddField("_speed_x", speed_x);
		_out.AddField("_dest_x", dest_x);
		_out.AddField("_walk_direction", walk_direction);
		
		return _out;
		
	}
	
	/// <summary>
	/// First-visit scene: a delay, then idle, the sprite and background fade in, a flicker, the
	/// greeting fades in, a pause and another flicker. Last, the ghost walks two cells in
	/// _walk_direction while the background, text and sprite fade out.
	/// </summary>
	public void newFirstTime(string _walk_direction)
	{
		string _name = "initial";
		
		if (!setupAnim(_name, "basic"))
			return;
		
		
		// Column 4 plus half a cell and row 3, scaled by 1/100: cell_width 100 gives x 4.5, and
		// the walk target lies 2.0 further on.
		sprite.x = (board.cell_width * 4 + board.cell_width / 2) / 100f;
		sprite.y = board.cell_height * 3 / -100f;
		
		float speed_x = game.generic_speed / 7f / 100f;
		
		float dest_x = 0;
		
		if (_walk_direction == "right")
		{
			dest_x = sprite.x + (board.cell_width * 2) / 100f;
			sprite.scaleX = -1;
		}
		else
		{
			dest_x = sprite.x - (board.cell_width * 2) / 100f;
			speed_x = -speed_x;
		}
		
		setupText("ghost_child_first_time");
		
		// Runs every frame; each branch performs one step, and the helper's callback advances
		// anim_state. While animPlayAnimation holds the state at 99, no branch here matches.
		animation_function = new ProceduralAnimationFunction(game.pa_extra, sprite, delegate(float _speed)
		{
			if (anim_state == 0)
			{
				animDelay(initial_delay, delegate ()
				{
					incState();
				});
			}
			else if (anim_state == 1)
			{
				sprite.playAnimation("idle3");
				incState();
			}
			else if (anim_state == 2)
			{
				animFadeIn(delegate ()
				{
					incState();
				}, fade_in_frames, background_alpha);
			}
			else if (anim_state == 3)
			{
				animPlayAnimation("flicker_1", delegate ()
				{
					incState();
				});
			}
			else if (anim_state == 4)
			{
				animFadeTextIn(delegate ()
				{
					incState();
				});
			}
			else if (anim_state == 5)
			{
				animDelay(60, delegate ()
				{
					incState();
				});
			}
			else if (anim_state == 6)
			{
				animPlayAnimation("flicker_1", delegate ()
				{
					incState();
				});
			}
			else if (anim_state == 7)
			{
				// The scene is flagged as seen only here, so leaving the room before this step
				// lets it play again later.
				sprite.playAnimation("walk_1");
				visit_history.SetField(_name, true);
				incState();
			}
			else if (anim_state == 8)
			{
				// Three fades run together each frame: the background over 200 frames, the text
				// over 50, and the walk, whose fade after passing dest_x ends the scene.
				animFadeOutBackground(200, null);
				animFadeOutText(MIN_BUMPS, null);
				animWalkWithFade(speed_x, _walk_direction, dest_x, delegate ()
				{
					animEnd();
				}, 20);
			}
			
		}
		);
		
	}
	
	/// <summary>
	/// Needs a doll on the board and a 1-in-N roll from config before it claims the scene. The
	/// ghost appears, walks toward the doll from three cells away, plays the drop clip and idles
	/// for the configured delay; then the sprite and background fade out together.
	/// </summary>
	public void doll()
	{
		
		DORLERIO_GameObject _dest_obj = board.findObjectOfType("doll");
		
		if (_dest_obj == null)
			return;
		
		if (Funcs.randomNumber(1, (int)Assets.getConfig("ghost_child_given_drop_1_in").i) != 1)
			return;
		
		string _name = "doll";
		
		if (!setupAnim(_name, "basic"))
			return;
		
		JSONObject walk_info = prepWalkToObject(_dest_obj, game.generic_speed / 4f, 3);
		
		float speed_x = walk_info["_speed_x"].f;
		float dest_x = walk_info["_dest_x"].n;
		string walk_direction = walk_info["_walk_direction"].str;
		
		animation_function = new ProceduralAnimationFunction(game.pa_extra, sprite, delegate(float _speed)
		{
			if (anim_state == 0)
			{
				animDelay(initial_delay, delegate ()
				{
					incState();
				});
			}
			else if (anim_state == 1)
			{
				backgroundFadeIn(delegate ()
				{
					incState();
				}, fade_in_frames, background_alpha);
			}
			else if (anim_state == 2)
			{
				sprite.alpha = 1.0f;
				sprite.visible = true;
				
				animPlayAnimation("doll_appear", delegate ()
				{
					incState();
				});
			}
			else if (anim_state == 3)
			{
				sprite.playAnimation("doll_walk");
				visit_history.SetField(_name, true);
				incState();
			}
			else if (anim_state == 4)
			{
				// animWalkNoFade adds speed_x / 100 each frame, so the step is generic_speed /
				// 400. It finishes as soon as the sprite passes dest_x, with no fade.
				animWalkNoFade(speed_x, walk_direction, dest_x, delegate ()
				{
					incState();
				});
			}
			else if (anim_state == 5)
			{
				animPlayAnimation("doll_drop", delegate ()
				{
					incState();
				});
			}
			else if (anim_state == 6)
			{
				sprite.playAnimation("doll_drop_idle");
				
				animDelay(drop_fade_out_delay_frames, delegate ()
				{
					incState();
				});
			}
			else if (anim_state == 7)
			{
				// Both fades use the same frame count; the sprite's completion calls animEnd,
				// which also hides the background and stops this delegate.
				animFadeOutSprite(fade_out_frames, delegate ()
				{
					animEnd();
				});
				
				animFadeOutBackground(fade_out_frames, null);
			}
			else if (anim_state != 99)
			{
				Funcs.assert(false, "Ghost animation " + _name + " reached an invalid state: " + anim_state);
			}
			
		}
		);
		
	}
	
	/// <summary>
	/// Same flow as doll, for a shoe: the ghost starts two cells away, flickers as it appears and
	/// plays a trip clip at the end.
	/// </summary>
	public void shoe()
	{
		
		DORLERIO_GameObject _dest_obj = board.findObjectOfType("shoe");
		
		if (_dest_obj == null)
			return;
		
		if (Funcs.randomNumber(1, (int)Assets.getConfig("ghost_child_given_drop_1_in").i) != 1)
			return;
		
		string _name = "shoe";
		
		if (!setupAnim(_name, "basic"))
			return;
		
		JSONObject walk_info = prepWalkToObject(_dest_obj, game.generic_speed / 4f, 2);
		
		float speed_x = walk_info["_speed_x"].f;
		float dest_x = walk_info["_dest_x"].n;
		string walk_direction = walk_info["_walk_direction"].str;
		
		animation_function = new ProceduralAnimationFunction(game.pa_extra, sprite, delegate(float _speed)
		{
			if (anim_state == 0)
			{
				animDelay(initial_delay, delegate ()
				{
					incState();
				});
			}
			else if (anim_state == 1)
			{
				backgroundFadeIn(delegate ()
				{
					incState();
				}, fade_in_frames, background_alpha);
			}
			else if (anim_state == 2)
			{
				sprite.alpha = 1.0f;
				sprite.visible = true;
				
				animPlayAnimation("flicker_1", delegate ()
				{
					incState();
				});
			}
			else if (anim_state == 3)
			{
				sprite.playAnimation("shoe_walk");
				visit_history.SetField(_name, true);
				incState();
			}
			else if (anim_state == 4)
			{
				animWalkNoFade(speed_x, walk_direction, dest_x, delegate ()
				{
					incState();
				});
			}
			else if (anim_state == 5)
			{
				animPlayAnimation("shoe_trip", delegate ()
				{
					incState();
				});
			}
			else if (anim_state == 6)
			{
				sprite.playAnimation("shoe_trip_idle");
				
				animDelay(drop_fade_out_delay_frames, delegate ()
				{
					incState();
				});
			}
			else if (anim_state == 7)
			{
				animFadeOutSprite(fade_out_frames, delegate ()
				{
					animEnd();
				});
				
				animFadeOutBackground(fade_out_frames, null);
			}
			else if (anim_state != 99)
			{
				Funcs.assert(false, "Ghost animation " + _name + " reached an invalid state: " + anim_state);
			}
			
		}
		);
		
	}
	
	/// <summary>
	/// Backpack scene: the ghost shivers at the backpack's tile (zero cells walked, no walk step),
	/// and a snow effect plays while it fades. The effect is removed before the final fade.
	/// </summary>
	public void backpack()
	{
		
		DORLERIO_GameObject _dest_obj = board.findObjectOfType("backpack");
		
		if (_dest_obj == null)
			return;
		
		if (Funcs.randomNumber(1, (int)Assets.getConfig("ghost_child_given_drop_1_in").i) != 1)
			return;
		
		string _name = "backpack";
		
		if (!setupAnim(_name, "basic"))
			return;
		
		JSONObject walk_info = prepWalkToObject(_dest_obj, game.generic_speed / 4f, 0);
		
		GenericAnimationSprite _weather_ani = Assets.getGenericSprite("fx_weather_snow_2", "modular");
		
		animation_function = new ProceduralAnimationFunction(game.pa_extra, sprite, delegate(float _speed)
		{
			if (anim_state == 0)
			{
				animDelay(initial_delay, delegate ()
				{
					incState();
				});
			}
			else if (anim_state == 1)
			{
				backgroundFadeIn(delegate ()
				{
					incState();
				}, fade_in_frames, background_alpha);
			}
			else if (anim_state == 2)
			{
				sprite.alpha = 1.0f;
				sprite.visible = true;
				
				animPlayAnimation("shiver_appear", delegate ()
				{
					incState();
				});
			}
			else if (anim_state == 3)
			{
				animPlayAnimation("shiver", delegate ()
				{
					incState();
				});
				
				visit_history.SetField(_name, true);
			}
			else if (anim_state == 4)
			{
				animPlayAnimation("shiver_fade", delegate ()
				{
					incState();
				});
				
				// Runs once, because animPlayAnimation has already parked the state at 99, so the
				// storm is added only in the frame this step starts.
				animPlayStorm(_weather_ani, null);
			}
			else if (anim_state == 5)
			{
				sprite.playAnimation("shiver_idle");
				
				animDelay(drop_fade_out_delay_frames, delegate ()
				{
					incState();
				});
			}
			else if (anim_state == 6)
			{
				animStopStorm(_weather_ani, null);
				
				animFadeOutSprite(fade_out_frames, delegate ()
				{
					animEnd();
				});
				
				animFadeOutBackground(fade_out_frames, null);
			}
			else if (anim_state != 99)
			{
				Funcs.assert(false, "Ghost animation " + _name + " reached an invalid state: " + anim_state);
			}
			
		}
		);
		
	}
	
	/// <summary>
	/// Glitch scene: after the background fades in, the ghost flickers at column 7.5, row 7. It
	/// then jumps around 15 times via animGoCray, makes a last flicker at a random spot and fades
	/// out.
	/// </summary>
	public void glitch()
	{
		
		if (Funcs.randomNumber(1, (int)Assets.getConfig("ghost_child_glitch_1_in").i) != 1)
			return;

		string _name = "glitch";

		if (!setupAnim(_name, "basic"))
			return;
		
		sprite.x = (board.cell_width * 7) / 100f + board.cell_width / 2 / 100f;
		sprite.y = board.cell_height * 7 / -100f;
		
		// Counts jumps, not frames; animGoCray jumps only on a roll of 1 from randomNumber(1, 8),
		// so this step lasts a random number of frames.
		int cray_switches = 15;
		
		animation_function = new ProceduralAnimationFunction(game.pa_extra, sprite, delegate(float _speed)
		{
			if (anim_state == 0)
			{
				animDelay(initial_delay, delegate ()
				{
					incState();
				});
			}
			else if (anim_state == 1)
			{
				sprite.playAnimation("idle1");
				incState();
			}
			else if (anim_state == 2)
			{
				backgroundFadeIn(delegate ()
				{
					incState();
				}, fade_in_frames, background_alpha);
			}
			else if (anim_state == 3)
			{
				animDelay(10, delegate ()
				{
					incState();
				});
			}
			else if (anim_state == 4)
			{
				sprite.alpha = 1.0f;
				sprite.visible = true;
				
				visit_history.SetField(_name, true);
				
				animPlayAnimation("flicker_1", delegate ()
				{
					incState();
				});
			}
			else if (anim_state == 5)
			{
				if (animGoCray())
					cray_switches--;
				
				if (cray_switches <= 0)
					incState();
			}
			else if (anim_state == 6)
			{
				// Resets any scale left by animGoCray, including flips and 2x or 3x sizes, and
				// hides leftover glitch text.
				sprite.scaleX = 1;
				sprite.scaleY = 1;
				
				sprite.x = board.x + (0.5f + Funcs.randomNumber(4, 9)) * (board.cell_width / 100f);
				sprite.y = board.y + Funcs.randomNumber(4, 7) * (board.cell_height / -100f);
				
				text_container.alpha = 0.0f;
				
				animPlayAnimation("flicker_1", delegate ()
				{
					incState();
				});
			}
			else if (anim_state == 7)
			{
				sprite.playAnimation("flicker_1");
				
				animFadeOutSprite(fade_out_frames, delegate ()
				{
					animEnd();
				});
				
				animFadeOutBackground(fade_out_frames, null);
			}
			else if (anim_state != 99)
			{
				Funcs.assert(false, "Ghost animation " + _name + " reached an invalid state: " + anim_state);
			}
			
		}
		);
		
	}
	
	/// <summary>
	/// Returns true when it jumped: a random clip, a random cell in columns 2..11 and rows 2..9,
	/// and a random uniform scale. Negative picks flip both axes, and only positive scales may show
	/// glitch text.
	/// </summary>
	public bool animGoCray()
	{
		
		if (Funcs.randomNumber(1, 8) == 1)
		{
			text_container.alpha = 0.0f;
			
			sprite.playAnimation(Funcs.randomArrayElement(new List<string>(){"idle3", "idle3", "idle3", "flicker_1", "doll_walk", "flicker_1", "doll_walk", "shoe_walk"}));
			
			sprite.x = board.x + (0.5f + Funcs.randomNumber(2, 11)) * (board.cell_width / 100f);
			sprite.y = board.y + Funcs.randomNumber(2, 9) * (board.cell_height / -100f);
			
			sprite.scaleX = Funcs.randomArrayElement(new int[]{ 1, 1, 1, -1, 2, -2, 3});
			sprite.scaleY = sprite.scaleX;
			
			if (sprite.scaleY > 0 && Funcs.randomNumber(1, 4) == 1)
			{
				setupText("ghost_glitch_text_" + Funcs.randomNumber(1, 3));
				text_container.alpha = 0.5f;
			}
			
			return true;
		}
		
		return false;
		
	}
	
	/// <summary>
	/// Watching scene using the foreground sprite set: idle at column 7.5, row 7, the background
	/// fades in, a 30-frame pause, the sprite fades in, a 60-frame hold, then both fade out. Its
	/// chance denominator is read as a float and cast to int.
	/// </summary>
	public void watching()
	{
		
		if (Funcs.randomNumber(1, (int)Assets.getConfig("ghost_child_watching_1_in").f) != 1)
			return;

		string _name = "watching";

		if (!setupAnim(_name, "watching"))
			return;
		
		sprite.x = (board.cell_width * 7 + board.cell_width / 2) / 100f;
		sprite.y = board.cell_height * 7 / -100f;
		
		animation_function = new ProceduralAnimationFunction(game.pa_extra, sprite, delegate(float _speed)
		{
			if (anim_state == 0)
			{
				animDelay(initial_delay, delegate ()
				{
					incState();
				});
			}
			else if (anim_state == 1)
			{
				sprite.playAnimation("idle1");
				incState();
			}
			else if (anim_state == 2)
			{
				backgroundFadeIn(delegate ()
				{
					incState();
				}, fade_in_frames, background_alpha);
			}
			else if (anim_state == 3)
			{
				animDelay(30, delegate ()
				{
					incState();
				});
			}
			else if (anim_state == 4)
			{
				spriteFadeIn(delegate ()
				{
					incState();
				});
				
				visit_history.SetField(_name, true);
			}
			else if (anim_state == 5)
			{
				animDelay(60, delegate ()
				{
					incState();
				});
			}
			else if (anim_state == 6)
			{
				animFadeOutSprite(fade_out_frames, delegate ()
				{
					animEnd();
				});
				
				animFadeOutBackground(fade_out_frames, null);
			}
			else if (anim_state != 99)
			{
				Funcs.assert(false, "Ghost animation " + _name + " reached an invalid state: " + anim_state);
			}
			
		}
		);
		
	}
	
	/// <summary>
	/// Adds the effect as a child, plays its clip once and centers it horizontally on the sprite;
	/// _done runs at once.
	/// </summary>
	public void animPlayStorm(GenericAnimationSprite _weather_ani, UpdateDelegate _done)
	{
		addChild(_weather_ani, true);
		_weather_ani.playAnimation("idle1", 1);
		_weather_ani.x = sprite.x - _weather_ani.width / 2;
		_weather_ani.y = sprite.y + _weather_ani.height / 2;
		if (_done != null) _done();
	}
	
	/// <summary>
	/// Stops and detaches the effect passed in; _done runs at once.
	/// </summary>
	public void animStopStorm(GenericAnimationSprite _weather_ani, UpdateDelegate _done)
	{
		if (_weather_ani != null)
		{
			_weather_ani.stopAnimation();
			removeChild(_weather_ani, true);
			_weather_ani = null;
		}
		if (_done != null) _done();
	}
	
	
	/// <summary>
	/// Raises text alpha by 1/_num_frames per frame, so the defaults reach 0.5 in about 25 frames;
	/// then it clamps, plays the sound and calls _done.
	/// </summary>
	public void animFadeTextIn(UpdateDelegate _done, int _num_frames = MIN_BUMPS, float _target_alpha = 0.5f)
	{
		text_container.alpha += (1.0f / _num_frames);
		
		if (text_container.alpha >= _target_alpha)
		{
			playSound();
			text_container.alpha = _target_alpha;
			if (_done != null) _done();
		}
	}
	
	/// <summary>
	/// Post-increment makes it fire on call _frames + 2: with 60 it waits 61 calls, completes on
	/// the 62nd and resets anim_wait for the next delay. Every delay end plays the ghost sound.
	/// </summary>
	public void animDelay(int _frames, UpdateDelegate _done)
	{
		if (anim_wait++ > _frames)
		{
			playSound();
			anim_wait = 0;
			if (_done != null) _done();
		}
	}
	
	/// <summary>
	/// Fades the sprite to 1 over _num_frames while the background tracks sprite alpha times the
	/// target: with 50 frames and 0.4, halfway gives a sprite alpha of 0.5 and a background alpha
	/// of 0.2.
	/// </summary>
	public void animFadeIn(UpdateDelegate _done, int _num_frames = MIN_BUMPS, float _background_target_alpha = 0.4f)
	{
		sprite.alpha += (1.0f / _num_frames);
		
		background.visible = true;
		background.alpha = sprite.alpha * _background_target_alpha;
		
		if (sprite.alpha >= 1.0f)
		{
			sprite.alpha = 1.0f;
			if (_done != null) _done();
		}
	}
	
	/// <summary>
	/// Raises the background alone to the target alpha, clamps it and calls _done.
	/// </summary>
	public void backgroundFadeIn(UpdateDelegate _done, int _num_frames = MIN_BUMPS, float _background_target_alpha = 0.4f)
	{
		background.visible = true;
		
		background.alpha += (1.0f / _num_frames);
		
		if (background.alpha >= _background_target_alpha)
		{
			background.alpha = _background_target_alpha;
			if (_done != null) _done();
		}
	}
	
	public void spriteFadeIn(UpdateDelegate _done, int _num_frames = MIN_BUMPS)
	{
		sprite.visible = true;
		
		sprite.alpha += (1.0f / _num_frames);
		
		if (sprite.alpha >= 1.0f)
		{
			sprite.alpha = 1.0f;
			if (_done != null) _done();
		}
	}
	
	/// <summary>
	/// Parks anim_state at 99 so the per-frame delegates skip while the clip plays once; without
	/// this the step would restart the clip every frame. The completion callback restores the old
	/// state before _done, so an incState in _done moves on to the next step.
	/// </summary>
	public void animPlayAnimation(string _animation, UpdateDelegate _done)
	{
		int _old_state = anim_state;
		anim_state = 99;
		sprite.playAnimation(_animation, 1, 0, 0, delegate()
			{
				anim_state = _old_state;
				if (_done != null) _done();
			}
		);
	}
	
	/// <summary>
	/// Lowers background alpha by 1/_frames per frame; once below zero it clamps, hides the
	/// background and calls _done, and it clamps again on each later call.
	/// </summary>
	public void animFadeOutBackground(int _frames, UpdateDelegate _done)
	{
		background.alpha -= (1.0f / _frames);
		if (background.alpha < 0)
		{
			background.alpha = 0;
			background.visible = false;
			if (_done != null) _done();
		}
	}
	
	public void animFadeOutSprite(int _frames, UpdateDelegate _done)
	{
		sprite.alpha -= (1.0f / _frames);
		
		if (sprite.alpha < 0)
		{
			sprite.alpha = 0;
			sprite.visible = false;
			if (_done != null) _done();
		}
	}
	
	/// <summary>
	/// Does nothing unless say_something is set; it also keeps the box positioned relative to the
	/// sprite.
	/// </summary>
	public void animFadeOutText(int _frames, UpdateDelegate _done)
	{
		if (say_something)
		{
			text_container.alpha -= (1.0f / _frames);
			
			if (text_container.alpha < 0)
			{
				text_container.alpha = 0;
				if (_done != null) _done();
			}
			
			text_container.x = (int)(sprite.x - text.width / 2);
			text_container.y = (int)(sprite.y - (board.cell_width * 1.7f));
		}
	}
	
	/// <summary>
	/// Moves every frame; only after passing _dest_x does alpha drop by 1/_fade_out_frames per
	/// frame. At zero it plays the sound and calls _done, and callers end the delegate from there.
	/// </summary>
	public void animWalkWithFade(float _speed_x, string _walk_direction, float _dest_x, UpdateDelegate _done, int _fade_out_frames = 20)
	{
		sprite.x += _speed_x;
		
		if (_walk_direction == "right" && sprite.x > _dest_x || _walk_direction == "left" && sprite.x < _dest_x)
		{
			sprite.alpha -= 1.0f / _fade_out_frames;
			
			if (sprite.alpha <= 0)
			{
				playSound();
				if (_done != null) _done();
			}
		}
	}
	
	public void animFlyAway(float _speed_x, string _walk_direction, float _dest_x, UpdateDelegate _done)
	{
		animWalkWithFade(_speed_x, _walk_direction, _dest_x, _done, 20);
	}
	
	/// <summary>
	/// Unlike animWalkWithFade, it divides the speed by 100 here. It calls _done from the first
	/// frame the sprite passes _dest_x, and callers advance the state from it.
	/// </summary>
	public void animWalkNoFade(float _speed_x, string _walk_direction, float _dest_x, UpdateDelegate _done)
	{
		sprite.x += _speed_x / 100;
		
		if (_walk_direction == "right" && sprite.x > _dest_x || _walk_direction == "left" && sprite.x < _dest_x)
		{
			playSound();
			if (_done != null) _done();
		}
	}
	
	/// <summary>
	/// Ends any appearance: hides the active sprite and background and removes the delegate's
	/// listeners. setupAnim also calls it when switching sprite sets.
	/// </summary>
	public void animEnd()
	{
		if (sprite != null)
		{
			sprite.visible = false;
			sprite.stopAnimation();
		}
		
		if (background != null)
		{
			background.visible = false;
		}
		
		if (animation_function != null)
			animation_function.removeListeners();
	}
	
	public void incState()
	{
		anim_state++;
	}
	
	/// <summary>
	/// Completion callback type for the anim* helpers.
	/// </summary>
	public delegate void UpdateDelegate();
	
	/// <summary>
	/// Stops the delegate, then disposes the bitmap, the sprites, the text box and the background
	/// before the base class.
	/// </summary>
	public override void dispose()
	{
		if (animation_function != null)
		{
			animation_function.removeListeners();
			animation_function = null;
		}
		
		if (_bit != null)
			_bit.dispose();
		
		if (sprite != null)
			sprite.dispose();
		
		if (sprites_basic != null)
			sprites_basic.dispose();
		
		if (sprites_watching != null)
			sprites_watching.dispose();
		
		if (text_container != null)
			text_container.dispose();
		
		if (background != null)
			background.dispose();

		base.dispose();
	}
	
}
