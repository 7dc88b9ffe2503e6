/*
 * Builds and runs the game's cut scenes: the title scene, the looping tips after a death, shrine
 * travel, the death scene and the credits, plus two screens drawn directly in code (the elaborate
 * death screen and the year-passing screen) and the loading screen. Modular scenes are built with
 * createScene, which fits a named asset to the stage and adds top and bottom bars on the scenes
 * layer. Named parts of that asset are then swapped for character sprites by addCharactersToScene
 * and for text by replacePart, and playScene steps through a list of AnimationParts. The static
 * scene_type and scene_skip_func record the running scene so that skipScene can send player input
 * to it. Most builders take a _record_assets_only flag that builds the scene and then removes it
 * without playing it.
 */
using DG.Tweening;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Scenes {
	/// <summary>
	/// Sound started by playShrineTravelScene when _play_sound is true. It is static so that a
	/// replay of the scene, which passes _play_sound false, can still fade out the same sound when
	/// the player skips.
	/// </summary>
	public static SoundObject shrine_scene_sound;
	/// <summary>
	/// Keys accepted by playVideo; each one is mapped there to a movie file name.
	/// </summary>
	public const string VIDEO_EASY_1 = "VIDEO_EASY_1";
	public const string VIDEO_HARD_1 = "VIDEO_HARD_1";
	public const string VIDEO_TITLE = "VIDEO_TITLE";
	/// <summary>
	/// Translation keys for the role line of each credits entry, indexed by the entry number minus
	/// one. creditsScene shuffles the indices 0 to 16, so this list must keep exactly 17 entries.
	/// Repeated keys give several entries the same role.
	/// </summary>
	private static List<string> creditsTitles = new List<string>() { 
		"game_design", "game_design", "game_design", 
		"engineering", "engineering", "engineering", "engineering", 
		"art_animation", "music_sound",
		"qa", "level_design_qa",
		"playstation_team", "playstation_team", "playstation_team", "playstation_team",
		"ios_team", "ios_team"
	};

	/// <summary>
	/// Values stored in scene_type; skipScene uses them to decide whether a skip press is passed
	/// on.
	/// </summary>
	public const string SCENE_TYPE_NONE = "SCENE_TYPE_NONE";
	public const string SCENE_TYPE_VIDEO = "SCENE_TYPE_VIDEO";
	public const string SCENE_TYPE_MODULAR = "SCENE_TYPE_MODULAR";
	public const string SCENE_TYPE_PROGRAMMED = "SCENE_TYPE_PROGRAMMED";
	/// <summary>
	/// Type of the scene now running. While it is SCENE_TYPE_NONE, skipScene does nothing.
	/// </summary>
	public static string scene_type = SCENE_TYPE_NONE;
	/// <summary>
	/// Skip handler of the running scene, called by skipScene. playScene, showElaborateDeathScene
	/// and showYearPassing each install one.
	/// </summary>
	public static CallbackDelegate scene_skip_func = null;
	/// <summary>
	/// Set when a part flagged pause_at_end has finished and the scene is waiting for a skip.
	/// playPart clears it at the start of every part. It is static, so every scene run through
	/// playScene shares it.
	/// </summary>
	private static bool in_pause_at_end = false;

	/// <summary>
	/// Destroys any running game, plays the movie chosen by _type full screen, and then calls
	/// _callback on the next line.
	/// </summary>
	public static void playVideo(string _type, CallbackDelegate _callback) {
		Main.hideBorders();
		// Main.game is set to null even when it was already null, so every code path leaves no
		// game instance behind.
		if (Main.game != null) {
			Main.game.destroy();
		}
		Main.game = null;
		string full_video_path = string.Empty;
		switch (_type) {
			case VIDEO_EASY_1:
				full_video_path = "DORLERIO Cut Scene - Lose Combined.mp4";
				break;
			case VIDEO_HARD_1:
				full_video_path = "DORLERIO End Cutscene WIN Combined.mp4";
				break;
			case VIDEO_TITLE:
				full_video_path = "test title.mp4";
				break;
			default:
				Main.error("wrong video type: " + _type);
				break;
		}
		// The movie shows over a black background, and CancelOnInput lets the player stop it with
		// any input.
		Handheld.PlayFullScreenMovie(full_video_path, Color.black, FullScreenMovieControlMode.CancelOnInput);
		_callback();
	}

	/// <summary>
	/// One container shared by showLoadingScreen and hideLoadingScreen. Each showing empties its
	/// children and reuses it instead of making a new one.
	/// </summary>
	private static GFXSprite loading_sprite = GFXSprite.GetGFXSprite("Loading Sprite");

	/// <summary>
	/// Plays the title scene for real. It takes no arguments, so it can be passed where a
	/// parameterless callback is expected.
	/// </summary>
	public static void playNewTitleSceneRecordAll() {
		playNewTitleScene(false);
	}

	/// <summary>
	/// Builds the title scene, plays it through playScene, and loads the main game when the scene
	/// ends or is skipped. With _record_assets_only set, the scene and its characters are built and
	/// then removed at once: no sound plays and the game is not loaded.
	/// </summary>
	public static void playNewTitleScene(bool _record_assets_only=false) {
		// The looping water ambience only starts when the scene really plays. In recording mode
		// water_sound is null, and that null is what loadMainGame would pass to fadeOutSound.
		SoundObject water_sound = _record_assets_only ? null : Sounds.play("Ambient_water_boat", true, 0, 1, true, null);

		// Ending handler for the scene; the skipped flag is ignored. It fades the water sound over
		// 4 seconds and uses the tutorial loading screen, with text, as the overlay of a fade to
		// black. Only when that fade completes does it remove the scene and load the game.
		BoolCallbackDelegate loadMainGame = delegate (bool skipped) {
			Funcs.fadeOutSound(water_sound, 4f);
			GFXSprite loading = createLoadingSprite("loadingscreen_tutorial", true);
			Main.fadeToColor(0, 0.025f, delegate {
				Scenes.removeScene();
				Main.loadGame();
			}, loading);
		};

		// With the modular_scenes module off, the scene is bypassed and the game loads at once.
		// Recording mode still builds the scene.
		if(!ModulesConfig.getState("modular_scenes") && !_record_assets_only) {
			loadMainGame(false);
			return;
		}

		SceneContainer scene;
		// Built at a 1280x720 design size with border colour 0.
		scene = createScene("new_title_scene", 1280f, 720f, 0);
		// Characters get the inverse of the stage's horizontal scale. For example, a stage scale
		// of 2 gives characters a scale of 0.5.
		float temp_scale = 1f / Main.getScaleX();
		// Keys are part names inside the scene asset. Each value names the sprite that replaces
		// that part, along with its scale and asset type. Only entries of type "modular" can be
		// built from NPC parts in addCharactersToScene.
		Dictionary<string, AnimationContainer> placeholders = new Dictionary<string, AnimationContainer>();
		placeholders.Add("avatar_placeholder", new AnimationContainer("avatar", temp_scale, "modular"));
		placeholders.Add("fisherman_placeholder", new AnimationContainer("fisherman", temp_scale, "modular"));
		placeholders.Add("titleboat_placeholder", new AnimationContainer("titleboat", temp_scale, "modular"));
		placeholders.Add("titlebubbles_placeholder", new AnimationContainer("titlebubbles", temp_scale, "modular"));
		placeholders.Add("titleripple_placeholder", new AnimationContainer("titleripple", temp_scale, "modular"));
		placeholders.Add("dialogadvance", new AnimationContainer("buttonspace_keyboard", temp_scale, "modular"));
		placeholders.Add("instance12010", new AnimationContainer("ui_bubble_leveling_conversation", temp_scale, "cached"));

		float scene_scale = scene.final_scale;
		GenericAnimationSprite scene_obj = scene.scene_sprite;
		// Text box size and font size are design values multiplied by the scene's scale.
		float temp_width = 230f * scene_scale;
		float temp_height = 600f * scene_scale;
		int temp_dark_blue = 0x43465E;
		float temp_txt_size = 26f * scene_scale;
		string font_name = Assets.REGULAR_FONT;

		string text_id = "scene_title";
		// From the second career on, a different set of title lines is used.
		if (Main.current_career > 0) {
			text_id = "scene_title_afterdeath";
		}
		// Each element of this translated list becomes one text box in the scene.
		List<JSONObject> textArray = Assets.translator.getElement(text_id).list;

		Dictionary<string, string> textObjects = new Dictionary<string, string>();
		// The first line goes to the part "titletext" and later lines get their 1-based number
		// appended. Three lines fill "titletext", "titletext2" and "titletext3", and these names
		// must exist as parts in the scene asset.
		for(int count = 0; count < textArray.Count; count++) {
			string text_name = "titletext";
			if (count > 0) {
				text_name += (count + 1);
			}
			textObjects.Add(text_name, textArray[count].str);
		}


		foreach(string key in textObjects.Keys) {
			GenericAnimationSprite spr = new GenericAnimationSprite("New Title Scene Text Holder");
			GFXTextField txt = Funcs.createQuickText(textObjects[key],
				0, 0, (int)temp_height, (int)temp_width, (uint)temp_dark_blue,
				(int)temp_txt_size, font_name, "left");
			spr.addChild(txt);
			// Text sizes are divided by 100 before they are used as offsets, as everywhere in this
			// file. The x shift of half the text width centres the text on the placeholder.
			txt.y -= txt.textHeight / 4f / 100f;
			txt.x -= txt.textWidth / 2f / 100f;
			// The named placeholder part is swapped for the holder that contains the text field.
			scene_obj.replacePart(key, spr);
		}

		// The first part, "anim1", starts the looping character animations. Every further text
		// line adds a "clickN" part, so three lines give anim1, click1 and click2, three parts in
		// all.
		List <AnimationParts> parts = new List<AnimationParts>();
		Dictionary<string, AnimationInfo> animations = new Dictionary<string, AnimationInfo>();
		animations.Add("avatar_placeholder", new AnimationInfo("idle1", 0));
		animations.Add("fisherman_placeholder", new AnimationInfo("title", 0));
		animations.Add("titleboat_placeholder", new AnimationInfo("idle1", 0));
		animations.Add("titlebubbles_placeholder", new AnimationInfo("idle1", 0));
		animations.Add("titleripple_placeholder", new AnimationInfo("idle1", 0));
		parts.Add(new AnimationParts(false, true, "anim1", animations));

		// Starting at 1 makes the number of click parts one less than the number of text lines.
		// With a single line, only anim1 plays.
		for (int count = 1; count < textArray.Count; count++) {
			parts.Add(new AnimationParts(true, true, "click" + count, null));
		}

		// Borders are hidden before the characters are placed. The returned dictionary is keyed
		// like placeholders, which is what the part animations look up.
		Main.hideBorders();
		Dictionary<string, GenericAnimationSprite> characterSprites = Scenes.addCharactersToScene(scene, placeholders);
		// In recording mode the scene is built in full, characters included, and then cleared
		// without playing.
		if (_record_assets_only) {
			removeScene();
			return;
		}
		// Parts may be skipped and there is no delay before skipping is allowed. loadMainGame runs
		// on both natural completion and skip.
		playScene(scene, parts, characterSprites, loadMainGame, true, 0);
	}

	/// <summary>
	/// Creates a Scene sprite and adds it to the scene layer
	/// </summary>
	/// <param name="_scene_name">The name id of the scene</param>
	/// <param name="_scene_width">The width the scene should be exactly</param>
	/// <param name="_scene_height">The height the scene sould be exactly</param>
	/// <param name="_border_color">The color of the bars along the sides of the screen</param>
	/// <returns>A SceneContainer holding the scene sprite and its asset scale</returns>
	public static SceneContainer createScene(string _scene_name, float _scene_width, float _scene_height, uint _border_color=0) {
		// Starts a 0.2 fade to clear before the scene appears. Like playVideo, it destroys the
		// running game and leaves Main.game null.
		Main.fadeToNull (0.2f);
		if (Main.game != null) {
			Main.game.destroy();
		}
		Main.game = null;
		// Determine how big it needs to be if it's larger than the base resolution
		float size_scale = Mathf.Min (Main.getStageWidth () / _scene_width, Main.getStageHeight () / _scene_height);
		float extra_size_scale = 1f;
		if (size_scale > 1f) {
			extra_size_scale = size_scale;
			size_scale = 1f;
		}
		// At most one of the two factors differs from 1, so the scene dimensions become the size
		// it is drawn at on screen. In the 1024x768 example they become 1024x576.
		_scene_width *= size_scale * extra_size_scale;
		_scene_height *= size_scale * extra_size_scale;
		// Figure out if the scene was intended to be smaller than the base resolution (8px pixelated art is optimized for 720)
		float goal_size = 1f;
		// goal_size is 1, so the asset is requested at size_scale, and the sprite scale on the
		// next line equals extra_size_scale.
		float asset_scale = goal_size * size_scale;
		GenericAnimationSprite scene_sprite = Assets.getGenericSprite (_scene_name, "modular", false, asset_scale);
		scene_sprite.scaleX = scene_sprite.scaleY = extra_size_scale / goal_size;
		// Centres the scene on the stage, measured from the stage origin.
		scene_sprite.x = Main.getStageWidth() / 2 - _scene_width / 2;
		scene_sprite.y = Main.getStageHeight() / 2 - _scene_height / 2;
		Main.main_instance.layer_scenes.addChild (scene_sprite);

		// Add bars
		int top_bar_height = (int) (Main.getStageHeight () - _scene_height);
		if (top_bar_height > 0) {
			GFXBitmap top_bar = GFXBitmap.GetGFXBitmap(_border_color);
			top_bar.height = top_bar_height / 2 + 1;
			top_bar.width = Main.getStageWidth();
			top_bar.y = 0f;
			Main.main_instance.layer_scenes.addChild (top_bar);
			GFXBitmap bottom_bar = GFXBitmap.GetGFXBitmap(_border_color);
			bottom_bar.height = top_bar_height / 2 + 1;
			bottom_bar.width = Main.getStageWidth();
			// The bottom bar is aligned so its lower edge meets the stage edge.
			bottom_bar.y = Main.getStageHeight() - bottom_bar.height;
			Main.main_instance.layer_scenes.addChild (bottom_bar);
		}

		// Callers read the scale from this container to size the text they put into the scene.
		return new SceneContainer(scene_sprite, asset_scale);
	}

	public delegate void CallbackDelegate();
	/// <summary>
	/// Receives true when the scene ended because the player skipped it, and false when its last
	/// part finished.
	/// </summary>
	public delegate void BoolCallbackDelegate(bool skipped);
	/// <summary>
	/// Plays _parts in order on the scene sprite. Each part starts its character animations and
	/// then plays the part's scene animation once. When that animation finishes, the scene either
	/// advances or, for pause_at_end parts, waits for a skip. After the last part, _callback gets
	/// false. skipScene installs the skip logic and honours _can_skip_parts and _dont_skip_until,
	/// the latter given in milliseconds since startup.
	/// </summary>
	public static void playScene(SceneContainer _scene_obj, List<AnimationParts> _parts, Dictionary<string, GenericAnimationSprite> _characters, BoolCallbackDelegate _callback, bool _can_skip_parts=true, int _dont_skip_until=0) {
		GenericAnimationSprite _scene = _scene_obj.scene_sprite;
		// Index of the part now playing. The playPart and skipScene closures share it, so a skip
		// moves the same counter that natural completion does.
		int _current_part = 0;
		scene_type = SCENE_TYPE_MODULAR;

		// The global skip state is cleared before _callback runs. A callback that starts another
		// scene through playScene therefore installs its own handler without it being wiped
		// afterwards.
		BoolCallbackDelegate sceneDone = delegate (bool _skipped) {
			scene_skip_func = null;
			scene_type = SCENE_TYPE_NONE;
			_callback(_skipped);
		};

		// Declared before it is assigned so the anonymous method can call itself to play the next
		// part.
		CallbackDelegate playPart = null;
		playPart = delegate {
			in_pause_at_end = false;
			if(_current_part < _parts.Count) {
				AnimationParts _pobj = _parts[_current_part];

				if(_pobj.characters != null) {
					foreach(string key in _pobj.characters.Keys) {
						// Every key named by a part must be present in _characters, meaning it
						// must have been a placeholder passed to addCharactersToScene. A missing
						// key throws KeyNotFoundException.
						GenericAnimationSprite char_obj = _characters[key];
						AnimationInfo anidata = _pobj.characters[key];
						char_obj.playAnimation(anidata.animation, anidata.loops);
					}
				}

				// The scene animation plays once. Its completion callback either marks the pause
				// or moves on to the next part.
				_scene.playAnimation(_pobj.scene_animation, 1, 0, 0, delegate {
					if(_pobj.pause_at_end) {
						// The scene stays on this part. Only skipScene can move it further, or end
						// it when this is the last part.
						in_pause_at_end = true;
					}
					else {
						_current_part++;
						playPart();
					}
				});
			}
			else {
				// Running past the last part counts as a natural ending, so the callback receives
				// false.
				sceneDone(false);
			}
		};

		CallbackDelegate skipScene = delegate {
			// Skips are ignored until the given time. For example, 3000 ignores them for the first
			// three seconds after application start, and 0 never blocks.
			if(Time.realtimeSinceStartup * 1000f < _dont_skip_until) {
				return;
			}
			// When parts cannot be skipped, a skip only ends the scene if it is paused at the end
			// of its last part; otherwise the press is ignored.
			if(!_can_skip_parts) {
				if(in_pause_at_end && _current_part == _parts.Count - 1) {
					sceneDone(true);
				}
				return;
			}
			// Jumps ahead to the next part marked skip_until_here, the last part included, and
			// plays it. In a three-part scene with all parts marked, a skip on part 0 plays part
			// 1. A skip on the last part ends the scene as skipped. If no later part is marked,
			// the scene ends as skipped.
			while(_current_part < _parts.Count - 1) {
				_current_part++;
				if(_parts[_current_part].skip_until_here) {
					playPart();
					return;
				}
			}
			sceneDone(true);
		};
		scene_skip_func = skipScene;

		playPart();
	}

	/// <summary>
	/// For each placeholder, builds a sprite, puts it in place of the scene part with the same key,
	/// and applies the placeholder's scale, alpha and shadow rule. It returns the sprites under the
	/// same keys, and playScene needs that dictionary to animate them.
	/// </summary>
	public static Dictionary<string, GenericAnimationSprite> addCharactersToScene(SceneContainer _scene_obj, Dictionary<string, AnimationContainer> _placeholders) {
		GenericAnimationSprite _scene = _scene_obj.scene_sprite;
		Dictionary<string, GenericAnimationSprite> sprites = new Dictionary<string, GenericAnimationSprite>();

		foreach(string key in _placeholders.Keys) {
			AnimationContainer placeholder_object = _placeholders[key];
			JSONObject npc_data = null;
			// Only names that NPC recognises as NPC ids get their stored NPC state looked up;
			// every other name leaves npc_data null.
			if(NPC.isNPCID(placeholder_object.name)) {
				npc_data = Main.npcs.getNPCState(NPC.IDToName(placeholder_object.name));
			}

			GenericAnimationSprite spr;
			// A modular NPC whose state has a "parts" field is assembled from those parts.
			// Everything else is a generic sprite loaded by name and type.
			if(placeholder_object.type == "modular" && npc_data != null && npc_data.HasField("parts")) {
				spr = DORLERIO_GameObject.createSpriteFromParts(placeholder_object.name, npc_data["parts"]);
			}
			else {
				spr = Assets.getGenericSprite(placeholder_object.name, placeholder_object.type, true);
			}

			// hardcoded - trying to fix portrait position in dialog.
			if(placeholder_object.name == "instance12010") {
				spr.x = 3.78f;
				spr.y = -4.48f;
			}


			// hardcoded wrapper: we want the scaling and alpha change to not propagate downstream
			if(placeholder_object.name == "button_tap_circle" || placeholder_object.name == "buttonspace_keyboard") {
				// For these two names, the sprite built above is replaced by an empty holder
				// carrying an instance of button_tap_prefab. The scale and alpha below are applied
				// to that holder.
				GenericAnimationSprite spr_holder = new GenericAnimationSprite("dialog sprite");
				GameObject dialog_prompt = UnityEngine.GameObject.Instantiate(Main.main_instance.button_tap_prefab, Vector3.zero, Quaternion.identity);
				dialog_prompt.transform.SetParent(spr_holder.gameObject.transform);
				spr = spr_holder;
			}

			// The part is replaced first, and the scale is then set on the sprite that is now in
			// the scene.
			_scene.replacePart(key, spr);
			spr.scaleX = spr.scaleY = placeholder_object.scale;
			// An alpha of -1 keeps the sprite's own alpha.
			if(placeholder_object.alpha != -1) {
				spr.alpha = placeholder_object.alpha;
			}
			// When a shadow part is named and the sprite is fully transparent, that shadow part is
			// replaced with null. In the death scene this happens for the NPC slots that no friend
			// fills.
			if(!string.IsNullOrEmpty(placeholder_object.shadow) && spr.alpha == 0f) {
				_scene.replacePart(placeholder_object.shadow, null);
			}

			sprites[key] = spr;
		}

		return sprites;
	}

	/// <summary>
	/// Clears all the scenes. Used before loading a new scene or the game itself
	/// </summary>
	public static void removeScene() {
		// Removes index 0 until the layer is empty. This clears the scene sprite, its bars and
		// anything the programmed screens added to the same layer.
		while(Main.main_instance.layer_scenes.numChildren > 0) {
			Main.main_instance.layer_scenes.removeChildAt(0);
		}
	}

	/// <summary>
	/// Creates the loading sprite
	/// </summary>
	/// <param name="_name">The name of the sprite</param>
	/// <param name="_add_text">Determines whether a text response is renderd.</param>
	public static GFXSprite createLoadingSprite(string _name, bool _add_text = true) {
		// Builds a container with the named cached sprite and, optionally, a translated "loading"
		// caption in white.
		GFXSprite _obj = GFXSprite.GetGFXSprite("Loading Sprite");
		float goal_size = 1f;
		GenericAnimationSprite _sprite = Assets.getGenericSprite(_name, "cached", true, goal_size);
		// On wide screens the image is pinned to x = 0.
		if(Main.useWideScreen()) {		
			_sprite.x = 0;
		}
		// goal_size is 1, so the sprite keeps scale 1 and is loaded at that size.
		_sprite.scaleX = _sprite.scaleY = 1f / goal_size;
		_obj.addChild(_sprite);

		if(_add_text) {
			float scene_scale = goal_size;
			float temp_width = 400f * scene_scale;
			float temp_height = 800f * scene_scale;
			float temp_txt_size = 60f * scene_scale;
			string font_name = Assets.REGULAR_FONT;
			string text_string = Assets.translate("loading");
			GFXTextField txt = Funcs.createQuickText(text_string,
				0, 0, (int)temp_height, (int)temp_width, 0xFFFFFF,
				(int)temp_txt_size, font_name, "left");
			// The caption is shifted left by half its width. The y offset divides by a negative
			// number, so half the text height is added rather than subtracted.
			txt.x -= txt.textWidth / 2f / 100f;
			txt.y -= txt.textHeight / 2f / -100f;
			GenericAnimationSprite text_obj = new GenericAnimationSprite("Loading Sprite Text");
			text_obj.addChild(txt);
			// The caption holder is placed at the horizontal middle of the image and at minus one
			// sixth of its height.
			text_obj.x = _sprite.width / 2f;
			text_obj.y = _sprite.height / -6f;
			_sprite.addChild(text_obj);
		}

		return _obj;
	}

	/// <summary>
	/// Created by showLoadingScreen. updateLoadingScreen relies on it, so it must not be called
	/// before a loading screen has been shown.
	/// </summary>
	private static GFXBitmap world_generation_bar;
	private static float bar_width = 160f;
	public static void updateLoadingScreen(float _pct) {
		// _pct is a fraction: at 1 the bar spans bar_width design pixels scaled by the stage. For
		// example, a scale of 1.5 and _pct 0.5 give 160 / 100 * 1.5 * 0.5 = 1.2.
		world_generation_bar.width = bar_width/100f * Main.getScaleX() * _pct;
	}

	/// <summary>
	/// Saves the game and marks NPC interaction before the credits start. In normal play the
	/// credits begin only after a fade to white completes.
	/// </summary>
	public static void showCredits(bool _record_assets_only=false) {
		Main.getMain().save(true);
		NPC.interacting = true;
		if(_record_assets_only) {
			creditsScene (true);
		}
		else {
			// fadeToColor's callback takes no arguments, so creditsSceneAllFalse wraps
			// creditsScene to run it with all optional parameters at their defaults.
			Main.fadeToColor (Convert.ToUInt32 (0xFFFFFF), 0.08f, creditsSceneAllFalse);
		}
	}

	/// <summary>
	/// Plays a looping animated tip screen after a death. Each natural ending rebuilds the scene
	/// and plays it again; a skip fades to black, clears the scene and calls _callback.
	/// </summary>
	public static void playTipAfterDeathScene(CallbackDelegate _callback, bool _record_assets_only=false, int _force_tip_number=-1) {
		if (!_record_assets_only) {
			Main.fadeToNull (0.2f);
		}

		// The tip cycles with the career count: career 0 gives tip 1, career 3 gives tip 4 and
		// career 4 gives tip 1 again. A forced value replaces this, and values above 4 are capped
		// at 4.
		int tip_number = Main.current_career % 4 + 1;
		if (_force_tip_number >= 0) {
			tip_number = _force_tip_number;
		}
		if (tip_number > 4) {
			tip_number = 4;
		}

		SceneContainer scene;
		// Each tip has its own scene asset, for example "loadingscreen_animtip2", at a 924x520
		// design size.
		scene = createScene("loadingscreen_animtip" + tip_number, 924f, 520f, 0);
		float temp_scale = 1f / Main.getScaleX();
		Dictionary<string, AnimationContainer> placeholders = new Dictionary<string, AnimationContainer>();
		List<AnimationParts> parts = new List<AnimationParts>();
		Dictionary<string, AnimationInfo> animations;

		// Each case sets up the placeholders and the chain of parts for one tip. Every part is
		// built with both flags false, so a skip finds no marked part to jump to and ends the
		// scene as skipped.
		switch (tip_number) {
			case 1:
				placeholders.Add("avatar_placeholder", new AnimationContainer("avatar", temp_scale, "modular"));
				parts.Add(new AnimationParts(false, false, "av_idle1", avatarAnimation("idle2", 0)));
				parts.Add(new AnimationParts(false, false, "av_pickup1", avatarAnimation("pickup", 1)));
				parts.Add(new AnimationParts(false, false, "av_pickupidle1", avatarAnimation("pickup_idle", 0)));
				parts.Add(new AnimationParts(false, false, "av_pickupwalk1", avatarAnimation("pickup_walk", 0)));
				parts.Add(new AnimationParts(false, false, "av_pickupidle2", avatarAnimation("pickup_idle", 0)));
				parts.Add(new AnimationParts(false, false, "av_throw1", avatarAnimation("throw", 0)));
				parts.Add(new AnimationParts(false, false, "av_idle2", avatarAnimation("idle2", 0)));
				parts.Add(new AnimationParts(false, false, "av_walk1", avatarAnimation("walk", 0)));
				parts.Add(new AnimationParts(false, false, "av_idle3", avatarAnimation("idle2", 0)));
				parts.Add(new AnimationParts(false, false, "av_pickup2", avatarAnimation("pickup", 1)));
				parts.Add(new AnimationParts(false, false, "av_pickupidle3", avatarAnimation("pickup_idle", 0)));
				parts.Add(new AnimationParts(false, false, "av_pickupwalk2", avatarAnimation("pickup_walk", 0)));
				parts.Add(new AnimationParts(false, false, "av_pickupidle4", avatarAnimation("pickup_idle", 0)));
				parts.Add(new AnimationParts(false, false, "av_throw2", avatarAnimation("throw", 1)));
				parts.Add(new AnimationParts(false, false, "av_idle4", avatarAnimation("idle2", 0)));
				break;
			case 2:
				placeholders.Add("avatar_placeholder", new AnimationContainer("avatar", temp_scale, "modular"));
				placeholders.Add("fire_placeholder", new AnimationContainer("house_deco_firepit_flame", temp_scale, "modular"));
				// The first part also starts the fire. Later parts only name the avatar, so the
				// fire keeps the animation it was given here.
				animations = avatarAnimation("idle1", 0);
				animations.Add("fire_placeholder", new AnimationInfo("idle1", 0));
				parts.Add(new AnimationParts(false, false, "01", animations));
				parts.Add(new AnimationParts(false, false, "02", avatarAnimation("pickup", 1)));
				parts.Add(new AnimationParts(false, false, "03", avatarAnimation("pickup_idle", 0)));
				parts.Add(new AnimationParts(false, false, "04", avatarAnimation("throw", 0)));
				parts.Add(new AnimationParts(false, false, "05", avatarAnimation("idle1", 0)));
				break;
			case 3:
				placeholders.Add("avatar_placeholder", new AnimationContainer("avatar", temp_scale, "modular"));
				placeholders.Add("fire_placeholder", new AnimationContainer("house_deco_firepit_flame", temp_scale, "modular"));
				placeholders.Add("bear_placeholder", new AnimationContainer("bear", temp_scale, "modular"));
				animations = avatarAnimation("pickup_idle", 0);
				animations.Add("fire_placeholder", new AnimationInfo("idle1", 0));
				animations.Add("bear_placeholder", new AnimationInfo("lift_idle", 0));
				parts.Add(new AnimationParts(false, false, "01", animations));
				// Tip 3 plays the scene animation "01" for three parts in a row, each with a
				// different avatar animation.
				parts.Add(new AnimationParts(false, false, "01", avatarAnimation("pickup", 1)));
				parts.Add(new AnimationParts(false, false, "01", avatarAnimation("pickup_idle", 0)));
				parts.Add(new AnimationParts(false, false, "02", avatarAnimation("pickup_walk", 0)));
				parts.Add(new AnimationParts(false, false, "05", avatarAnimation("pickup_idle", 0)));
				break;
			case 4:
				placeholders.Add("avatar_placeholder", new AnimationContainer("avatar", temp_scale, "modular"));
				parts.Add(new AnimationParts(false, false, "01", avatarAnimation("idle1", 0)));
				parts.Add(new AnimationParts(false, false, "02", avatarAnimation("pickup", 1)));
				parts.Add(new AnimationParts(false, false, "03", avatarAnimation("pickup_idle", 0)));
				parts.Add(new AnimationParts(false, false, "04", avatarAnimation("throw", 0)));
				parts.Add(new AnimationParts(false, false, "05", avatarAnimation("idle1", 0)));
				break;
		}

		float scene_scale = scene.final_scale;
		GenericAnimationSprite scene_obj = scene.scene_sprite;
		float temp_width = 230f * scene_scale;
		float temp_height = 400f * scene_scale;
		// Colour used for the tip text.
		uint temp_brown = Convert.ToUInt32(0x483125);
		float temp_txt_size = 20f * scene_scale;
		string font_name = Assets.REGULAR_FONT;

		// the tip itself
		string tip_string = Assets.translate("tip_text_animtip" + tip_number);
		GenericAnimationSprite tip_holder = new GenericAnimationSprite("Text Holder1");
		GFXTextField tip_txt = Funcs.createQuickText(tip_string,
			0, 0, temp_height, temp_width, temp_brown,
			temp_txt_size, font_name, "left");
		tip_holder.addChild(tip_txt);
		// The tip text is moved by a quarter of its height and left by half its field width.
		tip_txt.y += tip_txt.textHeight / 4f / 100f;
		tip_txt.x -= tip_txt.width / 2f / 100f;
		// The part name carries the tip number, for example "animtip3_text".
		scene_obj.replacePart("animtip" + tip_number + "_text", tip_holder);

		// hinting for displaying next
		string continue_string = string.Empty;
		// The touch-style hint is the default. With a controller, an "xbox" button set gets the
		// Xbox hint and any other set gets the PS4 hint.
		continue_string = Assets.translate("tip_space_to_continue_ios");
		if (Main.usingController) {
			continue_string = Main.controllerButtons.name == "xbox" ? Assets.translate("tip_space_to_continue_xbox") : Assets.translate("tip_space_to_continue_ps4");
		}
		GenericAnimationSprite continue_holder = new GenericAnimationSprite("Text Holder2");
		GFXTextField continue_txt = Funcs.createQuickText(continue_string,
			0, 0, temp_height, temp_width, 0x9F957E,
			15f * scene_scale, font_name, "left");
		continue_holder.addChild(continue_txt);
		continue_txt.y += continue_txt.textHeight / 3f / 100f;
		continue_txt.x -= continue_txt.textWidth / 2f / 100f;
		// Every tip scene asset must contain a "space_text" part for the hint.
		scene_obj.replacePart("space_text", continue_holder);

		Main.hideBorders();
		Dictionary<string, GenericAnimationSprite> characterSprites = Scenes.addCharactersToScene(scene, placeholders);
		// Recording mode builds everything, characters included, then clears the scene and never
		// calls _callback.
		if (_record_assets_only) {
			removeScene();
			return;
		}

		// Set once a skip has started the fade to black. A later natural completion then does not
		// restart the scene.
		bool waiting_for_cleanup = false;
		playScene(scene, parts, characterSprites, delegate (bool _skipped) {
			CallbackDelegate cleanUpScene = delegate {
				scene_skip_func = null;
				removeScene();
			};

			// The player has skipped: a click sound plays and the screen fades to black. Only
			// after the fade does the scene get cleared and _callback run.
			if(_skipped) {
				Sounds.play("Click");
				waiting_for_cleanup = true;
				Main.fadeToColor(0, 0.025f, delegate {
					Main.fadeToNull(0.025f);
					cleanUpScene();
					_callback();
				});
			}
			else if(!waiting_for_cleanup) {
				cleanUpScene();
				// A natural ending rebuilds the tip screen with the default arguments, so the same
				// career gets the same tip again and the loop continues until the player skips.
				playTipAfterDeathScene(_callback);
			}
		});
	}

	/// <summary>
	/// Returns a new dictionary on each call, so callers can add more entries, as tips 2 and 3 do,
	/// without changing any other part.
	/// </summary>
	private static Dictionary<string, AnimationInfo> avatarAnimation(string _animation, int _loops) {
		Dictionary<string, AnimationInfo> animations = new Dictionary<string, AnimationInfo>();
		animations.Add("avatar_placeholder", new AnimationInfo(_animation, _loops));
		return animations;
	}

	/// <summary>
	/// Runs the programmed death sequence as a chain of tweens. After a 0.5 s wait the hero walks
	/// to the centre while collapsing, and 1.1 s later the death reason fades in, followed by the
	/// progress text. With _show_gravestone set, the hero then fades out and the grave fades in
	/// before the career texts and the button appear. Otherwise the texts and button come straight
	/// after the progress text. A press on the button fades to black, empties the layer and calls
	/// _callback.
	/// </summary>
	public static void showElaborateDeathScene(string _dialog_str, string _button_str, DORLERIO_GameObject _hero, bool _show_gravestone, CallbackDelegate _callback) {
		Funcs.assert(_callback != null, string.Empty);
		Funcs.assert(_hero != null, string.Empty);
		NPC.interacting = true;
		scene_type = SCENE_TYPE_PROGRAMMED;
		// An empty skip handler, so skipScene does nothing during this sequence. Dismissal goes
		// through the button handler installed later.
		scene_skip_func = delegate {};

		// The hero's target position in sprite units: half the stage width, and a y of minus
		// (stage height minus 150 scaled pixels) / 100. A 720-pixel stage at scale 1 gives y =
		// -5.7.
		float _hero_center_x = Main.getStageWidth() / 2f / 100f;
		float _hero_center_y = (Main.getStageHeight() - 150f * Main.getScaleY()) / -100f;
		float _txt_width = 300f * Main.getScaleX();
		float _txt_height = 25f * Main.getScaleY();
		string _txt_font = Assets.REGULAR_FONT;
		int _txt_color = 0xFFFFFF;
		float _font_size = 17f * Main.getScaleY();
		string _font_centering = "center";
		// Starting y of the text column. The career event loop moves it down line by line, and the
		// progress text is placed relative to it.
		float _txt_y = 100f * Main.getScaleY() / -100f;

		// reset the layer
		GFXSprite _layer = Main.main_instance.layer_scenes;
		while(_layer.numChildren > 0) {
			_layer.removeChildAt(0);
		}

		// Darkened background
		GFXSprite _spr = GFXSprite.GetGFXSprite("Death Container");
		SpriteRenderer container_renderer = _spr.GetRenderer(true);
		container_renderer.sortingLayerName = "layer_scenes";
		_layer.addChild(_spr);
		GFXBitmap background = GFXBitmap.GetGFXBitmap(0);
		background.width = Main.getStageWidth() / 100f;
		background.height = Main.getStageHeight() / 100f;
		_spr.addChild(background);
		// The background starts at y = -height, so it covers from y = 0 to one full stage height
		// below. It is drawn at 0.8 opacity.
		background.y = -background.height;
		background.alpha = 0.8f;
		_layer.visible = true;
		// The whole container starts transparent and is tweened to full opacity over 2.25 s on the
		// line below.
		_spr.alpha = 0f;

		// Move the hero onto the scene layer
		float hero_x = _hero.gameObject.transform.position.x;
		float hero_y = _hero.gameObject.transform.position.y;
		_hero.visible = false;
		_layer.addChild(_hero.the_ani_sprite);
		_hero.the_ani_sprite.x = hero_x;
		_hero.the_ani_sprite.y = hero_y;
		_hero.the_ani_sprite.scaleX = _hero.scaleX;
		// The walk target is offset by a quarter of the sprite width against the hero's facing,
		// then divided by 10. A width of 2 facing right gives -0.5 / 10 = -0.05.
		float _x_adjustment = _hero.scaleX > 0f ? -_hero.the_ani_sprite.width / 4f : _hero.the_ani_sprite.width / 4f;
		_x_adjustment /= 10f;

		Main.game.the_ui.skipTween(_spr, 2.25f, () => _spr.alpha, x => _spr.alpha = x, 1f, true);

		// Started in fadeInGrave and faded in dismiss. When no gravestone is shown, it is still
		// null when dismiss runs.
		SoundObject _music = null;

		CallbackDelegate fadeInTextsAndButton = null;
		fadeInTextsAndButton = delegate {
			GFXSprite grave_texts = GFXSprite.GetGFXSprite("Grave");
			_spr.addChild(grave_texts);

			// Career events
			List<string> career_events = Main.npcs.getCareerEvents();
			float text_delay = 1f;
			// At most three career events are shown. _txt_y moves by 0.93 of a line height before
			// each one is placed.
			for(int count = 0; count < Mathf.Min(3, career_events.Count); count++) {
				string event_string = career_events[count];
				_txt_y += _txt_height * 0.93f;
				GFXSprite event_holder = GFXSprite.GetGFXSprite("career text");
				GFXTextField _tf = Funcs.createQuickText(event_string,
					0, 0, _txt_width, _txt_height, Convert.ToUInt32(_txt_color),
					_font_size, _txt_font, _font_centering);
				event_holder.addChild(_tf);
				_tf.x = Main.getStageWidth() / 2 - _tf.width / 2f;
				_tf.y = _txt_y;
				_tf.alpha = 0f;
				grave_texts.addChild(event_holder);
				// Each event text starts transparent and fades in over 1 s.
				Main.game.the_ui.skipTween(_tf, 1f, () => _tf.alpha, x => _tf.alpha = x, 1f, true);
			}

			// Continue button
			bool _displayingScreen = true;
			// The text given in _button_str becomes the label of the continue button.
			GFXTextField button_txt = Funcs.createQuickText(_button_str,
				0, 1.5f * Main.getScaleY() / 100f, 350f * Main.getScaleX(), _txt_height, Convert.ToUInt32(_txt_color),
				_font_size, _txt_font, "left");
			GFXSprite _button = createDeathButton(button_txt, 1f);
			_button.y = _hero_center_y + 30f * Main.getScaleY() / 100f;
			_button.y = Mathf.Floor(_button.y);
			grave_texts.addChild(_button);
			_button.alpha = 0f;
			float button_delay = 0.5f;
			// With no events the button waits 0.5 s. Otherwise it waits one second per event plus
			// one, counting every event, not just the three shown. Four events give 5 s.
			if(career_events.Count > 0) {
				button_delay = text_delay * (career_events.Count + 1);
			}
			// Raised after each batch of new sprites, as everywhere else in this sequence.
			FixOrder.needs_to_update = true;

			// The click sound plays on every press, but _displayingScreen lets the rest run only
			// once. The button handler is removed, the leaderboard is updated outside the
			// tutorial, and after a fade to black the layer is emptied and _callback runs.
			CallbackDelegate dismiss = delegate {
				Sounds.play("Click");
				Funcs.fadeOutSound(_music, 0.5f);
				_music = null;
				if(_displayingScreen) {
					Main.game.game_controls.button_handler = null;
					_displayingScreen = false;
					if(Main.game.game_mode != "tutorial") {
						Main.scribing.updateCareerEndLeaderboard();
					}
					Main.fadeToColor(0, 0.025f, delegate {
						NPC.interacting = false;
						while(_layer.numChildren > 0) {
							_layer.removeChildAt(0);
						}
						_callback();
					});
				}
			};

			// The button handler is installed only when the button has finished fading in, so
			// earlier presses do nothing.
			CallbackDelegate enableDismiss = delegate {
				Main.game.game_controls.button_handler = new Game_Controls.Handler(dismiss.Invoke);
			};

			// The fade-in waits button_delay seconds before it starts.
			Main.game.the_ui.skipTween(_button, 1.5f, () => _button.alpha, x => _button.alpha = x, 1f, true)
				.OnComplete(enableDismiss.Invoke)
				.SetDelay(button_delay);
		};

		CallbackDelegate fadeInGrave = delegate {
			// The hero sprite is hidden, the ambient theme starts, and the grave appears at the
			// hero's centre position. Its 1.5 s fade-in leads on to the texts and button.
			_hero.the_ani_sprite.visible = false;
			_music = Sounds.play("Ambient_theme", false);
			GenericAnimationSprite _grave = Assets.getGenericGfx("grave_title_staff");
			_grave.x = _hero_center_x;
			_grave.y = _hero_center_y;
			_spr.addChild(_grave);
			_grave.alpha = 0f;
			FixOrder.needs_to_update = true;
			Main.game.the_ui.skipTween(_grave, 1.5f, () => _grave.alpha, x => _grave.alpha = x, 1f, true)
				.OnComplete(fadeInTextsAndButton.Invoke);
		};

		// The hero fades out over 1.5 s before the grave replaces it.
		CallbackDelegate fadeOutHero = delegate {
			Main.game.the_ui.skipTween(_hero.the_ani_sprite, 1.5f, () => _hero.the_ani_sprite.alpha, x => _hero.the_ani_sprite.alpha = x, 0f, true)
				.OnComplete(fadeInGrave.Invoke);
		};

		// The progress text is placed four line heights below the current text y. Once it is
		// visible, a 2.5 s wait picks the next step.
		CallbackDelegate showProgress = delegate {
			GFXSprite _spr_reason2 = GFXSprite.GetGFXSprite("Death Reason 2");
			_spr.addChild(_spr_reason2);
			_spr_reason2.alpha = 0f;
			string progress_string = Main.scribing.getProgressText(true);
			GFXTextField progress_txt = Funcs.createQuickText(progress_string,
				0, 0, 400f * Main.getScaleX(), 160f * Main.getScaleY(), Convert.ToUInt32(_txt_color),
				_font_size, _txt_font, _font_centering);
			progress_txt.x = Main.getStageWidth() / 2f / 100f - progress_txt.width / 2f / 100f;
			progress_txt.y = _txt_y + _txt_height * 4f / -100f;
			progress_txt.alpha = 0f;
			_spr_reason2.addChild(progress_txt);
			FixOrder.needs_to_update = true;
			Main.game.the_ui.skipTween(_spr_reason2, 1f, () => _spr_reason2.alpha, x => _spr_reason2.alpha = x, 1f, true);
			if(_show_gravestone) {
				// Tweens with a null getter and setter are used here only for their timing through
				// OnComplete.
				Main.game.the_ui.skipTween(_spr_reason2, 2.5f, null, null, 0f, true).OnComplete(fadeOutHero.Invoke);
			}
			else {
				Main.game.the_ui.skipTween(_spr_reason2, 2.5f, null, null, 0f, true).OnComplete(fadeInTextsAndButton.Invoke);
			}
		};

		CallbackDelegate fadeInDeathReason = delegate {
			FixOrder.needs_to_update = true;
			// The hero is switched to its "down" animation as the death reason appears.
			_hero.the_ani_sprite.playAnimation("down", 0, 0, 0, null);
			GFXSprite _spr_reason = GFXSprite.GetGFXSprite("Death Reason");
			_spr.addChild(_spr_reason);
			_spr_reason.alpha = 0f;
			GFXTextField reason_txt = Funcs.createQuickText(_dialog_str,
				0, 0, 500f * Main.getScaleX(), _txt_height, Convert.ToUInt32(_txt_color),
				_font_size, _txt_font, _font_centering);
			reason_txt.x = Main.getStageWidth() / 2f / 100f - reason_txt.width / 100f / 2f;
			reason_txt.y = _txt_y;
			_spr_reason.addChild(reason_txt);
			Main.game.the_ui.skipTween(_spr_reason, 1f, () => _spr_reason.alpha, x => _spr_reason.alpha = x, 1f, true)
				.OnComplete(showProgress.Invoke);
		};

		// Walk the hero to the center, then collapse
		FixOrder.needs_to_update = true;
		// A 0.5 s pause before the walk begins.
		Main.game.the_ui.skipTween(_hero.the_ani_sprite, 0.5f, null, null, 0f, true).OnComplete(delegate {
			FixOrder.needs_to_update = true;
			Sequence walk_to_center = DOTween.Sequence();
			// Both tweens start at time 0 of the sequence, one appended to the empty sequence and
			// one inserted at 0, so x and y move together over 2 s. The id ties the sequence to
			// the hero's sprite in DOTween.
			walk_to_center.Append(Main.game.the_ui.skipTween(_hero.the_ani_sprite, 2f, () => _hero.the_ani_sprite.x, x => _hero.the_ani_sprite.x = x, _hero_center_x + _x_adjustment, true));
			walk_to_center.Insert(0f, Main.game.the_ui.skipTween(_hero.the_ani_sprite, 2f, () => _hero.the_ani_sprite.y, x => _hero.the_ani_sprite.y = x, _hero_center_y, true));
			walk_to_center.SetId(_hero.the_ani_sprite);
			walk_to_center.Play();
			// The collapse starts at the same moment as the walk, and the death reason follows 1.1
			// s later, before the 2 s walk has ended.
			_hero.the_ani_sprite.playAnimation("collapse", 1, 0, 0, null);
			Main.game.the_ui.skipTween(_hero.the_ani_sprite, 1.1f, null, null, 0f, true).OnComplete(fadeInDeathReason.Invoke);
		});
	}

	private static void creditsSceneAllFalse() {
		creditsScene();
	}

	/// <summary>
	/// Builds the credits scene: three musicians on a white-bordered 1280x720 scene and 17 credits
	/// entries in a random order. The music starts and a single scene part plays. When the part
	/// ends or is skipped, the music and screen fade out together. The temporary textures are then
	/// cleared, and either _callback runs or the game loads.
	/// </summary>
	private static void creditsScene(bool _record_assets_only=false, CallbackDelegate _callback=null, int _dont_skip_until=0) {
		// Clears the interaction flag set by showCredits as soon as the credits begin.
		NPC.interacting = false;
		if (!_record_assets_only) {
			Main.fadeToNull (0.08f);
		}
		// Temporary cached textures are cleared before the scene is built and again at cleanup.
		Assets.clearTemporaryCachedTextures(true);
		SceneContainer scene;
		string global_scene_name = "credits_scene";
		uint bg_color = Convert.ToUInt32 (0xFFFFFF);
		scene = createScene(global_scene_name, 1280f, 720f, bg_color);
		float temp_scale = 1f / Main.getScaleX();
		Dictionary<string, AnimationContainer> placeholders = new Dictionary<string, AnimationContainer>();
		placeholders.Add("npc_fiddle_placeholder", new AnimationContainer("musician_fiddle", temp_scale, "modular"));
		placeholders.Add("npc_lute_placeholder", new AnimationContainer("musician_lute", temp_scale, "modular"));
		placeholders.Add("npc_wind_placeholder", new AnimationContainer("musician_wind", temp_scale, "modular"));
		float scene_scale = scene.final_scale;

		List<AnimationParts> parts = new List<AnimationParts>();
		Dictionary<string, AnimationInfo> animations01 = new Dictionary<string, AnimationInfo>();
		animations01.Add("npc_fiddle_placeholder", new AnimationInfo("idle1", 0));
		animations01.Add("npc_lute_placeholder", new AnimationInfo("idle1", 0));
		animations01.Add("npc_wind_placeholder", new AnimationInfo("idle1", 0));
		parts.Add(new AnimationParts(false, false, "scene01", animations01));

		Main.hideBorders();

		GenericAnimationSprite scene_obj = scene.scene_sprite;

		Dictionary<string, GenericAnimationSprite> characterSprites = Scenes.addCharactersToScene(scene, placeholders);

		List<int> unsorted = new List<int>();
		List<int> sorted = new List<int>();
		// Shuffles the indices 0 to 16 by moving a random remaining index into sorted until none
		// are left. The count must match creditsTitles.
		for(int count = 0; count < 17; count++) {
			unsorted.Add(count);
		}
		while(unsorted.Count > 0) {
			int chosen = Funcs.randomNumber(0, unsorted.Count - 1);
			sorted.Add(unsorted[chosen]);
			unsorted.RemoveAt(chosen);
		}

		// Slots are filled in fixed order while their content follows the shuffle. If sorted[0] is
		// 4, slot "credits_entry_placeholder_01" gets the assets ending in "05" and the role
		// creditsTitles[4], "engineering".
		for(int count = 0; count < sorted.Count; count++) {
			string placeholder_id = "credits_entry_placeholder_" + Funcs.zeroPad(count + 1, 2);
			string number_string = Funcs.zeroPad(sorted[count] + 1, 2);
			GenericAnimationSprite credits_entry_obj = Assets.getGenericSprite("credits_entry");
			GenericAnimationSprite credits_entry_name_obj = Assets.getGenericSprite("credits_entry_name_" + number_string);
			GFXTextField txt = Funcs.createQuickText(Assets.translate(creditsTitles[sorted[count]]), 1.32f, 0.13f, 400, 35f, Convert.ToUInt32(0x617380), 23, Assets.REGULAR_BOLD_FONT, "left");
			GenericAnimationSprite temp_sprite = new GenericAnimationSprite("Text Holder");
			temp_sprite.addChild(txt);
			// The role text goes into the name sprite. The name sprite, the portrait and four
			// photos then go into the entry, and the entry goes into the scene.
			credits_entry_name_obj.replacePart("credits_entry_name_" + number_string + "_text", temp_sprite);
			credits_entry_obj.replacePart("credits_entry_name_placeholder", credits_entry_name_obj);
			credits_entry_obj.replacePart("credits_entry_portrait_placeholder", Assets.getGenericSprite("credits_entry_portrait_" + number_string));
			credits_entry_obj.replacePart("credits_entry_photo1_placeholder", Assets.getGenericSprite("credits_entry_photo1_" + number_string));
			credits_entry_obj.replacePart("credits_entry_photo2_placeholder", Assets.getGenericSprite("credits_entry_photo2_" + number_string));
			credits_entry_obj.replacePart("credits_entry_photo3_placeholder", Assets.getGenericSprite("credits_entry_photo3_" + number_string));
			credits_entry_obj.replacePart("credits_entry_photo4_placeholder", Assets.getGenericSprite("credits_entry_photo4_" + number_string));
			scene_obj.replacePart(placeholder_id, credits_entry_obj);
			// Each entry is scaled to the scene scale after it is placed.
			credits_entry_obj.scaleX = credits_entry_obj.scaleY = scene_scale;
		}
		if(_record_assets_only) {
			removeScene();
			return;
		}
		SoundObject _music = Sounds.play("Credits_Music", false);

		// The ending handler can be reached twice, for example by a skip and then the part
		// finishing; this flag makes the second call return at once.
		bool waiting_for_cleanup = false;
		playScene(scene, parts, characterSprites, delegate (bool _skipped) {
		if(waiting_for_cleanup) {
			return;
		}
		waiting_for_cleanup = true;

		// The music fade and the fade to white run in parallel. Whichever finishes second sets the
		// other flag's check true and runs cleanUpScene, so it runs after both.
		bool sound_fade_complete = false;
		bool image_fade_complete = false;

		CallbackDelegate cleanUpScene = delegate {
			Assets.clearTemporaryCachedTextures(true);
			scene_skip_func = null;
			removeScene();
			// Without a caller callback, the credits end by loading the game and fading in.
			if(_callback != null) {
				_callback();
			}
			else {
				Main.loadGame();
				Main.fadeToNull (0.08f, delegate {});
			}
		};

		CallbackDelegate doSoundFadeComplete = delegate {
			sound_fade_complete = true;
			if(image_fade_complete) {
				cleanUpScene();
				
			}
		};
		TweenCallback doImageFadeComplete = delegate {
			image_fade_complete = true;
			if(sound_fade_complete) {
				cleanUpScene();
			}
		};

		Funcs.fadeOutSound(_music, 1f, doSoundFadeComplete);
		Main.fadeToColor(Convert.ToUInt32(0xFFFFFF), 0.04f, doImageFadeComplete);
		}, true, _dont_skip_until);
	}

	/// <summary>
	/// Plays the shrine travel scene in a loop until the player skips. A skip fades the music,
	/// clears the scene and boosts the room on the next frame. Each natural ending rebuilds the
	/// scene with _play_sound false, so the theme is not restarted.
	/// </summary>
	public static void playShrineTravelScene(bool _record_assets_only=false, bool _play_sound=true) {
		if (!_record_assets_only) {
			Main.fadeToNull (0.075f);
		}

		CallbackDelegate complete = delegate {
			Main.boostRoomOnNextFrame(true);
		};

		// With modular scenes off, the travel completes at once and nothing is built.
		if(!ModulesConfig.getState("modular_scenes") && !_record_assets_only) {
			complete();
			return;
		}
		if (_play_sound) {
			shrine_scene_sound = Sounds.play("Shrine_Travel_Theme", false);
		}

		SceneContainer scene;

		// Built at a 906x510 design size. The x position is then forced to 0, replacing the
		// centring done by createScene.
		scene = createScene("shrine_travel", 906f, 510f);
		scene.scene_sprite.x = 0f;

		// Always clears the skip handler and the layer. complete runs only when the flag is true,
		// that is, on a skip.
		BoolCallbackDelegate cleanUpScene = delegate (bool _is_complete) {
			scene_skip_func = null;
			removeScene();
			if(_is_complete) {
				complete();
			}
		};

		float temp_scale = 1f / Main.getScaleX();
		Dictionary<string, AnimationContainer> placeholders = new Dictionary<string, AnimationContainer>();
		placeholders.Add("shrine", new AnimationContainer("shrine", temp_scale, "modular"));

		List<AnimationParts> parts = new List<AnimationParts>();
		Dictionary<string, AnimationInfo> animations01 = new Dictionary<string, AnimationInfo>();
		animations01.Add("shrine", new AnimationInfo("travel", 0));
		parts.Add(new AnimationParts(false, true, "anim1", animations01));

		// Unlike the title and tip scenes, this scene shows the borders.
		Main.showBorders();
		Dictionary<string, GenericAnimationSprite> characterSprites = Scenes.addCharactersToScene(scene, placeholders);

		float scene_scale = scene.final_scale;
		GenericAnimationSprite scene_obj = scene.scene_sprite;
		float temp_width = 230f * scene_scale;
		float temp_height = 400f * scene_scale;
		string font_name = Assets.REGULAR_FONT;

		string text_string = string.Empty;
		text_string = Assets.translate("tip_space_to_continue_ios");
		GenericAnimationSprite spr = new GenericAnimationSprite("Text Holder");
		GFXTextField txt = Funcs.createQuickText(text_string,
			0, 0, temp_height, temp_width, 0x9F957E,
			15f * scene_scale, font_name, "left");
		spr.addChild(txt);
		txt.y -= txt.textHeight / 3f / 100f;
		txt.x -= txt.textWidth / 2f / 100f;
		scene_obj.replacePart("space_text", spr);
		// Recording mode stops here, after the characters and hint are built, so playScene is
		// never called.
		if (_record_assets_only) {
			removeScene();
			return;
		}


		bool waiting_for_cleanup = false;
		playScene(scene, parts, characterSprites, delegate (bool _skipped) {
			if(_skipped) {
				Sounds.play("Click");
				Funcs.fadeOutSound(shrine_scene_sound, 0.5f);
				// cleanUpScene(true) boosts the room; the flag set afterwards keeps a later
				// natural ending from restarting the scene.
				cleanUpScene (true);
				waiting_for_cleanup = true;
			}
			else if(!waiting_for_cleanup) {
				cleanUpScene (false);
				// The replay skips the initial fade guard again through its default recording flag
				// and keeps the already running theme.
				playShrineTravelScene (false, false);
			}
		});

	}

	/// <summary>
	/// Plays the death scene, and when it ends, fades to white and runs the credits, starting a new
	/// career after them. With modular scenes off, it goes straight to the credits.
	/// </summary>
	public static void playDeathScene(bool _record_assets_only=false) {
		SoundObject _music = _record_assets_only ? null : Sounds.play("Ambient_theme", false);

		// Fades the music over 0.5 s, then fades to white. After that fade the scene is removed
		// and the credits run with a 5 ms skip delay and a callback that starts a new career.
		CallbackDelegate deathSceneDone = delegate {
			Funcs.fadeOutSound(_music, 0.5f);
			_music = null;
			Main.fadeToColor(Convert.ToUInt32(0xFFFFFF), 0.1f, () => {
				removeScene();
				Main.fadeToNull (0.1f);
				creditsScene(false, () => {
					Main.startNewCareer(true);
				}, 5);
			});
		};

		if(!ModulesConfig.getState("modular_scenes") && !_record_assets_only) {
			deathSceneDone();
			return;
		}

		SceneContainer scene;

		scene = createScene("death_scene", 1280f, 720f);
		// Characters here are drawn at 0.8 of the usual inverse stage scale.
		float temp_scale = 0.8f / Main.getScaleX();
		// The best friend always takes slot npc6 and is removed from the alive list so it is not
		// placed twice. With no best friend, npc6 falls back to the default sprite.
		string ally_id = NPC.getBestFriend();
		List<string> alive_friends = NPC.getAliveFriends();
		alive_friends.Remove(ally_id);
		Dictionary<string, AnimationContainer> placeholders = new Dictionary<string, AnimationContainer>();
		// Arguments after the type are the alpha and the shadow part that addCharactersToScene
		// removes when the sprite is transparent.
		placeholders.Add("avatar_placeholder", new AnimationContainer("avatar", temp_scale, "modular", 1f, "npcshadow1_IS_PLACEHOLDER_OF_avatar_shadow"));
		// Slots npc1 to npc5 start as the default sprite at alpha 0, so their shadows are removed
		// unless a friend fills them.
		placeholders.Add("npc1", new AnimationContainer("npc_boy_yodel", temp_scale, "modular", 0f, "npcshadow1_IS_PLACEHOLDER_OF_avatar_shadow"));
		placeholders.Add("npc2", new AnimationContainer("npc_boy_yodel", temp_scale, "modular", 0f, "npcshadow2_IS_PLACEHOLDER_OF_avatar_shadow"));
		placeholders.Add("npc3", new AnimationContainer("npc_boy_yodel", temp_scale, "modular", 0f, "npcshadow3_IS_PLACEHOLDER_OF_avatar_shadow"));
		placeholders.Add("npc4", new AnimationContainer("npc_boy_yodel", temp_scale, "modular", 0f, "npcshadow4_IS_PLACEHOLDER_OF_avatar_shadow"));
		placeholders.Add("npc5", new AnimationContainer("npc_boy_yodel", temp_scale, "modular", 0f, "npcshadow5_IS_PLACEHOLDER_OF_avatar_shadow"));
		placeholders.Add("npc6", new AnimationContainer(ally_id != string.Empty ? NPC.nameToID(ally_id) : "npc_boy_yodel", temp_scale, "modular", 1f, "npcshadow6_IS_PLACEHOLDER_OF_avatar_shadow"));

		// The first five alive friends fill npc1 to npc5 in order and become visible; any further
		// friends are not shown. With two friends, npc1 and npc2 show and npc3 to npc5 stay
		// transparent.
		if(alive_friends.Count > 0) {
			placeholders["npc1"].name = NPC.nameToID(alive_friends[0]);
			placeholders["npc1"].alpha = 1;
		}
		if(alive_friends.Count > 1) {
			placeholders["npc2"].name = NPC.nameToID(alive_friends[1]);
			placeholders["npc2"].alpha = 1;
		}
		if(alive_friends.Count > 2) {
			placeholders["npc3"].name = NPC.nameToID(alive_friends[2]);
			placeholders["npc3"].alpha = 1;
		}
		if(alive_friends.Count > 3) {
			placeholders["npc4"].name = NPC.nameToID(alive_friends[3]);
			placeholders["npc4"].alpha = 1;
		}
		if(alive_friends.Count > 4) {
			placeholders["npc5"].name = NPC.nameToID(alive_friends[4]);
			placeholders["npc5"].alpha = 1;
		}

		float scene_scale = scene.final_scale;
		GenericAnimationSprite scene_obj = scene.scene_sprite;
		float temp_width = 35f * scene_scale;
		float temp_height = 800f * scene_scale;
		int temp_dark_blue2 = 0x43465E;

		// The font size is truncated to an integer: a scale of 0.8 gives 20.8, which becomes 20.
		int temp_txt_size = (int)(26f * scene_scale);
		string font_name = Assets.REGULAR_FONT;

		List<string> career_events = Main.npcs.getCareerEvents();
		// The fixed opening line is always first, so text_1 always exists and at most three career
		// events fill text_2 to text_4.
		career_events.Insert(0, Assets.translate("death_scene_line_1"));

		Dictionary<string, string> textObjects = new Dictionary<string, string>();

		if(career_events.Count > 0) {
			textObjects["text_1"] = career_events[0];
		}
		if(career_events.Count > 1) {
			textObjects["text_2"] = career_events[1];
		}
		if(career_events.Count > 2) {
			textObjects["text_3"] = career_events[2];
		}
		if(career_events.Count > 3) {
			textObjects["text_4"] = career_events[3];
		}

		// The closing line is always present, whatever the number of events.
		textObjects["text_end"] = Assets.translate("death_scene_last_line");

		foreach(string key in textObjects.Keys) {
			GenericAnimationSprite spr = new GenericAnimationSprite("Textfield " + key);
			GFXTextField txt = Funcs.createQuickText(textObjects[key],
				0, 0, temp_height, temp_width, Convert.ToUInt32(temp_dark_blue2),
				temp_txt_size, font_name, "left");
			spr.addChild(txt);
			// Each line is centred horizontally on its placeholder part.
			txt.x -= txt.textWidth / 100f / 2f;
			scene_obj.replacePart(key, spr);
		}

		// hinting for displaying next is tap the icon
		string text_string = string.Empty;
		text_string = Assets.translate("tip_space_to_continue_ios");

		GenericAnimationSprite text_obj = new GenericAnimationSprite("Text 2");
		GFXTextField txt2 = Funcs.createQuickText(text_string,
			0, 0, temp_height, temp_width, Convert.ToUInt32(temp_dark_blue2),
			temp_txt_size, font_name, "left");
		text_obj.addChild(txt2);
		txt2.y -= txt2.textHeight / 100f / 3f;
		// Dividing by a negative number shifts the hint right by half its width.
		txt2.x -= txt2.textWidth / 2f / -100f;
		scene_obj.replacePart("space_text", text_obj);

		// Seven avatar parts play the walk, the weakening, the collapse and the death. Seven NPC
		// parts follow: npcstate_2 moves npc1 to npc5, and npc6 then plays its own sequence alone.
		List<AnimationParts> parts = new List<AnimationParts>();

		Dictionary<string, AnimationInfo> animations01 = new Dictionary<string, AnimationInfo>();
		animations01.Add("avatar_placeholder", new AnimationInfo("walk_slow", 0));
		parts.Add(new AnimationParts(false, false, "avatar_walk_slow", animations01));

		Dictionary<string, AnimationInfo> animations02 = new Dictionary<string, AnimationInfo>();
		animations02.Add("avatar_placeholder", new AnimationInfo("walk_slow_to_weak_walk_slow", 1));
		parts.Add(new AnimationParts(false, false, "avatar_walk_slow_to_weak_walk_slow", animations02));

		Dictionary<string, AnimationInfo> animations03 = new Dictionary<string, AnimationInfo>();
		animations03.Add("avatar_placeholder", new AnimationInfo("weak_walk_slow", 0));
		parts.Add(new AnimationParts(false, false, "avatar_weak_walk_slow", animations03));

		Dictionary<string, AnimationInfo> animations04 = new Dictionary<string, AnimationInfo>();
		animations04.Add("avatar_placeholder", new AnimationInfo("weak_walk_slower", 0));
		parts.Add(new AnimationParts(false, false, "avatar_weak_walk_slower", animations04));

		Dictionary<string, AnimationInfo> animations05 = new Dictionary<string, AnimationInfo>();
		animations05.Add("avatar_placeholder", new AnimationInfo("weak_idle", 0));
		parts.Add(new AnimationParts(false, false, "avatar_weak_idle", animations05));

		Dictionary<string, AnimationInfo> animations06 = new Dictionary<string, AnimationInfo>();
		animations06.Add("avatar_placeholder", new AnimationInfo("collapse", 1));
		parts.Add(new AnimationParts(false, false, "avatar_collapse", animations06));

		Dictionary<string, AnimationInfo> animations07 = new Dictionary<string, AnimationInfo>();
		animations07.Add("avatar_placeholder", new AnimationInfo("death", 1));
		parts.Add(new AnimationParts(false, false, "avatar_death", animations07));

		// npc flash part
		Dictionary<string, AnimationInfo> animations08 = new Dictionary<string, AnimationInfo>();
		animations08.Add("npc1", new AnimationInfo("sad1", 0));
		animations08.Add("npc2", new AnimationInfo("sad1", 0));
		animations08.Add("npc3", new AnimationInfo("sad1", 0));
		animations08.Add("npc4", new AnimationInfo("sad1", 0));
		animations08.Add("npc5", new AnimationInfo("sad1", 0));
		animations08.Add("npc6", new AnimationInfo("sad1", 0));
		parts.Add(new AnimationParts(false, false, "npcstate_1", animations08));

		Dictionary<string, AnimationInfo> animations09 = new Dictionary<string, AnimationInfo>();
		animations09.Add("npc1", new AnimationInfo("walk_sad", 0));
		animations09.Add("npc2", new AnimationInfo("walk_sad", 0));
		animations09.Add("npc3", new AnimationInfo("walk_sad", 0));
		animations09.Add("npc4", new AnimationInfo("walk_sad", 0));
		animations09.Add("npc5", new AnimationInfo("walk_sad", 0));
		parts.Add(new AnimationParts(false, false, "npcstate_2", animations09));

		Dictionary<string, AnimationInfo> animations10 = new Dictionary<string, AnimationInfo>();
		animations10.Add("npc6", new AnimationInfo("walk_sad", 0));
		parts.Add(new AnimationParts(false, false, "npcstate_3", animations10));

		Dictionary<string, AnimationInfo> animations11 = new Dictionary<string, AnimationInfo>();
		animations11.Add("npc6", new AnimationInfo("sad1", 0));
		parts.Add(new AnimationParts(false, false, "npcstate_4", animations11));

		Dictionary<string, AnimationInfo> animations12 = new Dictionary<string, AnimationInfo>();
		animations12.Add("npc6", new AnimationInfo("sad2", 0));
		parts.Add(new AnimationParts(false, false, "npcstate_5", animations12));

		Dictionary<string, AnimationInfo> animations13 = new Dictionary<string, AnimationInfo>();
		animations13.Add("npc6", new AnimationInfo("sad1", 0));
		parts.Add(new AnimationParts(false, false, "npcstate_6", animations13));

		Dictionary<string, AnimationInfo> animations14 = new Dictionary<string, AnimationInfo>();
		animations14.Add("npc6", new AnimationInfo("walk_sad", 0));
		parts.Add(new AnimationParts(false, false, "npcstate_7", animations14));

		Main.showBorders();
		Dictionary<string, GenericAnimationSprite> characterSprites = Scenes.addCharactersToScene(scene, placeholders);
		// Recording mode clears the scene before it plays, so deathSceneDone is never called.
		if (_record_assets_only) {
			removeScene();
			return;
		}
		// Every part has both flags false and skipping parts is off, so in_pause_at_end is never
		// set and every skip press returns early. The scene always plays to its end before
		// deathSceneDone runs.
		playScene(scene, parts, characterSprites, delegate (bool _skip) {
			deathSceneDone();
		}, false);
	}

	/// <summary>
	/// Shows the year-passing screen on the scenes layer, driven by a per-frame state machine.
	/// While it runs, game input is ignored and waiting_important_animation is raised.
	/// yearPassingDone undoes both, removes the frame handler and the sprites, and may ask the
	/// player for a rating.
	/// </summary>
	public static void showYearPassing(bool _record_assets_only=false) {
		if(!_record_assets_only) {
			// Disposable textures are cached only when playing, and yearPassingDone clears them.
			Assets.cacheDisposableTextures(true);
		}
		Resources.UnloadUnusedAssets();
		GFXSprite _the_layer = Main.main_instance.layer_scenes;

		SoundObject _wind_sound = _record_assets_only ? null : Sounds.play("Wind_Animation", true);

		// Declared before yearPassingDone so that the completion callback can unregister the frame
		// handler assigned later.
		CallbacksList.CallbackDelegate onEnterFrame = null;

		// Completion callback
		CallbacksList.CallbackDelegate yearPassingDone = () => {
			Funcs.fadeOutSound(_wind_sound, 0.5f);
			scene_type = SCENE_TYPE_NONE;
			Main.removeEnterFrameEvent (_the_layer, onEnterFrame);
			// Removes the assets
			while (_the_layer.numChildren > 0) {
				_the_layer.removeChildAt (0);
			}
			_the_layer.alpha = 1f;
			// Balances the increment made when the screen starts, or the one made just before the
			// immediate call on the disabled path.
			Main.game.waiting_important_animation--;
			Main.game.game_controls.acceptInput ();
			Assets.clearDisposableTextures ();
			// After year 2 or year 6, the rating prompt appears unless the player has already
			// rated or was already asked at that point.
			if (Main.current_year == 2 && !Main.did_rate && !Main.asked_rate_year_3) {
				Main.main_instance.askAboutFun();
			}
			if (Main.current_year == 6 && !Main.did_rate && !Main.asked_rate_year_7) {
				Main.main_instance.askAboutFun();
			}
		};

		if(!ModulesConfig.getState("modular_scenes")) {
			// The counter is raised first so that the decrement inside yearPassingDone leaves it
			// where it was.
			Main.game.waiting_important_animation++;
			yearPassingDone();
			return;
		}

		// reset the layer
		while(_the_layer.numChildren > 0) {
			_the_layer.removeChildAt(0);
		}

		// Main bitmap that covers the whole screen.
		GFXBitmap _bit = GFXBitmap.GetGFXBitmap(0xFFFFFF);
		_bit.width = Main.getStageWidth()/100f;
		_bit.height = Main.getStageHeight()/100f;
		// y = -height makes the white sheet cover from y = 0 down one full stage height.
		_bit.y = -_bit.height;
		_the_layer.visible = true;
		_the_layer.alpha = 1f;
		_the_layer.addChild(_bit);

		// center pivot point for alignment
		float x_center = _the_layer.width / 2f + 0.72f;
		// Anchors used to place the texts; they are measured after the white sheet is added, so
		// they come from its size.
		float y_base = -_the_layer.height / 2f;

		// Year counter
		int text_color = 0x43465E;
		// Years left are counted from 15. Year 3 shows "•12•".
		int number_of_year = (15 - Main.current_year);
		string num_of_year_string = "•" + number_of_year.ToString() + "•";
		GFXTextField _year_text = Funcs.createQuickText(num_of_year_string,
			0, 0, 400f*Main.getScaleX(), 80f*Main.getScaleY(),
			Convert.ToUInt32(text_color), 54f*Main.getScaleY(),
			Assets.REGULAR_BIG_FONT, "left"
		);
		_year_text.x = x_center - _year_text.textWidth / 2f / 100f;
		_year_text.y = y_base + _year_text.textHeight * 3f/100f;
		// For Japanese, fixed y positions replace the computed ones, here and for the texts that
		// follow.
		if(Assets.getCurrentLanguageName() == "ja") {
			_year_text.y = -2.76f;
		}
		_the_layer.addChild(_year_text);
		_year_text.alpha = 1f;

		// "year remaining" indicator
		GFXTextField _remaining_text = Funcs.createQuickText(number_of_year > 1 ? Assets.translator.translatePool("years_left_pool", null) : Assets.translator.translatePool("year_left_pool", null),
			0, 0, 400f*Main.getScaleX(), 80f*Main.getScaleY(),
			Convert.ToUInt32(text_color), 27f*Main.getScaleY(),
			Assets.REGULAR_FONT, "left"
		);
		_remaining_text.x = x_center - _remaining_text.textWidth / 2f / 100f;
		// The other texts are placed relative to the year number: the remaining text 1.5 heights
		// below it, the description 1.2 heights above it, and the progress 3.2 heights below it.
		_remaining_text.y = _year_text.y - _year_text.textHeight*1.5f/100;
		if(Assets.getCurrentLanguageName() == "ja") {
			_remaining_text.y = -4.37f;
		}
		_the_layer.addChild(_remaining_text);
		_remaining_text.alpha = 1f;

		// Another year has passed
		GFXTextField _desc_text = Funcs.createQuickText(Assets.translator.translatePool("another_year_has_passed_pool", null),
			0, 0, 400f*Main.getScaleX(), 80f*Main.getScaleY(),
			Convert.ToUInt32(text_color), 27f*Main.getScaleY(),
			Assets.REGULAR_FONT, "left"
		);
		_desc_text.x = x_center - _desc_text.textWidth / 2f / 100f;
		_desc_text.y = _year_text.y + _year_text.textHeight*1.2f/100f;
		if(Assets.getCurrentLanguageName() == "ja") {
			_desc_text.y = -2.11f;
		}
		_the_layer.addChild(_desc_text);
		_desc_text.alpha = 1f;


		// Progress
		string _progress_string = Main.scribing.getProgressText (false);
		GFXTextField _progress_text = Funcs.createQuickText(_progress_string,
			0, 0, 600f*Main.getScaleX(), 200f*Main.getScaleY(),
			Convert.ToUInt32(text_color), 27f*Main.getScaleY(),
			Assets.REGULAR_FONT, "center"
		);
		_progress_text.x = x_center - _progress_text.width/2f/100f;
		_progress_text.y = _year_text.y - _year_text.textHeight*3.2f/100;
		if(Assets.getCurrentLanguageName() == "ja") {
			_progress_text.y = -5.26f;
		}
		_the_layer.addChild(_progress_text);
		_progress_text.alpha = 1f;


		// hinting for displaying next is tap the icon
		float temp_height = 33f*Main.getScaleY();
		float temp_width = 400f*Main.getScaleX();
		float temp_txt_size_2 = 17f*Main.getScaleY();
		string font2 = Assets.REGULAR_FONT;
		string text_string_2 = string.Empty;
		text_string_2 = Assets.translate("tip_space_to_continue_ios");
		GFXTextField _cont_button = Funcs.createQuickText(text_string_2,
			0, 0, temp_width, temp_height,
			Convert.ToUInt32(text_color), temp_txt_size_2,
			font2, "left"
		);
		_the_layer.addChild(_cont_button);
		_cont_button.x = x_center - _cont_button.textWidth/100f/2f;
		_cont_button.y = -8.39f;
		if(Assets.getCurrentLanguageName() == "ja") {
			_cont_button.y = -9.09f;
		}
		// The continue hint is the only text that starts transparent. The other texts are already
		// at alpha 1, so states 0 to 2 each end on their first frame.
		_cont_button.alpha = 0f;


		GenericAnimationSprite snow = Assets.getGenericGfx("fx_weather_snow_3");
		_the_layer.addChild(snow);
		snow.playAnimation("idle1");
		snow.x = x_center - 200f*Main.getScaleX() / 100f;
		snow.y = 0;

		// Recording mode removes everything and returns before input is blocked or the frame
		// handler is added.
		if (_record_assets_only) {
			Funcs.removeAllChildren(_the_layer);
			return;
		}

		int max_state = 4; // text,text,text,text,bg
		Main.fadeToNull (0.2f);
		// States:
		// 0 description
		// 1 year number and remaining text
		// 2 progress
		// 3 continue button
		// 4 fade out
		int _state = 0;

		// Every skip press advances the state by one, capped at 4. A press in state 3 starts the
		// fade out, and state 3 has no automatic exit.
		CallbackDelegate incrementState = delegate {
			// count state
			_state++;
			if(_state > max_state) {
				_state = max_state;
			}
		};
		scene_skip_func = incrementState;

		// Runs every frame
		onEnterFrame = () => {
			// The white sheet is kept fully opaque every frame, whatever happens to the other
			// alphas.
			_bit.alpha = 1;
			switch(_state) {
			case 0 :
				_desc_text.alpha += 0.03f;
				if(_desc_text.alpha >= 1f) {
					
					_desc_text.alpha = 1f;
					_state = 1;
				}
				break;

			case 1 :
				_desc_text.alpha = 1f;
				_year_text.alpha += 0.03f;
				_remaining_text.alpha += 0.03f;
				if(_year_text.alpha >= 1f) {
					_state = 2;
					_year_text.alpha = 1f;
					_remaining_text.alpha = 1f;
				}
				break;
			case 2 :
				// show progress
				_desc_text.alpha = 1f;
				_year_text.alpha = 1f;
				_remaining_text.alpha = 1f;
				_progress_text.alpha += 0.03f;
				if(_progress_text.alpha >= 1f) {
					_state = 3;
					_progress_text.alpha = 1f;
				}
				break;
			case 3 :
				// button can be clicked
				_year_text.alpha = 1f;
				_remaining_text.alpha = 1f;
				_progress_text.alpha = 1f;
				_cont_button.alpha += 0.03f;
				// The hint stops at full opacity and the screen stays in state 3 until the player
				// presses skip.
				if(_cont_button.alpha >= 1f) {
					_cont_button.alpha = 1f;
				}
				break;
			case 4 :
				// fades out
				_desc_text.alpha = 1f;
				_year_text.alpha = 1f;
				_remaining_text.alpha = 1f;
				_progress_text.alpha = 1f;
				_cont_button.alpha = 1f;
				// Dropping by 0.014 per frame takes 72 frames to go from 1 to 0.
				_the_layer.alpha -= 0.014f;
				// if bg is done, then...
				if(_the_layer.alpha <= 0f) {
					// Completion unregisters this handler and resets the layer alpha to 1. The
					// light callback below still runs in this same frame.
					yearPassingDone();
				}
				if(Game_UI.do_light_together_callback != null) {
					Game_UI.do_light_together_callback();
				}
				break;
			}
		};
		FixOrder.needs_to_update = true;
		// The handler is tied to the layer, and yearPassingDone removes it with the same pair.
		Main.addEnterFrameEvent (_the_layer, onEnterFrame);
		// interrupting and therefore will resume when complete.
		Main.game.waiting_important_animation++;
		Main.game.game_controls.ignoreInput();
		// Set last, so skipScene only starts sending presses to incrementState once everything is
		// in place.
		scene_type = SCENE_TYPE_PROGRAMMED;
	}

	/// <summary>
	/// Sends a skip press to the running scene's handler. Nothing happens with no scene, and an
	/// unknown type is reported as an error.
	/// </summary>
	public static void skipScene() {
		switch (scene_type) {
		case SCENE_TYPE_NONE:
			break;
		case SCENE_TYPE_VIDEO:
		case SCENE_TYPE_MODULAR:
		case SCENE_TYPE_PROGRAMMED:
			if (scene_skip_func != null) {
				scene_skip_func ();
			}
			break;
		default:
			Main.error ("skipScene: wrong type: " + scene_type);
			break;
		}
	}

	/// <summary>
	/// Builds the death screen button as a nine-grid sized to the label text plus padding on each
	/// side. The padding is 10 scaled pixels across and 5 scaled pixels down, so at scale 1 the
	/// grid is the text width plus 20 and the text height plus 10. The label is nudged inside by
	/// the padding.
	/// </summary>
	private static GFXSprite createDeathButton(GFXTextField _button_tf, float _scale=1) {
		// Main sprite
		float padding_x = 10f * Main.getScaleX() * _scale / 100f;
		float padding_y = 5f * Main.getScaleY() * _scale / -100f;
		_button_tf.x += padding_x - 0.01f * Main.getScaleX() * _scale;
		_button_tf.y += padding_y - -0.01f * Main.getScaleY() * _scale;
		GFXSprite _sprite = Funcs.nineGridSprite((_button_tf.textWidth + padding_x * 2 * 100),
			(_button_tf.textHeight + padding_y * 2 * -100), "deathbutton_tile");
		// The button's x is the screen width in units / 2, rounded down, plus 1 / 2.5 of the grid
		// width, all multiplied by _scale.
		_sprite.x = (Mathf.Floor(Main.getScreenWidth() / 2 / 100f) + _sprite.width / 2.5f) * _scale;
		_sprite.addChild(_button_tf);

		return(_sprite);
	}

	/// <summary>
	/// Puts the loading screen up with a picture, animation(s), and a tip.
	/// </summary>
	public static void showLoadingScreen() {

		if(ModulesConfig.getState("loading_screen")) {
			// Clear children
			while(loading_sprite.numChildren > 0) {
				loading_sprite.removeChildAt(0);
			}


			// While test worlds are being generated, no tip image is built; the fade and the
			// progress bar are still set up.
			if (!Main.generating_test_worlds) {
				// Create loading sprite
				float goal_size = 1f;
				JSONObject tips = Assets.getConfig("loadingscreen_tips");
				// The history list is created on first use and passed by reference, so the picker
				// can record which tips it has chosen.
				if(Main.loading_tips_history == null) {
					Main.loading_tips_history = new List<int>();
				}
				// The chosen tip name names both the image sprite and the translation key
				// "tip_text_" plus that name.
				int loading_tip = Funcs.pickRandomNonRepeating(tips.list, ref Main.loading_tips_history);
				GenericAnimationSprite _sprite = Assets.getGenericSprite(tips[loading_tip].str, "modular", true, goal_size);
				string txt_string = Assets.translate("tip_text_" + tips[loading_tip].str);
				GenericAnimationSprite text_spr = new GenericAnimationSprite("Loading Text Holder");
				GFXTextField text_field = Funcs.createQuickText(txt_string,
					0, 0, 400f * Main.getScaleX(), 230f * Main.getScaleY(), 0x483125,
					20f * Main.getScaleX(), Assets.REGULAR_FONT, "left");
				text_spr.addChild(text_field);
				string textplacementname = tips[loading_tip].str + "_text";
				text_field.x = -text_field.width / 100f / 2f;
				// The text is centred vertically on the y of the tip's "<name>_text" part and
				// centred horizontally on x = 0. Japanese puts it at y = 0 instead.
				text_field.y = (_sprite.getPart (textplacementname).y - text_field.textHeight / 2f) / 100;
				if (Assets.getCurrentLanguageName() == "ja") {
					text_field.y = 0;
				}
				_sprite.replacePart(textplacementname, text_spr);
				_sprite.scaleX = _sprite.scaleY = 1f / goal_size;
				// The image is centred on the stage only when wide screen is not in use.
				if (!Main.useWideScreen()) {
					_sprite.x = (Main.getStageWidth() - _sprite.width) / 2;
				}
				loading_sprite.addChild(_sprite);
			}

			// Fade out to reveal image
			Main.fadeToNull (1f);
			Main.main_instance.layer_loading.addChild(loading_sprite);
			loading_sprite.alpha = 1f;

			// World generation lower bar
			world_generation_bar = GFXBitmap.GetGFXBitmap(0x483125);
			world_generation_bar.x = 7.71f;
			world_generation_bar.y = -7.42f;
			world_generation_bar.width = 0.05f;
			world_generation_bar.height = 2f * Main.getScaleY()/100f;
			loading_sprite.addChild(world_generation_bar);
		}
		Main.hideBorders ();
	}

	/// <summary>
	/// Hides and clears the loading screen.
	/// </summary>
	public static void hideLoadingScreen() {
		// Makes the container transparent and removes its children, the bar included, but leaves
		// the container in the loading layer for the next showing.
		if(loading_sprite != null && loading_sprite.gameObject != null) {
			loading_sprite.alpha = 0f;
			Funcs.removeAllChildren (loading_sprite);
		}
	}
}
