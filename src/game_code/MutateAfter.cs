/*
 * Turns an object into another type after a set number of loop ticks. The countdown pauses while
 * the object is grabbed or while the start-room rule forbids the change. The remaining count and
 * the target type are saved and restored.
 */
using UnityEngine;

public class MutateAfter : Behavior {
	private int loops_before_mutation;
	private string new_type;
	//-------------------------------------

	//-------------------------------------
	public MutateAfter(JSONObject _loops_before_mutation, JSONObject _new_type) {
		loops_before_mutation = Funcs.JSONToInt(_loops_before_mutation);
		new_type = _new_type.str;
	}
	//-------------------------------------

	//-------------------------------------
	public override void loop(DORLERIO_GameObject _gobject) {
		if (_gobject.grabed_by != null) {
			return;
		}
		
		if(forceDontMutate(_gobject)) {
			return;
		}

		// Post-decrement: starting at 2, the ticks see 2, 1, then 0, so the mutation happens on
		// the third tick. The counter keeps going negative, so later ticks call mutate again if
		// the behaviour survives.
		if(loops_before_mutation-- <= 0) {
			_gobject.mutate(new_type);
		}
	}
	public override JSONObject addSaveData(DORLERIO_GameObject _gobject, JSONObject _gameobj) {
		JSONObject save_data = new JSONObject();
		save_data.AddField("loops_before_mutation", loops_before_mutation);
		save_data.AddField("new_type", new_type);
		return Funcs.mergeObjects(save_data, base.addSaveData(_gobject, _gameobj));
	}

	public override void getLoadData(DORLERIO_GameObject _gobject, JSONObject _gameobj, JSONObject _behaviorobj) {
		base.getLoadData(_gobject, _gameobj, _behaviorobj);
		if (_behaviorobj != null) {
			loops_before_mutation = Funcs.JSONToInt(_behaviorobj["loops_before_mutation"]);
			new_type = _behaviorobj["new_type"].str;
		}
	}
	/// <summary>
	/// In the start room, an object marked rescue_this is never mutated into a type whose config
	/// lacks a rescue_this field.
	/// </summary>
	private bool forceDontMutate(DORLERIO_GameObject _gobject) {
		if(_gobject != null && _gobject.game != null && _gobject.game.isStartRoom()) {
			if(_gobject.getDetail("rescue_this") != null && _gobject.getDetail("rescue_this").b) {
				if(!Assets.getConfig("object_types")[new_type].HasField("rescue_this")) {
					return true;
				}
			}
		}
		return false;
	}
	//-------------------------------------
}
