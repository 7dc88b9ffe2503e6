/*
 * Models one object on the game board. It is built from its entry in the "object_types" config and
 * owns its sprite layers: the shadow, the back graphic, the sprite container and the animated
 * sprite. It also holds Behavior instances that receive update, loop, push, grab, interact, save
 * and load calls. Per-instance overrides live in extra_details and shadow the type's config
 * through getDetail. A push runs maxMove to find how far the object can travel, then animates one
 * of three moves: a plain move, a jump that rebounds to a door cell, or a launch into the
 * neighbouring room through a temporary board that is loaded, edited and saved while
 * world_generation_stage is set. After landing, pushedDone handles rescue and crafting matches,
 * and multi-cell objects are a parent whose the_childs parts move by the same cell offset.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DORLERIO_GameObject : GFXSprite {
	/// <summary>
	/// Sentinel returned by maxMove when the path crosses an open door but something blocks it
	/// further on; the_real_move_dist then holds the door's step index, and pushedBy animates a
	/// jump past the door followed by a rebound back to that cell.
	/// </summary>
	public const int MUST_REBOUND = -9998;
	/// <summary>
	/// Sentinel returned by maxMove when the object passes an open door and leaves the board;
	/// the_real_move_dist holds the door's step index, and pushedBy recreates the object in the
	/// neighbouring room and removes it here after the jump animation.
	/// </summary>
	public const int LAUNCHED_TO_NEXT_ROOM = -9999;
	
	/// <summary>
	/// Key into the "object_types" config; many methods below also branch on it by plain string
	/// compare.
	/// </summary>
	public string type = string.Empty;
	public Tile tile;
	
	public GenericAnimationSprite shadow;
	public GFXSprite the_sprite;
	/// <summary>
	/// Replaced by a fresh sprite on every doGfx call, so graphics can change while the_sprite
	/// keeps its position, glow filter and potion effect.
	/// </summary>
	protected GFXSprite the_sprite_content;
	public GenericAnimationSprite the_ani_sprite;
	/// <summary>
	/// Remembers which animated sprite was last checked for wind animations, so the check in
	/// setIdleAnimation runs again only after the_ani_sprite is swapped.
	/// </summary>
	private GenericAnimationSprite the_ani_sprite_tested_for_wind;
	private bool the_ani_sprite_has_wind;
	public GFXSprite back_gfx;
	public GenericAnimationSprite the_back_gfx;
	/// <summary>
	/// Graphic name, first taken from the config and later changed by mutateGfx. A "0x" prefix
	/// means a plain color and a leading digit means a tile name; in both cases no sprite is built.
	/// Anything else names a sprite.
	/// </summary>
	private string gfx;
	/// <summary>
	/// Per-instance overrides that getDetail reads before the shared config; they are written to
	/// save data and restored by getLoadData.
	/// </summary>
	public JSONObject extra_details;
	public JSONObject extra_parts;
	/// <summary>
	/// behaviors and behaviors_type are parallel lists that must stay aligned by index: addBehavior
	/// and removeBehaviour change both at the same position, and getBehaviourOfType relies on that
	/// to map a type name to its instance.
	/// </summary>
	public List<Behavior> behaviors = new List<Behavior>();
	public List<String> behaviors_type = new List<string>();
	/// <summary>
	/// JSON definitions of behaviors added at runtime (not from the type config); they are saved so
	/// that getLoadData can rebuild them through addExtraBehaviors.
	/// </summary>
	public List<JSONObject> extra_behaviors = new List<JSONObject>();
	
	public DORLERIO_GameObject grabed_by;
	public int creation_turn;
	/// <summary>
	/// -1 means never moved; hasMovedThisTurn compares it with game.current_turn.
	/// </summary>
	public int last_turn_it_was_moved = -1;
	public Board board;
	public Game game;
	/// <summary>
	/// Multi-cell objects: the anchor holds its parts in the_childs and each part points back
	/// through the_parent. Moves, grabs and collision checks walk these links so all cells stay at
	/// the same relative offsets.
	/// </summary>
	public List<DORLERIO_GameObject> the_childs = new List<DORLERIO_GameObject>();
	public DORLERIO_GameObject the_parent;
	/// <summary>
	/// When set, pushedDone skips crafting and the afterPushed behavior calls; pushedBy sets it on
	/// objects launched to another room.
	/// </summary>
	public bool already_matched;
	/// <summary>
	/// Set while an object that arrived from another room has not yet been pushed. canLeaveRoom
	/// only lets a rescue target in the start room leave while this is set, and the first push
	/// clears it in pushed.
	/// </summary>
	public bool bringing_it_from_other_room;
	
	public bool auto_animations = true;
	public ProceduralAnimation floating_animation, floating_to_standing_animation;
	/// <summary>
	/// Resting y of the sprite container, captured after the graphics are built; floating, hopping,
	/// jumps and falls all return the sprite to this value.
	/// </summary>
	public float the_sprite_ini_y;
	
	/// <summary>
	/// Objects this one holds; hasItem compares by highest ancestor, so any cell of a held
	/// multi-cell object counts.
	/// </summary>
	public List<DORLERIO_GameObject> items = new List<DORLERIO_GameObject>();
	/// <summary>
	/// Created on demand, together with objects_on_top_layer, by the first addObjectOnTop call;
	/// null means the object has none.
	/// </summary>
	public List<ObjectOnTop> objects_on_top;
	public GFXSprite objects_on_top_layer;
	public bool used_in_rescued_animation, dont_save_it;
	
	public ProceduralAnimation move_animation;
	private ProceduralAnimation hopping_animation;
	public int priority;
	public bool destroyed;
	public bool is_moving_please_ignore;
	/// <summary>
	/// Set by pushed when a rescue target reaches the start room; pushedDone runs it once after
	/// landing and then clears it.
	/// </summary>
	private AnimationDoneDelegate onLandedCallback;
	public bool _force_dont_remove_from_stage;
	/// <summary>
	/// Set when the idle is a single frame that is already showing; update then stops restarting it
	/// every frame.
	/// </summary>
	public bool oneFrameIdle;
	/// <summary>
	/// Base idle name; getMoodAnimation appends it as a suffix to mood animations whenever it is
	/// not plain "idle".
	/// </summary>
	public string defaultIdle = "idle";
	/// <summary>
	/// hasPotionGlow, potionPfxName and potionPfx record what updatePotionEffects last applied, so
	/// the effect sprite is only rebuilt when its name changes.
	/// </summary>
	private bool hasPotionGlow;
	private string potionPfxName;
	private GenericAnimationSprite potionPfx;
	/// <summary>
	/// Second output of maxMove, read by pushedBy together with the MUST_REBOUND and
	/// LAUNCHED_TO_NEXT_ROOM sentinels.
	/// </summary>
	public int the_real_move_dist;
	protected GenericAnimationSprite exclamation;
	/// <summary>
	/// While true, setIdleAnimation does nothing, so a running "&lt;old&gt;_to_&lt;new&gt;"
	/// transition from setDefaultIdle is not cut off.
	/// </summary>
	private bool playingTransition;
	/// <summary>
	/// Name of the idle last chosen by setIdleAnimation; isIdle and update compare the current
	/// animation with it.
	/// </summary>
	private string currentIdleAnimation;
	
	private bool showItCanBeGrabbed_has_listeners;
	/// <summary>
	/// Frame countdown before the grab hint glow appears; showItCanBeGrabbed resets it to 20.
	/// </summary>
	private int showItCanBeGrabbed_wait = 30;
	
	/// <summary>
	/// Taken from a static counter, so ids are unique per run; they are not saved and only appear
	/// in getStrId.
	/// </summary>
	public int id;
	private static int next_id;
	/// <summary>
	/// Config entry for the type; setDetailForAllObjectsOfThisType writes here rather than into
	/// extra_details.
	/// </summary>
	private JSONObject details = new JSONObject();

	public DORLERIO_GameObject(string _type) : base("DORLERIO Object") {
		// The id is assigned before the config check, so even an undefined type consumes a number.
		this.id = next_id++;
		
		this.name = _type;
		type = _type;
		
		JSONObject obj_list = Assets.getConfig("object_types");
		// An unknown type logs an error and returns with details empty and every sprite field
		// null.
		if (!obj_list.HasField(_type)) {
			Main.error("object type " + _type + " is not defined");
			return;
		}
		
		details = obj_list[_type];
		// During world generation and for walls only the config is kept: the_sprite, shadow and
		// back_gfx stay null, and no Flip behavior is added. Later code that touches sprites has
		// to allow for that.
		if (world_generation_stage || _type == "wall") {
			return;
		}
		
		back_gfx = GFXSprite.GetGFXSprite("Back GFX for " + name);
		this.addChild(back_gfx);
		
		this.gfx = details["gfx"].str;
		// Substring(0,2) takes the prefix that tells colors, tile names and sprite names apart, so
		// the gfx string needs at least two characters.
		string gfx_begin = this.gfx.Substring(0,2);
		if (gfx_begin == "0x") {
			// that's just a color... don't create a sprite...
		}
		else if ("0123456789".IndexOf(gfx_begin.Substring(0, 1)) != -1) {
			// it's the name of a tile
		}
		else {
			// A shadow sprite named gfx + "_shadow" is added unless the config sets no_shadow to
			// true.
			if (!details.HasField("no_shadow") || !details["no_shadow"].b) {
				shadow = Assets.getGenericSprite(gfx + "_shadow");
				this.addChild(shadow);
				
				// Two graphics get fixed shadow offsets on the shadow's first child, written in
				// the same units/100 form as the rest of the board positions.
				if (gfx == "boost_room_table_4") {
					Vector3 pos = new Vector3(-110f/100f, 110f/100, 0);
					shadow.transform.GetChild(0).transform.localPosition = pos;
				}
				
				if (gfx == "ax") {
					Vector3 pos = new Vector3(-60/100f, 108/100f, 0);
					shadow.transform.GetChild(0).transform.localPosition = pos;
				}
			}
		}
		
		// The container and its content are separate so that doGfx can swap the content alone.
		the_sprite = GetGFXSprite("Sprite Container for " + name);
		this.addChild(the_sprite);
		
		the_sprite_content = GetGFXSprite("DORLERIO_Gameobject Sprite Content");
		the_sprite.addChild(the_sprite_content);
		this.doGfx();
		
		// Taken after doGfx so any offset the graphics set is included; a non-zero value is only
		// logged.
		the_sprite_ini_y = the_sprite.y;
		if (the_sprite_ini_y != 0) {
			Main.log("non-zero ini_y " + the_sprite_ini_y);
		}
		
		// Flip is added only when no_flip is absent or false and the type has no "parts", so
		// multi-cell objects never get it. flip_reverse is passed to Flip as a plain bool.
		if (getDetail("no_flip") == null || !getDetail("no_flip").b) {
			if (getDetail("parts") == null) {
				this.addBehavior("Flip", new Flip(getDetail("flip_reverse") != null && getDetail("flip_reverse").b ? true : false), false);
			}
		}
	}
	
	
	
	public static bool world_generation_stage = false;
	
	public string getStrId() {
		return type + ":" + id;
	}
	
	public virtual bool checkIfOverDoor() {
		Door door = (Door) tile.getFirstObjectOfType("door");
		return (door != null);
	}
	
	public void mutateGfx(string _name) {
		// Rebuilds only when the name changes, then asks for a "mutation_from_<old gfx>"
		// variation; requestAnimation simply returns false if the sprite lacks one.
		if (gfx == _name) return;
		
		string old_gfx = gfx;
		gfx = _name;
		this.doGfx();
		this.requestAnimation("mutation_from_" + old_gfx, 1, 0, 0, null, false, true);
	}
	
	/// <summary>
	/// Disposes the old content and builds new content through setGameObjectGfx with the current
	/// gfx name. The returned animated sprite becomes the_ani_sprite, and any picked parts are
	/// applied through setExtraParts.
	/// </summary>
	public void doGfx(string _gfx_parts = "gfx_parts") {
		if (the_sprite_content.gameObject != null) the_sprite_content.dispose();
		the_sprite_content = GetGFXSprite("DORLERIO Object content");
		the_sprite.addChild(the_sprite_content);
		
		GameObjectGfxResult result = DORLERIO_GameObject.setGameObjectGfx(the_sprite_content, type, null, _gfx_parts, false, gfx);
		if (result.animated_sprite != null) {
			the_ani_sprite = result.animated_sprite;
			the_ani_sprite.name = gfx;
		}
		
		if (result.extra_parts != null && result.extra_parts.list.Count > 0) {
			// For the hero, parts stored in the "$hero" NPC state take precedence over freshly
			// picked ones, so the chosen look persists.
			if (this.type == "hero" && Main.npcs.getNPCState("$hero").HasField("parts")) extra_parts = Main.npcs.getNPCState("$hero")["parts"];
			else extra_parts = result.extra_parts;
			
			// do the clothes randomization for each sprite
			if (type == "hero") {
				// Keys are copied first because extra_parts[key] is reassigned inside the loop.
				List<string> keys = new List<string>(extra_parts.keys);
				foreach (string key in keys) {
					JSONObject this_part = extra_parts[key];
					if (this_part == null || this_part.str == null) {
						continue;
					}
					
					List<string> clothes_postfix = new List<string> {"_y", "_m", "_o"};
					
					// Parts ending in "_y", "_m" or "_o" get their suffix set from
					// Main.current_year: below 5 gives "_y", below 10 "_m", otherwise "_o". For
					// example "coat_y" in year 7 becomes "coat_m". Parts without one of these
					// suffixes are left as they are.
					if (this_part.str != string.Empty && clothes_postfix.IndexOf(this_part.str.Substring(this_part.str.Length - 2)) != -1) {
						if (Main.current_year < 5) {
							this_part.str = this_part.str.Substring(0, this_part.str.Length - 2) + "_y"; // YOUNG
						} else if (Main.current_year < 10) {
							this_part.str = this_part.str.Substring(0, this_part.str.Length - 2) + "_m"; // MIDDLE_AGED
						} else {
							this_part.str = this_part.str.Substring(0, this_part.str.Length - 2) + "_o"; // OLD
						}
					}
					extra_parts[key] = this_part;
				}
			}
			
			this.setExtraParts(extra_parts);
		}
	}
	
	public DORLERIO_GameObject addObjectOnTop(string _type, int _offset_x, int _offset_y, JSONObject _extra_details = null) {
		// The first call creates the list and a dedicated layer child, so objects on top draw
		// above this object's other children.
		if (this.objects_on_top == null) {
			this.objects_on_top = new List<ObjectOnTop> ();
			objects_on_top_layer = GFXSprite.GetGFXSprite("Top Layer Objects");
			this.addChild(objects_on_top_layer);
		}
		
		DORLERIO_GameObject new_gobj = board.gameObjectFactory(_type);
		new_gobj.auto_animations = false;
		// Offsets are in cells. Rows are negated because a larger cell y means a lower world y,
		// the same mapping pushedBy uses. Example: offset (1,2) with cells 100 units wide and tall
		// gives x 1 and y -2.
		new_gobj.x = _offset_x * board.cell_width / 100f;
		new_gobj.y = -_offset_y * board.cell_height / 100f;

		if (_extra_details != null) new_gobj.extra_details = _extra_details;
		
		// Objects without a "boosts" detail are raised by a third of a cell height.
		if (new_gobj.getDetail("boosts") == null) new_gobj.y += (float)(board.cell_height / 3) / 100;

		objects_on_top_layer.addChild(new_gobj);
		ObjectOnTop new_object_on_top = new ObjectOnTop(_type, _offset_x, _offset_y, new_gobj);
		this.objects_on_top.Add(new_object_on_top);
		if (new_gobj.the_ani_sprite != null) new_gobj.the_ani_sprite.setFrame(1);
		return new_gobj;
	}
	
	public DORLERIO_GameObject getObjectOnTopAt(int _cell_x, int _cell_y) {
		if (objects_on_top == null) return null;
		// An on-top object answers for its anchor cell and, if its config has "parts", for every
		// anchor + [dx,dy] part offset. Example: anchor (2,1) with part [1,0] also answers for
		// (3,1).
		foreach(ObjectOnTop ot in objects_on_top) {
			if (ot.x == _cell_x && ot.y == _cell_y) return ot.game_object;
			if (ot.game_object.getDetail("parts")) {
				foreach(JSONObject offset in ot.game_object.getDetail("parts").list) {
					if (ot.x + Funcs.JSONToInt(offset.list[0]) == _cell_x && ot.y + Funcs.JSONToInt(offset.list[1]) == _cell_y) {
						return ot.game_object;
					}
				}
			}
		}
		return null;
	}
	
	public void removeObjectOnTop(DORLERIO_GameObject _gobj) {
		// Removes only the first entry holding _gobj, from both the layer and the list; nothing
		// found just logs an error.
		for (int i = 0; i < objects_on_top.Count; i++) {
			if (objects_on_top[i].game_object == _gobj) {
				objects_on_top_layer.removeChild(_gobj);
				objects_on_top.RemoveAt(i);
				return;
			}
		}
		Debug.LogError("Not removed...");
	}
	
	/// <summary>
	/// Builds the sprite for a type and decides its modular parts. _parts_to_copy copies an
	/// existing look (non-empty entries only); without it each part slot is picked at random. Parts
	/// are applied to the sprite here only when _no_game_object is set; doGfx applies them itself
	/// through setExtraParts.
	/// </summary>
	public static GameObjectGfxResult setGameObjectGfx(GFXSprite _spr, string _type, JSONObject _parts_to_copy, string _gfx_parts = "gfx_parts", bool _no_game_object = false, string _gfx_name = null) {
		GameObjectGfxResult result = new GameObjectGfxResult();
		
		JSONObject new_extra_parts = null;
		
		JSONObject obj_list = Assets.getConfig("object_types");
		if (!obj_list.HasField(_type)) {
			Main.error("setGameObjectGfx: unknown type: " + _type);
		}
		JSONObject details = obj_list[_type];
		string gfx = details["gfx"].str;
		if (_gfx_name != null) gfx = _gfx_name;
		
		// Colors and tile names get no sprite, so animated_sprite and extra_parts stay null in the
		// result.
		if (gfx.Substring(0,2) == "0x") {
			// that's just a color... don't create a sprite...
		}
		else if (("0123456789".IndexOf(gfx.Substring(0,1))) != -1) {
			// TILE
		}
		else {
			GenericAnimationSprite spr;
			
			if (details.HasField(_gfx_parts)) {
				spr = Assets.getGenericSprite(gfx, "modular");
				
				if (_parts_to_copy != null) {
					// if _parts_to_copy is set we copy those
					new_extra_parts = new JSONObject();
					foreach(string _key in _parts_to_copy.keys) {
						if (_parts_to_copy[_key].str != string.Empty && _parts_to_copy[_key].str != null) new_extra_parts.SetField(_key, _parts_to_copy[_key]);
					}
				}
				else {
					// otherwise we pick parts randomly from the list of each part
					JSONObject gfx_parts_available = details[_gfx_parts];
					
					JSONObject match_parts = new JSONObject();
					// match_gfx_parts maps a group name to a list of part slots that must use the
					// same index into their own lists, so matching pieces (for example the same
					// variant on two slots) stay consistent.
					if (details.HasField("match_gfx_parts")) {
						foreach(string _match_key in details["match_gfx_parts"].keys) {
							match_parts.SetField(_match_key, details["match_gfx_parts"][_match_key]);
						}	
					}
					else {
						match_parts = new JSONObject();
						match_parts.list = new List<JSONObject>();
					} 
					
					JSONObject already_matched_parts = new JSONObject();
					
					if (gfx_parts_available.keys != null) {
						foreach(string gfx_part in gfx_parts_available.keys) {
							List<string> gfx_part_list = Funcs.JSONToList<string>(gfx_parts_available[gfx_part]);
							string random_part = null;
							
							if (match_parts.keys != null) {
								foreach(string match_part in match_parts.keys) {
									List<string> match_part_list = Funcs.JSONToList<string>(match_parts[match_part]);
									// The first slot of a group to be picked stores a random index
									// from Funcs.randomNumber(0, Count - 2) under the group name;
									// later slots in the group reuse it. Example: if "head" draws
									// 2, "hands" also takes element 2 of its own list.
									if (match_part_list.IndexOf(gfx_part) != -1) {
										// match!
										if (! already_matched_parts.HasField(match_part)) already_matched_parts.SetField(match_part, Funcs.randomNumber(0, gfx_part_list.Count - 2));
										random_part = gfx_part_list[(int)already_matched_parts[match_part].i];
										break;
									}
								}
							}
							
							// For the hero, a slot counts as gendered when any of its entries
							// contains "_m_" or "_f_". Such a slot is drawn only from entries
							// containing "_<gender>_", and this replaces any value a match group
							// set. If no entry fits, the group value stays. With no gender in the
							// "$hero" state nothing is drawn here, so only a match group can set
							// the slot.
							if (_type == "hero") {
								bool is_one_of_those_clothes = false;
								List<string> available_clothes = new List<string>();
								JSONObject pronoun_choice = Main.npcs.getNPCState("$hero")["gender"];
								string pm_f = String.Empty;
								if (pronoun_choice != null) {
									pm_f = "_" + Main.npcs.getNPCState("$hero")["gender"].str + "_";
									foreach (string part in gfx_part_list) {
										if (!is_one_of_those_clothes && (part.IndexOf("_m_") != -1 || part.IndexOf("_f_") != -1)) is_one_of_those_clothes = true;
										if (part.IndexOf(pm_f) != -1) available_clothes.Add(part);
									}
									if (is_one_of_those_clothes) {
										if (available_clothes.Count > 0)
											random_part = Funcs.randomArrayElement(available_clothes);
									} else {
										if (random_part == null) random_part = Funcs.randomArrayElement(gfx_part_list);
									}
								}
							}
							else if (random_part == null) random_part = Funcs.randomArrayElement(gfx_part_list);
							
							// Every slot gets a field, even when random_part stayed null, so the
							// keys of new_extra_parts mirror the parts list.
							if (new_extra_parts == null) new_extra_parts = new JSONObject();
							
							new_extra_parts.SetField(gfx_part, random_part);
						}
					}
				}
				
				result.extra_parts = new_extra_parts;
				if (_no_game_object) setExtraPartsOfSprite(new_extra_parts, spr, details.HasField("gfx_parts_are_modular") ? details["gfx_parts_are_modular"].b : false);
			}
			else {
				string cache_policy = "cached";				
				spr = Assets.getGenericSprite(gfx, cache_policy);
			}
			
			result.animated_sprite = spr;
			if (_spr != null) _spr.addChild(spr);
		}
		
		return result;
	}
	
	public JSONObject getDetail(string _name) {
		// Lookup order: a per-instance value in extra_details first, then the shared config,
		// otherwise null.
		if (extra_details && extra_details.HasField(_name)) return extra_details[_name];
		if (details == null) return null;
		if (!details.HasField(_name)) return null;
		return details[_name];
	}
	
	public void setDetail(string _name, JSONObject _value) {
		// Values set here are per instance and are saved with the object.
		if (extra_details == null) extra_details = new JSONObject();
		extra_details.SetField(_name, _value);
	}
	
	public void removeDetail(string _name) {
		// Only removes the per-instance override; getDetail then falls back to the config value
		// again.
		extra_details.RemoveField(_name);
	}
	
	public void setDetailForAllObjectsOfThisType(string _name, JSONObject _value) {
		// Writes into details, not extra_details, so the value is not part of this object's save
		// data.
		details.SetField(_name, _value);
	}

	#region Extra Parts
	
	public bool forceDontRemoveFromStage {
		// Write-only: forwards the flag to the animated sprite if there is one and always stores
		// it locally.
		set { if (the_ani_sprite != null) the_ani_sprite.force_dont_remove_from_stage = value;
			this._force_dont_remove_from_stage = value;
		}
	}
	
	public bool isIdle() {
		// Counts as idle when there is no animated sprite, no current animation, or the current
		// one is the idle chosen last.
		return the_ani_sprite == null || the_ani_sprite.current_animation_name == null || currentIdleAnimation == the_ani_sprite.current_animation_name;
	}
	
	public virtual void update() {
		// Off stage nothing runs. On stage every behavior is updated each call, even when
		// auto_animations is false.
		if (!stage) return;
		
		foreach (Behavior behavior in behaviors) {
			behavior.update(this);
		}
		
		if (!auto_animations) return;
		
		// When the current animation has finished or there is none, a new idle is started. A
		// single-frame idle that is already showing is left alone so it is not restarted every
		// frame.
		if (!used_in_rescued_animation && the_ani_sprite != null && the_ani_sprite.stage) {
			if (the_ani_sprite.is_animation_done || the_ani_sprite.getCurrentAnimation() == null) {
				if (oneFrameIdle && currentIdleAnimation == the_ani_sprite.current_animation_name) return;
				setIdleAnimation();
			}
		}
	}
	
	public override void destroy() {
		// Safe to call twice; only the first call disposes.
		if (destroyed) return;
		dispose();
		destroyed = true;
	}
	
	public void setExtraParts(JSONObject _parts) {
		// Keys are copied before iterating; entries with a null or empty name are skipped
		// entirely.
		List<string> keys = new List<string>(_parts.keys);
		foreach (string key in keys) {
			JSONObject this_part = _parts[key];
			if (this_part.str == null || this_part.str == string.Empty) continue;
			
			// During world generation the_ani_sprite does not exist, so only the data is recorded
			// and will still be saved.
			if (!world_generation_stage) {
				string cache_policy = "cached";
				if (getDetail("gfx_parts_are_modular") != null && getDetail("gfx_parts_are_modular").b) cache_policy = "modular";
				GenericAnimationSprite part_sprite = Assets.getGenericSprite(this_part.str, cache_policy);
				the_ani_sprite.replacePart(key, part_sprite);
			}
			
			// Parts are merged into extra_parts one by one, so slots not in _parts keep their
			// previous value.
			if (extra_parts == null) extra_parts = new JSONObject();
			extra_parts.SetField(key, this_part);
		}
	}
	
	public static void setExtraPartsOfSprite(JSONObject _parts, GenericAnimationSprite _sprite, bool _are_parts_modular) {
		// Static variant for standalone sprites: applies every entry with no empty check and
		// ignores null input.
		if (_parts == null || _parts.keys == null) return;
		
		foreach (string key in _parts.keys) {
			string part_gfx = _parts[key].str;
			string cache_policy = "cached";
			if (_are_parts_modular) cache_policy = "modular";
			GenericAnimationSprite part_sprite = Assets.getGenericSprite(part_gfx, cache_policy);
			_sprite.replacePart(key, part_sprite);
		}
	}
	
	public void addBehavior(string _type, Behavior _behavior, bool _add_to_front = false) {
		// The behavior's id becomes the type string; it keys the behavior's save state and is
		// matched against extra_behaviors by removeBehaviour.
		_behavior.id = _type;
		// Front insertion is used for runtime behaviors so they run before the ones from the
		// config in every behavior loop.
		if (_add_to_front) {
			behaviors.Insert(0, _behavior);
			behaviors_type.Insert(0, _type);
		} else {
			behaviors.Add(_behavior);
			behaviors_type.Add(_type);
		}
		
		// During world generation the behavior is only recorded: behaviourCreated and the potion
		// visuals wait for a real board.
		if (!world_generation_stage) {
			_behavior.behaviourCreated(this);
			updatePotionEffects();
		}
	}
	
	public void updatePotionEffects() {
		// The last behavior with a color or an effect name wins, and both values come from that
		// same behavior. Example: [A with a color, B with only an effect] gives no glow and B's
		// effect.
		uint glow_color = 0;
		string pfx_name = null;
		if (behaviors != null) {
			foreach (Behavior behavior in behaviors) {
				if (behavior.color != 0 || behavior.pfx != null) {
					glow_color = behavior.color;
					pfx_name = behavior.pfx;
				}
			}
		}
		
		// When the result has no color, no filter is removed here; glowOff, banGlowOff and
		// hideItCanBeGrabbed clear filters before calling this.
		hasPotionGlow = false;
		if (glow_color != 0) {
			hasPotionGlow = true;
			setGlow(Convert.ToInt32(glow_color), 0.2f, 0.7f);
		}
		
		if (pfx_name != null && pfx_name != string.Empty) {
			// The effect sprite is rebuilt only when its name changes, and it starts "idle1" only
			// if it is already on stage.
			if (potionPfx == null || potionPfxName != pfx_name) {
				if (potionPfx != null) the_sprite.removeChild(potionPfx);
				potionPfxName = pfx_name;
				potionPfx = Assets.getGenericSprite(pfx_name, "modular");
				the_sprite.addChild(potionPfx);
				if (potionPfx.stage) potionPfx.playAnimation("idle1", 0, 0, 0, null);
			}
		} else if (potionPfx != null) {
			the_sprite.removeChild(potionPfx);
			potionPfx = null;
			potionPfxName = null;
		}
	}
	
	public void removeBehaviour(Behavior _behavior) {
		// Removes the behavior at the same index from both parallel lists to keep them aligned.
		int index = behaviors.IndexOf(_behavior);
		if (index != -1) {
			behaviors.RemoveAt(index);
			behaviors_type.RemoveAt(index);
		}
		
		if (extra_behaviors != null) {
			foreach (JSONObject extra_behavior in extra_behaviors) {
				// Drops the first saved definition whose type equals the behavior's id; the break
				// right after RemoveAt also stops enumerating a list that was just changed.
				if (extra_behavior["type"].str == _behavior.id) {
					index = extra_behaviors.IndexOf(extra_behavior);
					if (index != -1) extra_behaviors.RemoveAt(index);
					break;
				}
			}
		}
		
		updatePotionEffects();
	}
	
	public void addExtraBehaviors(List<JSONObject> _behaviors_arg) {
		// The list is reversed in place, so the caller's list order changes. Because each
		// definition is inserted at the front, reversing keeps the original order at the head:
		// [A,B] becomes [B,A], B is inserted and then A, giving [A,B,...].
		_behaviors_arg.Reverse();
		foreach (JSONObject behavior_data in _behaviors_arg) {
			// A type already present is skipped, so loading saved data twice does not duplicate a
			// behavior.
			if (!hasBehaviorType(behavior_data["type"].str)) {
				addNewBehavior(behavior_data, true);
				extra_behaviors.Add(behavior_data);
			}
		}
	}
	
	public bool hasBehaviorType(string _type) {
		if (behaviors_type.IndexOf(_type) != -1) return true;
		return false;
	}
	
	public Behavior getBehaviourOfType(string _type) {
		int index = behaviors_type.IndexOf(_type);
		if (index == -1) return null;
		return behaviors[index];
	}
	
	private JSONObject gBP(JSONObject _obj, string _name, bool error = true) {
		// Required parameters log an error and yield null when missing; optional ones (error
		// false) are passed through from the indexer without a check.
		if (error && !_obj.HasField(_name)) {
			Main.error("behavior type '" + _obj["type"].str + "' is missing parameter '" + _name + "' in object " + type);
			return null;
		}
		return _obj[_name];
	}
	
	public void addNewBehavior(JSONObject _behavior, bool _add_to_front = false) {
		Behavior new_behavior = null;
		
		// Maps the "type" string to a Behavior class. An unknown type logs an error and adds
		// nothing.
		switch (_behavior["type"].str) {
			case "RandomMove":
				new_behavior = new RandomMove(gBP(_behavior, "speed"), gBP(_behavior, "black_lists", false));
				break;
			case "EatAndPoop":
				new_behavior = new EatAndPoop(gBP(_behavior, "eat_object"), gBP(_behavior, "poop_object", false), gBP(_behavior, "min_food_needed"), gBP(_behavior, "max_food_needed"), gBP(_behavior, "digestion_time"), gBP(_behavior, "poop_from_center", false), gBP(_behavior, "poop_immediately", false), gBP(_behavior, "never_teleport_food", false));
				break;
			case "MutateAfter":
				new_behavior = new MutateAfter(gBP(_behavior, "loops_before_mutation"), gBP(_behavior, "mutate_into"));
				break;
			case "MutateIf":
				new_behavior = new MutateIf(gBP(_behavior, "condition"), gBP(_behavior, "value", false), gBP(_behavior, "mutate_into"), gBP(_behavior, "transfer_extra_parts", false));
				break;
			case "Rescue":
				new_behavior = new Rescue(gBP(_behavior, "rescue_types"));
				break;
			case "SwapWhenPushed":
				// A plain SwapWhenPushed gets a zero distance_after_swap built here; the "Ice"
				// case below builds the same class with a configured distance.
				JSONObject no_distance = new JSONObject();
				no_distance.i = 0;
				new_behavior = new SwapWhenPushed(gBP(_behavior, "max_swaps"), no_distance);
				break;
			case "Pusher":
				new_behavior = new Pusher(gBP(_behavior, "distance"), gBP(_behavior, "max_to_push"));
				break;
			case "PredictableMove":
				new_behavior = new PredictableMove(gBP(_behavior, "move_type"), gBP(_behavior, "speed", false));
				break;
			case "Stalker":
				new_behavior = new Stalker(gBP(_behavior, "desired_dist"), gBP(_behavior, "get_closer"), gBP(_behavior, "notice_distance"), gBP(_behavior, "through_walls", false), gBP(_behavior, "speed"), gBP(_behavior, "targets", false), gBP(_behavior, "stalk_grabbed", false), gBP(_behavior, "only_if_grabbing", false), gBP(_behavior, "dont_only_stalk_closest", false), gBP(_behavior, "max_moves"), gBP(_behavior, "use_grabbed_item_for_distance", false));
				break;
			case "Potion":
				new_behavior = new Potion(gBP(_behavior, "add_behaviors"), gBP(_behavior, "add_properties"), gBP(_behavior, "unconsumable", false), gBP(_behavior, "only_apply_to_1x1", false));
				break;
			case "Teleport":
				new_behavior = new Teleport();
				break;
			case "TeleportSelf":
				new_behavior = new TeleportSelf(gBP(_behavior, "turns_consumed_each_teleport"), gBP(_behavior, "while_teleporting"));
				break;
			case "FlyAndSnatch":
				new_behavior = new FlyAndSnatch(gBP(_behavior, "dont_teleport_self", false), gBP(_behavior, "only_on_charge", false));
				break;
			case "KidAnimation":
				new_behavior = new KidAnimation();
				break;
			case "Mayor":
				new_behavior = new Mayor();
				break;
			case "NPC":
				new_behavior = new NPC(gBP(_behavior, "name"), gBP(_behavior, "mirror", false), gBP(_behavior, "gender"), gBP(_behavior, "preferences"), gBP(_behavior, "no_relationship", false));
				break;
			case "Doctor":
				new_behavior = new Doctor();
				break;
			case "Grave":
				new_behavior = new Grave();
				break;
			case "NPCGrave":
				new_behavior = new NPCGrave();
				break;
			case "MoveDrop":
				new_behavior = new MoveDrop(gBP(_behavior, "drop_type"), gBP(_behavior, "has_drop_type_chance"), gBP(_behavior, "drop_chance_per_move"), gBP(_behavior, "animate_drop", false));
				break;
			case "Charge":
				new_behavior = new Charge(gBP(_behavior, "damage"), gBP(_behavior, "max_distances"), gBP(_behavior, "teleport"), gBP(_behavior, "targets", false), gBP(_behavior, "teleport_self", false), gBP(_behavior, "teleport_min_dist"), gBP(_behavior, "teleport_max_dist_decrease"), gBP(_behavior, "teleport_to_same_room", false), gBP(_behavior, "act_as_push", false));
				break;
			case "MutateWhenPushed":
				new_behavior = new MutateWhenPushed(gBP(_behavior, "conditions"));
				break;
			case "Ice":
				// Registered under the id "Ice", so hasBehaviorType("SwapWhenPushed") does not
				// find it.
				new_behavior = new SwapWhenPushed(gBP(_behavior, "max_swaps"), gBP(_behavior, "distance_after_swap"));
				break;
			case "Stunned":
				new_behavior = new Stunned(gBP(_behavior, "turns"));
				break;
			case "SwapOnStalkerMove":
				new_behavior = new SwapOnStalkerMove();
				break;
			case "Web":
				new_behavior = new Web();
				break;
			case "WalkOnWeb":
				new_behavior = new WalkOnWeb(gBP(_behavior, "only_walk_on_web"));
				break;
			case "ChatterOnEnter":
				new_behavior = new ChatterOnEnter(gBP(_behavior, "chatter_name"), gBP(_behavior, "in_home_room_only"));
				break;
			case "GrabOne":
				new_behavior = new GrabOne(gBP(_behavior, "targets"), gBP(_behavior, "drop_near"), gBP(_behavior, "dont_grab_or_drop_two_turns_in_a_row"), gBP(_behavior, "drop_if_this_is_near"), gBP(_behavior, "drop_if_grabbed_is_near"));
				break;
			case "DropOneAsFreeMove":
				new_behavior = new DropOneAsFreeMove();
				break;
			case "Noop":
				new_behavior = new Noop();
				break;
			case "ViewCredits":
				new_behavior = new ViewCredits();
				break;
			default:
				Main.error("unknown behavior type '" + _behavior["type"].str + "' for object " + type);
				break;
		}
		
		if (new_behavior != null) {
			if (_behavior.HasField("color")) {
				// A string color is parsed as hexadecimal, so "ff8800" becomes 16746496; anything
				// else is read from the numeric field. updatePotionEffects then uses the value as
				// the glow color.
				if (_behavior["color"].type == JSONObject.Type.STRING && _behavior["color"].str != string.Empty) {
					new_behavior.color = Convert.ToUInt32(_behavior["color"].str, 16);
				} else {
					new_behavior.color = Convert.ToUInt32(_behavior["color"].i);
				}
			}
			
			if (_behavior.HasField("pfx")) new_behavior.pfx = _behavior["pfx"].str;
			
			addBehavior(_behavior["type"].str, new_behavior, _add_to_front);
		}
	}
	
	public void incObjectRescued(bool _rescued_by_parent = false) {
		// The object's save data is captured before the counter rises; the tracking call then gets
		// the new count and the hero's energy after the rescue bonus.
		Sounds.play("Child_Found_Counter", false, 0f, 1f, true, null);
		game.latest_rescued_kid_data = generateSaveData();
		game.objects_rescued++;
		game.the_ui.kidRescuedAnimation();
		game.hero.addEnergyForRescuing();
		game.the_ui.update();
		Main.scribing.trackRescue(game.objects_rescued, game.room_x, game.room_y, (int)game.hero.energy, _rescued_by_parent);
	}
	
	public void pushed(string _direction, int _distance, bool _pushed_by_player) {
		// The first push after arriving from another room clears the flag. A rescue target that is
		// not a needy kid and is in the start room is then locked in place and counted, and its
		// home-room animation is put off until pushedDone runs onLandedCallback. Needy kids are
		// handled by the conversion in pushedDone instead.
		if (bringing_it_from_other_room && type != "needy_kid") {
			bringing_it_from_other_room = false;
			if (getDetail("rescue_this") != null && getDetail("rescue_this").b && game.isStartRoom()) {
				setDetail("can_carry_between_rooms", new JSONObject(false));
				setDetail("can_walk_over", new JSONObject(false));
				incObjectRescued(false);
				onLandedCallback = delegate() {
					game.homeRoomRescueAnimation(this);
				};
			}
		}
		
		for (int i = 0; i < behaviors.Count; i++) {
			behaviors[i].pushed(this, _direction, _distance, _pushed_by_player);
		}
	}
	
	public void grabbed() {
		for (int i = 0; i < behaviors.Count; i++) {
			behaviors[i].grabbed(this);
		}
	}
	
	public void initBehaviors() {
		// Iterates over a copy so behaviors may add or remove behaviors during init; it stops as
		// soon as the object has lost its tile.
		Behavior[] behaviors_copy = behaviors.ToArray();
		for (int i = 0; i < behaviors_copy.Length; i++) {
			if (tile == null) break;
			behaviors_copy[i].init(this);
		}
	}
	
	public void loop() {
		// A copy again, because loop calls may change the list or remove the object; after the
		// tile is gone the remaining behaviors are skipped.
		Behavior[] behaviors_copy = behaviors.ToArray();
		for (int i = 0; i < behaviors_copy.Length; i++) {
			if (tile == null) continue;
			// Behaviors that ask to loop only inside the normal limits are skipped while the
			// object sits outside them, such as in a doorway.
			if (behaviors_copy[i].dontLoopOutsideNormalLimits() && board.outOfNormalLimits(tile.cell_x, tile.cell_y)) continue;
			behaviors_copy[i].loop(this);
		}
		
		// A free needy kid in the start room that is not on a door turns into a normal kid.
		if (type == "needy_kid" && grabed_by == null && getDetail("rescue_this") && game.isStartRoom()) {
			Door door = tile.getFirstObjectOfType("door") as Door;
			if (door == null) needyKidToNormalKid();
		}
	}
	
	public void interact() {
		for (int i = 0; i < behaviors.Count; i++) {
			behaviors[i].interact(this);
		}
		
		// Outside the start room in normal mode, a bump also shows a chatter line from the "bump"
		// pool.
		if (!game.isStartRoom() && game.game_mode == "normal") showChatter("bump");
	}
	
	public virtual JSONObject generateSaveData() {
		// Parts of a multi-cell object return null; only the anchor is saved, together with its
		// parts.
		if (the_parent != null) return null;
		
		JSONObject save_data = new JSONObject();
		save_data.AddField("type", type);
		if (extra_details != null) save_data.AddField("extra_details", extra_details);
		// Only runtime data is written: the type, extra details, extra behaviors, parts, objects
		// on top with their own details, and one state entry per behavior keyed by its id. Config
		// data is rebuilt from the type on load.
		if (extra_behaviors != null && extra_behaviors.Count > 0) {
			save_data.AddField("extra_behaviors", new JSONObject(extra_behaviors.ToArray()));
		}
		if (extra_parts != null) save_data.AddField("extra_parts", extra_parts);
		
		if (objects_on_top != null) {
			JSONObject on_top_data = new JSONObject();
			for (int i = 0; i < objects_on_top.Count; i++) {
				JSONObject on_top_entry = new JSONObject();
				on_top_entry.AddField("x", objects_on_top[i].x);
				on_top_entry.AddField("y", objects_on_top[i].y);
				on_top_entry.AddField("type", objects_on_top[i].type);
				on_top_entry.AddField("extra_details", objects_on_top[i].game_object.extra_details);
				on_top_data.Add(on_top_entry);
			}
			save_data.AddField("objects_on_top", on_top_data);
		}
		
		JSONObject behavior_state = new JSONObject();
		for (int i = 0; i < behaviors.Count; i++) {
			Behavior behavior = behaviors[i];
			// Each behavior gets the whole save_data as well, so it can add fields beside its own
			// state entry.
			behavior_state.AddField(behavior.id, behavior.addSaveData(this, save_data));
		}
		save_data.AddField("behavior_state", behavior_state);
		
		return save_data;
	}
	
	public virtual void getLoadData(JSONObject _obj) {
		// Order matters: extra details and extra behaviors come first, so the runtime behaviors
		// exist before every behavior reads its state from "behavior_state"[id].
		if (_obj == null) return;
		
		if (_obj.HasField("extra_details")) extra_details = _obj["extra_details"];
		if (_obj.HasField("extra_behaviors")) addExtraBehaviors(_obj["extra_behaviors"].list);
		
		foreach (Behavior behavior in behaviors) {
			behavior.getLoadData(this, _obj, _obj["behavior_state"][behavior.id]);
		}
		
		// Saved parts replace the randomly picked ones from construction.
		if (_obj.HasField("extra_parts")) setExtraParts(_obj["extra_parts"]);
		
		if (_obj.HasField("objects_on_top") && _obj["objects_on_top"].list != null) {
			foreach (JSONObject on_top_entry in _obj["objects_on_top"].list) {
				DORLERIO_GameObject on_top_obj = addObjectOnTop(on_top_entry["type"].str, Funcs.JSONToInt(on_top_entry["x"]), Funcs.JSONToInt(on_top_entry["y"]), on_top_entry["extra_details"]);
				// Objects on top restored in the trophy room are checked against the banned list
				// and marked there.
				if (game != null && game.isTrophyRoom() && Main.trophies.isBannedObject(on_top_obj.type)) {
					Main.trophies.banObject(on_top_obj, false);
				}
			}
		}
	}
	
	public DORLERIO_GameObject mutate(string _new_type, bool _transfer_extra_parts = false, bool _transfer_extra_details_and_behaviors = false) {
		// Needs board and game; without them it logs an error and returns null.
		if (board == null || game == null) {
			Main.error("game object mutate: initialize board and game");
			return null;
		}
		
		// Copied to a local because board.removeObject at the end may clear this object's game
		// field.
		Game the_game = game;
		DORLERIO_GameObject new_gobj = null;
		
		if (_new_type != "destroy") {
			// The new object is created on this object's cell; passing this as the parts source
			// copies the current look when _transfer_extra_parts is set.
			new_gobj = board.createObjectAt(tile.cell_x, tile.cell_y, _new_type, _transfer_extra_parts ? this : null, false);
			// Runs Flip once right away so the new object faces the right way on its first frame.
			if (new_gobj.hasBehaviorType("Flip")) new_gobj.getBehaviourOfType("Flip").loop(new_gobj);
			
			// The mutation animation is named after the old type, except for one type whose
			// animation name drops the underscore.
			if (type == "stone_seed") new_gobj.requestAnimation("mutation_from_stoneseed", 1, 0, 0, null, false, true);
			else new_gobj.requestAnimation("mutation_from_" + type, 1, 0, 0, null, false, true);
			
			// If this object was drawn away from its cell (for example mid-move), the new one
			// starts from the same screen spot and animates to the cell. The walk animation is
			// used only when the sprite has no "mutation_from_" variation for the old type.
			if (new_gobj.x != x || new_gobj.y != y) {
				new_gobj.x = x;
				new_gobj.y = y;
				new_gobj.animateOnlyMoveToTile(game.generic_speed, null, game.pa_important, !new_gobj.the_ani_sprite.hasVariation("mutation_from_" + type));
			}
			
			if (_transfer_extra_details_and_behaviors) {
				if (extra_details) {
					foreach (string key in extra_details.keys) {
						new_gobj.setDetail(key, extra_details[key]);
					}
				}
				if (extra_behaviors != null) new_gobj.addExtraBehaviors(extra_behaviors);
			}
		}
		else if (type == "tentacle" || type == "tree_burning") {
			GenericAnimationSprite destroy_sprite = createSpriteCopy(true) as GenericAnimationSprite;
			the_game.board.tiles_layer.addChild(destroy_sprite);
			// createSpriteCopy adds the board offset, so it is subtracted again because the copy
			// lives inside the board's tile layer.
			destroy_sprite.x -= board.x;
			destroy_sprite.y -= board.y;
			destroy_sprite.playAnimation("destroy", 1, 0, 0, delegate() {
				the_game.board.tiles_layer.removeChild(destroy_sprite);
			});
		}
		
		if (_new_type != type && _new_type != "destroy") Sounds.playIfExists("Mutate_" + _new_type, string.Empty);
		
		the_game.updateAdjancencies(false);
		
		if (_new_type != "destroy") {
			// A rescue target produced in the start room is locked, counted and celebrated at
			// once.
			if (new_gobj.getDetail("rescue_this") && new_gobj.game.isStartRoom()) {
				new_gobj.setDetail("can_carry_between_rooms", new JSONObject(false));
				new_gobj.setDetail("can_walk_over", new JSONObject(false));
				new_gobj.incObjectRescued(false);
				new_gobj.game.homeRoomRescueAnimation(new_gobj);
			}
			// The old object is removed last, after the new one exists and adjacencies are
			// updated; the new object, or null for "destroy", is returned.
			board.removeObject(this);
			return new_gobj;
		}
		
		board.removeObject(this);
		return null;
	}
	
	public bool canLeaveRoom() {
		// Requires can_carry_between_rooms to be true. A rescue target in the start room may leave
		// only while it is still arriving from another room.
		if (getDetail("can_carry_between_rooms") != null && getDetail("can_carry_between_rooms").b) {
			if (!bringing_it_from_other_room && getDetail("rescue_this") != null && getDetail("rescue_this").b && game.isStartRoom()) return false;
			return true;
		}
		return false;
	}
	
	public bool testConditions(JSONObject _conditions) {
		// Only the first key is evaluated: known keys return at once, and an unknown key logs an
		// error and moves on to the next. Ranges are inclusive, so if_hour [8,18] is true at 18
		// and false at 19. An empty object gives false.
		foreach (string condition in _conditions.keys) {
			List<JSONObject> range = _conditions[condition].list;
			switch (condition) {
				case "if_hour":
					return game.getHour() >= Convert.ToInt32(range[0].i) && !(game.getHour() > Convert.ToInt32(range[1].i));
				case "if_strength":
					return (int)game.getSpecialVar("hero_strength") >= Convert.ToInt32(range[0].i) && !((int)game.getSpecialVar("hero_strength") > Convert.ToInt32(range[1].i));
				default:
					Main.error("testConditions: unknown '" + condition + "'");
					break;
			}
		}
		return false;
	}
	
	public bool canBePushedBy(DORLERIO_GameObject _pusher, string _push_direction = null) {
		// Pushing is refused while the anchor or any part is on a door or outside the normal
		// limits, or when a part has lost its tile or board.
		if (tile.getFirstObjectOfType("door") != null || board.outOfNormalLimits(tile.cell_x, tile.cell_y)) return false;
		
		foreach (DORLERIO_GameObject child in the_childs) {
			if (child.tile == null || child.board == null) return false;
			if (child.tile.getFirstObjectOfType("door") != null || child.board.outOfNormalLimits(child.tile.cell_x, child.tile.cell_y)) return false;
		}
		return true;
	}
	
	public bool canBeGrabbedBy(DORLERIO_GameObject _grabber, string _grab_direction = null) {
		// can_grab is either a plain bool or an object of conditions checked by testConditions;
		// absent means it cannot be grabbed.
		JSONObject can_grab = getDetail("can_grab");
		if (can_grab == null) return false;
		if (can_grab.type == JSONObject.Type.OBJECT) return testConditions(can_grab);
		return can_grab.b;
	}
	
	public void grabbedBy(DORLERIO_GameObject _grabber, string _grab_direction = null) {
		if (board == null || game == null) {
			Main.error("game object grabbed_by: initialize board and game");
			return;
		}
		
		// Any running move is settled first so the object is at its cell before it starts glowing
		// and is linked to the grabber. The parts are then grabbed the same way.
		finishCurrentMoveAnimation();
		glowOn();
		grabed_by = _grabber;
		grabbed();
		
		foreach (DORLERIO_GameObject child in the_childs) {
			child.grabbedBy(_grabber);
		}
	}
	
	public bool isPartTouchingType(DORLERIO_GameObject _gobject, List<string> _types, List<DORLERIO_GameObject> _ignore_objects) {
		// Checks one cell; listed objects are skipped so a multi-cell object does not count its
		// own parts as touching.
		TypeTestDelegate touches_type_at = delegate(int _cell_x, int _cell_y) {
			if (_gobject.board == null) return false;
			DORLERIO_GameObject neighbour = _gobject.board.getObjectAt(_cell_x, _cell_y);
			if (neighbour != null && _ignore_objects.IndexOf(neighbour) == -1 && _types.IndexOf(neighbour.type) != -1) {
				Main.log("object type '" + _gobject.type + "' touching forbidden object type '" + neighbour.type + "'");
				return true;
			}
			return false;
		};
		
		// Only the four orthogonal neighbours are tested; diagonals never count.
		if (touches_type_at(_gobject.tile.cell_x - 1, _gobject.tile.cell_y)) return true;
		if (touches_type_at(_gobject.tile.cell_x + 1, _gobject.tile.cell_y)) return true;
		if (touches_type_at(_gobject.tile.cell_x, _gobject.tile.cell_y - 1)) return true;
		if (touches_type_at(_gobject.tile.cell_x, _gobject.tile.cell_y + 1)) return true;
		return false;
	}
	
	public bool isTouchingType(List<string> _types) {
		List<DORLERIO_GameObject> ignore_objects = new List<DORLERIO_GameObject>();
		// The ignore list is filled only for multi-cell objects, since a single cell never
		// neighbours itself.
		if (the_childs.Count > 0) {
			ignore_objects.Add(this);
			foreach (DORLERIO_GameObject child in the_childs) ignore_objects.Add(child);
		}
		
		if (isPartTouchingType(this, _types, ignore_objects)) return true;
		foreach (DORLERIO_GameObject child in the_childs) {
			if (isPartTouchingType(child, _types, ignore_objects)) return true;
		}
		return false;
	}
	
	public void playLandedSound() {
		// Falls back to the generic landed sound when there is none for the type.
		Sounds.playIfExists("Landed_" + type, "Landed_Object");
	}
	
	/// <summary>
	/// Steps one cell at a time in _direction and returns how many free steps the object, together
	/// with its parts, can take, up to _max_dist_to_check. With _ignore_doors it may return a
	/// sentinel instead. Example: pushed right with a limit of 3 and an open door two cells away:
	/// step 1 records door_dist 1 and lifts the limit. At step 2, a blocker gives MUST_REBOUND and
	/// a free cell continues to step 3, where 3 - 1 exceeds the one-cell part size and gives
	/// LAUNCHED_TO_NEXT_ROOM; both set the_real_move_dist to 1.
	/// </summary>
	public int maxMove(string _direction, int _max_dist_to_check, List<DORLERIO_GameObject> _ignore_objects, bool _ignore_doors = false, bool _ignore_all_non_player_1x1_objects = false) {
		int offset_x = 0;
		int offset_y = 0;
		int dist = 0;
		int door_dist = -1;
		
		for (; dist < _max_dist_to_check; dist++) {
			offset_x += game.directions[_direction]["x"];
			offset_y += game.directions[_direction]["y"];
			int next_x = tile.cell_x + offset_x;
			int next_y = tile.cell_y + offset_y;
			
			// Reaching any door inside the normal limits lifts the limit, so a thrown object keeps
			// flying until it leaves the board or hits something.
			if (!board.outOfNormalLimits(next_x, next_y) && _ignore_doors && board.getObjectOfTypeAt(next_x, next_y, "door") != null) {
				_max_dist_to_check = 999;
			}
			
			if (!_ignore_doors) {
				if (board.outOfLimits(next_x, next_y)) return dist;
			} else {
				// Once past a door, the object counts as launched after leaving the board or after
				// travelling more than its own size in cells beyond the door.
				int parts_size = game.directions[_direction]["x"] != 0 ? getPartsWidth() : getPartsHeight();
				if (board.outOfLimits(next_x, next_y) || (door_dist != -1 && dist - door_dist > parts_size)) {
					the_real_move_dist = door_dist;
					return LAUNCHED_TO_NEXT_ROOM;
				}
			}
			
			foreach (DORLERIO_GameObject tile_object in board.getTileAt(next_x, next_y).getObjects()) {
				DORLERIO_GameObject blocker = tile_object;
				// The object's own parts never block it; hits on another object's part are
				// resolved to that object's anchor.
				if (blocker == null || the_childs.IndexOf(blocker) != -1) continue;
				
				blocker = blocker.highestAncestor();
				// Open doors are not blockers in this mode; only the earliest door step is kept.
				if (_ignore_doors && blocker.type == "door" && (blocker as Door).isOpen()) {
					if (door_dist == -1 || dist < door_dist) door_dist = dist;
				}
				else if (!_ignore_all_non_player_1x1_objects || should_not_ignore(blocker)) {
					if (_ignore_objects.IndexOf(blocker) == -1) {
						// A blocker after an open door means the object flew through the doorway
						// and must come back to it.
						if (door_dist != -1) {
							the_real_move_dist = door_dist;
							return MUST_REBOUND;
						}
						return dist;
					}
				}
			}
			
			// Each part's target cell is checked too. A part leaving the board stops the move
			// there, even in door mode. The part's own anchor and siblings do not block it.
			foreach (DORLERIO_GameObject child in the_childs) {
				if (board.outOfLimits(child.tile.cell_x + offset_x, child.tile.cell_y + offset_y)) return dist;
				
				foreach (DORLERIO_GameObject tile_object in board.getTileAt(child.tile.cell_x + offset_x, child.tile.cell_y + offset_y).getObjects()) {
					DORLERIO_GameObject blocker = tile_object;
					if (blocker == null || blocker == child.the_parent || child.the_parent.the_childs.IndexOf(blocker) != -1) continue;
					
					blocker = blocker.highestAncestor();
					if (_ignore_doors && blocker.type == "door" && (blocker as Door).isOpen()) {
						if (door_dist == -1 || dist < door_dist) door_dist = dist;
					}
					else if (!_ignore_all_non_player_1x1_objects || should_not_ignore(blocker)) {
						if (_ignore_objects.IndexOf(blocker) == -1) {
							// For parts, a blocker on the same step as the door does not cause a
							// rebound; the plain step count is returned.
							if (door_dist != -1 && door_dist != dist) {
								the_real_move_dist = door_dist;
								return MUST_REBOUND;
							}
							return dist;
						}
					}
				}
			}
		}
		
		return dist;
	}
	
	private bool should_not_ignore(DORLERIO_GameObject _dest_obj) {
		// Objects that still block when _ignore_all_non_player_1x1_objects is set: the hero and
		// its parts, grabbed objects, walls, objects that cannot be moled, and every part of a
		// multi-cell object.
		return _dest_obj.highestAncestor().type == "hero"
			|| _dest_obj.grabed_by != null
			|| _dest_obj.type == "wall"
			|| (_dest_obj.getDetail("cant_be_moled") != null && _dest_obj.getDetail("cant_be_moled").b)
			|| _dest_obj.the_parent != null
			|| _dest_obj.the_childs.Count > 0;
	}
	
	public bool canMove(string _direction, int _dist, List<DORLERIO_GameObject> _ignore_objects, bool _ignore_all_non_player_1x1_objects = false) {
		// True only when the full distance is free; doors are treated as ordinary blockers here.
		if (maxMove(_direction, _dist, _ignore_objects, false, _ignore_all_non_player_1x1_objects) == _dist) return true;
		return false;
	}
	
	/// <summary>
	/// Span in columns from the anchor to its farthest part, counting the anchor column. Example:
	/// anchor x 4 and part x 6 give 3. Parts on both sides are not added together: parts at x 3 and
	/// 5 give 2.
	/// </summary>
	public int getPartsWidth() {
		int width = 1;
		foreach (DORLERIO_GameObject child in the_childs) {
			int child_width = 1 + Math.Abs(child.tile.cell_x - tile.cell_x);
			if (child_width > width) width = child_width;
		}
		return width;
	}
	
	public int getPartsHeight() {
		int height = 1;
		foreach (DORLERIO_GameObject child in the_childs) {
			int child_height = 1 + Math.Abs(child.tile.cell_y - tile.cell_y);
			if (child_height > height) height = child_height;
		}
		return height;
	}
	
	public void releasedBy(DORLERIO_GameObject _pusher, int _cell_x, int _cell_y) {
		glowOff();
		grabed_by = null;
		// Speed 0 places the object on its cell at once, with no animation.
		moveTo(_cell_x, _cell_y, 0f, null, game.pa_extra, null, true);
		
		// In the tutorial, dropping the rescue target in the start room locks it, shows the
		// success text and walks it to the cell right of the parent, or to (6,5) without a parent.
		// The tutorial completes when it arrives.
		if (Main.game.game_mode == "tutorial") {
			if (getDetail("rescue_this") != null && getDetail("rescue_this").b && game.isStartRoom()) {
				setDetail("can_carry_between_rooms", new JSONObject(false));
				setDetail("can_walk_over", new JSONObject(false));
				Sounds.play("Parent_Child_Reunion", false, 0f, 1f, true, null);
				board.changeFloorText(Assets.translate("tutorial_kid_rescued", null), 2f, -1f, 0x31675E, null);
				
				int dest_x = 6;
				int dest_y = 5;
				DORLERIO_GameObject parent = board.findObjectOfType("parent");
				if (parent != null) {
					dest_x = parent.tile.cell_x + 1;
					dest_y = parent.tile.cell_y;
				}
				
				moveTo(dest_x, dest_y, game.generic_speed / 2f, delegate() {
					setIdleAnimation();
					Main.tutorialCompleted();
				}, game.pa_important, null, true);
				requestAnimation("happy2", 0, 0, 0, null, false, true);
			}
		}
	}
	
	/// <summary>
	/// Pushes the object as far as maxMove allows, using one of three animations. A short push
	/// slides. A long push slides while the sprite jumps in an arc. A push through a doorway jumps
	/// past the door and then either rebounds back to it or lands in the neighbouring room.
	/// </summary>
	public void pushedBy(DORLERIO_GameObject _pusher, string _push_direction, int _max_dist) {
		// The running move is settled so distances are measured from the object's real cell.
		finishCurrentMoveAnimation();
		glowOff();
		grabed_by = null;
		// The pusher being game.hero decides whether behaviors treat this as a player push.
		bool _pushed_by_player = (_pusher == game.hero);
		
		// Parts do not push themselves; the anchor's push moves them through moveTo.
		if (the_parent != null) return;
		
		bool can_go_to_next_room;
		// Leaving the room is ruled out in the tutorial, for objects that explicitly cannot be
		// carried, and for vertical pushes in boost rooms. An object with no
		// can_carry_between_rooms detail at all is allowed.
		if (game.game_mode == "tutorial"
			|| (getDetail("can_carry_between_rooms") != null && !getDetail("can_carry_between_rooms").b)
			|| (game.game_mode == "boost_room" && (_push_direction == "up" || _push_direction == "down"))) can_go_to_next_room = false;
		else can_go_to_next_room = true;
		
		int _move_dist = maxMove(_push_direction, _max_dist, new List<DORLERIO_GameObject>(), can_go_to_next_room, false);
		DORLERIO_GameObject _moving_obj = this;
		int room_x = game.room_x;
		int room_y = game.room_y;
		int _next_room_x = room_x + game.directions[_push_direction]["x"];
		int _next_room_y = room_y + game.directions[_push_direction]["y"];
		
		// The object is first recreated in the target room's saved data, and only afterwards
		// animated out of this room.
		if (_move_dist == LAUNCHED_TO_NEXT_ROOM) {
			Board next_board = Board.createEmptyBoard(game);
			// Objects built on the temporary board skip their sprites while this flag is set; it
			// must be cleared on every exit from this block.
			world_generation_stage = true;
			// Pushing toward a negative room coordinate aborts the whole push: the object neither
			// moves nor animates.
			if (_next_room_x < 0 || _next_room_y < 0) {
				Main.log("Trying to throw " + type + " outside world to " + _next_room_x + ", " + _next_room_y);
				world_generation_stage = false;
				return;
			}
			
			game.world.load(next_board, _next_room_x, _next_room_y, false, true);
			int spawn_x, spawn_y;
			JSONObject save_data = generateSaveData();
			// The spawn cell mirrors the exit side and keeps the same row or column. Example:
			// pushed left on a board 13 cells wide with a one-cell object gives x 13 - 2 - 1 - 1 =
			// 9; pushed right gives x 3.
			if (game.directions[_push_direction]["x"] != 0) {
				if (game.directions[_push_direction]["x"] == -1) spawn_x = board.board_width - 2 - 1 - getPartsWidth();
				else spawn_x = 3;
				spawn_y = tile.cell_y;
			} else {
				spawn_x = tile.cell_x;
				if (game.directions[_push_direction]["y"] == -1) spawn_y = board.board_height - 2 - 2;
				else spawn_y = 2 + getPartsHeight();
			}
			
			// The copy is created from the type and then given this object's runtime state through
			// the save/load round trip.
			DORLERIO_GameObject new_gobj = next_board.createObjectAt(spawn_x, spawn_y, type, null, false);
			Main.scribing.trackObjectRoomChange(type, game.room_x, game.room_y, _next_room_x, _next_room_y, "push");
			new_gobj.getLoadData(save_data);
			
			// A rescue target entering the start room is turned into a normal kid if it is a needy
			// one and locked in place.
			if (new_gobj.getDetail("rescue_this") != null && new_gobj.getDetail("rescue_this").b
				&& _next_room_x == Funcs.JSONToInt(Assets.getConfig("start_room_x")) && _next_room_y == Funcs.JSONToInt(Assets.getConfig("start_room_y"))) {
				if (new_gobj.type == "needy_kid") new_gobj = new_gobj.needyKidToNormalKid();
				new_gobj.setDetail("can_carry_between_rooms", new JSONObject(false));
				new_gobj.setDetail("can_walk_over", new JSONObject(false));
			}
			
			// The target room is saved and the temporary board destroyed before the flag is
			// cleared. dont_save_it is then set on this object, and the current room's extra walls
			// are updated.
			game.world.save(next_board, _next_room_x, _next_room_y, null);
			next_board.destroy();
			world_generation_stage = false;
			dont_save_it = true;
			game.world.updateExtraWalls(board, room_x, room_y);
		}
		
		if (_move_dist == MUST_REBOUND || _move_dist == LAUNCHED_TO_NEXT_ROOM) {
			// The jump flies three cells beyond the door. The step per frame is jump_dist × 0.025,
			// capped at 0.085, and the height is jump_dist/7 of a cell, capped at 0.65 of a cell.
			// Example: a door 1 cell away gives jump_dist 4, a step of 0.1 capped to 0.085 (about
			// 12 frames) and a height of 4/7 of a cell.
			int jump_dist = the_real_move_dist + 3;
			float _mstart_x = x;
			float _mstart_y = y;
			float _mdest_x = tile.getPosX() + game.directions[_push_direction]["x"] * jump_dist * board.cell_width / 100f;
			float _mdest_y = tile.getPosY() + game.directions[_push_direction]["y"] * jump_dist * board.cell_height / -100f;
			float _mdest2_x = tile.getPosX() + game.directions[_push_direction]["x"] * the_real_move_dist * board.cell_width / 100f;
			float _mdest2_y = tile.getPosY() + game.directions[_push_direction]["y"] * the_real_move_dist * board.cell_height / -100f;
			float _jump_start_y = _moving_obj.the_sprite.y;
			float _pos = 0f;
			float _pos_speed = jump_dist * 2.5f / 100f;
			if (_pos_speed > 0.085f) _pos_speed = 0.085f;
			float _jump_height = board.cell_height / 100f * jump_dist / 7f;
			if (_jump_height > board.cell_height / 100f * 0.65f) _jump_height = board.cell_height * 0.65f / 100f;
			
			// For a rebound the tile moves to the door cell before the animation, so board logic
			// already sees the final cell while the sprite flies past it and comes back. Parts
			// keep their offsets.
			if (_move_dist == MUST_REBOUND) {
				int from_x = tile.cell_x;
				int from_y = tile.cell_y;
				Tile rebound_tile = board.getTileAt(tile.cell_x + game.directions[_push_direction]["x"] * the_real_move_dist, tile.cell_y + game.directions[_push_direction]["y"] * the_real_move_dist);
				tile.moveObject(this, rebound_tile);
				foreach (DORLERIO_GameObject child in the_childs) {
					int child_offset_x = child.tile.cell_x - from_x;
					int child_offset_y = child.tile.cell_y - from_y;
					Tile child_tile = board.getTileAt(rebound_tile.cell_x + child_offset_x, rebound_tile.cell_y + child_offset_y);
					child.tile.moveObject(child, child_tile);
					child.stopFloating(false);
				}
				stopFloating(false);
			}
			
			// A launched object is flagged so that matching and other movement logic skip it until
			// it is removed.
			if (_move_dist == LAUNCHED_TO_NEXT_ROOM) {
				_moving_obj.already_matched = true;
				_moving_obj.is_moving_please_ignore = true;
			}
			
			ProceduralAnimationFunction _ani_move = null;
			// x and y ease out with sine deceleration, while the sprite container adds an arc of
			// sin(pos × 3.14) × jump height on top of the resting y.
			_ani_move = new ProceduralAnimationFunction(game.pa_important, _moving_obj, delegate(float _f) {
				_pos += _pos_speed;
				if (_pos > 1f) _pos = 1f;
				_moving_obj.x = PA_Funcs.interpolationSineDeceleration(_mstart_x, _mdest_x, _pos);
				_moving_obj.y = PA_Funcs.interpolationSineDeceleration(_mstart_y, _mdest_y, _pos);
				
				// If the object was disposed mid-flight, the animation removes itself instead of
				// touching a null sprite.
				if (_moving_obj.the_sprite == null) {
					_ani_move.removeListeners(null);
					return;
				}
				_moving_obj.the_sprite.y = _jump_start_y + _jump_height * (float)Math.Sin(_pos * 3.14f);
				
				if (_pos >= 1f) {
					_ani_move.removeListeners(null);
					
					// The rebound phase reuses _pos and eases from the far point back to the door
					// cell in ten frames. It then plays the landing sound, stops floating and
					// handles a rescue in the start room.
					if (_move_dist == MUST_REBOUND) {
						_pos = 0f;
						ProceduralAnimationFunction _ani_rebound = null;
						_ani_rebound = new ProceduralAnimationFunction(game.pa_important, _moving_obj, delegate(float _fl) {
							_pos += 0.1f;
							if (_pos > 1f) _pos = 1f;
							_moving_obj.x = PA_Funcs.interpolationSineDeceleration(_mdest_x, _mdest2_x, _pos);
							_moving_obj.y = PA_Funcs.interpolationSineDeceleration(_mdest_y, _mdest2_y, _pos);
							_moving_obj.the_sprite.y = _jump_start_y + Mathf.Sin(_pos * 3.14f / 100f) * board.cell_height * 0.6f / 100f;
							
							if (_pos >= 1f) {
								playLandedSound();
								_ani_rebound.removeListeners(null);
								stopFloating(false);
								
								if (bringing_it_from_other_room && type != "needy_kid" && getDetail("rescue_this") != null && getDetail("rescue_this").b && game.isStartRoom()) {
									bringing_it_from_other_room = false;
									setDetail("can_carry_between_rooms", new JSONObject(false));
									setDetail("can_walk_over", new JSONObject(false));
									incObjectRescued(false);
									game.homeRoomRescueAnimation(_moving_obj);
								}
							}
						}, null);
					} else {
						// A launched object that lands in the start room counts as rescued. It is
						// then removed from this board, and the door shadows and adjacencies are
						// refreshed.
						playLandedSound();
						if (_moving_obj.getDetail("rescue_this") != null && _moving_obj.getDetail("rescue_this").b
							&& _next_room_x == Funcs.JSONToInt(Assets.getConfig("start_room_x")) && _next_room_y == Funcs.JSONToInt(Assets.getConfig("start_room_y"))) {
							incObjectRescued(false);
							game.homeRoomRescueAnimation(_moving_obj);
						}
						game.board.updateDoorShadows(game.world);
						board.removeObject(_moving_obj);
						if (game != null) game.updateAdjancencies(false);
					}
				}
			}, null);
			return;
		}
		
		// Behaviors hear about the push before the move starts, with the distance maxMove allowed.
		pushed(_push_direction, _move_dist, _pushed_by_player);
		
		int dest_cell_x = tile.cell_x + game.directions[_push_direction]["x"] * _move_dist;
		int dest_cell_y = tile.cell_y + game.directions[_push_direction]["y"] * _move_dist;
		
		// Outside the start room in normal mode, throws of more than one cell show a "throw"
		// chatter at the landing cell.
		if (!game.isStartRoom() && game.game_mode == "normal" && _move_dist > 1) {
			showChatter("throw", dest_cell_x, dest_cell_y, true, false);
		}
		
		// Pushes of up to two cells, and objects with never_thrown_in_arch, slide straight to the
		// cell and finish through pushedDone.
		if (_move_dist <= 2 || (getDetail("never_thrown_in_arch") != null && getDetail("never_thrown_in_arch").b)) {
			moveTo(dest_cell_x, dest_cell_y, game.fast_speed, delegate() {
				if (tile != null) {
					x = tile.getPosX();
					y = tile.getPosY();
				}
				pushedDone(_push_direction, _move_dist, _pushed_by_player, false);
			}, game.pa_important, null, true);
		} else {
			// Longer pushes use the special-animation hook: the tile is already moved, the object
			// slides there at half of fast_speed, and its sprite container does one jump in place.
			moveTo(dest_cell_x, dest_cell_y, game.fast_speed, null, game.pa_important, delegate(DORLERIO_GameObject _spr, float _pos_x, float _pos_y) {
				float move_speed = game.fast_speed * 0.5f;
				new ProceduralAnimationMove(game.pa_important, _spr, _pos_x, _pos_y, move_speed, delegate() {
					if (tile != null) {
						x = tile.getPosX();
						y = tile.getPosY();
					}
					pushedDone(_push_direction, _move_dist, _pushed_by_player, false);
				}, PA_Funcs.interpolationSineDeceleration);
				
				float delta_x = _pos_x - _spr.x;
				float delta_y = _pos_y - _spr.y;
				float distance = Mathf.Sqrt(delta_x * delta_x + delta_y * delta_y) * 100f;
				// The jump speed ties one jump to the slide distance. The height is move_dist/12
				// of a cell, capped at half a cell: a 5-cell push jumps 5/12 of a cell and an
				// 8-cell push is capped at 0.5.
				float jump_speed = distance / (move_speed * 2f);
				float jump_height = board.cell_height * _move_dist / 12f / 100f;
				float max_jump_height = board.cell_height * 0.5f / 100f;
				if (jump_height > max_jump_height) jump_height = max_jump_height;
				
				new ProceduralAnimationJumpInPlace(game.pa_important, _spr.the_sprite, jump_speed, 1, jump_height, the_sprite_ini_y, null);
			}, true);
		}
		
		// Only the anchor had its glow and grab cleared above, so the parts are cleared here.
		foreach (DORLERIO_GameObject child in the_childs) {
			child.glowOff();
			child.grabed_by = null;
		}
	}
	
	public void showExclamation() {
		// The exclamation sprite is created and positioned once; later calls only switch its
		// alpha.
		if (exclamation == null) {
			exclamation = Assets.getGenericGfx("kid_alert");
			addChild(exclamation);
			positionExclamation();
		}
		exclamation.alpha = 1f;
	}
	
	public void hideExclamation() {
		if (exclamation != null) exclamation.alpha = 0f;
	}
	
	private void positionExclamation() {
		if (exclamation == null) return;
		
		// Offsets are taken from the sprite's bounds relative to this object, scaled by
		// Main.getScaleX and Main.getScaleY and divided by 100, so it sits to the left of and
		// above the object.
		Rect bounds = exclamation.getBounds(this);
		exclamation.x += (-bounds.x - bounds.width * Main.getScaleX()) / 100f;
		exclamation.y -= (-bounds.height * Main.getScaleY() * 4f - (45f + exclamation.scaleY * 20f) * Main.getScaleY()) / 100f;
	}
	
	public void showChatter(string _pool, int _cell_x = -1, int _cell_y = -1, bool _force = true, bool _queue = false) {
		_force = true;
		// NPCs only speak from the shared NPC throw pool. Other objects use
		// "chatter_<type>_<pool>_pool", and that pool must exist in the translator.
		if (hasBehaviorType("NPC") || _force || UnityEngine.Random.value < 0.1) {
			if (type == "parent" && game.victory_sequence_played) return;
			
			string pool_name = string.Empty;
			if (hasBehaviorType("NPC")) {
				if (_pool != "throw") return;
				pool_name = "chatter_npc_throw_pool";
			} else {
				pool_name = "chatter_" + type + "_" + _pool + "_pool";
				if (Main.timed_mode) pool_name = null;
			}
			
			if (!Assets.translator.elementExists(pool_name)) return;
			
			string chatter = string.Empty;
			if (hasBehaviorType("NPC")) {
				// filterPoolOnce uses the persistent "$chatter" state; NPC lines are filtered by
				// that NPC's own preferences, while other pools pass their list unchanged.
				chatter = NPC.filterPoolOnce(Main.npcs.getEternalNPCState("$chatter"), Assets.translator.getElement(pool_name), pool_name, delegate(JSONObject _p) {
					return (getBehaviourOfType("NPC") as NPC).filterPool(_p, true);
				}).str;
			} else {
				chatter = NPC.filterPoolOnce(Main.npcs.getEternalNPCState("$chatter"), Assets.translator.getElement(pool_name), pool_name, delegate(JSONObject _in) {
					return _in.list;
				}).str;
			}
			
			// _queue waits for earlier chatter, otherwise the line is shown at once.
			if (_queue) game.the_ui.queueChatter(this, chatter, 0, 0);
			else game.the_ui.showChatter(this, chatter, 0f, 0f);
		}
	}
	
	public string getMoodAnimation(string _name) {
		// Mood animations take defaultIdle as a suffix when the sprite has one: with defaultIdle
		// "sad", "talk" becomes "talk_sad" if that animation exists, otherwise "talk" is kept.
		List<string> mood_animations = new List<string> {"talk", "bump", "walk", "needy_walk"};
		if (mood_animations.IndexOf(_name) != -1 && defaultIdle != "idle" && the_ani_sprite.isAnimation(_name + "_" + defaultIdle)) {
			_name = _name + "_" + defaultIdle;
		}
		return _name;
	}
	
	/// <summary>
	/// Returns true only when an animation was actually started. It returns false when there is no
	/// sprite, the animation or variation is missing, or the same animation is still running and
	/// _resetSameAnimation is false.
	/// </summary>
	public bool requestAnimation(string _name = null, int _num_loops = 0, int _offset = 0, int _delay_before_next = 0, GenericAnimationSprite.AnimationDelegate _animation_done = null, bool _resetSameAnimation = false, bool _play_a_variation = true) {
		if (the_ani_sprite == null) return false;
		
		_name = getMoodAnimation(_name);
		// Needy kids replace "walk" with "needy_walk" after the mood suffix has been applied.
		if (type == "needy_kid" && _name == "walk") _name = "needy_walk";
		
		if (!_play_a_variation && !the_ani_sprite.isAnimation(_name)) return false;
		if (_play_a_variation && !the_ani_sprite.hasVariation(_name)) return false;
		
		string current_animation = the_ani_sprite.getCurrentAnimation();
		if (!_resetSameAnimation && current_animation == _name && !the_ani_sprite.is_animation_done) return false;
		
		// Leaving an animation whose name starts with "idle" for one that does not calls the
		// onIdleAnimationEnding hook first.
		if (current_animation != null && current_animation.IndexOf("idle") == 0 && _name.IndexOf("idle") != 0) {
			onIdleAnimationEnding(_name);
		}
		
		if (_play_a_variation) the_ani_sprite.playVariations(_name, _num_loops, _offset, _delay_before_next, _animation_done);
		else the_ani_sprite.playAnimation(_name, _num_loops, _offset, _delay_before_next, _animation_done);
		
		return true;
	}
	
	public virtual void onIdleAnimationEnding(string _newAnimation) {
	}
	
	public void setDefaultIdle(string _animation, bool _turn_transition = false, AnimationDoneDelegate _animation_done = null) {
		// The new idle is stored before any transition plays. A "<old>_to_<new>" animation plays
		// only when the idle really changes, a transition is asked for and the sprite has it;
		// playingTransition holds off idle restarts until it ends. Otherwise the callback runs at
		// once.
		bool idle_changed = (defaultIdle != _animation);
		string previous_idle = defaultIdle;
		defaultIdle = _animation;
		
		if (idle_changed && _turn_transition && the_ani_sprite.isAnimation(previous_idle + "_to_" + _animation)) {
			playingTransition = true;
			requestAnimation(previous_idle + "_to_" + _animation, 1, 0, 0, delegate() {
				playingTransition = false;
				if (_animation_done != null) _animation_done();
			}, false, true);
		}
		else if (_animation_done != null) _animation_done();
	}
	
	/// <summary>
	/// Chooses and starts the next idle. The first matching case wins: a fixed idle for the
	/// fountain, celebration for parents after victory, random happy loops for kids in the start
	/// room, wind animations in wind season, weighted idle lists from the config, and otherwise the
	/// defaultIdle variations.
	/// </summary>
	public virtual void setIdleAnimation(int _force = -1, string _force_animation = "") {
		if (the_ani_sprite == null) return;
		if (!the_ani_sprite.stage) return;
		if (game == null || board == null) return;
		if (playingTransition) return;
		
		if (type == "town_fountain") {
			the_ani_sprite.playAnimation("idle1", 0, 0, 0, null);
			return;
		}
		
		if (type == "parent" && (game.victory_sequence_played || game.playing_victory_sequence)) {
			requestAnimation("happy", 0, 0, 0, null, false, true);
			return;
		}
		
		if (type == "kid" && game != null && game.isStartRoom()) {
			// Kids in the start room play "happy" plus a number from Funcs.randomNumber(1,3),
			// repeated a random number of loops; unless _force picks the number.
			if (_force == -1) _force = Funcs.randomNumber(1, 3);
			string happy_animation = "happy" + _force;
			if (requestAnimation(happy_animation, Funcs.randomNumber(2, 6), 0, 0, null, false, true)) currentIdleAnimation = happy_animation;
		}
		else {
			// Whether the sprite has wind animations is cached per sprite instance.
			if (the_ani_sprite != the_ani_sprite_tested_for_wind) {
				the_ani_sprite_tested_for_wind = the_ani_sprite;
				the_ani_sprite_has_wind = the_ani_sprite.isAnimation("wind") || the_ani_sprite.isAnimation("wind1");
			}
			
			if (game != null && game.the_weather != null && game.the_weather.wind_season && the_ani_sprite_has_wind) {
				requestAnimation("wind", 1, 0, 0, null, false, true);
				requestAnimation("wind1", 1, 0, 0, null, false, true);
			}
			else if (getDetail("idle_animations") != null && getDetail("idle_animations").list != null) {
				JSONObject idle_obj = new JSONObject();
				if (_force_animation != string.Empty) {
					idle_obj.SetField("animation", _force_animation);
				} else {
					// Each entry's "spawn" value is its weight for Funcs.weightedRandomJSON;
					// _force_animation bypasses the draw.
					Dictionary<JSONObject, float> weighted_idles = new Dictionary<JSONObject, float>();
					foreach (JSONObject idle in getDetail("idle_animations").list) {
						weighted_idles.Add(idle, idle["spawn"].f);
					}
					idle_obj = Funcs.weightedRandomJSON(weighted_idles);
				}
				
				currentIdleAnimation = idle_obj["animation"].str;
				// Exact animation names are played, not variations. After it ends, a "delay" keeps
				// is_animation_done false for that many ticks, so update does not start the next
				// idle early. Otherwise "force_animation_at_end" chains a fixed next idle.
				requestAnimation(idle_obj["animation"].str, 1, 0, 0, delegate() {
					if (idle_obj.HasField("delay") && idle_obj["delay"].f != 0f) {
						if (the_ani_sprite == null || !the_ani_sprite.stage) return;
						the_ani_sprite.is_animation_done = false;
						new ProceduralAnimationDelay(game.pa_extra, the_ani_sprite, Convert.ToInt32(idle_obj["delay"].f), delegate() {
							if (the_ani_sprite != null) the_ani_sprite.is_animation_done = true;
						});
					}
					else if (idle_obj.HasField("force_animation_at_end")) {
						setIdleAnimation(-1, idle_obj["force_animation_at_end"].str);
					}
				}, false, false);
			}
			else {
				List<string> idle_variations = the_ani_sprite.getVariations(defaultIdle);
				// A single-frame idle that is already the current one sets oneFrameIdle instead of
				// replaying; a sprite with no idle variations sets it too.
				if (idle_variations.Count == 1
					&& the_ani_sprite.getAnimationObject(idle_variations[0]).total_frames == 1
					&& currentIdleAnimation == the_ani_sprite.current_animation_name
					&& currentIdleAnimation != null) {
					oneFrameIdle = true;
				} else {
					if (idle_variations.Count == 0) oneFrameIdle = true;
					else requestAnimation(defaultIdle, 1, 0, 0, null, false, true);
					currentIdleAnimation = the_ani_sprite.current_animation_name;
				}
			}
		}
		
		// Each idle choice also plays an "Idle_<animation>_<type>" sound if one exists.
		if (currentIdleAnimation != string.Empty) {
			Sounds.playIfExists("Idle_" + currentIdleAnimation + "_" + type, string.Empty);
		}
	}
	
	public DORLERIO_GameObject needyKidToNormalKid() {
		// The save data is captured before mutate removes this object, so the needy kid's parts
		// carry over to the new kid.
		JSONObject save_data = generateSaveData();
		DORLERIO_GameObject kid = mutate("kid", false, false);
		kid.setExtraParts(save_data["extra_parts"]);
		return kid;
	}
	
	public void pushedDone(string _direction, int _distance, bool _pushed_by_player, bool _charge_push = false) {
		// The landing callback from pushed runs once, before sounds and matching.
		if (onLandedCallback != null) {
			onLandedCallback();
			onLandedCallback = null;
		}
		
		playLandedSound();
		
		bool play_throw_to_idle = true;
		DORLERIO_GameObject _gobject = this;
		// A rescue target landing in the start room is converted (if needy) and locked. From here
		// on, _gobject is the object that still exists, which may differ from this.
		if (getDetail("rescue_this") != null && getDetail("rescue_this").b && game.isStartRoom()) {
			if (type == "needy_kid") _gobject = needyKidToNormalKid();
			_gobject.setDetail("can_carry_between_rooms", new JSONObject(false));
			_gobject.setDetail("can_walk_over", new JSONObject(false));
			
			// In the tutorial the kid walks to the parent instead of playing "throw_to_idle", and
			// the tutorial completes on arrival.
			if (Main.game.game_mode == "tutorial") {
				play_throw_to_idle = false;
				Sounds.play("Parent_Child_Reunion", false, 0f, 1f, true, null);
				board.changeFloorText(Assets.translate("tutorial_kid_rescued", null), 2f, -1f, 0x31675E, null);
				
				int dest_x = 6;
				int dest_y = 5;
				DORLERIO_GameObject parent = board.findObjectOfType("parent");
				if (parent != null) {
					dest_x = parent.tile.cell_x + 1;
					dest_y = parent.tile.cell_y;
				}
				
				_gobject.moveTo(dest_x, dest_y, game.generic_speed / 2f, delegate() {
					_gobject.setIdleAnimation();
					Main.tutorialCompleted();
				}, game.pa_important, null, true);
				_gobject.requestAnimation("happy2", 0, 0, 0, null, false, true);
			}
		}
		
		if (play_throw_to_idle) _gobject.requestAnimation("throw_to_idle", 1, 0, 0, null, false, true);
		
		// Matching runs only if the object still exists. already_matched is read from this object,
		// not from a converted one.
		if (!_gobject.destroyed) _gobject.checkIfMatch();
		
		if (!already_matched && _gobject.behaviors != null) {
			foreach (Behavior behavior in _gobject.behaviors) {
				behavior.afterPushed(_gobject, _direction, _distance, _pushed_by_player, _charge_push);
			}
		}
	}
	
	public void checkIfMatch() {
		if (game == null || board == null) return;
		
		// Rescue behaviors on this object try to rescue; otherwise each orthogonal neighbour with
		// a Rescue behavior gets a chance to.
		if (hasBehaviorType("Rescue")) {
			foreach (Behavior behavior in behaviors) {
				behavior.tryToRescue(this);
			}
		}
		else if (game != null) {
			foreach (string direction in game.directions.Keys) {
				if (board != null && tile != null) {
					DORLERIO_GameObject neighbour = board.getObjectAt(tile.cell_x + game.directions[direction]["x"], tile.cell_y + game.directions[direction]["y"]);
					if (neighbour != null && neighbour.hasBehaviorType("Rescue")) {
						foreach (Behavior behavior in neighbour.behaviors) {
							behavior.tryToRescue(neighbour);
						}
					}
				}
			}
		}
		
		// Only the first formula for this type that matches and has enough objects is handled: the
		// break at the end leaves the loop whether or not the result could be placed.
		if (!already_matched) {
			List<Assets.FormulaList> formula_lists = Assets.getPossibleCraftingFormulas(type);
			foreach (Assets.FormulaList formula_list in formula_lists) {
				List<string> formula_types = formula_list.types;
				JSONObject formula_object = formula_list.formula_object;
				JSONObject formula = formula_list.formula;
				
				JSONObject max_counts = new JSONObject();
				// Collects the maximum count allowed per part type, passed on to game.checkMatch.
				foreach (JSONObject part in formula.list) {
					string part_type = getFormulaPart(formula_object["name"].str, part, "type");
					max_counts.SetField(part_type, Convert.ToInt32(getFormulaPart(formula_object["name"].str, part, "max")));
				}
				
				int matched = game.checkMatch(formula_types, tile.cell_x, tile.cell_y, max_counts, (bool)formula_object["craft_first_n"]);
				if (matched <= 0) continue;
				
				Dictionary<string, List<DORLERIO_GameObject>> crafting_objects = game.getCraftingObjects();
				bool enough_objects = true;
				List<string> catalyst_types = new List<string>();
				List<string> teleport_types = new List<string>();
				List<string> consumed_types = new List<string>();
				
				// Each part type needs at least its "min" among the crafting objects. Present
				// types are then sorted into catalysts (kept), teleported ones and consumed ones.
				foreach (JSONObject part in formula.list) {
					string part_type = getFormulaPart(formula_object["name"].str, part, "type");
					string min_count = getFormulaPart(formula_object["name"].str, part, "min");
					if (!crafting_objects.ContainsKey(part_type) || crafting_objects[part_type].Count < Convert.ToInt32(min_count)) enough_objects = false;
					else if ((bool)part["catalyst"]) catalyst_types.Add(part_type);
					else if ((bool)part["teleport"]) teleport_types.Add(part_type);
					else consumed_types.Add(part_type);
				}
				
				if (!enough_objects) continue;
				
				if (!(bool)formula_object["object"]) Main.error("missing the object name in one of the crafting formulas");
				if (!(bool)formula_object["name"]) Main.error("missing the recipe name in one of the crafting formulas");
				
				string result_type = formula_object["object"].str;
				string recipe_name = formula_object["name"].str;
				List<DORLERIO_GameObject> matched_objects = game.getMatchedObjects();
				bool merged = false;
				
				// Candidate anchor offsets: (0,0) plus each result part offset negated, so a
				// multi-cell result can be placed with any of its cells on the chosen cell.
				// Example: result parts [[1,0]] give offsets (0,0) and (-1,0).
				List<int[]> offsets = new List<int[]> { new int[2] };
				JSONObject result_parts = getGameObjectData(result_type)["parts"];
				if (result_parts != null && result_parts.list != null) {
					foreach (JSONObject part_xy in result_parts.list) {
						offsets.Add(new int[] { -Funcs.JSONToInt(part_xy.list[0]), -Funcs.JSONToInt(part_xy.list[1]) });
					}
				}
				
				bool only_kept_objects = false;
				// only_kept_objects is true when this object and every matched object are
				// catalysts or teleported types, so nothing is consumed.
				if (teleport_types.IndexOf(type) != -1 || catalyst_types.IndexOf(type) != -1) {
					only_kept_objects = true;
					foreach (DORLERIO_GameObject matched_obj in matched_objects) {
						if (teleport_types.IndexOf(matched_obj.type) == -1 && catalyst_types.IndexOf(matched_obj.type) == -1) only_kept_objects = false;
					}
				}
				
				foreach (int[] offset in offsets) {
					int offset_x = offset[0];
					int offset_y = offset[1];
					
					// The result is placed at this object's cell first, then at each matched
					// object's cell. A cell holding a catalyst is never used, and a teleported
					// type's cell is used only when every match is kept.
					if (board.isEnoughSpace(tile.cell_x + offset_x, tile.cell_y + offset_y, result_type, matched_objects) && catalyst_types.IndexOf(type) == -1
						&& (teleport_types.IndexOf(type) == -1 || only_kept_objects)) {
						game.mergeMatched(tile.cell_x + offset_x, tile.cell_y + offset_y, result_type, catalyst_types, teleport_types, consumed_types, recipe_name);
						merged = true;
					} else {
						foreach (DORLERIO_GameObject matched_obj in matched_objects) {
							if (board.isEnoughSpace(matched_obj.tile.cell_x + offset_x, matched_obj.tile.cell_y + offset_y, result_type, matched_objects) && catalyst_types.IndexOf(matched_obj.type) == -1
								&& (teleport_types.IndexOf(matched_obj.type) == -1 || only_kept_objects)) {
								game.mergeMatched(matched_obj.tile.cell_x + offset_x, matched_obj.tile.cell_y + offset_y, result_type, catalyst_types, teleport_types, consumed_types, recipe_name);
								merged = true;
								break;
							}
						}
					}
					
					if (merged) break;
				}
				break;
			}
		}
		
		if (game != null) game.updateAdjancencies(false);
	}
	
	/// <summary>
	/// Looks up field _d and logs an error naming the recipe when it is missing.
	/// </summary>
	public JSONObject getFormulaObj(string _name, JSONObject _p, string _d) {
		if (!_p.HasField(_d)) Main.error("missing " + _d + " in crafting formula for " + _name);
		return _p[_d];
	}
	
	public string getFormulaPart(string _name, JSONObject _p, string _d) {
		if (!_p.HasField(_d)) Main.error("missing " + _d + " in crafting formula for " + _name);
		// Numbers come back as text and callers convert them again, so a "max" of 3 becomes "3"
		// and then 3.
		if (_p[_d].IsString) return _p[_d].str;
		return _p[_d].n.ToString();
	}
	
	public void finishCurrentMoveAnimation(bool _ignore_animation_done = false, bool _remove_right_away = false) {
		// The move animation's listeners are removed with the given flags and the reference is
		// dropped.
		if (move_animation != null) {
			move_animation.removeListeners(null, _ignore_animation_done, _remove_right_away, false);
			move_animation = null;
		}
	}
	
	/// <summary>
	/// Moves the object and its parts to a cell: at once (speed 0), with an animation, or through
	/// _special_animation, which receives the target position after the tile has moved.
	/// </summary>
	public void moveTo(int _cell_x, int _cell_y, float _speed = 0f, AnimationDoneDelegate _animation_done = null, PA_Group _animation_group = null, SpecialAnimationDelegate _special_animation = null, bool setWalkAnimation = true) {
		Funcs.assert(tile != null, string.Empty);
		if (board.outOfLimits(_cell_x, _cell_y)) {
			Main.error("moveTo: trying to move an object to wrong coords, cell_x " + _cell_x + " cell_y " + _cell_y);
			return;
		}
		
		finishCurrentMoveAnimation();
		if (board == null) board = Main.game.board;
		if (tile == null) {
			Main.game.updateAdjancencies(false);
			return;
		}
		
		Tile dest_tile = board.getTileAt(_cell_x, _cell_y);
		// Parts move first, each by the anchor's cell delta, which is computed from the anchor's
		// tile before the anchor itself moves.
		if (the_childs != null) {
			foreach (DORLERIO_GameObject child in the_childs) {
				int delta_x = _cell_x - tile.cell_x;
				int delta_y = _cell_y - tile.cell_y;
				child.moveTo(child.tile.cell_x + delta_x, child.tile.cell_y + delta_y, _speed, null, _animation_group, null, true);
			}
		}
		
		tile.moveObject(this, dest_tile);
		if (_special_animation != null) _special_animation(this, tile.getPosX(), tile.getPosY());
		else if (_speed == 0f) tile.setObjectPos(this);
		else animateOnlyMoveToTile(_speed, _animation_done, _animation_group, setWalkAnimation);
		
		// Adjacencies are refreshed after every move.
		game.updateAdjancencies(false);
	}
	
	public void animateOnlyMoveToTile(float _speed = 0, AnimationDoneDelegate _animation_done = null, PA_Group _animation_group = null, bool setWalkAnimation = true) {
		if (setWalkAnimation) requestAnimation("walk", 0, 0, 0, null, false, true);
		
		// Targets the current tile's position, so the caller must move the tile first. On finish
		// it snaps to the tile and returns to idle only if a walk animation is still playing, so
		// an animation requested meanwhile is not cut off.
		move_animation = new ProceduralAnimationMove(_animation_group, this, tile.getPosX(), tile.getPosY(), _speed, delegate() {
			if (tile != null) {
				x = tile.getPosX();
				y = tile.getPosY();
			}
			move_animation = null;
			
			List<string> walk_animations = new List<string> {"walk", "walk_happy", "walk_sad", "needy_walk"};
			if (setWalkAnimation && the_ani_sprite != null && walk_animations.IndexOf(the_ani_sprite.current_animation_name) != -1) {
				setIdleAnimation();
			}
			if (_animation_done != null) _animation_done();
		}, null);
	}
	
	/// <summary>
	/// Animates toward any cell without changing the tile; only "walk" and "needy_walk" count as
	/// walks when it ends.
	/// </summary>
	public void animateOnlyMoveTo(int _cell_x, int _cell_y, float _speed = 0f, ProceduralAnimationFunction.proceduralAnimationDoneDelegate _animation_done = null, PA_Group _animation_group = null, bool setWalkAnimation = true) {
		if (setWalkAnimation) requestAnimation("walk", 0, 0, 0, null, false, true);
		
		float _posX = tile.getPosXCell(_cell_x);
		float _posY = tile.getPosYCell(_cell_y);
		DORLERIO_GameObject self = this;
		move_animation = new ProceduralAnimationMove(_animation_group, self, _posX, _posY, _speed, delegate() {
			if (self != null) {
				self.x = _posX;
				self.y = _posY;
			}
			move_animation = null;
			
			List<string> walk_animations = new List<string> {"walk", "needy_walk"};
			if (setWalkAnimation && the_ani_sprite != null && walk_animations.IndexOf(the_ani_sprite.current_animation_name) != -1) {
				setIdleAnimation();
			}
			if (_animation_done != null) _animation_done();
		}, null);
	}
	
	public void moveDirection(string _direction, int _steps, float _speed = 0f, AnimationDoneDelegate _animation_done = null, PA_Group _animation_group = null, SpecialAnimationDelegate _special_animation = null) {
		// Target cell = current cell + direction vector × steps; the object moves like moveTo.
		moveTo(tile.cell_x + game.directions[_direction]["x"] * _steps, tile.cell_y + game.directions[_direction]["y"] * _steps, _speed, _animation_done, _animation_group, _special_animation, true);
	}
	
	/// <summary>
	/// Static config lookup; an unknown type logs an error and returns null.
	/// </summary>
	public static JSONObject getGameObjectData(string _type) {
		JSONObject obj_list = Assets.getConfig("object_types");
		if (!obj_list.HasField(_type)) {
			Main.error("getGameObjectData: object type " + _type + " is not defined");
			return null;
		}
		return obj_list[_type];
	}
	
	/// <summary>
	/// For another room, the object is recreated at a random free cell of a temporary board, and
	/// its extra details, behaviors and parts are copied. That room is saved, this object is
	/// removed, and the new cell is returned; if there is no space, null is returned and this room
	/// is left alone.
	/// </summary>
	public Point moveToBoard(int _dest_board_x, int _dest_board_y, Point _maximize_distance_from = null) {
		if (_dest_board_x != game.room_x || _dest_board_y != game.room_y) {
			world_generation_stage = true;
			Board dest_board = Board.createEmptyBoard(game);
			game.world.load(dest_board, _dest_board_x, _dest_board_y, false, true);
			DORLERIO_GameObject new_gobj = dest_board.addObjectAtRandom(type, _maximize_distance_from, null);
			if (new_gobj != null) {
				if (extra_details != null) new_gobj.extra_details = extra_details;
				if (extra_behaviors != null) new_gobj.addExtraBehaviors(extra_behaviors);
				if (extra_parts != null) new_gobj.extra_parts = extra_parts;
				
				game.world.save(dest_board, _dest_board_x, _dest_board_y, null);
				if (board != null) board.removeObject(this);
				
				Point new_cell = new Point(new_gobj.tile.cell_x, new_gobj.tile.cell_y);
				dest_board.destroy();
				world_generation_stage = false;
				return new_cell;
			}
			world_generation_stage = false;
			return null;
		}
		
		if (board == null) return null;
		
		// In the same room it tries up to ten random empty cells. A try is accepted when
		// avoid_spawning_next_to is absent or no listed type touches the object. A rejected try
		// leaves the object on that cell, so after ten rejections it stays where the last try put
		// it and null is returned.
		int tries = 10;
		while (tries-- > 0) {
			Point empty_cell = board.findEmptyCell(false, type, null, null, false);
			if (empty_cell != null) {
				Tile dest_tile = game.board.getTileAt(Convert.ToInt32(empty_cell.x), Convert.ToInt32(empty_cell.y));
				tile.moveObject(this, dest_tile);
				tile.setObjectPos(this);
				
				JSONObject avoid_next_to = getDetail("avoid_spawning_next_to");
				List<string> avoid_types = new List<string>();
				if (avoid_next_to != null && avoid_next_to.list != null) {
					foreach (JSONObject avoid_type in avoid_next_to.list) avoid_types.Add(avoid_type.str);
				}
				
				if (!(bool)getDetail("avoid_spawning_next_to") || !isTouchingType(avoid_types)) {
					return new Point(empty_cell.x, empty_cell.y);
				}
			}
		}
		return null;
	}
	
	public void moveToRandomBoard() {
		// Tries up to 20 random rooms and stops at the first where moveToBoard finds a cell.
		int tries = 20;
		while (tries-- > 0) {
			List<int> the_room = game.world.getRandomBoard(20, type, game.room_x, game.room_y, 0);
			if (moveToBoard(the_room[0], the_room[1], null) != null) break;
		}
		if (tries <= 0) Main.log("couldnt find a board with enough space to move " + type);
	}
	
	/// <summary>
	/// Manhattan distance from the nearest of the anchor and its parts, optionally as if the anchor
	/// stood at (_from_x, _from_y); -9999 means the current cell. Example: anchor (2,2), part
	/// (3,2), target (5,2) gives 3 and 2, so 2.
	/// </summary>
	public int getDistanceTo(int _cell_x, int _cell_y, int _from_x = -9999, int _from_y = -9999) {
		if (_from_x == -9999) _from_x = tile.cell_x;
		if (_from_y == -9999) _from_y = tile.cell_y;
		
		int min_dist = Mathf.Abs(_from_x - _cell_x) + Mathf.Abs(_from_y - _cell_y);
		foreach (DORLERIO_GameObject child in the_childs) {
			int part_x = child.tile.cell_x - tile.cell_x + _from_x;
			int part_y = child.tile.cell_y - tile.cell_y + _from_y;
			int part_dist = Mathf.Abs(part_x - _cell_x) + Mathf.Abs(part_y - _cell_y);
			if (part_dist < min_dist) min_dist = part_dist;
		}
		return min_dist;
	}
	
	/// <summary>
	/// The back graphic holds only the sprite passed in; earlier children are removed first.
	/// </summary>
	public void setBackGfx(GenericAnimationSprite _spr) {
		while (back_gfx.numChildren > 0) back_gfx.removeChildAt(0, true);
		back_gfx.addChild(_spr);
		the_back_gfx = _spr;
	}
	
	/// <summary>
	/// Each tick adds 0.033 to a cycle: for the first 0.21 the sprite tilts and bounces 0.06 up
	/// along a sine; then it rests at its resting y until 0.61, when the cycle restarts (about 19
	/// ticks per cycle).
	/// </summary>
	public void startHopping() {
		float _hop_time = 0.21f;
		float _hop_accum = 0f;
		float _between_hops = 0.4f;
		
		hopping_animation = new ProceduralAnimationFunction(game.pa_extra, the_sprite, delegate(float _speed) {
			_hop_accum += 0.033f;
			if (_hop_accum > _between_hops + _hop_time) {
				_hop_accum = 0f;
				_between_hops = 0.4f;
			}
			else if (_hop_accum > _hop_time) {
				if (the_sprite != null) {
					the_sprite.rotation = 0f;
					the_sprite.y = the_sprite_ini_y;
				}
			}
			else if (the_sprite != null) {
				the_sprite.rotation = Mathf.Sin(_hop_accum);
				the_sprite.y = the_sprite_ini_y + 0.06f * Mathf.Sin(_hop_accum * Mathf.PI / _hop_time);
			}
		}, null);
	}
	
	public void stopHopping() {
		// Removes the hop listeners and drops the reference; the sprite keeps whatever pose it
		// had.
		if (hopping_animation != null) hopping_animation.removeListeners(null, true);
		hopping_animation = null;
	}
	
	public void startFloating() {
		// A fall still running from stopFloating is cancelled first so the two do not fight over
		// the sprite's y.
		if (floating_to_standing_animation != null) {
			floating_to_standing_animation.removeListeners(null);
			floating_to_standing_animation = null;
		}
		
		// Plays "lift", then "lift_idle" if the sprite has it.
		this.requestAnimation("lift", 1, 0, 0, delegate() {
			if (the_ani_sprite.isAnimation("lift_idle")) this.requestAnimation("lift_idle", 0, 0, 0, null, false, true);
		}, false, true);
		
		float _float_pos = 0;
		float _float_desired_height = the_sprite_ini_y + board.cell_height/6;
		
		_float_desired_height /= 100;
		
		float _float_height = the_sprite.y;
		float _float_height_speed;
		
		floating_animation = new ProceduralAnimationFunction(game.pa_extra, the_sprite, delegate(float _speed) {
			// Each tick closes 1/20 of the gap to the target height, a sixth of a cell above the
			// resting y. The shadow fades and narrows as the sprite rises, by the height
			// difference divided by the cell height.
			_float_height_speed = (_float_desired_height - _float_height)/ 20;
			_float_height += _float_height_speed;
			
			if (the_sprite != null) the_sprite.y = _float_height + board.cell_height / 8 * Mathf.Sin(_float_pos);
			
			if (shadow != null) {
				shadow.alpha = 1f - (the_sprite_ini_y - the_sprite.y)/ (board.cell_height);
				shadow.scaleX = shadow.alpha;
			}
		}, null);
	}
	
	public void stopFloating(bool _slow_fall = true) {
		// Any floating object plays "throw" and gets its shadow reset; the slow fall then
		// accelerates by 0.5 × scale per tick, up to 5 × scale.
		if (floating_animation != null) {
			this.requestAnimation("throw", 1, 0, 0, null, false, true);
			
			if (shadow != null) {
				shadow.alpha = 1;
				shadow.scaleX = 1;
			}
			
			if (the_sprite != null && the_sprite.stage) {
				floating_animation.removeListeners(null, true);
				floating_animation = null;
				
				if (_slow_fall) {
				
					float _fall_speed = 0;
					float _fall_acceleration = 0.5f * Main.getScaleX();
					
					floating_to_standing_animation = new ProceduralAnimationFunction(game.pa_extra, the_sprite, delegate(float _speed) {
						_fall_speed += _fall_acceleration;
						if (_fall_speed > 5 * Main.getScaleX()) _fall_speed = 5 * Main.getScaleX();
						if (the_sprite != null) {
							the_sprite.y += _fall_speed;
							if (the_sprite.y > the_sprite_ini_y) the_sprite.y = the_sprite_ini_y;
							
							if (shadow != null) {
								shadow.alpha = 1 - (the_sprite_ini_y - the_sprite.y)/ (board.cell_height);
								shadow.scaleX = shadow.alpha;
							}
							
							// On reaching the resting y, a fall faster than 2 × scale bounces back
							// up at half speed; a slower one ends the animation.
							if (the_sprite.y == the_sprite_ini_y) {
								if (_fall_speed > 2 * Main.getScaleX()) {
									_fall_speed = -_fall_speed/2;
								} else {
									floating_to_standing_animation.removeListeners(null, true);
									floating_to_standing_animation = null;
								}
							}
						}
					}, null);
				} else {
					the_sprite.y = the_sprite_ini_y;
				}
			}
		} else
		{
			the_sprite.y = the_sprite_ini_y;
		}
	}
	
	public bool isFloating() {
		if (floating_animation != null) return true;
		return false;
	}
	
	#endregion Animation Control
	
	/// <summary>
	/// Glow strength is 0.7 × _alpha and blur is 22 × _size, applied to the sprite container only.
	/// </summary>
	private void setGlow(int _color, float _size, float _alpha = 1f) {
		if (the_sprite != null)
			the_sprite.setGlowFilter(_color, 0.7f * _alpha, 22f * _size);
	}
	
	private void setGlowOff() {
		if (the_sprite != null)
			the_sprite.removeFilters();
	}
	
	public void glowOn() {
		// The grab hint is cleared first. The glow uses a different color when carrying or
		// grabbing costs energy (a negative energy_when_carried or energy_when_grabbed).
		hideItCanBeGrabbed();
		
		int _color;
		if (getDetail("energy_when_carried") != null && getDetail("energy_when_carried").f < 0 || 
			getDetail("energy_when_grabbed") != null && getDetail("energy_when_grabbed").f < 0) _color = 0xFF0000;
		else _color = 0x66FFFF;
		
		setGlow(_color, 1f);
	}
	
	public void glowOff() {
		// After filters are cleared, the potion glow is put back if a behavior still provides one.
		setGlowOff();
		updatePotionEffects();
	}
	
	public void banGlowOn() {
		int _color = 0xFF0000;
		setGlow(_color, 1f);
	}
	
	public void banGlowOff() {
		setGlowOff();
		updatePotionEffects();
	}
	
	public void showItCanBeGrabbed() {
		// No grab hint while a potion glow shows. Otherwise it waits 20 frames before a faint glow
		// appears.
		if (hasPotionGlow) return;
		Main.addEnterFrameEvent(this, showItCanBeGrabbed_enterFrame);
		showItCanBeGrabbed_wait = 20;
		showItCanBeGrabbed_has_listeners = true;
	}
	
	public void hideItCanBeGrabbed() {
		showItCanBeGrabbed_removeListeners();
		setGlowOff();
		updatePotionEffects();
	}
	
	private void showItCanBeGrabbed_enterFrame() {
		showItCanBeGrabbed_wait -= 1;
		// Applied only when the counter hits exactly zero; it keeps counting down after that, so
		// the glow is not reapplied each frame.
		if (showItCanBeGrabbed_wait == 0) {
			setGlow(0x00FF00, 0.7f, 0.25f);
		}
	}
	
	private void showItCanBeGrabbed_removeListeners(Event _evt = null) {
		// Safe to call without a listener; the flag prevents removing it twice.
		if (!showItCanBeGrabbed_has_listeners) return;
		Main.removeEnterFrameEvent(this, showItCanBeGrabbed_enterFrame);
		showItCanBeGrabbed_has_listeners = false;
	}
	
	/// <summary>
	/// Builds a new sprite with the same type and parts that is not attached to anything. Its
	/// position is this object's position plus the board offset, for use in layers outside the
	/// board. Without an animated result it is an empty container.
	/// </summary>
	public GFXSprite createSpriteCopy(bool _no_game_object = false) {
		GFXSprite spr = null;
		GameObjectGfxResult result;
		
		if (extra_parts) {
			result = setGameObjectGfx(spr, type, extra_parts, "gfx_parts", _no_game_object);
		} else {
			result = setGameObjectGfx(spr, type, null, "gfx_parts", _no_game_object);
		}
		
		if (result.animated_sprite != null) {
			spr = result.animated_sprite;
		} else {
			spr = GetGFXSprite("Sprite Copy of " + name);
		}
		
		spr.x = x + board.x;
		spr.y = y + board.y;
		
		return spr;
	}
	
	/// <summary>
	/// A static sprite from a type and parts, shown on frame 1; without an animated result the
	/// plain container created here is returned.
	/// </summary>
	public static GenericAnimationSprite createSpriteFromParts(string _type, JSONObject _parts) {
		GenericAnimationSprite spr = new GenericAnimationSprite("Sprite from parts - " + _type);
		GameObjectGfxResult result = setGameObjectGfx(spr, _type, _parts, "gfx_parts", true);
		
		if (result.animated_sprite != null) {
			spr = result.animated_sprite;
		}
		
		spr.setFrame(1);
		
		return spr;
	}
	
	public string groupType() {
		// Types grouped for UI logic; any other type gives an empty string.
		if (type == "boost_room_table_4" || type == "boost_room_table_3") return "BOOST_TABLE";
		if (type == "boost_room_table_autoselect") return "AUTOSELECTED_BOOST_TABLE";
		if (type == "trophy_table_4") return "TROPHY_TABLE";
		return String.Empty;
	}

	/// <summary>
	/// A sprite copy on the floor layer rises a quarter cell in 5 ticks, holds for 10, drifts up
	/// over 4 more and then fades out over 6 while moving up, before the callback runs. A 5-tick
	/// delay comes first, when heroes play "carry" and others "lift" then "lift_idle".
	/// </summary>
	public static void floatDisappearAnimation(DORLERIO_GameObject _gobject, AnimationDoneDelegate _callback = null) {
		GenericAnimationSprite aux_obj = _gobject.createSpriteCopy(true) as GenericAnimationSprite;
		_gobject.game.floor_layer.addChild(aux_obj);
		
		if (_gobject.board == null) return; // just in case; got a report of this happening, don't know why...
		float _float_desired_height = aux_obj.y + _gobject.board.cell_height /100f/4f;
		
		float _start_height = aux_obj.y;
		
		new ProceduralAnimationDelay(_gobject.game.pa_important, aux_obj, 5, delegate() {
			if (aux_obj is GenericAnimationSprite) {
				GenericAnimationSprite _anim_sprite = (GenericAnimationSprite)aux_obj;
				
				if (_gobject.type == "hero") _anim_sprite.playAnimation("carry");
				else if (_anim_sprite.isAnimation("lift")) _anim_sprite.playAnimation("lift", 1, 0, 0, delegate() {
					if (_anim_sprite.isAnimation("lift_idle")) _anim_sprite.playAnimation("lift_idle", 0, 0, 0, null);
				});
			}
			
			float _float_pos = 0;
			int this_stage = 1;
			ProceduralAnimationFunction floating_animation = null; // just so we can remove it
			floating_animation = new ProceduralAnimationFunction(Main.game.pa_extra, aux_obj, delegate(float _speed) {
				if (this_stage == 1) {
					_float_pos += 0.2f * 1;
					aux_obj.y = PA_Funcs.interpolationQuadricSineDeceleration(_start_height, _float_desired_height, _float_pos);
					
					if (_float_pos >= 1) {
						this_stage = 2;
						_float_pos = 0;
					}
				} else if (this_stage == 2) {
					_float_pos += 0.1f * 1;
					
					if (_float_pos >= 1) {
						this_stage = 3;
						_float_pos = 0;
					}
				} else if (this_stage == 3) {
					float _sp = 4;
					
					_float_pos += (1/_sp);
					aux_obj.y += 0.08f / _sp;
					
					if (_float_pos >= 1) {
						this_stage = 4;
					}
				} else {
					float _sp2 = 6;
					
					aux_obj.alpha -= 1/_sp2;
					aux_obj.y += 0.7f / _sp2;
					
					if (aux_obj.alpha <= 0) {
						if (aux_obj is GenericAnimationSprite) {
							GenericAnimationSprite _anim_sprite = (GenericAnimationSprite)aux_obj;
							_anim_sprite.stopAnimation();
						}
						floating_animation.removeListeners(null);
						aux_obj.removeChild(aux_obj);
						if (_callback != null) _callback();
					}
				}
			}, null);
		});
	}
	
	public static void teleportAnimation(DORLERIO_GameObject _gobject, AnimationDoneDelegate _callback = null, bool _float_object = false) {
		// Two types play their own "teleport" animation on a copy. Every other object's copy turns
		// white step by step, then flickers and fades, losing 0.4 alpha per frame, so from 1 it
		// ends on the third frame.
		if (_gobject.type == "ninjabear" || _gobject.type == "tentacle_hidden") {
			GenericAnimationSprite _ninja_obj = _gobject.createSpriteCopy(true) as GenericAnimationSprite;
			_gobject.game.extra_animations_layer.addChild(_ninja_obj);
			
			_ninja_obj.playAnimation("teleport", 1, 0, 0, delegate() {
				if (_ninja_obj != null && _gobject != null && _gobject.game != null)
					_gobject.game.extra_animations_layer.removeChild(_ninja_obj);
			});
		} else
		{
			GFXSprite aux_obj = _gobject.createSpriteCopy(true);
			_gobject.game.extra_animations_layer.addChild(aux_obj);
			
			float _ini_x = aux_obj.x;
			float _ini_y = aux_obj.y;
			
			int this_stage = 0;
			int _offset = 0;
			
			ProceduralAnimationFunction _ani_dissapear = null;
			_ani_dissapear = new ProceduralAnimationFunction(_gobject.game.pa_extra, aux_obj, delegate(float _speed) {
				switch(this_stage){
					case 0: // making the image more and more white
					{
						// Whitening grows by (int)(40 × _speed) per frame up to 255; with _speed 1
						// that is 40 per frame, full white after 7 frames.
						_offset += (int)(20f*_speed*2f);
						if (_offset >= 255) {
							_offset = 255;
							this_stage++;
						}
						Funcs.myColorTransform(aux_obj, _offset, _offset, _offset);
					}
					break;
					
					case 1:
					{
						aux_obj.alpha -= 0.4f;
						aux_obj.x = _ini_x + Funcs.randomNumber(-0.03f, 0.03f);
						aux_obj.y = _ini_y + Funcs.randomNumber(-0.03f, 0.03f);
						if (aux_obj.alpha <= 0.05) {
							_ani_dissapear.removeListeners(null);
							aux_obj.removeColorTransform();
							
							aux_obj.removeChild(aux_obj);
							if (_callback != null) _callback();
						}
					}
					break;
				}
			}, null);
		}
	}
	
	public virtual TeleportRandomResult teleportToRandomRoom(int _min_distance_from_start) {
		TeleportRandomResult result = new TeleportRandomResult();
		
		// The animation copy is made while the object is still on this board. game is kept in a
		// local because moveToBoard may remove this object; result.cell is null if no place was
		// found.
		DORLERIO_GameObject.teleportAnimation(this);
		List<int> the_room = game.world.getRandomBoard(20, type, game.room_x, game.room_y, _min_distance_from_start);
		
		Game _g = game;
		Point the_pos = this.moveToBoard( (int)the_room[0], (int)the_room[1]);
		_g.updateAdjancencies(false);
		result.room_x = the_room[0];
		result.room_y = the_room[1];
		result.cell = the_pos;
		return result;
	}
	
	public virtual Point teleportToFixedRoom(int _room_x, int _room_y, Point _control_distance_from = null) {
		// Same as teleportToRandomRoom but for a given room; _control_distance_from is passed on
		// as the point to keep the object away from.
		DORLERIO_GameObject.teleportAnimation(this);
		Game _g = game;
		Point the_pos = this.moveToBoard(_room_x , _room_y, _control_distance_from);
		_g.updateAdjancencies(false);
		return the_pos;
	}
	
	#region Calculate position
	
	/// <summary>
	/// Follows the_parent links up to the anchor of a multi-cell object; a single object returns
	/// itself.
	/// </summary>
	public DORLERIO_GameObject highestAncestor() {
		DORLERIO_GameObject ancestor = this;
		while (ancestor.the_parent != null) ancestor = ancestor.the_parent;
		return ancestor;
	}
	
	/// <summary>
	/// Center of the cells spanned by the anchor and its "parts" offsets. Example: parts
	/// [[1,0],[2,0]] with 100-wide cells span x to x + 3, so the center is x + 1.5.
	/// </summary>
	public float findCenterX() {
		int min_x = 0;
		int max_x = 0;
		if (getDetail("parts") != null && getDetail("parts").list != null)
			foreach(JSONObject part_xy in getDetail("parts").list) {
				if (Funcs.JSONToInt(part_xy.list[0]) < min_x) min_x = Funcs.JSONToInt(part_xy.list[0]);
				if (Funcs.JSONToInt(part_xy.list[0]) > max_x) max_x = Funcs.JSONToInt(part_xy.list[0]);
			}
		
		float final_x1 = x + min_x*board.cell_width/100f;
		float final_x2 = x + board.cell_width/100f + max_x*board.cell_width/100f;
		
		return (final_x1 + final_x2)/2f;
	}
	
	/// <summary>
	/// Same as findCenterX, using the row offsets.
	/// </summary>
	public float findCenterY() {
		int min_y = 0;
		int max_y = 0;
		if (getDetail("parts") != null && getDetail("parts").list != null)
			foreach(JSONObject part_xy in getDetail("parts").list) {
				if (Funcs.JSONToInt(part_xy.list[1]) < min_y) min_y = Funcs.JSONToInt(part_xy.list[1]);
				if (Funcs.JSONToInt(part_xy.list[1]) > max_y) max_y = Funcs.JSONToInt(part_xy.list[1]);
			}
		
		float final_y1 = y + min_y*board.cell_height/100f;
		float final_y2 = y + board.cell_height/100f + max_y*board.cell_height/100f;
		
		return (final_y1 + final_y2)/2f;
	}
	
	
	/// <summary>
	/// World y of the smallest row offset among the anchor and its parts.
	/// </summary>
	public float findTopY() {
		int min_y = 0;
		if (getDetail("parts") != null && getDetail("parts").list != null)
			foreach(JSONObject part_xy in getDetail("parts").list) {
				if (Funcs.JSONToInt(part_xy.list[1]) < min_y) min_y = Funcs.JSONToInt(part_xy.list[1]);
			}
		
		float final_y1 = y + min_y*board.cell_width/100f;
		
		return final_y1;
	}
	
	#endregion Calculate position
	
	#region Math for jumping
	
	public string getSpecialState() {
		// Returns the first type listed in special_states that exists on the board, or null.
		if (getDetail("special_states") != null && getDetail("special_states").list != null) {
			foreach(JSONObject _name in getDetail("special_states").list) {
				if (board.findObjectOfType(_name.str) != null) return _name.str;
			}
		}
		return null;
	}
	
	/// <summary>
	/// A part may move one cell in _direction unless it leaves the board or runs into another
	/// object. Objects the mover holds do not block it. An open door does not block when this
	/// object may leave the room or already sits outside the normal limits.
	/// </summary>
	public bool checkItemPartCanMove(string _direction, DORLERIO_GameObject _mover) {
		// returns true if a item part can move to _direction
		int next_cell_x = tile.cell_x + game.directions[_direction]["x"];
		int next_cell_y = tile.cell_y + game.directions[_direction]["y"];
		
		if (board == null) return false;
		
		if (board.outOfLimits(next_cell_x, next_cell_y)) return false;
		// checking for blocking objects in the way
		DORLERIO_GameObject next_object = board.getObjectAt(next_cell_x, next_cell_y);
		if (next_object != null && next_object != _mover) {
			if (!_mover.hasItem(next_object)) { // item can walk over others of this object
				// need this weird check for doors in case you are in the middle of a jump			
				if (next_object.type == "door" && (canLeaveRoom() || board.outOfNormalLimits(tile.cell_x, tile.cell_y))) {
					Door door = (Door) next_object;
					if (!door.isOpen()) return false;
				}
				else return false;
			}
		}
		return true;
	}
	
	/// <summary>
	/// The move is allowed only when the anchor and every part pass the single-cell check.
	/// </summary>
	public bool checkItemCanMove(string _direction, DORLERIO_GameObject _mover) {
		if (checkItemPartCanMove(_direction, _mover)) {
			foreach(DORLERIO_GameObject _child in the_childs) {
				if (!_child.checkItemPartCanMove(_direction, _mover)) return false;
			}
		} else {
			return false;
		}
		
		return true;
	}
	
	#endregion Math for jumping
	
	#region Items and Grabbables
	
	/// <summary>
	/// Any cell of a held multi-cell object is resolved to its anchor before the lookup.
	/// </summary>
	public bool hasItem(DORLERIO_GameObject _gobject) {
		while (_gobject.the_parent != null) _gobject = _gobject.the_parent;
		return (items.IndexOf(_gobject) != -1);
	}
	
	public bool hasItemOfType(string _type) {
		foreach(DORLERIO_GameObject _item in items) {
			if (_item.type == _type) return true;
		}
		return false;
	}
	
	public void clearItem(DORLERIO_GameObject _item) {
		// Drops the item and its grab link; when the hands are empty, an "idle" variation plays if
		// the sprite has one.
		items.RemoveAt(items.IndexOf(_item));
		_item.grabed_by = null;
		
		if (items.Count == 0 && the_ani_sprite.hasVariation("idle")) {
			requestAnimation("idle", 1, 0, 0, null, false, true);
		}
	}
	
	public bool isAdjacentToType(string _type) {
		// Adjacent means one cell away by getDistanceTo, so any part of this object counts.
		List<DORLERIO_GameObject> affected_objs = board.findAllObjectsOfType(_type);
		foreach (DORLERIO_GameObject _affected_obj in affected_objs) {
			if (getDistanceTo(_affected_obj.tile.cell_x, _affected_obj.tile.cell_y) == 1) return true;
		}
		return false;
	}
	
	public bool noManipulationAllowed() {
		// True only when every manipulation is ruled out: grabbing absent or false, and moling,
		// pushing, teleporting and potions all explicitly blocked.
		if ((getDetail("can_grab") == null || !getDetail("can_grab").b)
		 && (getDetail("cant_be_moled") != null && getDetail("cant_be_moled").b)
		 && (getDetail("cant_be_pushed") != null && getDetail("cant_be_pushed").b)
		 && (getDetail("cant_be_teleported") != null && getDetail("cant_be_teleported").b)
		 && (getDetail("cant_be_potioned") != null && getDetail("cant_be_potioned").b))
			return true;
		return false;
	}
	
	#endregion Items and Grabbables
	
	#region Placeholder objects
	
	/// <summary>
	/// For part-based objects, config "object_placeholders" entries keyed by the gfx name swap
	/// named slots for other graphics, which start "idle1" when they are on stage and have it.
	/// </summary>
	public static void replacePlaceholders(GenericAnimationSprite _sprite, DORLERIO_GameObject _gobject) {
		JSONObject placeholders_json = Assets.getConfig("object_placeholders");
		JSONObject type_data = placeholders_json[_gobject.getDetail("gfx").str];
		if (type_data != null && _gobject.getDetail("gfx_parts") != null) {
			foreach(JSONObject _placeholder_data in type_data.list) {
				GenericAnimationSprite spr = Assets.getGenericGfx(_placeholder_data["new_object"].str);
				_sprite.replacePart(_placeholder_data["placeholder"].str, spr);
				if (spr.stage && spr.isAnimation("idle1")) spr.playAnimation("idle1");
			}
		}
	}
	
	#endregion Placeholder Objects
	
	/// <summary>
	/// Marks the anchor and all its parts with the current turn, so any cell of the object reports
	/// having moved.
	/// </summary>
	public void setMovedThisTurn() {
		DORLERIO_GameObject obj = this;
		if (obj.the_parent != null) obj = obj.the_parent;
		obj.last_turn_it_was_moved = obj.game.current_turn;
		foreach(DORLERIO_GameObject part in obj.the_childs) {
			part.last_turn_it_was_moved = obj.game.current_turn;
		}
	}
	
	public bool hasMovedThisTurn() {
		return (game.current_turn == last_turn_it_was_moved);
	}
	
	/// <summary>
	/// Sets per-instance details that block every kind of manipulation, so noManipulationAllowed
	/// then returns true.
	/// </summary>
	public void makeInert() {
		this.setDetail("can_carry_between_rooms", new JSONObject(false));
		this.setDetail("can_walk_over", new JSONObject(false));
		this.setDetail("dont_affect_non_touching", new JSONObject(true));
		this.setDetail("can_grab", new JSONObject(false));
		this.setDetail("can_carry_between_rooms", new JSONObject(false));
		this.setDetail("cant_be_moled", new JSONObject(true));
		this.setDetail("cant_be_pushed", new JSONObject(true));
		this.setDetail("cant_be_teleported", new JSONObject(true));
		this.setDetail("cant_be_potioned", new JSONObject(true));
	}
	
	public string toString() {
		return "GameObject: " + (type != string.Empty ? type : "no type");
	}
	
	protected void safeDispose(GFXObject o) {
		if (o == null) return;
		o.dispose();
	}
	
	/// <summary>
	/// Tears down in order: the grab hint listener, the tile, running animations, the sprites, then
	/// the data references. Nulled references let animations that check them (such as the_sprite)
	/// stop. Parts and held items are disposed recursively before the base class.
	/// </summary>
	public override void dispose() {
		showItCanBeGrabbed_removeListeners();
		if (tile != null) tile.destroy();
		
		if (move_animation != null)
		 {
            move_animation.removeListeners(null, true);
		    move_animation = null;
		}
		
		if (hopping_animation != null)
		{
            hopping_animation.removeListeners(null);
		    hopping_animation = null;
		}
		
		if (shadow != null) {
			shadow.stopAnimation();
			shadow.dispose();
		}
		safeDispose(the_sprite);
		safeDispose(the_sprite_content);
		if (the_ani_sprite != null) { 
			the_ani_sprite.stopAnimation();
			the_ani_sprite.dispose();
		}
		if (the_ani_sprite_tested_for_wind != null) {
			the_ani_sprite_tested_for_wind.stopAnimation();
			the_ani_sprite_tested_for_wind.dispose();
		}
		
		safeDispose(back_gfx);
		if (the_back_gfx != null) {
			the_back_gfx.stopAnimation();
			the_back_gfx.dispose();
		}
		
		extra_details = null;
		extra_parts = null;
		
		grabed_by = null;
		
		behaviors = null;
		behaviors_type = null;
		extra_behaviors = null;
		
		board = null;
		game = null;
		the_parent = null;
		
		if (the_childs != null) {
			for(int _child = 0; _child < the_childs.Count; _child++) {
				the_childs[_child].dispose();
			}
			the_childs = null;
		}
		
		if (floating_animation != null) {
            floating_animation.removeListeners(null);
		    floating_animation = null;
        }
        if (floating_to_standing_animation != null) {
            floating_to_standing_animation.removeListeners(null);
		    floating_to_standing_animation = null;
        }
		
		objects_on_top = null;
		safeDispose(objects_on_top_layer);
		
		if (items != null) {
			for(int _item = 0; _item < items.Count; _item++) {
				items[_item].dispose();
			}
			items = null;
		}
		
		onLandedCallback = null;
		
		safeDispose(potionPfx);
		safeDispose(exclamation);
		
		details = null;
		
		base.dispose();
	}
	
	/// <summary>
	/// Callback types used by the move, teleport and neighbour-test helpers above.
	/// </summary>
	public delegate void AnimationDoneDelegate();
	public delegate void SpecialAnimationDelegate(DORLERIO_GameObject _obj, float _x, float _y);
	public delegate void TeleportAnimationDoneDelegate(bool _b);
	public delegate bool TypeTestDelegate(int _x, int _y);
}
