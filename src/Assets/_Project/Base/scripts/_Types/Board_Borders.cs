/*
 * Builds and tears down the decorative border sprites drawn around a board room, choosing the
 * layout from the game mode, the room position and the terrain config. createBorders first clears
 * everything, then adds widescreen side art, then either a named predefined layout or randomly
 * sized wall pieces placed along the four edges. Sprites added through addBorderObject are tracked
 * in objects together with their parent layer so removeBorders can detach them. Widescreen side
 * art goes straight onto the top layer and is cleared by emptying that layer. BorderObject pairs a
 * sprite with its layer, and Secret turns a type plus a recipe list into JSON and back.
 */
using System.Collections.Generic;
using UnityEngine;

public class Board_Borders {
	public Game game;
	public Board board;
	/// <summary>
	/// Border layer used by default; set from the board's tiles layer at construction.
	/// </summary>
	private GFXSprite the_layer;
	/// <summary>
	/// Holds only the widescreen side art; removeBorders empties it entirely.
	/// </summary>
	private GFXSprite top_layer;
	/// <summary>
	/// Every tracked sprite with the layer it was added to, so removal works whatever layer was
	/// chosen.
	/// </summary>
	public List<BorderObject> objects = new List<BorderObject>();

	public Board_Borders(Game _game, Board _board, GFXSprite _top_layer) {
		this.game = _game;
		this.board = _board;
		this.the_layer = this.board.tiles_layer;
		this.top_layer = _top_layer;
	}

	public void destroy() {
		this.removeBorders();
	}

	/// <summary>
	/// Tracked sprites are detached from their own parent, not from a single layer, because
	/// predefined entries can go to the floor or extra animations layers.
	/// </summary>
	public void removeBorders() {
		for (int i = 0; i < this.objects.Count; i++) {
			Funcs.safeRemoveChild(this.objects[i].parent, this.objects[i].sprite);
		}
		this.objects.Clear();

		// The top layer may be gone or never given; in that case only the tracked sprites are
		// removed.
		if (this.top_layer == null || this.top_layer.gameObject == null) {
			return;
		}
		// Removing index 0 until the count reaches zero avoids skipping children while the list
		// shrinks.
		while (this.top_layer.numChildren > 0) {
			this.top_layer.removeChildAt(0, true);
		}
	}

