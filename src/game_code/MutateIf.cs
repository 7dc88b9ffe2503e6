/*
 * Each loop tick, unless the object is grabbed, tests one configured condition. The condition can
 * be hero energy compared to a value, free moves around the object, a neighbouring type, or the
 * object's age detail. The object mutates when the condition holds and it is neither blocked by
 * the start-room rescue rule nor standing over a door.
 */
using UnityEngine;
using System.Collections.Generic;

public class MutateIf : Behavior {
	private string condition;
	private JSONObject value;
	private string new_type;
	private bool transfer_extra_parts;

	public MutateIf(JSONObject _condition, JSONObject _value, JSONObject _new_type, JSONObject _transfer_extra_parts) {
		condition = _condition.str;
		new_type = _new_type.str;
		value = _value;
		transfer_extra_parts = _transfer_extra_parts == null ? false : _transfer_extra_parts.b;
	}
	public override void loop(DORLERIO_GameObject _gobject) {
		if (_gobject.grabed_by != null) {
			return;
		}
		bool conditional = false;
		// Only the age conditions set this, and it is forwarded to mutate.
		bool detailsMattersForForceMutate = false; // this can be set to false for lazy specificity


		JSONObject temporay_value_holder = value;

		JSONObject temp_var_add = value;

		// A string value is resolved through the game's special variables into a number;
		// TypeAdjacent instead reads value.str directly.
		if(value != null && value.IsString) {
			if(!string.Equals(condition, "TypeAdjacent")){
				temporay_value_holder = new JSONObject();
			// special var could be either a value determined by level or by player (eg energy)
			// like "HeroEnergy==" (value == "<hero_energy>")
				temporay_value_holder.n = _gobject.game.getSpecialVar(value.str);
				}else{
					temp_var_add = new JSONObject();
					temp_var_add.Add(value.str);
				}
			}

		switch (condition) {
			case "HeroEnergy==":
				if (_gobject.game.hero.energy == temporay_value_holder.f) {
					conditional = true;
				}
				break;
			case "HeroEnergy<":
				if (_gobject.game.hero.energy < temporay_value_holder.f) {
					conditional = true;
				}
				break;
			case "HeroEnergy<=":
				if (_gobject.game.hero.energy <= temporay_value_holder.f) {
					conditional = true;
				}
				break;
			case "HeroEnergy>":
				if (_gobject.game.hero.energy > temporay_value_holder.f) {
					conditional = true;
				}
				break;
			case "HeroEnergy>=":
				if (_gobject.game.hero.energy >= temporay_value_holder.f) {
					conditional = true;
				}
				break;
			case "Cornered":
				if(checkCornered(_gobject)) {
					conditional = true;
				}
				break;
			case "!Cornered":
				if(!checkCornered(_gobject)) {
					conditional = true;
				}
				break;
			case "Surrounded":
				if(checkSurrounded(_gobject)) {
					conditional = true;
				}
				break;
			case "!Surrounded":
				if(!checkSurrounded(_gobject)) {
					conditional = true;
				}
				break;
			case "TypeAdjacent":
				if(checkTypeAdjacent(_gobject, value.str)) {
					conditional = true;
				}
				break;
			// A missing age detail makes every age condition false.
			case "Age>=":
				if(_gobject.getDetail("age") != null
				&& _gobject.getDetail("age").f >= temporay_value_holder.f
				) {
					conditional = true;
				}
				detailsMattersForForceMutate = true;
				break;
			case "Age<=":
				if (_gobject.getDetail("age") != null
				&& _gobject.getDetail("age").f <= temporay_value_holder.f
				) {
					conditional = true;
				}
				detailsMattersForForceMutate = true;
				break;
			case "Age>":
				if(_gobject.getDetail("age") != null
				&& _gobject.getDetail("age").f > temporay_value_holder.f
				) {
					conditional = true;
				}
				detailsMattersForForceMutate = true;
				break;
			case "Age<":
				if(_gobject.getDetail("age") != null
				&& _gobject.getDetail("age").f < temporay_value_holder.f
				) {
					conditional = true;
				}
				detailsMattersForForceMutate = true;
				break;
			// Equality is tested within a 0.00001 tolerance, since age is a float.
			case "Age==":
				if(_gobject.getDetail("age") != null
				&& Mathf.Abs(_gobject.getDetail("age").f - temporay_value_holder.f) < 0.00001f
				) {
					conditional = true;
				}
				detailsMattersForForceMutate = true;
				break;
			// An unknown condition is logged and leaves conditional false, so nothing mutates.
			default:
				Main.error("unknown MutateIf condition: " + condition);
				break;
		}
		if(forceDontMutate(_gobject)) {
			return;
		}
		if (conditional) {
			_gobject.mutate(new_type, transfer_extra_parts, detailsMattersForForceMutate);
		}
	}
	/// <summary>
	/// Counts the directions in which a one-cell move is possible, with the hero passed in the
	/// canMove list; one free direction or fewer counts as cornered.
	/// </summary>
	private bool checkCornered(DORLERIO_GameObject _gobject) {
		List<string> directions = new List<string>() {
			"up", "down", "left", "right"
		};
		int possible_moves = 0;
		foreach(string direction in directions) {
			if(_gobject.canMove(direction, 1, new List<DORLERIO_GameObject>() { _gobject.game.hero }, false)) {
				possible_moves += 1;
			}
		}
		return possible_moves <= 1;
	}
	/// <summary>
	/// Like checkCornered but with an empty list, and only zero free directions counts.
	/// </summary>
	private bool checkSurrounded(DORLERIO_GameObject _gobject) {
		List<string> directions = new List<string>() {
			"up", "down", "left", "right"
		};
		int possible_moves = 0;
		foreach(string direction in directions) {
			if(_gobject.canMove(direction, 1, new List<DORLERIO_GameObject>(), false)) {
				possible_moves += 1;
			}
		}
		return possible_moves <= 0;
	}

