/*
 * Keeps two lists of object types, banned objects and held trophies, which serialize and
 * deSerialize store and restore under matching keys. Banning or unbanning a game object switches
 * its floating and glow and, by default, also updates the banned list and reports the change to
 * Main.scribing. A trophy is granted by loading the boost room into a temporary world, finding a
 * free spot on a trophy table and writing the result back to Main.boost_room_data. Starting a
 * fresh career empties the banned list and places every held trophy again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Trophies {
	public List<string> banned_objects = new List<string>();
	public List<string> all_trophies = new List<string>();

    /// <summary>
    /// A type is banned if it is in the saved list, or, only while Main.timed_mode is on, if it
    /// appears in the "timed_banned_objects" config list, which is read on each call rather than
    /// kept in banned_objects.
    /// </summary>
    public bool isBannedObject(string _type) {
		if (banned_objects.Contains(_type)) {
			return true;
		} else if (Main.timed_mode) {
			List<JSONObject> timed_banned_objects = Assets.getConfig("timed_banned_objects").list;
			for (int i=0; i < timed_banned_objects.Count; i++) {
				if (timed_banned_objects[i].str == _type) {
					return true;
				}
			}
		}
		return false;
    }

	public JSONObject serialize() {
		JSONObject state = new JSONObject();
		state.SetField("all_trophies", Funcs.JSONFromList(all_trophies));
		state.SetField("banned_objects", Funcs.JSONFromList(banned_objects));
		return state;
	}

	public void deSerialize(JSONObject _state) {
		banned_objects = Funcs.JSONToList<string>(_state["banned_objects"]);
		all_trophies = Funcs.JSONToList<string>(_state["all_trophies"]);
	}

	// ##############
	// banned objects
	// ##############

	public int numBannedObjects() {
		return banned_objects.Count;
	}

	public void addBannedObject(string _type) {
		if (banned_objects.Contains(_type)) {
			Main.error("addBannedObject: type " + _type + " has already been added", true);
		}
		banned_objects.Add(_type);
	}

	public void removeBannedObject(string _type) {
		bool removed = banned_objects.Remove(_type);
		if (! removed) {
			Main.error("removeBannedObject: cant find type " + _type, true);
		}
	}

	/// <summary>
	/// With _add_to_list false, only the object's floating and glow change; the list and the
	/// scribing tracking are left alone.
	/// </summary>
	public void banObject(DORLERIO_GameObject _gobj, bool _add_to_list=true) {
    	_gobj.startFloating();
		_gobj.banGlowOn();
		if (_add_to_list) {
			addBannedObject(_gobj.type);
			Main.scribing.trackBanObject(_gobj.type);
		}
	}

	public void unbanObject(DORLERIO_GameObject _gobj, bool _remove_from_list=true) {
		_gobj.stopFloating(true);
		_gobj.banGlowOff();
		if (_remove_from_list) {
		    removeBannedObject(_gobj.type);
			Main.scribing.trackUnbanObject(_gobj.type);
		}
	}

	// ########################
	// object-in-room trophies
	// ########################

	public bool hasTrophy(string _type) {
		return all_trophies.Contains(_type);
	}

	public void addTrophyToRoom(string _type) {
		if (hasTrophy(_type)) {
			Main.error("addTrophyToRoom: already have this trophy: " + _type, true);
			return;
		}

		// look through the boost room for an empty table to place it on

		Game ctx = Main.game;
		// This runs before Main.boost_room_data is read into the temporary world.
		Main.initBoostRoom();

		World temp_world = new World(ctx, Boosts.BOOST_WORLD_WIDTH, Boosts.BOOST_WORLD_HEIGHT);
		temp_world.loadState(Main.boost_room_data);
		Board temp_board = Board.createEmptyBoard(ctx);

		// Each entry is a room grid position {x, y}. Rooms are tried in the order (3,2), (2,2),
		// (1,2), (0,2), and the first table slot that fits wins.
		List<List<int>> boost_room_rows = new List<List<int>> {
			new List<int>{3, 2},
			new List<int>{2, 2},
			new List<int>{1, 2},
			new List<int>{0, 2}
		};
		foreach (List<int> boost_room_row in boost_room_rows) {
			int grid_x = boost_room_row[0];
			int grid_y = boost_room_row[1];

			temp_board.clear();
			temp_world.load(temp_board, grid_x, grid_y, false, true);
			foreach (DORLERIO_GameObject gobj in temp_board.objects_list) {
				if (gobj.groupType() == "TROPHY_TABLE") {
					int table_width = gobj.getPartsWidth();
					for (int table_x=0; table_x < table_width; table_x++) {
						// A slot is a candidate only if nothing sits on the table at that x in row
						// 0.
						if (gobj.getObjectOnTopAt(table_x, 0) == null) {

							// check that the whole trophy object will fit on the table
							bool obj_fits = true;
							DORLERIO_GameObject temp_object = temp_board.gameObjectFactory(_type);
							if (temp_object.getDetail("parts")) {
								List<List<int>> parts = Funcs.JSONTo2DList<int>(temp_object.getDetail("parts"));
								foreach (List<int> part in parts) {
									// Every part's x offset must land on an empty slot inside the
									// table. For example, on a table 4 wide, a part at offset 1
									// placed from table_x 3 reaches 4, which is not less than 4,
									// so the trophy does not fit there.
									if (gobj.getObjectOnTopAt(table_x+part[0], 0) != null || table_x+part[0] >= table_width) {
										obj_fits = false;
									}
								}
							}

							if (obj_fits) {
								// create the new trophy object with "unseen_highlight" on it
								JSONObject details = new JSONObject();
								details.AddField("unseen_highlight", true);
								gobj.addObjectOnTop(_type, table_x, 0, details);

								// save temp_world to Main.boost_room_data and room.world (and current board if necessary)
								temp_world.save(temp_board, grid_x, grid_y);
								Main.boost_room_data = temp_world.serialize();
								if (Main.game != null && Main.game.game_mode == "boost_room") {
									Main.game.world.save(temp_board, grid_x, grid_y);
								}

								// add to the trophies list
								all_trophies.Add(_type);

								// destroy temp_board and temp_object
								temp_board.destroy();
								temp_object.dispose();
								return;
							}
						}
					}
				}
			}
		}

		// save temp_world to Main.boost_room_data
		temp_board.destroy();
		// Even when no slot was found, the temporary world is written back to
		// Main.boost_room_data.
		Main.boost_room_data = temp_world.serialize();

		Main.error("addTrophyToRoom: couldnt find an empty table to add trophy: " + _type, true);
	}

	/// <summary>
	/// Returns the first type in "trophies_order" that is not held yet and whose book_of_secrets
	/// position is not -1. Returns null when the config is missing or when no type qualifies.
	/// </summary>
	public string getNextTrophyToGive() {
		if (Assets.getConfig("trophies_order") == null) {
			Main.error("getNextTrophyToGive: trophies_order is undefined", true);
			return null;
		} else {
			foreach (JSONObject trophy_obj in Assets.getConfig("trophies_order").list) {
				string object_type = trophy_obj.str;
				if (! hasTrophy(object_type)) {
					if (Main.book_of_secrets.objectPosition(object_type) == -1) {
						// not discovered
						continue;
					} else {
						// found next trophy to give!
						return object_type;
					}
				}
			}
		}
		return null;
	}

	// reseting trophies lasts from starting a new career to the end of that career

	public void startNewCareer(bool _resurrecting) {
		Main.log("trophies startNewCareer resurrecting " + _resurrecting);
		if (! _resurrecting) {

			// banned objects
			Main.log("trophies startNewCareer re-add trophies");
			banned_objects = new List<string>();

			// trophies
			List<string> old_trophies = new List<string>(all_trophies);
			all_trophies.Clear();
			foreach (string trophy in old_trophies) {
				addTrophyToRoom(trophy);
			}
		}
	}
}
