/*
 * Mutates an object after a push, based on a list of configured conditions. Conditions are checked
 * in order, and the first one whose direction matches and whose distance falls within its
 * inclusive min and max range sets the new type. Later conditions are ignored even if the
 * start-room rescue rule then blocks the change.
 */
using UnityEngine;
using System.Collections.Generic;

public class MutateWhenPushed : Behavior {
	private List<JSONObject> conditions;
	private JSONObject value;
	private string new_type;
	//-------------------------------------

	//-------------------------------------
	public MutateWhenPushed(JSONObject _conditions) {
		conditions = _conditions.list;
	}
	//-------------------------------------

	//-------------------------------------
	public override void afterPushed(DORLERIO_GameObject _gobject, string _direction, int _distance, bool _pushed_by_player, bool _charge_push = false) {
		foreach(JSONObject oneCondition in conditions) {
			if(gp(oneCondition, "direction").str == _direction
			&& _distance >= Funcs.JSONToInt(gp(oneCondition, "min_distance"))
			&& _distance <= Funcs.JSONToInt(gp(oneCondition, "max_distance"))
			) {
				// Stored before the check because forceDontMutate reads new_type.
				new_type = gp(oneCondition, "mutate_into").str;
				if(forceDontMutate(_gobject)) {
					return;
				}
				_gobject.mutate(gp(oneCondition, "mutate_into").str);
				return;
			}
		}
	}
	private JSONObject gp(JSONObject _obj, string _var) {
		if(!_obj.HasField(_var)) {
			// A missing property is logged, but the indexer result is still returned.
			Main.error("MutateWhenPushed: cant find property " + _var);
		}
		return _obj[_var];
	}
	private bool forceDontMutate(DORLERIO_GameObject _gobject) {
		if(_gobject != null && _gobject.game != null && _gobject.game.isStartRoom()) {
			if(_gobject.getDetail("rescue_this") != null && _gobject.getDetail("rescue_this").b) {
				// Here the target type must have rescue_this set to true, not merely present.
				if(!Assets.getConfig("object_types")[new_type]["rescue_this"].b) {
					return true;
				}
			}
		}
		return false;
	}
	//-------------------------------------
}
