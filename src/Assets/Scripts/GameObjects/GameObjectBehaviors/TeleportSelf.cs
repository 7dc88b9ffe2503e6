/*
 * Makes an idle object teleport to another spot within its room every turns_consumed_each_teleport
 * turns, and it adds the while_teleporting behaviours on the waiting turns. The turn counter is
 * saved on the game object's data.
 */
using System.Collections.Generic;

public class TeleportSelf : Behavior
{
	public int turns_consumed_each_teleport;
	public List<JSONObject> while_teleporting;
	private int turns_consumed_so_far;

	public TeleportSelf(JSONObject _turns_consumed_each_teleport, JSONObject _while_teleporting)
	{
		turns_consumed_each_teleport = Funcs.JSONToInt(_turns_consumed_each_teleport);
		while_teleporting = _while_teleporting.list;
	}

	public override JSONObject addSaveData(DORLERIO_GameObject _gobject, JSONObject _gameobj)
	{
		_gameobj.SetField("turns_consumed_so_far", turns_consumed_so_far);
		return base.addSaveData(_gobject, _gameobj);
	}

	public override void getLoadData(DORLERIO_GameObject _gobject, JSONObject _gameobj, JSONObject _behaviorobj)
	{
		base.getLoadData(_gobject, _gameobj, _behaviorobj);
		turns_consumed_so_far = Funcs.JSONToInt(_gameobj.GetField("turns_consumed_so_far"));
	}

	public override void loop(DORLERIO_GameObject _gobject)
	{
		// Holding items, having already moved, or being grabbed pauses the countdown.
		if (_gobject.items.Count != 0)
		{
			return;
		}
		if (_gobject.hasMovedThisTurn())
		{
			return;
		}
		if (_gobject.grabed_by != null)
		{
			return;
		}
		turns_consumed_so_far++;
		_gobject.setMovedThisTurn();
		// Example: with a value of 3, turns one and two add the extra behaviours, and the third
		// turn teleports and resets the counter to 0.
		if (turns_consumed_so_far < turns_consumed_each_teleport)
		{
			_gobject.addExtraBehaviors(while_teleporting);
			return;
		}
		turns_consumed_so_far = 0;
		DORLERIO_GameObject top_object = _gobject;
		while (top_object.the_parent != null)
		{
			top_object = top_object.the_parent;
		}
		Sounds.playIfExists("Teleport_" + top_object.type, string.Empty);
		string teleport_type = _gobject.type;
		Point new_pos = _gobject.teleportToFixedRoom(_gobject.game.room_x, _gobject.game.room_y, null);
		// For these two types, the object is looked up afresh at the new position and the landing
		// animation is played on it.
		if (new_pos != null && (string.Equals(teleport_type, "ninjabear") || string.Equals(teleport_type, "tentacle_hidden")))
		{
			_gobject = _gobject.board.getObjectAt((int)new_pos.x, (int)new_pos.y);
			_gobject.the_ani_sprite.playAnimation("teleport_land", 1, 0, 0, null);
		}
	}
}
