/*
 * Moves an object one cell at a time toward or away from a target until its distance to it settles
 * at desired_dist. Each turn, loop adds speed to accumulated_steps and calls moveOneStep.
 * moveOneStep spends one step, picks the hero or objects of targetTypes as targets, and hands each
 * target to tryDestination. tryDestination scores the four directions with setDirection and
 * getDistance, can fall back to leaving through a wall into the neighbouring room, and then starts
 * the move. The move's completion callback calls moveOneStep again, so leftover steps chain within
 * the same turn. Other behaviours on the object can force-allow a stalker move, forbid it, or
 * react to it.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class Stalker : Behavior
{
	/// <summary>
	/// Target distance. When use_grabbed_item_for_distance is set and something is held, every
	/// distance check measures from the first held item instead of from this object.
	/// </summary>
	public int desired_dist = 0;
	/// <summary>
	/// When true, the object closes in on targets farther than desired_dist, but only within
	/// notice_distance. When false, it only backs away from targets nearer than desired_dist.
	/// </summary>
	public bool get_closer;
	public int notice_distance;
	public bool through_walls;
	public float speed = 0f;
	/// <summary>
	/// Fractional step budget: speed is added each turn and one unit is spent per step attempt, so
	/// a speed of 0.5 gives a step every second turn. It is saved on the game object's data.
	/// </summary>
	public float accumulated_steps = 0f;
	public bool stalk_grabbed = false;
	public bool only_if_grabbing = false;
	public bool dont_only_stalk_closest = false;
	/// <summary>
	/// A negative value leaves moves unlimited. Only successful moves toward targetTypes targets
	/// count toward it.
	/// </summary>
	public int max_moves;
	public bool use_grabbed_item_for_distance = false;
	/// <summary>
	/// Only this flag is saved. _walked_through_wall_this_load is not, so after a reload just this
	/// one is true, and init uses that to remove the leftover object.
	/// </summary>
	private bool _walked_through_wall = false;
	private bool _walked_through_wall_this_load = false;
	private int moves_ever = 0;
	public List<JSONObject> targetTypes = new List<JSONObject>();

	public Stalker(JSONObject _desired_dist, JSONObject _get_closer, JSONObject _notice_distance, JSONObject _through_walls, JSONObject _speed, JSONObject _targets, JSONObject _stalk_grabbed, JSONObject _only_if_grabbing, JSONObject _dont_only_stalk_closest, JSONObject _max_moves, JSONObject _use_grabbed_item_for_distance)
	{
		desired_dist = Funcs.JSONToInt(_desired_dist);
		get_closer = _get_closer.b;
		notice_distance = Funcs.JSONToInt(_notice_distance);
		through_walls = _through_walls?.b ?? false;
		speed = _speed.f;
		if (_targets != null)
		{
			targetTypes = _targets.list;
		}
		stalk_grabbed = _stalk_grabbed?.b ?? false;
        only_if_grabbing = _only_if_grabbing?.b ?? false;
		dont_only_stalk_closest = _dont_only_stalk_closest?.b ?? false;
		max_moves = Funcs.JSONToInt(_max_moves);
		use_grabbed_item_for_distance = _use_grabbed_item_for_distance?.b ?? false;
		moves_ever = 0;
	}

	public override JSONObject addSaveData(DORLERIO_GameObject _gobject, JSONObject _gameobj)
	{
		// accumulated_steps goes on the game object's own JSON, while walked_through_wall goes
		// into the behaviour record that is merged with the base data.
		_gameobj.SetField("accumulated_steps", accumulated_steps);
		JSONObject jsonObject = new JSONObject(); 
		jsonObject.AddField("walked_through_wall", _walked_through_wall);
		return Funcs.mergeObjects(jsonObject, base.addSaveData(_gobject, _gameobj));
	}

	public override void getLoadData(DORLERIO_GameObject _gobject, JSONObject _gameobj, JSONObject _behaviorobj)
	{
		base.getLoadData(_gobject, _gameobj, _behaviorobj);
		if (_behaviorobj != null)
		{
			_walked_through_wall = _behaviorobj.GetField("walked_through_wall").b;
		}
		accumulated_steps = _gameobj.GetField("accumulated_steps").f;
	}

	public override void init(DORLERIO_GameObject _gobject)
	{
		// An object restored after it had already left through a wall is removed, because a copy
		// of it was saved into the neighbouring room.
		if (_walked_through_wall && !_walked_through_wall_this_load)
		{
			Main.game.board.removeObject(_gobject);
			return;
		}
	}

	public override void loop(DORLERIO_GameObject _gobject)
	{
		// A negative max_moves skips this limit.
		if (max_moves >= 0 && moves_ever >= max_moves)
		{
			return;
		}
		
		if (_gobject.grabed_by != null)
		{
			return;
		}
		if (_gobject.hasBehaviorType("Stunned"))
		{
			return;
		}
		// Stops a second move from loop in the same turn. Steps chained from the move callback
		// call moveOneStep directly and bypass this check.
		if (_gobject.hasMovedThisTurn())
		{
			return;
		}
		if (only_if_grabbing && _gobject.items.Count == 0)
		{
			return;
		}
		// Example: speed 2.5 starting from 0 gives 2.5. The first step leaves 1.5, the chained
		// step leaves 0.5, and the next turn starts at 3.0.
		accumulated_steps += speed;
		moveOneStep(_gobject);
	}

	public void moveOneStep(DORLERIO_GameObject _gobject)
	{
		if (_gobject == null || _gobject.tile == null)
		{
			return;
		}
		if (accumulated_steps < 1f)
		{
			return;
		}
		// The step is spent before any destination is tried, so an attempt where no direction
		// helps still uses it up.
		accumulated_steps--;
		DORLERIO_GameObject dest_obj = _gobject;
		// Directions are judged by where the first held item would end up, so a carrier positions
		// what it holds.
		if (use_grabbed_item_for_distance && _gobject.items.Count > 0)
		{
			dest_obj = _gobject.items[0];
		}
		// With no target types the hero is the target, and these moves don't count toward
		// max_moves.
		if (targetTypes == null || targetTypes.Count == 0)
		{
			var dest_x = _gobject.game.hero.tile.cell_x;
			var dest_y = _gobject.game.hero.tile.cell_y;
			tryDestination(dest_x, dest_y, _gobject, dest_obj);
		}
		else
		{
			var target_objects = new List<DORLERIO_GameObject>();
			if (!dont_only_stalk_closest)
			{
				// getClosestObjectOfTypes can yield null, and the loop below skips it.
				target_objects.Add(Main.game.board.getClosestObjectOfTypes(_gobject, targetTypes, false));
			}
			else
			{
				target_objects = Main.game.board.getDistanceSortedObjectsOfTypes(_gobject, targetTypes);
			}
			foreach (var target_obj in target_objects)
			{
				if (target_obj == null || forceDontStalkTarget(target_obj) || target_obj == _gobject)
				{
					continue;
				}
				int dest_x = target_obj.tile.cell_x;
				int dest_y = target_obj.tile.cell_y;
				var distance = getDistance(_gobject, dest_x, dest_y);
				// Being at the desired distance from this target ends the whole search instead of
				// moving on to the next target.
				if (distance == desired_dist)
				{
					break;
				}
				// Evaluates as (not stalk_grabbed and target held by someone) or target held by
				// this object. Either case moves on to the next target.
				if (!stalk_grabbed && target_obj.grabed_by != null || _gobject.hasItem(target_obj))
				{
					continue;
				}
				if (tryDestination(dest_x, dest_y, _gobject, dest_obj))
				{
					moves_ever++;
					break;
				}
			}
		}
	}

	private bool tryDestination(int _dest_x, int _dest_y, DORLERIO_GameObject _gobject, DORLERIO_GameObject _direction_object)
	{
		// Example with get_closer, desired_dist 1 and notice_distance 5: distance 3 proceeds, 1 or
		// 0 stops, and 6 is out of notice range. Without get_closer and desired_dist 4: distance 2
		// proceeds to back away, and 4 or more stops.
		var current_dist = getDistance(_gobject, _dest_x, _dest_y);
		if (current_dist == desired_dist)
		{
			return false;
		}
		if (!get_closer && current_dist > desired_dist)
		{
			return false;
		}
		if (get_closer && current_dist <= desired_dist)
		{
			return false;
		}
		if (get_closer && current_dist > notice_distance)
		{
			return false;
		}
		// List order breaks ties: the first accepted direction among up, down, left, right wins.
		var pos_order = new List<string>()
		{
			"up",
			"down",
			"left",
			"right"
		};
		var selected_direction = string.Empty;
		foreach (var pos_direction in pos_order)
		{
			int next_x = _gobject.tile.cell_x + _gobject.game.directions[pos_direction]["x"];
			int next_y = _gobject.tile.cell_y + _gobject.game.directions[pos_direction]["y"];
			// from_x/from_y shift the measuring object (held item or self), while next_x/next_y
			// shift the stalker itself.
			int from_x = _direction_object.tile.cell_x + _direction_object.game.directions[pos_direction]["x"];
			int from_y = _direction_object.tile.cell_y + _direction_object.game.directions[pos_direction]["y"];
			var forced_found = false;
			// The first behaviour that force-allows this direction decides. If setDirection
			// accepts the direction the scan ends; otherwise the direction still goes through the
			// normal checks below.
			foreach (var behavior in _gobject.behaviors)
			{
				if (behavior.shouldForceAllowStalkerMove(_gobject, pos_direction))
				{
					if (setDirection(from_x, from_y, _gobject, _dest_x, _dest_y, ref selected_direction, pos_direction, current_dist))
                    {
						forced_found = true;
					}
					break;
				}
			}
			if (forced_found)
			{
				break;
			}
			var do_continue = false;
			foreach (var behavior in _gobject.behaviors)
			{
				if (behavior.shouldForceDisallowStalkerMove(_gobject, pos_direction))
				{
					do_continue = true;
					break;
				}
			}
			if (do_continue)
            {
				continue;
            }
			// canMove is bypassed for these specific cells near the board edges. Even then, the
			// direction is taken only if setDirection finds that it improves the distance.
			if ((_gobject.canMove(pos_direction, 1, new List<DORLERIO_GameObject>(), false) || (pos_direction == "left" && next_x == Main.game.board.board_width - 2 - 1) || (pos_direction == "right" && next_x == 2) || (pos_direction == "up" && next_y == Main.game.board.board_height - 2 - 1) || (pos_direction == "down" && next_y == 2)) && setDirection(from_x, from_y, _gobject, _dest_x, _dest_y, ref selected_direction, pos_direction, current_dist))
            {
				break;
            }
		}
		
		// Fallback when no on-board direction works. With through_walls set, the object steps into
		// an adjacent wall that setDirection accepts, and a copy of it is spawned in the next
		// room.
		if (string.Equals(selected_direction, string.Empty))
		{
			foreach (var pos_direction in pos_order)
			{
				int dest_x = _gobject.tile.cell_x + _gobject.game.directions[pos_direction]["x"];
				int dest_y = _gobject.tile.cell_y + _gobject.game.directions[pos_direction]["y"];
				int alt_x = _direction_object.tile.cell_x + _direction_object.game.directions[pos_direction]["x"];
				int alt_y = _direction_object.tile.cell_y + _direction_object.game.directions[pos_direction]["y"];
				if (!through_walls || Main.game.board.getObjectOfTypeAt(dest_x, dest_y, "wall") == null || !setDirection(alt_x, alt_y, _gobject, _dest_x, _dest_y, ref selected_direction, pos_direction, current_dist))
				{
					continue;
				}
				_walked_through_wall = (_walked_through_wall_this_load = true);
				Board board_obj = Board.createEmptyBoard(_gobject.game);
				int curr_room_x = _gobject.game.room_x;
				int curr_room_y = _gobject.game.room_y;
				int new_room_x = curr_room_x + _gobject.game.directions[pos_direction]["x"];
				int new_room_y = curr_room_y + _gobject.game.directions[pos_direction]["y"];
				// An out-of-range room keeps the current coordinate on that axis and shifts the
				// other axis by one. From room x 0, a new x of -1 reverts to 0, and y 2 becomes 1
				// while y 0 becomes 1.
				if (new_room_x < 0 || new_room_x >= _gobject.game.world.world_width)
				{
					new_room_x = curr_room_x;
					new_room_y = ((new_room_y != 0) ? (new_room_y - 1) : (new_room_y + 1));
				}
				if (new_room_y < 0 || new_room_y >= _gobject.game.world.world_height)
				{
					new_room_y = curr_room_y;
					new_room_x = ((new_room_x != 0) ? (new_room_x - 1) : (new_room_x + 1));
				}
				// The flag is held only while the neighbouring room is loaded into a throwaway
				// board, given a copy at a random spot, and saved back.
				DORLERIO_GameObject.world_generation_stage = true;
				_gobject.game.world.load(board_obj, new_room_x, new_room_y, false, true);
				board_obj.addObjectAtRandom(_gobject.type, null, null);
				_gobject.game.world.save(board_obj, new_room_x, new_room_y, null);
				DORLERIO_GameObject.world_generation_stage = false;
				board_obj.destroy();
				break;
			}
		}
		if (!string.Equals(selected_direction, string.Empty))
		{
			foreach (var behavior in _gobject.behaviors)
			{
				behavior.beforeStalkerMove(_gobject, selected_direction);
			}
			// The sound is keyed by the topmost parent's type.
			var top_object = _gobject;
			while (top_object.the_parent != null)
			{
				top_object = top_object.the_parent;
			}
			Sounds.playIfExists("Stalk_" + top_object.type, string.Empty);
			_gobject.moveDirection(selected_direction, 1, _gobject.game.generic_speed, delegate
			{
				// After walking through a wall, the original fades out over one second and is
				// removed. Otherwise the callback takes the next accumulated step.
				if (_walked_through_wall)
				{
					DOTween.To(() => _gobject.alpha, delegate (float x)
					{
						_gobject.alpha = x;
					}, 0f, 1f).OnComplete(delegate
					{
						if (_gobject.board != null)
						{
							_gobject.board.removeObject(_gobject);
						}
					}).SetId(_gobject);
				}
				else
				{
					moveOneStep(_gobject);
				}
			}, _gobject.game.pa_important, null);
			// Marked after the move starts, so loop won't begin another move this turn.
			_gobject.setMovedThisTurn();
			foreach (var behavior2 in _gobject.behaviors)
			{
				behavior2.afterStalkerMove(_gobject, selected_direction);
			}
			return true;
		}
		return false;
	}

	private bool setDirection(int _new_x, int _new_y, DORLERIO_GameObject _gobject, int _dest_x, int _dest_y, ref string _move_direction, string _direction, int _old_dist)
	{
		// Distance is measured with the candidate cell passed as the from position.
		int current_dist = getDistance(_gobject, _dest_x, _dest_y, _new_x, _new_y);

		if (current_dist == desired_dist)
		{
			_move_direction = _direction;
			return true;
		}
		// Only a strict improvement is accepted: with desired 0 and old 3, a new 2 passes, while a
		// new 3 or 4 fails.
		if (Mathf.Abs(current_dist - desired_dist) < Mathf.Abs(_old_dist - desired_dist))
		{
			_move_direction = _direction;
			return true;
		}
		return false;
	}

	private int getDistance(DORLERIO_GameObject _gobject, int _dest_x, int _dest_y, int _from_x = -9999, int _from_y = -9999)
	{
		DORLERIO_GameObject dest_obj;
		if (use_grabbed_item_for_distance && _gobject.items.Count > 0)
		{
			dest_obj = _gobject.items[0];
		}
		else
		{
			dest_obj = _gobject;
		}
		// -9999 is the sentinel for no from position.
		if (_from_x == -9999)
		{
			return dest_obj.getDistanceTo(_dest_x, _dest_y, -9999, -9999);
		}
		return dest_obj.getDistanceTo(_dest_x, _dest_y, _from_x, _from_y);
	}

	private bool forceDontStalkTarget(DORLERIO_GameObject _targetObj)
	{
		// A kid in the start room is never chased.
		if (_targetObj != null && _targetObj.type == "kid" && _targetObj.game != null && _targetObj.game.isStartRoom())
		{
			return true;
		}
		return false;
	}

	public override bool dontLoopOutsideNormalLimits()
	{
		return false;
	}
}
