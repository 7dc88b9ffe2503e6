/*
 * On init, shows the named chatter unless creachedGoal() is true in normal mode in the start room;
 * with in_home_room_only set, it shows only in the start room.
 */
using UnityEngine;

public class ChatterOnEnter : Behavior  
{
	private string chatter_name;
	bool in_home_room_only;
	
	public ChatterOnEnter(JSONObject _chatter_name,JSONObject _in_home_room_only){
		chatter_name = _chatter_name.str;
		if(_in_home_room_only != null){
			in_home_room_only = _in_home_room_only.b;
		}
	}
	
	public override void init(DORLERIO_GameObject _gobject){
		if(_gobject.game.game_mode == "normal" && _gobject.game.isStartRoom() && _gobject.game.creachedGoal()){
			return;
		}
		if(!in_home_room_only || _gobject.game.isStartRoom()){
			_gobject.showChatter(chatter_name,-1,-1,true,true);
		}
	}
}