	/// <summary>
	/// Clearing first lets this be called again for a new room without stacking duplicate sprites.
	/// </summary>
	public void createBorders() {
		this.removeBorders();
		JSONObject terrain = this.board.getTerrainObject();
		if (Main.useWideScreenBorders()) {
			// The tutorial start room, menu and boost rooms get no widescreen side art; every
			// other mode uses the terrain's widescreen type.
			if (!(this.game.game_mode == "tutorial" && this.game.isStartRoom())) {
				switch (this.game.game_mode) {
					case "menu":
					case "boost_room": {
							break;
						}
					default: {
							this.createWidescreenBorders(terrain["widescreen_border_objects_type"].str);
							break;
						}
				}
			}
		}

		bool _widescreen = Main.useWideScreen();
		if (this.game.game_mode == "tutorial" && this.game.isStartRoom()) {
			this.createPredefinedBorders("tutorial_first_room", _widescreen);
			return;
		}

		// Menu rooms pick a layout by room_x: 0 is town, 1 bandstand, 2 house exterior; any other
		// room_x gets none.
		if (this.game.game_mode == "menu") {
			if (this.game.room_x == 0) {
				this.createPredefinedBorders("town", _widescreen);
			} else {
				if (this.game.room_x == 1) {
					this.createPredefinedBorders("bandstand_room", _widescreen);
				} else {
					if (this.game.room_x == 2) {
						this.createPredefinedBorders("house_exterior", _widescreen);
					}
				}
			}
			return;
		}

		List<string> play_room_types = new List<string>();
		if (this.game.game_mode == "boost_room") {
			if (this.game.isTrophyRoom()) {
				play_room_types = new List<string> { "trophy_room_far_left", "trophy_room_normal", "trophy_room_normal", "trophy_room_far_right" };
			} else {
				play_room_types = new List<string> { "boost_room_far_left", "boost_room_normal", "boost_room_to_outside", "boost_room_far_right" };
			}
			// room_x indexes the four-entry list, so boost and trophy rooms are laid out as four
			// rooms from far left to far right; trophy rooms reuse the normal layout for both
			// middle rooms.
			this.createPredefinedBorders(play_room_types[this.game.room_x], _widescreen);
			return;
		}
		string play_level_type = string.Empty;
		if (this.game.isStartRoom()) {
			play_level_type = "forest_start_room";
		}
		if (terrain.HasField("random_border_type")) {
			play_level_type = terrain["random_border_type"].str;
			JSONObject random_borders = Assets.getConfig("random_borders");
			if (!random_borders.HasField(play_level_type)) {
				Main.error("missing random border name: " + play_level_type, true);
			}
			JSONObject rbg = random_borders[play_level_type];
			if (this.game.isStartRoom()) {
				// Fence layouts are named from the door widths, e.g. a bottom door width of 2
				// selects "bottom_door_width_2_fences".
				this.createPredefinedBorders("bottom_door_width_" + this.board.getDoorWidth("bottom") + "_fences", _widescreen);
				this.createPredefinedBorders("right_door_width_" + this.board.getDoorWidth("right") + "_fences", _widescreen);
			}
			List<string> modular_graphics = new List<string>();
			if (rbg.HasField("modular_graphics")) {
				for (int i_a = 0; i_a < rbg["modular_graphics"].list.Count; i_a += 1) {
					modular_graphics.Add(rbg["modular_graphics"].list[i_a].str);
				}
			}
			JSONObject top = rbg["top"];
			JSONObject left = rbg["left"];
			JSONObject right = rbg["right"];
			JSONObject bottom = rbg["bottom"];
			// Each edge walks from a start cell in one direction: top along row 2 from column 2,
			// bottom along row board_height - 3, left down column 2 from row 3, right down column
			// board_width - 3. Only the side edges pass -1 or 1 as widescreen step, so extra
			// columns grow outward on left and right only.
			this.createBorderObjects(this.the_layer, top, 2, 2, 1, 0, 0f, 49f, 0, modular_graphics);
			this.createBorderObjects(this.the_layer, bottom, 2, (this.board.board_height - 4) + 1, 1, 0, 1f, 211f, 0, modular_graphics);
			this.createBorderObjects(this.the_layer, left, 2, 3, 0, 1, -15f, 49f, -1, modular_graphics);
			this.createBorderObjects(this.the_layer, right, (this.board.board_width - 4) + 1, 3, 0, 1, 15f, 49f, 1, modular_graphics);
		}
		// A predefined layout is added on top of any random edge borders, not instead of them.
		if (terrain.HasField("predefined_border_type") && terrain["predefined_border_type"].str != string.Empty) {
			this.createPredefinedBorders(terrain["predefined_border_type"].str, _widescreen);
		}
	}

	void addBorderObject(GenericAnimationSprite _spr, GFXSprite _layer) {
		_layer.addChild(  _spr, true);
		this.objects.Add(new BorderObject(_layer, _spr));
	}

	/// <summary>
	/// Config coordinates are in hundredths of a unit, scaled by the screen scale, then shifted by
	/// two cells, e.g. _x 300 at scale 1 with cell_width 64 gives 3 + 1.28 = 4.28.
	/// </summary>
	GenericAnimationSprite putObject(string _name, GFXSprite _layer, int _x, int _y, string _type = null) {
		if ((_type == null)) {
			_type = "cached";
		}
		GenericAnimationSprite s = Assets.getGenericSprite(_name, _type, true, 1f, -1, -1);
		s.x = (((float)(_x) / 100f) * Main.getScaleX()) + (((float)(2 * this.board.cell_width) / 100f));
		s.y = (((float)(_y) / -100f) * Main.getScaleY()) + (((float)(2 * this.board.cell_height) / 100f));
		this.addBorderObject(s, _layer);
		return s;
	}