	/// <summary>
	/// Looks at the four neighbours for an ungrabbed object of the type; asking for "flame" also
	/// matches "fire".
	/// </summary>
	private bool checkTypeAdjacent(DORLERIO_GameObject _gobject, string _type) {
		List<string> directions = new List<string>() {
			"up", "down", "left", "right"
		};
		foreach(string direction in directions) {
			int dir_x = _gobject.game.directions[direction]["x"];
			int dir_y = _gobject.game.directions[direction]["y"];
			DORLERIO_GameObject next_obj = Main.game.board.getObjectAt(_gobject.tile.cell_x + dir_x, _gobject.tile.cell_y + dir_y);
			if (next_obj != null && next_obj.type == _type && next_obj.grabed_by == null) {
				return true;
			}
			if(next_obj != null && next_obj.grabed_by == null && next_obj.type == "fire" && _type == "flame") {
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Unlike MutateAfter, this blocks the change when the rescue_this detail is missing as well as
	/// when it is true, and also whenever the object stands over a door.
	/// </summary>
	private bool forceDontMutate(DORLERIO_GameObject _gobject) {
		if(_gobject != null && _gobject.game != null && _gobject.game.isStartRoom()) {
			if(_gobject.getDetail("rescue_this") == null || _gobject.getDetail("rescue_this").b) {
				if(!Assets.getConfig("object_types")[new_type].HasField("rescue_this")) {
					return true;
				}
			}
		}

		if(checkIfOverDoor(_gobject)) {
			return true;
		}

		return false;
	}

	public bool checkIfOverDoor(DORLERIO_GameObject _gobject) {
		// Over a door means the tile's first object of type "door" is a Door.
		Door _door = _gobject.tile.getFirstObjectOfType("door") as Door;
		if(_door == null) {
			return false;
		}else{
			return true;
		}
	}

}
