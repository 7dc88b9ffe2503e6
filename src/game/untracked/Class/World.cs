/*
 * Builds a grid of rooms, keeps each one as JSON in the rooms store under an "x_y" key, and moves
 * rooms between that store and a live Board. generate places custom rooms, door pairs with key
 * requirements, planned objects and difficulty fill, building each room on one scratch board and
 * saving it. menu, tutorial and boostRoom build only the custom rooms tagged with their mode. load
 * and save copy one room between store and Board, and serialize and loadState copy the whole
 * store. Distance means Manhattan steps from the configured start room and drives keys, difficulty
 * and weather.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class World : GFXSprite
{
	public const int HOUSE_DOOR_X = 6;
	public const int HOUSE_DOOR_Y = 4;
	public const int DOOR_DEEPFOREST_X = 10;
	public const int DOOR_DEEPFOREST_Y = 8;
	public static bool TELEPORT_HERO_TO_CUSTOM_ROOM = true;
	public static bool TEST_TUTORIAL_BOARDS = false;

	public delegate void DoneDelegate();
	public delegate void ProgressDelegate(float _progress);

	public int world_width;
	public int world_height;
	public int objects_to_rescue;
	/// <summary>
	/// Maps the string form of a Point room position to the name of the custom room placed there;
	/// generate and buildMode reset it, and loadState restores it.
	/// </summary>
	public JSONObject placedCustomRooms = new JSONObject(JSONObject.Type.OBJECT);

	private Game game;
	/// <summary>
	/// The room store: each key comes from roomKey, and each value holds room_x, room_y, terrain,
	/// weather, an optional floor_text and an objects array whose entries carry type, cell_x,
	/// cell_y and optional data.
	/// </summary>
	private JSONObject rooms = new JSONObject(JSONObject.Type.OBJECT);

	public World(Game _game, int _width, int _height) : base("World")
	{
		name = "World";
		game = _game;
		world_width = _width;
		world_height = _height;
	}

	// ---------------------------------------------------------------- modes

	public void menu(DoneDelegate _done)
	{
		// Builds only the custom rooms whose mode is "menu", then calls _done synchronously, as
		// the other mode builders do.
		buildMode("menu");
		if (_done != null) _done();
	}

	public void tutorial(DoneDelegate _done)
	{
		buildMode("tutorial");
		// Size is recomputed from the built rooms as one past the largest room_x and room_y, e.g.
		// rooms at (0,0) and (2,1) give a 3 by 2 world; with no rooms it stays 0 by 0.
		world_width = 0;
		world_height = 0;
		foreach (JSONObject room in rooms.list)
		{
			world_width = Mathf.Max(world_width, Funcs.JSONToInt(room["room_x"]) + 1);
			world_height = Mathf.Max(world_height, Funcs.JSONToInt(room["room_y"]) + 1);
		}
		if (_done != null) _done();
	}

	public void boostRoom(DoneDelegate _done)
	{
		buildMode("boost_room");
		if (_done != null) _done();
	}

	public void generate(DoneDelegate _done, ProgressDelegate _progress)
	{
		// The static generation flag stays set while every room is built, and its previous value
		// is put back at the end.
		bool old_stage = DORLERIO_GameObject.world_generation_stage;
		DORLERIO_GameObject.world_generation_stage = true;
		rooms = new JSONObject(JSONObject.Type.OBJECT);
		placedCustomRooms = new JSONObject(JSONObject.Type.OBJECT);
		// Clamped to at least 1 by 1 so the loops below build at least one room.
		world_width = Mathf.Max(1, world_width);
		world_height = Mathf.Max(1, world_height);

		JSONObject custom_rooms = getCustomRooms();
		JSONObject home_def = null;
		// The custom room with mode "normal" becomes the home layout for the start room; if
		// several match, the last one in key order wins.
		foreach (string room_name in custom_rooms.keys)
		{
			if (custom_rooms[room_name]["mode"] != null && custom_rooms[room_name]["mode"].str == "normal") home_def = custom_rooms[room_name];
		}

		// Largest step distance from the start over the grid, used to spread weather; e.g. a 3 by
		// 3 world with the start at (1,1) gives 2.
		int max_dist = 0;
		for (int x = 0; x < world_width; x++)
		{
			for (int y = 0; y < world_height; y++)
			{
				max_dist = Mathf.Max(max_dist, roomDist(x, y, -1, -1));
			}
		}

		// custom rooms
		Dictionary<string, string> custom_at = new Dictionary<string, string>();
		// A forced custom room goes to a fixed spot beside the start and replaces random
		// placement; in that case nothing is added to Main.placed_custom_rooms.
		if (!string.IsNullOrEmpty(Main.force_custom_room))
		{
			Point pos = getCustomRoomPosForCustomForce();
			if (custom_rooms.HasField(Main.force_custom_room)) custom_at[roomKey((int)pos.x, (int)pos.y)] = Main.force_custom_room;
			else Main.error("World.generate: unknown custom room " + Main.force_custom_room);
		}
		else
		{
			foreach (string room_name in custom_rooms.keys)
			{
				JSONObject def = custom_rooms[room_name];
				// Skips mode-bound rooms, rooms already placed in an earlier generation and rooms
				// whose years list lacks the current year.
				if (def["mode"] != null || customRoomWasPlaced(room_name)) continue;
				if (def["years"] != null && !listContainsInt(def["years"], Main.current_year)) continue;

				List<RoomCount> candidates = new List<RoomCount>();
				for (int x = 0; x < world_width; x++)
				{
					for (int y = 0; y < world_height; y++)
					{
						int d = roomDist(x, y, -1, -1);
						// The start room and cells already holding a custom room are excluded, so
						// two custom rooms never share a cell.
						if (d == 0 || custom_at.ContainsKey(roomKey(x, y))) continue;
						candidates.Add(new RoomCount(x, y, d));
					}
				}
				if (candidates.Count == 0) continue;
				RoomCount chosen = Funcs.randomArrayElement(candidates);
				custom_at[roomKey(chosen.room_x, chosen.room_y)] = room_name;
				// The name and year recorded here make customRoomWasPlaced skip this room in later
				// generations.
				Main.placed_custom_rooms.Add(new List<string> { room_name, Main.current_year.ToString() });
			}
		}
		// Turns each "x_y" key back into a Point string for placedCustomRooms.
		foreach (KeyValuePair<string, string> pair in custom_at)
		{
			string[] xy = pair.Key.Split('_');
			placedCustomRooms.SetField(new Point(Convert.ToInt32(xy[0]), Convert.ToInt32(xy[1])).ToString(), pair.Value);
		}

		// doors between neighbours; the side nearer to the start room holds the keys
		List<string> key_types = new List<string>();
		List<TypeDifficulty> fill_types = new List<TypeDifficulty>();
		JSONObject object_types = Assets.getConfig("object_types");
		foreach (string type in object_types.keys)
		{
			JSONObject ot = object_types[type];
			if (isBanned(type) || isRescueType(type)) continue;
			int collapse_after = Funcs.JSONToInt(ot["collapse_after"]);
			// A type can key doors when adjacencies_start_at is nonzero and collapse_after is 0 or
			// at least that value: start 3 with collapse 2 is rejected, while start 3 with
			// collapse 0 or 4 is kept.
			if (ot["adjancencies_start_at"] != null && ot["adjancencies_start_at"].n != 0 && (collapse_after == 0 || collapse_after >= Funcs.JSONToInt(ot["adjancencies_start_at"]))) key_types.Add(type);
			// Fill weight is held at 1 or more, so a type with a positive fractional difficulty
			// still counts as at least 1.
			if (ot["difficulty"] != null && ot["difficulty"].f > 0) fill_types.Add(new TypeDifficulty(type, Mathf.Max(1, Funcs.JSONToInt(ot["difficulty"]))));
		}

		// One scratch board supplies the board size here and is reused to build every room below,
		// then destroyed.
		Board board = Board.createEmptyBoard(game);
		int bw = board.board_width;
		int bh = board.board_height;
		Dictionary<string, List<JSONObject>> doors = new Dictionary<string, List<JSONObject>>();
		// Each room links to its right neighbour (dir 0) and its lower neighbour (dir 1), so every
		// adjacent pair gets exactly one door, recorded in both rooms.
		for (int x = 0; x < world_width; x++)
		{
			for (int y = 0; y < world_height; y++)
			{
				for (int dir = 0; dir < 2; dir++)
				{
					int nx = x + (dir == 0 ? 1 : 0);
					int ny = y + (dir == 1 ? 1 : 0);
					if (nx >= world_width || ny >= world_height) continue;

					JSONObject def_a = roomDef(x, y, custom_at, home_def);
					JSONObject def_b = roomDef(nx, ny, custom_at, home_def);
					// The gap is 2 or 3 cells wide, and last keeps the final gap cell at or below
					// size-4; e.g. bh 14 and width 3 give last 8, and a start of 8 covers rows 8
					// to 10.
					int width = Funcs.randomNumber(2, 3);
					int last = (dir == 0 ? bh : bw) - 4 - width + 1;
					int start = Funcs.randomNumber(3, last);
					// Up to 20 draws look for a start where the cells one step inside each door
					// cell are free in both rooms' designed layouts; when all fail, the last draw
					// is kept unchecked.
					for (int tries = 0; tries < 20; tries++)
					{
						bool free = true;
						for (int i = 0; i < width; i++)
						{
							if (dir == 0) free = free && cellFreeInDef(def_a, bw - 4, start + i) && cellFreeInDef(def_b, 3, start + i);
							else free = free && cellFreeInDef(def_a, start + i, bh - 4) && cellFreeInDef(def_b, start + i, 3);
						}
						if (free) break;
						start = Funcs.randomNumber(3, last);
					}

					JSONObject cells_a = new JSONObject(JSONObject.Type.ARRAY);
					JSONObject cells_b = new JSONObject(JSONObject.Type.ARRAY);
					for (int i = 0; i < width; i++)
					{
						if (dir == 0)
						{
							// Door cells sit on column bw-3 of the left room and column 2 of the
							// right room, or on rows bh-3 and 2 for a vertical pair, which lets
							// buildRoom infer each door's side from its cell.
							cells_a.Add(cellJSON(bw - 3, start + i));
							cells_b.Add(cellJSON(2, start + i));
						}
						else
						{
							cells_a.Add(cellJSON(start + i, bh - 3));
							cells_b.Add(cellJSON(start + i, 2));
						}
					}

					int dist_a = roomDist(x, y, -1, -1);
					int dist_b = roomDist(nx, ny, -1, -1);
					// The room nearer the start holds the keys; on a tie, the first room of the
					// pair does.
					bool a_is_near = dist_a <= dist_b;
					int near_dist = a_is_near ? dist_a : dist_b;
					string near_key = a_is_near ? roomKey(x, y) : roomKey(nx, ny);
					JSONObject keys = new JSONObject(JSONObject.Type.ARRAY);
					// No keys are added when the near room is the start, when there are no key
					// types, or when the near room has a custom layout.
					if (near_dist > 0 && key_types.Count > 0 && !custom_at.ContainsKey(near_key))
					{
						string key_type = Funcs.randomArrayElement(key_types);
						// The count is the type's start value (at least 1) plus a random extra
						// bounded by min(2, near_dist-1), so farther rooms can demand more; a
						// positive collapse_after then caps it.
						int num = Mathf.Max(1, Funcs.JSONToInt(object_types[key_type]["adjancencies_start_at"])) + Funcs.randomNumber(0, Mathf.Min(2, near_dist - 1));
						int collapse_after = Funcs.JSONToInt(object_types[key_type]["collapse_after"]);
						if (collapse_after > 0) num = Mathf.Min(num, collapse_after);
						JSONObject key = new JSONObject(JSONObject.Type.OBJECT);
						key.AddField("type", key_type);
						key.AddField("num", num);
						keys.Add(key);
					}

					// Both rooms get a door pointing at the other; only the near side carries the
					// keys array, and the far side gets an empty one.
					addDoorDef(doors, roomKey(x, y), cells_a, nx, ny, a_is_near ? keys : new JSONObject(JSONObject.Type.ARRAY));
					addDoorDef(doors, roomKey(nx, ny), cells_b, x, y, a_is_near ? new JSONObject(JSONObject.Type.ARRAY) : keys);
				}
			}
		}

		// objects spread over the world: the year's extra objects, extra kids, parents and spirits
		List<ObjectLocation> locations = new List<ObjectLocation>();
		// Extra objects are first planned as ObjectLocation entries, then placed per room in the
		// build loop.
		JSONObject extra = Assets.getConfig("extra_objects_per_world");
		if (extra != null && extra.keys != null)
		{
			foreach (string entry_key in extra.keys)
			{
				planObjects(locations, entry_key, Funcs.JSONToInt(extra[entry_key]), max_dist, custom_at);
			}
		}
		if (game != null)
		{
			planObjects(locations, "kid", (int)game.getSpecialVar("num_extra_kids"), max_dist, custom_at);
			planObjects(locations, "parent", (int)game.getSpecialVar("num_parents_per_map"), max_dist, custom_at);
			if (object_types.HasField("spirit")) planObjects(locations, "spirit", (int)game.getSpecialVar("num_spirits_per_map"), max_dist, custom_at);
		}

		List<string> terrains = new List<string>();
		JSONObject terrain_types = Assets.getConfig("terrain_types");
		if (terrain_types != null && terrain_types.keys != null)
		{
			terrains.AddRange(terrain_types.keys);
		}
		// One terrain is picked for the whole world; "forest" is used only when the config lists
		// none.
		string world_terrain = terrains.Count > 0 ? Funcs.randomArrayElement(terrains) : "forest";
		List<string> weather_scale = Funcs.JSONToList<string>(Assets.getConfig("weather_scale"));

		float difficulty_multiplier = 1f;
		if (Main.boosts != null)
		{
			// Boost percentages scale every difficulty target, e.g. +20 and -10 give 1.1.
			difficulty_multiplier = (100f + Main.boosts.getBoostsProperties("increase_difficulty_percentage") - Main.boosts.getBoostsProperties("decrease_difficulty_percentage")) / 100f;
		}

		int total = world_width * world_height;
		int done = 0;
		for (int y = 0; y < world_height; y++)
		{
			for (int x = 0; x < world_width; x++)
			{
				string key = roomKey(x, y);
				int d = roomDist(x, y, -1, -1);
				JSONObject def = roomDef(x, y, custom_at, home_def);
				bool designed = def != null;
				buildRoom(board, def, x, y, doors.ContainsKey(key) ? doors[key] : new List<JSONObject>());
				// Objects carried over from the previous year return to their saved cell in this
				// room, with their saved data reapplied, unless that cell is already occupied.
				foreach (JSONObject persisted in Main.persist_next_year)
				{
					if (Funcs.JSONToInt(persisted["room_x"]) != x || Funcs.JSONToInt(persisted["room_y"]) != y || board.getObjectAt(Funcs.JSONToInt(persisted["cell_x"]), Funcs.JSONToInt(persisted["cell_y"])) != null) continue;
					DORLERIO_GameObject kept = board.createObjectAt(Funcs.JSONToInt(persisted["cell_x"]), Funcs.JSONToInt(persisted["cell_y"]), persisted["type"].str);
					if (kept != null) kept.getLoadData(copy(persisted["data"]));
				}

				// Holds, per key type, the largest count any door of this room asks for; e.g. two
				// doors needing 3 and 4 of one type give 4.
				Dictionary<string, int> key_needs = new Dictionary<string, int>();
				if (doors.ContainsKey(key))
				{
					foreach (JSONObject door in doors[key])
					{
						foreach (JSONObject door_key in door["keys"].list)
						{
							string kt = door_key["type"].str;
							key_needs[kt] = Mathf.Max(key_needs.ContainsKey(kt) ? key_needs[kt] : 0, Funcs.JSONToInt(door_key["num"]));
						}
					}
				}

				// Placement order is planned rescue objects, then enough key objects to meet each
				// door, then other planned objects, then difficulty fill, so earlier groups are
				// placed before the board fills up.
				foreach (ObjectLocation location in locations)
				{
					if (location.room_x == x && location.room_y == y && isRescueType(location.type)) addObjects(board, location.type, location.num_objects);
				}
				foreach (KeyValuePair<string, int> need in key_needs)
				{
					// Only the shortfall is added, counting objects of that type already on the
					// board: a need of 4 with 1 present adds 3, and a shortfall of 0 or less adds
					// nothing.
					addObjects(board, need.Key, need.Value - board.numObjectsOfType(need.Key));
				}
				foreach (ObjectLocation location in locations)
				{
					if (location.room_x == x && location.room_y == y && !isRescueType(location.type)) addObjects(board, location.type, location.num_objects);
				}

				// Only generated rooms away from the start get difficulty fill; custom and home
				// layouts keep their design.
				if (!designed && d > 0 && fill_types.Count > 0)
				{
					// The target grows with distance, e.g. min_difficulty 10, inc_difficulty 5 and
					// d 3 give 20 before the boost multiplier.
					float target = (Funcs.JSONToInt(Assets.getConfig("min_difficulty")) + (d - 1) * Funcs.JSONToInt(Assets.getConfig("inc_difficulty"))) * difficulty_multiplier;
					// Filling stops before empty space falls to 40% of (bw-6)*(bh-6); a 16 by 16
					// board gives 100 and a floor of 40.
					float min_empty = (bw - 6) * (bh - 6) * 0.4f;
					int fails = 0;
					// Only failed placements count toward the limit of 8; otherwise the loop ends
					// when no difficulty is missing or space reaches the floor.
					while (fails < 8)
					{
						List<float> space_and_difficulty = board.getEmptySpaceAndDifficulty();
						float missing = target - space_and_difficulty[1];
						// Index 0 is read as empty space and index 1 as the current difficulty.
						if (missing <= 0 || space_and_difficulty[0] <= min_empty) break;
						List<TypeDifficulty> fitting = new List<TypeDifficulty>();
						foreach (TypeDifficulty td in fill_types)
						{
							if (td.difficulty <= missing) fitting.Add(td);
						}
						// When every type is harder than what is missing, any fill type may be
						// picked, so a room can overshoot its target by one object.
						if (fitting.Count == 0) fitting = fill_types;
						TypeDifficulty picked = fitting[Funcs.randomNumber(0, fitting.Count - 1)];
						if (board.addObjectAtRandom(picked.object_name) == null) fails++;
					}
				}

				string weather = "";
				if (weather_scale.Count > 0)
				{
					// The weather index is round(d*(n-1)/max_dist): 4 entries, d 1 and max_dist 3
					// give index 1. The start room always gets entry 0, and the max_dist check
					// avoids dividing by zero.
					weather = weather_scale[max_dist == 0 ? 0 : (int)Mathf.Round((float)d * (weather_scale.Count - 1) / max_dist)];
				}
				// Floor text is stored only for rooms built from a custom or home definition that
				// has one.
				storeRoom(board, x, y, world_terrain, weather, designed && def["floor_text"] != null ? def["floor_text"].str : null);

				done++;
				// Progress goes out once per room, e.g. in 0.25 steps for a 2 by 2 world, and only
				// when the loading_screen module is on.
				if (_progress != null && ModulesConfig.getState("loading_screen"))
				{
					_progress((float)done / total);
				}
			}
		}

		board.destroy();
		DORLERIO_GameObject.world_generation_stage = old_stage;
		// Recounted over the whole store after every room is saved.
		countObjectsToRescue();
		if (Main.generating_test_worlds)
		{
			Main.scribing.trackGeneratedWorld(this, Main.current_year, Main.current_difficulty);
		}
		if (_done != null) _done();
	}

	// ---------------------------------------------------------------- special events

	public void unlockHouse(DORLERIO_GameObject _obj)
	{
		// The flag is raised before the null checks, so it is set even without a board.
		Main.unlocked_house_recently = true;
		if (_obj == null || _obj.board == null) return;
		DORLERIO_GameObject house = _obj.board.findObjectOfType("house_2");
		// Climbs to the topmost parent so the unlock animation plays on the root object.
		while (house != null && house.the_parent != null)
		{
			house = house.the_parent;
		}
		if (house != null)
		{
			house.requestAnimation("unlock", 1, 0, 0, null, false, false);
		}
	}

	public void unblockDeepForest(DORLERIO_GameObject _door)
	{
		if (_door == null || _door.board == null) return;
		Board board = _door.board;
		// Removal runs either when the open animation finishes or at once if requestAnimation
		// returns false; its checks skip a door that is already destroyed or off its tile.
		GenericAnimationSprite.AnimationDelegate remove = delegate
		{
			if (!_door.destroyed && _door.tile != null) board.removeObject(_door);
		};
		if (!_door.requestAnimation("open", 1, 0, 0, remove, false, false)) remove();
	}

	public void introduceCat(Hero _hero)
	{
		Main.cat_was_introduced = true;
		if (_hero == null || _hero.board == null) return;
		DORLERIO_GameObject cat = _hero.board.findObjectOfType("housecat_awake");
		if (cat == null) cat = _hero.board.findObjectOfType("housecat_sleeping");
		if (cat != null)
		{
			cat.requestAnimation("happy", 1);
		}
		if (_hero.game != null && _hero.game.the_ui != null)
		{
			_hero.game.the_ui.showBoostsText();
		}
	}

	public void playFirstTutorialRoomAnimations(Board _board)
	{
		DORLERIO_GameObject parent = _board.findObjectOfType("parent");
		if (parent == null) return;
		parent.showExclamation();
		parent.requestAnimation("trip", 0, 0, 0, null, false, false);
		if (game != null && game.the_weather != null)
		{
			game.the_weather.playAmbientSound("Parent_sob_tutorial_1");
		}
	}

	public static Point getCustomRoomPosForCustomForce()
	{
		int start_x = Funcs.JSONToInt(Assets.getConfig("start_room_x"));
		int start_y = Funcs.JSONToInt(Assets.getConfig("start_room_y"));
		// The forced room goes one column right of (1,1) when the start is (1,1), which keeps it
		// off the start; any other start gives (1,1).
		if (start_x == 1 && start_y == 1) return new Point(2, 1);
		return new Point(1, 1);
	}

	public static GFXSprite addSimpleText(GFXTextField _tf, Board _board)
	{
		// Fetches a sprite through GFXSprite.GetGFXSprite and nests the text field under it as
		// "the_text".
		GFXSprite text_sprite = GFXSprite.GetGFXSprite("World Simple Text");
		text_sprite.name = "World Simple Text";
		_tf.name = "the_text";
		text_sprite.addChild(_tf, true);
		return text_sprite;
	}

	// ---------------------------------------------------------------- room store

	public JSONObject serialize()
	{
		// Returns a deep copy made through a string round trip, so edits to the result don't reach
		// the live store.
		JSONObject state = new JSONObject(JSONObject.Type.OBJECT);
		state.AddField("world_width", world_width);
		state.AddField("world_height", world_height);
		state.AddField("objects_to_rescue", objects_to_rescue);
		state.AddField("placed_custom_rooms", placedCustomRooms);
		state.AddField("rooms", rooms);
		return copy(state);
	}

	public void loadState(JSONObject _state)
	{
		// A null state rebuilds the boost room layout instead of keeping the current store.
		if (_state == null)
		{
			boostRoom(null);
			return;
		}
		// Copied so the store shares no nodes with the caller's object.
		JSONObject state = copy(_state);
		// Missing size fields leave the current size in place.
		if (state["world_width"] != null) world_width = Funcs.JSONToInt(state["world_width"]);
		if (state["world_height"] != null) world_height = Funcs.JSONToInt(state["world_height"]);
		objects_to_rescue = Funcs.JSONToInt(state["objects_to_rescue"]);
		// A missing or non-object map is replaced by an empty one.
		placedCustomRooms = state["placed_custom_rooms"] != null && state["placed_custom_rooms"].type == JSONObject.Type.OBJECT ? state["placed_custom_rooms"] : new JSONObject(JSONObject.Type.OBJECT);
		rooms = state["rooms"] != null && state["rooms"].type == JSONObject.Type.OBJECT ? state["rooms"] : new JSONObject(JSONObject.Type.OBJECT);
	}

	public bool load(Board _board, int _room_x, int _room_y, bool _no_floor_text = false, bool _temporary = false)
	{
		// Returns false and leaves the board untouched when the room isn't stored.
		JSONObject room = getRoom(_room_x, _room_y);
		if (room == null) return false;

		_board.clear();
		if (room["terrain"] != null && !string.IsNullOrEmpty(room["terrain"].str)) _board.terrain_type = room["terrain"].str;
		_board.weather = room["weather"] != null && room["weather"].str != null ? room["weather"].str : "";

		JSONObject object_types = Assets.getConfig("object_types");
		List<JSONObject> doors = new List<JSONObject>();
		// Doors are set aside and created in a second pass, after every other object is on the
		// board.
		foreach (JSONObject entry in objectsOf(room))
		{
			string type = entry["type"].str;
			if (type == "door")
			{
				doors.Add(entry);
				continue;
			}
			if (!object_types.HasField(type))
			{
				Main.error("World.load: unknown object type " + type);
				continue;
			}
			DORLERIO_GameObject obj = _board.createObjectAt(Funcs.JSONToInt(entry["cell_x"]), Funcs.JSONToInt(entry["cell_y"]), type);
			// Saved data is applied only to objects that ended up on a tile.
			if (obj != null && obj.tile != null && entry["data"] != null)
			{
				obj.getLoadData(copy(entry["data"]));
			}
		}

		foreach (JSONObject entry in doors)
		{
			JSONObject data = entry["data"];
			int dest_room_x = Funcs.JSONToInt(data["dest_room_x"]);
			int dest_room_y = Funcs.JSONToInt(data["dest_room_y"]);
			int dest_cell_x = Funcs.JSONToInt(data["dest_cell_x"]);
			int dest_cell_y = Funcs.JSONToInt(data["dest_cell_y"]);
			List<JSONObject> keys = data["keys"] != null && data["keys"].list != null ? data["keys"].list : new List<JSONObject>();
			Door door = _board.createDoor(Funcs.JSONToInt(entry["cell_x"]), Funcs.JSONToInt(entry["cell_y"]), dest_room_x, dest_room_y, dest_cell_x, dest_cell_y, keys, data["cardinality"] != null ? data["cardinality"].str : null);
			if (door != null && !_temporary)
			{
				// Reads the destination door from the store; if it is saved as open, this door is
				// marked as opened from the other side. Temporary loads skip this step and the
				// floor text.
				JSONObject other_side = getObjectAt(dest_room_x, dest_room_y, dest_cell_x, dest_cell_y);
				if (other_side != null && other_side["type"].str == "door" && other_side["data"] != null && other_side["data"]["is_open"] != null && other_side["data"]["is_open"].b)
				{
					door.opened_in_the_other_side = true;
				}
			}
		}

		if (!_no_floor_text && !_temporary)
		{
			setFloorText(_board, room, _room_x, _room_y);
		}
		return true;
	}

	public void save(Board _board, int _room_x, int _room_y, List<DORLERIO_GameObject> _hero_items = null)
	{
		// Creates the room entry when it is missing, then replaces its whole objects array with
		// the board's current top-level objects.
		JSONObject room = getRoom(_room_x, _room_y);
		if (room == null)
		{
			room = newRoom(_room_x, _room_y, _board.terrain_type, _board.weather, null);
		}
		JSONObject list = new JSONObject(JSONObject.Type.ARRAY);
		// Iterates a copy of the board's list.
		foreach (DORLERIO_GameObject obj in new List<DORLERIO_GameObject>(_board.objects_list))
		{
			// Skips destroyed or tile-less objects, objects with a parent, the hero, objects
			// marked dont_save_it and the items passed in _hero_items.
			if (obj == null || obj.destroyed || obj.tile == null || obj.the_parent != null) continue;
			if (obj.type == "hero" || obj.dont_save_it) continue;
			if (_hero_items != null && _hero_items.Contains(obj)) continue;

			JSONObject entry = new JSONObject(JSONObject.Type.OBJECT);
			entry.AddField("type", obj.type);
			entry.AddField("cell_x", obj.tile.cell_x);
			entry.AddField("cell_y", obj.tile.cell_y);
			// Walls are stored with type and position only.
			if (obj.type != "wall")
			{
				JSONObject data = obj.generateSaveData();
				if (data != null)
				{
					data = copy(data);
					// Doors always store a keys array, which is empty if their data had none.
					if (obj.type == "door" && (data["keys"] == null || data["keys"].list == null))
					{
						data.SetField("keys", new JSONObject(JSONObject.Type.ARRAY));
					}
					entry.AddField("data", data);
				}
			}
			list.Add(entry);
		}
		room.SetField("objects", list);
	}

	/// <summary>
	/// Matches the cell against every cell an entry covers, its anchor plus the type's part
	/// offsets, so multi-cell objects are found from any of their cells; the first match in stored
	/// order wins.
	/// </summary>
	public JSONObject getObjectAt(int _room_x, int _room_y, int _cell_x, int _cell_y)
	{
		JSONObject room = getRoom(_room_x, _room_y);
		if (room == null) return null;
		foreach (JSONObject entry in objectsOf(room))
		{
			foreach (int[] cell in cellsOf(entry["type"].str, Funcs.JSONToInt(entry["cell_x"]), Funcs.JSONToInt(entry["cell_y"])))
			{
				if (cell[0] == _cell_x && cell[1] == _cell_y) return entry;
			}
		}
		return null;
	}

	/// <summary>
	/// Appends a new entry for the object at the given cell; a missing room is created with empty
	/// terrain and weather.
	/// </summary>
	public void setObjectAt(DORLERIO_GameObject _obj, int _room_x, int _room_y, int _cell_x, int _cell_y)
	{
		JSONObject room = getRoom(_room_x, _room_y);
		if (room == null) room = newRoom(_room_x, _room_y, "", "", null);
		JSONObject entry = new JSONObject(JSONObject.Type.OBJECT);
		entry.AddField("type", _obj.type);
		entry.AddField("cell_x", _cell_x);
		entry.AddField("cell_y", _cell_y);
		JSONObject data = _obj.generateSaveData();
		if (data != null) entry.AddField("data", copy(data));
		if (room["objects"] == null || room["objects"].type != JSONObject.Type.ARRAY) room.SetField("objects", new JSONObject(JSONObject.Type.ARRAY));
		room["objects"].Add(entry);
	}

	public void removeObject(int _room_x, int _room_y, JSONObject _obj)
	{
		JSONObject room = getRoom(_room_x, _room_y);
		if (room == null || _obj == null) return;
		List<JSONObject> list = objectsOf(room);
		// Removes by reference first; for a different JSON instance, such as a copy, the first
		// entry with the same type and anchor cell is removed instead.
		int index = list.IndexOf(_obj);
		if (index == -1)
		{
			for (int i = 0; i < list.Count; i++)
			{
				if (list[i]["type"].str == _obj["type"].str && Funcs.JSONToInt(list[i]["cell_x"]) == Funcs.JSONToInt(_obj["cell_x"]) && Funcs.JSONToInt(list[i]["cell_y"]) == Funcs.JSONToInt(_obj["cell_y"]))
				{
					index = i;
					break;
				}
			}
		}
		// objectsOf returns the stored list itself when there is one, so RemoveAt edits the room
		// in place.
		if (index != -1) list.RemoveAt(index);
	}

	public int countObjectsOfType(int _room_x, int _room_y, string _type)
	{
		int count = 0;
		JSONObject room = getRoom(_room_x, _room_y);
		if (room == null) return 0;
		foreach (JSONObject entry in objectsOf(room))
		{
			if (entry["type"].str == _type) count++;
		}
		return count;
	}

	public List<JSONObject> getDoors(int _room_x, int _room_y)
	{
		List<JSONObject> result = new List<JSONObject>();
		JSONObject room = getRoom(_room_x, _room_y);
		if (room == null) return result;
		foreach (JSONObject entry in objectsOf(room))
		{
			if (entry["type"].str == "door") result.Add(entry);
		}
		return result;
	}

	public string getTerrain(int _room_x, int _room_y)
	{
		JSONObject room = getRoom(_room_x, _room_y);
		if (room == null || room["terrain"] == null) return "";
		return room["terrain"].str;
	}

	/// <summary>
	/// Manhattan distance; passing -1,-1 as the second point means the configured start room, e.g.
	/// (3,1) against a start at (1,1) gives 2.
	/// </summary>
	public int roomDist(int _x1, int _y1, int _x2, int _y2)
	{
		if (_x2 == -1 && _y2 == -1)
		{
			_x2 = Funcs.JSONToInt(Assets.getConfig("start_room_x"));
			_y2 = Funcs.JSONToInt(Assets.getConfig("start_room_y"));
		}
		return Mathf.Abs(_x1 - _x2) + Mathf.Abs(_y1 - _y2);
	}

	/// <summary>
	/// Picks a stored room other than the given one whose start distance lies between _min_dist and
	/// _max_dist, optionally excluding the start, and that has a free spot for _type; count holds
	/// its number of free spots. With no candidate, it returns the given room's position.
	/// </summary>
	public List<int> getRandomBoard(int _tries, string _type, int _room_x, int _room_y, int _min_dist, int _max_dist = int.MaxValue, bool _not_start_room = false)
	{
		List<RoomCount> candidates = new List<RoomCount>();
		for (int x = 0; x < world_width; x++)
		{
			for (int y = 0; y < world_height; y++)
			{
				if (x == _room_x && y == _room_y) continue;
				JSONObject room = getRoom(x, y);
				if (room == null) continue;
				int d = roomDist(x, y, -1, -1);
				if (d < _min_dist || d > _max_dist || (_not_start_room && d == 0)) continue;
				int free = countFreeCells(room, _type);
				if (free > 0) candidates.Add(new RoomCount(x, y, free));
			}
		}
		if (candidates.Count == 0) return new List<int> { _room_x, _room_y };

		RoomCount picked = Funcs.randomArrayElement(candidates);
		// Redraws while the pick has 2 or fewer free spots, for up to _tries draws in all; e.g.
		// _tries 3 allows two redraws.
		for (int i = 1; i < _tries && picked.count <= 2; i++)
		{
			picked = Funcs.randomArrayElement(candidates);
		}
		return new List<int> { picked.room_x, picked.room_y };
	}

	/// <summary>
	/// Turns each door whose destination cell holds a stored wall into a wall on this board, except
	/// doors that need a "kid" key.
	/// </summary>
	public void updateExtraWalls(Board _board, int _room_x, int _room_y)
	{
		// A copy is iterated because the loop removes doors from the board.
		foreach (Door door in new List<Door>(_board.door_list))
		{
			JSONObject dest = getObjectAt(door.dest_room_x, door.dest_room_y, door.dest_cell_x, door.dest_cell_y);
			if (dest != null && dest["type"].str == "wall" && !door.hasKey("kid"))
			{
				int cell_x = door.tile.cell_x;
				int cell_y = door.tile.cell_y;
				_board.removeObject(door);
				_board.createObjectAt(cell_x, cell_y, "wall");
			}
		}
	}

	// ---------------------------------------------------------------- helpers

	private static string roomKey(int _x, int _y)
	{
		// E.g. (2,5) gives "2_5"; generate splits such keys back on '_'.
		return _x + "_" + _y;
	}

	private JSONObject getRoom(int _x, int _y)
	{
		// Callers treat a null result as no stored room.
		return rooms[roomKey(_x, _y)];
	}

	private JSONObject newRoom(int _x, int _y, string _terrain, string _weather, string _floor_text)
	{
		JSONObject room = new JSONObject(JSONObject.Type.OBJECT);
		room.AddField("room_x", _x);
		room.AddField("room_y", _y);
		room.AddField("terrain", _terrain ?? "");
		room.AddField("weather", _weather ?? "");
		if (_floor_text != null) room.AddField("floor_text", _floor_text);
		room.AddField("objects", new JSONObject(JSONObject.Type.ARRAY));
		// Replaces any room already stored at that key, so storeRoom always starts from an empty
		// objects array.
		rooms.SetField(roomKey(_x, _y), room);
		return room;
	}

	private static List<JSONObject> objectsOf(JSONObject _room)
	{
		JSONObject objects = _room["objects"];
		if (objects == null || objects.list == null) return new List<JSONObject>();
		return objects.list;
	}

	private static JSONObject copy(JSONObject _obj)
	{
		if (_obj == null) return null;
		// Deep copy by printing and reparsing; null stays null.
		return new JSONObject(_obj.ToString());
	}

	private static JSONObject cellJSON(int _x, int _y)
	{
		JSONObject cell = new JSONObject(JSONObject.Type.ARRAY);
		cell.Add(_x);
		cell.Add(_y);
		return cell;
	}

	private static JSONObject getCustomRooms()
	{
		JSONObject custom_rooms = Assets.getConfig("custom_rooms");
		// Missing config gives an empty object so callers can loop over its keys.
		if (custom_rooms == null || custom_rooms.keys == null) return new JSONObject(JSONObject.Type.OBJECT);
		return custom_rooms;
	}

	/// <summary>
	/// Returns the anchor cell plus each parts offset, e.g. anchor (4,5) with parts [1,0] and [0,1]
	/// covers (4,5), (5,5) and (4,6).
	/// </summary>
	private static List<int[]> cellsOf(string _type, int _x, int _y)
	{
		List<int[]> cells = new List<int[]> { new int[] { _x, _y } };
		JSONObject ot = Assets.getConfig("object_types")[_type];
		if (ot != null && ot["parts"] != null && ot["parts"].list != null)
		{
			foreach (JSONObject part in ot["parts"].list)
			{
				cells.Add(new int[] { _x + Funcs.JSONToInt(part[0]), _y + Funcs.JSONToInt(part[1]) });
			}
		}
		return cells;
	}

	private static bool isRescueType(string _type)
	{
		JSONObject ot = Assets.getConfig("object_types")[_type];
		return ot != null && ot["rescue_this"] != null && ot["rescue_this"].b;
	}

	private static bool isBanned(string _type)
	{
		// Nothing is banned when Main.trophies is null.
		return Main.trophies != null && Main.trophies.isBannedObject(_type);
	}

	private static bool listContainsInt(JSONObject _list, int _value)
	{
		if (_list == null || _list.list == null) return false;
		foreach (JSONObject item in _list.list)
		{
			// Only numeric items are compared.
			if (item.IsNumber && Funcs.JSONToInt(item) == _value) return true;
		}
		return false;
	}

	private static bool customRoomWasPlaced(string _name)
	{
		foreach (List<string> placed in Main.placed_custom_rooms)
		{
			if (placed.Count > 0 && placed[0] == _name) return true;
		}
		return false;
	}

	/// <summary>
	/// A missing or empty condition passes, and a leading ! negates the rest, so "!has_boost_x"
	/// holds when boost x is absent. An unknown condition logs an error and counts as true, or as
	/// false when negated.
	/// </summary>
	private static bool checkWhen(JSONObject _when)
	{
		if (_when == null || string.IsNullOrEmpty(_when.str)) return true;
		string condition = _when.str;
		bool negate = condition.StartsWith("!");
		if (negate) condition = condition.Substring(1);
		bool result = true;
		if (condition == "talk_to_mayor") result = Main.talk_to_mayor;
		else if (condition.StartsWith("has_boost_")) result = Main.boosts != null && Main.boosts.hasBoost(condition.Substring("has_boost_".Length));
		else Main.error("World: unknown condition " + condition);
		return negate ? !result : result;
	}

	/// <summary>
	/// Returns the custom layout placed at this cell, else the home layout for the start room, else
	/// null for a generated room.
	/// </summary>
	private JSONObject roomDef(int _x, int _y, Dictionary<string, string> _custom_at, JSONObject _home_def)
	{
		if (_custom_at.ContainsKey(roomKey(_x, _y))) return getCustomRooms()[_custom_at[roomKey(_x, _y)]];
		if (roomDist(_x, _y, -1, -1) == 0) return _home_def;
		return null;
	}

	private static bool cellFreeInDef(JSONObject _def, int _x, int _y)
	{
		// A null definition leaves every cell free.
		if (_def == null || _def["objects"] == null || _def["objects"].list == null) return true;
		foreach (JSONObject obj in _def["objects"].list)
		{
			// Objects whose when condition fails occupy no cells.
			if (!checkWhen(obj["when"])) continue;
			foreach (int[] cell in cellsOf(obj["type"].str, Funcs.JSONToInt(obj["x"]), Funcs.JSONToInt(obj["y"])))
			{
				if (cell[0] == _x && cell[1] == _y) return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Stores one door as {cells, to, keys} under a room key; buildRoom reads these fields.
	/// </summary>
	private static void addDoorDef(Dictionary<string, List<JSONObject>> _doors, string _key, JSONObject _cells, int _to_x, int _to_y, JSONObject _keys)
	{
		JSONObject door = new JSONObject(JSONObject.Type.OBJECT);
		door.AddField("cells", _cells);
		door.AddField("to", cellJSON(_to_x, _to_y));
		door.AddField("keys", _keys);
		if (!_doors.ContainsKey(_key)) _doors[_key] = new List<JSONObject>();
		_doors[_key].Add(door);
	}

	/// <summary>
	/// Plans _num single objects, each in a random room at distance 1 or more without a custom
	/// layout; a room can be drawn more than once.
	/// </summary>
	private void planObjects(List<ObjectLocation> _locations, string _type, int _num, int _max_dist, Dictionary<string, string> _custom_at)
	{
		if (_num <= 0) return;
		if (!Assets.getConfig("object_types").HasField(_type))
		{
			Main.error("World.generate: unknown object type " + _type);
			return;
		}
		// Banned types are dropped unless they are rescue objects.
		if (!isRescueType(_type) && isBanned(_type)) return;

		List<RoomCount> candidates = new List<RoomCount>();
		for (int x = 0; x < world_width; x++)
		{
			for (int y = 0; y < world_height; y++)
			{
				int d = roomDist(x, y, -1, -1);
				if (d < 1 || _custom_at.ContainsKey(roomKey(x, y))) continue;
				candidates.Add(new RoomCount(x, y, d));
			}
		}
		if (candidates.Count == 0) return;

		int[] dist_range = new int[] { 1, _max_dist };
		for (int i = 0; i < _num; i++)
		{
			RoomCount room = Funcs.randomArrayElement(candidates);
			_locations.Add(new ObjectLocation(_type, 1, room.room_x, room.room_y, dist_range, room.count, true));
		}
	}

	/// <summary>
	/// Stops at the first failed placement; a count of 0 or less adds nothing.
	/// </summary>
	private static void addObjects(Board _board, string _type, int _num)
	{
		for (int i = 0; i < _num; i++)
		{
			if (_board.addObjectAtRandom(_type) == null)
			{
				Main.log("World: no room left for " + _type);
				return;
			}
		}
	}

	/// <summary>
	/// Builds only the custom rooms tagged with _mode, at the room position in their definition,
	/// with empty terrain and the first weather_scale entry.
	/// </summary>
	private void buildMode(string _mode)
	{
		bool old_stage = DORLERIO_GameObject.world_generation_stage;
		DORLERIO_GameObject.world_generation_stage = true;
		rooms = new JSONObject(JSONObject.Type.OBJECT);
		placedCustomRooms = new JSONObject(JSONObject.Type.OBJECT);
		List<string> weather_scale = Funcs.JSONToList<string>(Assets.getConfig("weather_scale"));
		Board board = Board.createEmptyBoard(game);
		JSONObject custom_rooms = getCustomRooms();
		foreach (string room_name in custom_rooms.keys)
		{
			JSONObject def = custom_rooms[room_name];
			if (def["mode"] == null || def["mode"].str != _mode || def["room"] == null) continue;
			int x = Funcs.JSONToInt(def["room"][0]);
			int y = Funcs.JSONToInt(def["room"][1]);
			// Passing null doors makes buildRoom use the doors listed in the definition.
			buildRoom(board, def, x, y, null);
			storeRoom(board, x, y, "", weather_scale.Count > 0 ? weather_scale[0] : "", def["floor_text"] != null ? def["floor_text"].str : null);
		}
		board.destroy();
		DORLERIO_GameObject.world_generation_stage = old_stage;
		countObjectsToRescue();
	}

	/// <summary>
	/// Clears the board and adds walls, then places doors, designed objects and graves, in that
	/// order.
	/// </summary>
	private void buildRoom(Board _board, JSONObject _def, int _room_x, int _room_y, List<JSONObject> _doors)
	{
		_board.clear();
		_board.createWalls();
		int bw = _board.board_width;
		int bh = _board.board_height;

		List<JSONObject> doors = _doors;
		// A null list means the doors are read from the definition; an empty list means no doors.
		if (doors == null) doors = _def != null && _def["doors"] != null && _def["doors"].list != null ? _def["doors"].list : new List<JSONObject>();
		foreach (JSONObject door in doors)
		{
			List<JSONObject> keys = door["keys"] != null && door["keys"].list != null ? door["keys"].list : new List<JSONObject>();
			List<JSONObject> cells = door["cells"].list;
			for (int i = 0; i < cells.Count; i++)
			{
				int cx = Funcs.JSONToInt(cells[i][0]);
				int cy = Funcs.JSONToInt(cells[i][1]);
				// The side comes from the cell: column bw-3 is right, column 2 is left, row 2 is
				// up, and anything else is down; a column match wins at corners.
				string side = cx == bw - 3 ? "right" : (cx == 2 ? "left" : (cy == 2 ? "up" : "down"));
				int to_x = _room_x + (side == "right" ? 1 : (side == "left" ? -1 : 0));
				int to_y = _room_y + (side == "down" ? 1 : (side == "up" ? -1 : 0));
				// An explicit "to" overrides the neighbour room inferred from the side.
				if (door["to"] != null)
				{
					to_x = Funcs.JSONToInt(door["to"][0]);
					to_y = Funcs.JSONToInt(door["to"][1]);
				}
				// The destination defaults to the facing cell on the opposite edge, e.g. a right
				// door at (bw-3, 6) leads to (2, 6).
				int dest_x = side == "right" ? 2 : (side == "left" ? bw - 3 : cx);
				int dest_y = side == "down" ? 2 : (side == "up" ? bh - 3 : cy);
				// A "dest" array gives per-cell destinations that override the default.
				if (door["dest"] != null && door["dest"][i] != null)
				{
					dest_x = Funcs.JSONToInt(door["dest"][i][0]);
					dest_y = Funcs.JSONToInt(door["dest"][i][1]);
				}
				_board.createDoor(cx, cy, to_x, to_y, dest_x, dest_y, keys, side);
			}
		}

		if (_def == null || _def["objects"] == null || _def["objects"].list == null) return;
		JSONObject object_types = Assets.getConfig("object_types");
		foreach (JSONObject obj in _def["objects"].list)
		{
			string type = obj["type"].str;
			if (!checkWhen(obj["when"])) continue;
			if (!object_types.HasField(type))
			{
				Main.error("World: unknown object type " + type + " in room " + _room_x + " " + _room_y);
				continue;
			}
			DORLERIO_GameObject created = _board.createObjectAt(Funcs.JSONToInt(obj["x"]), Funcs.JSONToInt(obj["y"]), type);
			if (created != null && obj["details"] != null && obj["details"].keys != null)
			{
				foreach (string detail in obj["details"].keys)
				{
					created.setDetail(detail, copy(obj["details"][detail]));
				}
			}
		}
		if (_def["graves"] == null) return;
		// Creates one grave per recent career, up to the number of grave cells, cycling through
		// them: at career 5 with 3 cells, careers 2, 3 and 4 go to cells 2, 0 and 1.
		for (int career = Mathf.Max(0, Main.current_full_career - _def["graves"].Count); career < Main.current_full_career; career++)
		{
			JSONObject cell = _def["graves"][career % _def["graves"].Count];
			Grave.current_full_career = career;
			_board.createObjectAt(Funcs.JSONToInt(cell[0]), Funcs.JSONToInt(cell[1]), "grave");
		}
	}

	private void storeRoom(Board _board, int _room_x, int _room_y, string _terrain, string _weather, string _floor_text)
	{
		// newRoom replaces any stored entry, then save fills its objects from the board.
		newRoom(_room_x, _room_y, _terrain, _weather, _floor_text);
		save(_board, _room_x, _room_y);
	}

	private void countObjectsToRescue()
	{
		objects_to_rescue = 0;
		foreach (JSONObject room in rooms.list)
		{
			foreach (JSONObject entry in objectsOf(room))
			{
				if (isRescueType(entry["type"].str)) objects_to_rescue++;
			}
		}
	}

	/// <summary>
	/// Counts anchor cells where _type fits wholly inside the range 3 to size-4 without covering a
	/// stored object's cell or a cell orthogonally beside a door; the size is config board_width
	/// and board_height plus 4.
	/// </summary>
	private int countFreeCells(JSONObject _room, string _type)
	{
		int bw = Funcs.JSONToInt(Assets.getConfig("board_width")) + 4;
		int bh = Funcs.JSONToInt(Assets.getConfig("board_height")) + 4;
		// A padding of 8 keeps the neighbour marks in range: the check below admits cells 1 to
		// bw+6, so cell-1 and cell+1 stay within 0 to bw+7.
		bool[,] taken = new bool[bw + 8, bh + 8];
		bool[,] near_door = new bool[bw + 8, bh + 8];
		foreach (JSONObject entry in objectsOf(_room))
		{
			bool is_door = entry["type"].str == "door";
			foreach (int[] cell in cellsOf(entry["type"].str, Funcs.JSONToInt(entry["cell_x"]), Funcs.JSONToInt(entry["cell_y"])))
			{
				if (cell[0] < 1 || cell[1] < 1 || cell[0] >= bw + 7 || cell[1] >= bh + 7) continue;
				taken[cell[0], cell[1]] = true;
				if (is_door)
				{
					near_door[cell[0] - 1, cell[1]] = near_door[cell[0] + 1, cell[1]] = true;
					near_door[cell[0], cell[1] - 1] = near_door[cell[0], cell[1] + 1] = true;
				}
			}
		}

		int free = 0;
		for (int x = 3; x <= bw - 4; x++)
		{
			for (int y = 3; y <= bh - 4; y++)
			{
				bool fits = true;
				foreach (int[] cell in cellsOf(_type, x, y))
				{
					if (cell[0] < 3 || cell[1] < 3 || cell[0] > bw - 4 || cell[1] > bh - 4 || taken[cell[0], cell[1]] || near_door[cell[0], cell[1]]) fits = false;
				}
				if (fits) free++;
			}
		}
		return free;
	}

	/// <summary>
	/// Without floor_text, the board's text and message are cleared. Otherwise the message sprite
	/// is cached per game mode and room, and it is built only when absent or when its game object
	/// is gone.
	/// </summary>
	private void setFloorText(Board _board, JSONObject _room, int _room_x, int _room_y)
	{
		if (_room["floor_text"] == null)
		{
			_board.untranslated_floor_text = "";
			_board.floor_message = null;
			return;
		}
		string text_key = _room["floor_text"].str ?? "";
		string id = "world_" + (game != null ? game.game_mode : "") + "_" + roomKey(_room_x, _room_y);
		GFXSprite text_sprite = Board.getFloorMessage(id);
		if (text_sprite == null || text_sprite.gameObject == null)
		{
			// The key is translated, an empty key gives empty text, and size and position follow
			// Main's scale factors.
			GFXTextField text_field = Funcs.createQuickText(text_key == "" ? "" : Assets.translate(text_key), 0f, 0f, 250f * Main.getScaleX(), 300f * Main.getScaleY(), 0x31675Eu, Convert.ToInt32(24f * Main.getScaleX()), Assets.REGULAR_BOLD_FONT, "left");
			text_sprite = addSimpleText(text_field, _board);
			text_sprite.x = 3.3f * Main.getScaleX();
			text_sprite.y = -0.8f * Main.getScaleY();
			Board.setFloorMessage(id, text_sprite, text_key);
		}
		_board.untranslated_floor_text = text_key;
		_board.floor_message = text_sprite;
	}
}