	void createWidescreenBorders(string _bwg_type) {
		JSONObject bwgs = Assets.getConfig("border_widescreen_graphics");
		if (_bwg_type != string.Empty) {
			if (!bwgs.HasField(_bwg_type)) {
				Main.error("border widescreen type '" + _bwg_type + "' is not defined", true);
			}
			JSONObject bwg = bwgs[_bwg_type];
			if (!bwg.HasField("placeholders")) {
				Main.error("border widescreen type '" + _bwg_type + "' is missing 'placeholders'", true);
			}
			List<JSONObject> placeholders = bwg["placeholders"].list;
			if (!bwg.HasField("graphics")) {
				Main.error("border widescreen type '" + _bwg_type + "' is missing 'graphics'", true);
			}
			JSONObject gfxes = bwg["graphics"];
			for (int i_a = 0; i_a < placeholders.Count; i_a += 1) {
				JSONObject ph = placeholders[i_a];
				// The chosen number selects which variant of each part is shown; parts whose name
				// ends in that digit get their graphic, e.g. with 2, "tree2" is drawn and "tree1"
				// is swapped for the invisible sprite.
				int rnd = Funcs.randomNumber(1, 3);
				if (rnd < 4) {
					if (!gfxes.HasField(ph["name"].str)) {
						Main.error("cant find widescreen border placeholder graphics for " + ph["name"].str, true);
					}
					List<JSONObject> party = gfxes[ph["name"].str].list;
					GenericAnimationSprite ba = Assets.getGenericSprite(ph["name"].str, "modular", true, 1f, -1, -1);
					GenericAnimationSprite part = null;
					for (int i_b = 0; i_b < party.Count; i_b += 1) {
						JSONObject gfx = party[i_b];
						if (gfx["name"].str.Substring(gfx["name"].str.Length - 1, 1) == rnd.ToString()) {
							part = Assets.getGenericSprite(gfx["gfx"].str, "modular", true, 1f, -1, -1);
						} else {
							part = Assets.getGenericSprite("invisible", null, true, 1f, -1, -1);
						}
						ba.replacePart(gfx["name"].str, part);
					}
					if (ph["side"].str == "left") {
						ba.x = (Main.leftForegroundBorder());
						ba.y = 0f;
					} else {
						ba.x = (Main.rightForegroundBorder());
						ba.y = 0f;
					}
					// These sprites are not added to objects; they are removed when removeBorders
					// empties the top layer.
					this.top_layer.addChild(ba, true);
					ba.playAnimation("idle1", 0, 0, 0, null);
				}
			}
		}
	}

	void createPredefinedBorders(string _pbtype, bool _widescreen) {
		JSONObject pbs = Assets.getConfig("predefined_borders");
		if (!pbs.HasField(_pbtype)) {
			Main.error("No predefined borders for type " + _pbtype, true);
		}
		List<JSONObject> entries = pbs[_pbtype].list;
		for (int i_a = 0; i_a < entries.Count; i_a += 1) {
			JSONObject pb = entries[i_a];
			// Entries flagged widescreen_only are skipped unless widescreen is in use; the flag's
			// value is not read, only its presence.
			if (!pb.HasField("widescreen_only") || _widescreen) {
				string st;
				GFXSprite es = this.the_layer;
				if (pb.HasField("floor_layer")) {
					es = this.game.floor_layer;
				}
				// If an entry names both layers, the extra animations layer wins because it is
				// checked last.
				if (pb.HasField("extra_animations_layer")) {
					es = this.game.extra_animations_layer;
				}
				if (pb.HasField("modular_animation")) {
					st = "modular";
				} else {
					st = "cached";
				}
				GenericAnimationSprite new_spr = this.putObject(pb["type"].str, es, Funcs.JSONToInt(pb["x"]), Funcs.JSONToInt(pb["y"]), st);
				// Only sprites placed on the two game layers are shifted by twice board.y; those
				// left on the tiles layer keep the putObject position.
				if (((object)es == (object)this.game.floor_layer) || ((object)es == (object)this.game.extra_animations_layer)) {
					new_spr.y = new_spr.y + (this.board.y * 2f);
				}
				if (pb.HasField("rotation")) {
					new_spr.rotation = pb["rotation"].f;
				}
				if (pb.HasField("animation")) {
					new_spr.playAnimation(pb["animation"].str, 0, 0, 0, null);
				}
				if (pb.HasField("blend_mode")) {
					new_spr.blendMode = pb["blend_mode"].str;
				}
			}
		}
	}

	/// <summary>
	/// Walks cell by cell until the board's normal limits, handing each unbroken run of walls to
	/// putBorders and jumping past it, so no wall cell is covered twice.
	/// </summary>
	void createBorderObjects(GFXSprite _layer, JSONObject _borders, int _cell_x, int _cell_y, int _inc_x, int _inc_y, float _offset_x, float _offset_y, int _wide_inc_x, List<string> _modular_graphics) {
		while (!this.board.outOfNormalLimits(_cell_x, _cell_y)) {
			int num_walls = this.countWalls(_cell_x, _cell_y, _inc_x, _inc_y);
			if (num_walls == -1) {
				break;
			}
			if (num_walls > 0) {
				this.putBorders(_layer, num_walls, _borders, _cell_x, _cell_y, _inc_x, _inc_y, _offset_x, _offset_y, _wide_inc_x, _modular_graphics);
				_cell_x += (_inc_x * num_walls);
				_cell_y += (_inc_y * num_walls);
			} else {
				_cell_x += _inc_x;
				_cell_y += _inc_y;
			}
		}
	}

	/// <summary>
	/// Counts consecutive wall cells from the start cell in the step direction, stopping at the
	/// first non-wall or empty cell or the board limit; returns 0 when the start cell is not a
	/// wall.
	/// </summary>
	int countWalls(int _cell_x, int _cell_y, int _inc_x, int _inc_y) {
		int num_walls = 0;
		while (true) {
			if (this.board.outOfNormalLimits(_cell_x, _cell_y)) {
				break;
			}
			DORLERIO_GameObject cell_object = this.board.getObjectAt(_cell_x, _cell_y);
			if ((cell_object != null) && (cell_object.type == "wall")) {
				num_walls += 1;
				_cell_x += _inc_x;
				_cell_y += _inc_y;
			} else {
				break;
			}
		}
		return num_walls;
	}

	/// <summary>
	/// Graphics named in the modular list load as modular and start "idle1" when they have it; all
	/// others load cached and stay static.
	/// </summary>
	GenericAnimationSprite createAndAddBorderObject(string _gfx, GFXSprite _layer, List<string> _modular_graphics) {
		string tp;
		if (_modular_graphics.IndexOf(_gfx) == -1) {
			tp = "cached";
		} else {
			tp = "modular";
		}
		GenericAnimationSprite spr = Assets.getGenericSprite(_gfx, tp, true, 1f, -1, -1);
		this.addBorderObject(spr, _layer);
		if (_modular_graphics.IndexOf(_gfx) != -1) {
			string ss = "idle1";
			if (spr.isAnimation(ss)) {
				spr.playAnimation(ss, 0, 0, 0, null);
			}
		}
		return spr;
	}

	/// <summary>
	/// Covers a run of _num wall cells with pieces drawn at random from the config's sizes, each
	/// piece spanning size cells, then steps past them.
	/// </summary>
	void putBorders(GFXSprite _layer, int _num, JSONObject _borders, int _cell_x, int _cell_y, int _inc_x, int _inc_y, float _offset_x, float _offset_y, int _wide_inc_x, List<string> _modular_graphics) {
		int col;
		while (_num > 0) {
			int size = 9999;
			int tries = 100;
			// Draws a size until it fits the remaining run or is 1, giving up after 100 draws;
			// e.g. sizes [1,3] with 2 cells left keeps redrawing until 1 comes up.
			while ((size > 1 && size > _num) && tries-- > 0) {
				size = Funcs.JSONToInt(Funcs.randomArrayElement(_borders["sizes"]));
			}
			List<JSONObject> pieces = _borders["p" + size].list;
			float added_length = 0f;
			// On vertical edges a multi-cell piece is pushed down by its extra cells, e.g. size 3
			// with cell_height 64 adds 128 before the division by -100.
			if (_inc_y != 0 && size > 1) {
				added_length += (float)((size - 1) * this.board.cell_height);
			}
			string gfx = Funcs.randomArrayElement(pieces).str;
			GenericAnimationSprite spr = this.createAndAddBorderObject(gfx, _layer, _modular_graphics);
			spr.x = ((float)(_cell_x * this.board.cell_width) + (_offset_x * Main.getScaleX())) / 100f;
			spr.y = (((float)(_cell_y * this.board.cell_height) + (_offset_y * Main.getScaleY())) + added_length) / -100f - (2f * this.board.y);
			if (Main.useWideScreen() && _wide_inc_x != 0) {
				for (col = 0; col < Main.wideScreenExtraColumns(); col += 1) {
					// The first extra column uses widescreen_b2 pieces and every later column uses
					// widescreen_b3.
					int bi = col + 2;
					if (bi > 3) {
						bi = 3;
					}
					List<JSONObject> wide_pieces = _borders["widescreen_b" + bi].list;
					string gfx_b = Funcs.randomArrayElement(wide_pieces).str;
					spr = this.createAndAddBorderObject(gfx_b, _layer, _modular_graphics);
					// Extra columns sit one cell further out per column, to the left when the step
					// is -1 and to the right when it is 1, at the same height as the main piece.
					spr.x = ((float)((_cell_x + (_wide_inc_x * (col + 1))) * this.board.cell_width) + (_offset_x * Main.getScaleX())) / 100f;
					spr.y = (((float)(_cell_y * this.board.cell_height) + (_offset_y * Main.getScaleY())) + added_length) / -100f - (2f * this.board.y);
				}
			}
			_num -= size;
			_cell_x += (size * _inc_x);
			_cell_y += (size * _inc_y);
		}
	}
}

public class BorderObject {
	public GFXSprite parent;
	public GenericAnimationSprite sprite;
	public BorderObject(GFXSprite _parent, GenericAnimationSprite _sprite) {
		this.parent = _parent;
		this.sprite = _sprite;
	}
}

public class Secret {
	public string type;
	public List<string> recipes;
	public Secret(string _type, List<string> _recipes) {
		this.type = _type;
		this.recipes = _recipes;
	}

	/// <summary>
	/// A missing or non-list "recipes" field gives an empty recipe list rather than failing.
	/// </summary>
	public Secret(JSONObject _serialized) {
		this.type = _serialized["type"].str;
		List<string> rs = new List<string>();
		if (_serialized["recipes"].list != null) {
			for (int i_a = 0; i_a < _serialized["recipes"].list.Count; i_a += 1) {
				rs.Add(_serialized["recipes"].list[i_a].str);
			}
		}
		this.recipes = rs;
	}

	/// <summary>
	/// Produces the shape the JSON constructor reads back: a "type" string and a "recipes" array of
	/// strings.
	/// </summary>
	public JSONObject serialize() {
		JSONObject so = new JSONObject();
		so.AddField("type", this.type);
		JSONObject so_r = new JSONObject();
		for (int i_a = 0; i_a < this.recipes.Count; i_a += 1) {
			JSONObject recipe_obj = JSONObject.StringObject(this.recipes[i_a]);
			so_r.Add(recipe_obj);
		}
		so.AddField("recipes", so_r);
		return so;
	}
}
