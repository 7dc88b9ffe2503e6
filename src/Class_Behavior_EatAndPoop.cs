/*
 * Drives a state machine that eats neighbouring food, digests for a number of turns and then emits
 * a poop object. loop switches on state. In search_food it calls eatAndMove, which tries the main
 * object and then each part through eatAndMovePart, until enough food is eaten or none is left on
 * the board. In process_food it counts down processing_food and then spawns the poop in the
 * direction with the most free room, either directly or through poopCenter's flying sprite. pushed
 * sends it back to searching, and addSaveData and getLoadData persist the changing fields.
 */
using UnityEngine;
using System.Collections.Generic;

public class EatAndPoop : Behavior  
{
	private string initial_state; //default search_food
	/// <summary>
	/// One of "search_food", "process_food" or "sleeping"; only the first two are set here, and
	/// sleeping only dims the object.
	/// </summary>
	private string state; //default search_food
	private int food_eaten = 0;
	/// <summary>
	/// Turns left before pooping, decremented once per process_food loop.
	/// </summary>
	private int processing_food = 0;
	private int min_food_needed;
	private int max_food_needed;
	private string[] food_type;
	private string poop_type;
	private bool poop_from_center = true;
	private bool poop_in_place;
	
	
	private int digestion_time; // in turns: before pooping needs X turns of digestion
	
	//For oruga boss, when it hits obstacle it stops digesting and poops
	private bool poop_immediately;
	
	/// <summary>
	/// When true, eaten food is always removed rather than sent to a random board.
	/// </summary>
	private bool never_teleport_food;
	
	/// <summary>
	/// Poop type, the from-center flag and the three counts are read without null checks, so they
	/// must be present; poop_immediately starts in process_food with food_eaten already at the
	/// maximum and no digestion left.
	/// </summary>
	public EatAndPoop(JSONObject _food_type,JSONObject _poop_type,JSONObject _min_food_needed,JSONObject _max_food_needed,JSONObject _digestion_time,JSONObject _poop_from_center,JSONObject _poop_immediately,JSONObject _never_teleport_food)
	{		
		if(_food_type != null && _food_type.list != null){
			food_type = new string[_food_type.list.Count];
			for(int i=0; i<food_type.Length; i++){
				food_type[i] = _food_type.list[i].str;
			}
		}
		
		poop_type = _poop_type.str;
		
		poop_from_center = (bool)_poop_from_center;
		
		min_food_needed = System.Convert.ToInt32(_min_food_needed.i);
		
		max_food_needed = System.Convert.ToInt32(_max_food_needed.i);
		
		digestion_time = System.Convert.ToInt32(_digestion_time.i);
		
		if(_poop_immediately!=null){
			poop_immediately = _poop_immediately.b; //If true it will poop as soon as it stops eating
		}
		
		initial_state = "search_food";
		state = initial_state;
		
		if(_never_teleport_food!=null){
			never_teleport_food = _never_teleport_food.b;
		}
		
		if(poop_immediately){
			food_eaten = max_food_needed;
			processing_food = 0;
			state = "process_food";
		}
	}

	
	public bool  eatAndMovePart(DORLERIO_GameObject _gobject)
	{
		// Movement uses the part's direct parent as the body; food is eaten from cells next to
		// this part.
		DORLERIO_GameObject _parent_object = _gobject;
		
		if(_parent_object.the_parent!=null){
			_parent_object = _parent_object.the_parent;
		}
		
		string[] _allDir = new string[4]{"left","right","up","down"};
		for(int i=0; i<_allDir.Length; i++){
			int _pos_x = _gobject.tile.cell_x+_gobject.game.directions[_allDir[i]]["x"];
			int _pos_y = _gobject.tile.cell_y+_gobject.game.directions[_allDir[i]]["y"];
			
			if(!Main.game.board.outOfLimits(_pos_x,_pos_y)){
				
				DORLERIO_GameObject _obj = Main.game.board.getObjectAt(_pos_x,_pos_y);
				
				bool _is_a_food = false;
				if(_obj != null){
					for(int j=0; j<food_type.Length; ++j){
						if(food_type[j] == _obj.type){
							_is_a_food = true;
							break;
						}
					}
				}
				
				// The food must not be held and must not be one of the body's own parts, and the
				// body must be able to step one cell that way with the food ignored, since the
				// food is about to leave that cell.
				if(_obj!=null && _is_a_food && _obj.grabed_by==null && _parent_object.the_childs.IndexOf(_obj)==-1 && _parent_object.canMove(_allDir[i],1,new List<DORLERIO_GameObject>{_obj})){
					
					// The food is teleported to a random board when teleporting is allowed and
					// either nothing is pooped or the food has an eternal detail; otherwise it is
					// removed.
					if(!never_teleport_food && (poop_type == null || _obj.getDetail("eternal")!=null)){
						_obj.moveToRandomBoard();
					}else{
						Main.game.board.removeObject(_obj);
					}
					
					// The body steps into the freed cell.
					_parent_object.moveDirection(_allDir[i],1,_gobject.game.generic_speed,null,_gobject.game.pa_important);
					Sounds.playIfExists("EatAndMove_"+_gobject.type,"EatAndMove_default_sound");
					_parent_object.requestAnimation("eat",1,0,0,null,false,true);
					
					food_eaten++;
					// At most one food is eaten per call.
					return true;
				}
			}//if(!_gobject.game.board.outOfLimits(_pos_x,_pos_y))
			
		} //for until 4
		return false;
	}//eatAndMovePart()
	
	/// <summary>
	/// Tries the main object first and then each part in order; returns true after the first bite.
	/// </summary>
	public bool  eatAndMove (DORLERIO_GameObject _gobject)
	{
		if(_gobject.grabed_by != null){
			return false;
		}
		if(eatAndMovePart(_gobject)){
			return true;
		}
		for(int k=0;k<_gobject.the_childs.Count;k++){
			if(eatAndMovePart(_gobject.the_childs[k])){
				return true;
			}
		}
		
		return false;
	}//eatAndMove()
	
	/// <summary>
	/// Any push interrupts digestion and returns to searching; food_eaten is kept.
	/// </summary>
	public override void  pushed (DORLERIO_GameObject _gobject,string _direction,int _distance,bool _pushed_by_player)
	{
		state = "search_food";
	}//pushed()
	
	public override void  loop (DORLERIO_GameObject _gobject)
	{
		if(_gobject.hasBehaviorType("Stunned")){
			return;
		}
		switch(state){
			case "sleeping":
				_gobject.alpha=0.7f;
			break;
			case "search_food":
				// When full, it switches to digesting, or with no poop type it starts over with
				// the count cleared. When digesting, loop runs again at once so the first
				// countdown step happens this turn, before the moved-this-turn check.
				if(food_eaten>=max_food_needed){
					state = "process_food";
					if(poop_type==null){
						state=initial_state;
						food_eaten = 0;
					}
					
					processing_food = digestion_time;
					
					if(string.Equals(state,"process_food")){
						loop(_gobject);
					}
					return;
				}
				if(_gobject.hasMovedThisTurn()){
					return;
				}
				_gobject.alpha=1f;
				// When nothing was eaten and no food of any listed type remains on the board,
				// digestion starts with what has been eaten so far.
				if(!eatAndMove(_gobject)){
					bool NO_FOOD = true;
					for(int k=0; k<food_type.Length; k++){
						if(Main.game.board.numObjectsOfType(food_type[k]) != 0){
							NO_FOOD = false;
							break;
						}
					}
					if(NO_FOOD){
						state = "process_food";
						if(poop_type==null){
							state=initial_state;
						}
						processing_food = digestion_time;
					}
				}else{
					_gobject.setMovedThisTurn();
				}
				break;
			case "process_food":
				if(poop_type==null){
					state = initial_state;
				}
				if(Main.timed_mode && DORLERIOResources.resource_types.Contains(poop_type)){ //Only true if poops resources (dorlerio_rabbit), not objects (dorlerio_wood)
					state = initial_state;
				}else{
					
					// With too little food it goes back to searching without pooping; food_eaten
					// is kept, so later bites add to it.
					if(food_eaten<min_food_needed){
						state=initial_state;
					}else{
						_gobject.alpha=1f;
						
						if(_gobject.grabed_by==null){
							// Post-decrement: with digestion_time 2 the checks see 2, 1 and then
							// 0, so the poop comes on the third process_food loop.
							if(processing_food-- <=0){
								//Pop poop in a direction where can be, if something in the way food is lost
								int _max_dist = 0;
								string _move_dir = "";
								int _pos_x = 0;
								int _pos_y = 0;
								// Picks the direction with the longest free move, up to 999 cells,
								// and a tie keeps the first direction enumerated. If every
								// direction is blocked nothing is spawned and the state stays
								// process_food, retrying on the next loop.
								foreach(KeyValuePair<string,Dictionary<string,int>> _direction_pair in _gobject.game.directions){
									int _dist = _gobject.maxMove(_direction_pair.Key,999,new List<DORLERIO_GameObject>());
									if(_dist>_max_dist){
										_max_dist = _dist;
										_move_dir = _direction_pair.Key;
									}
								}
								if(_max_dist!=0){ //If _gobject.gameDestroyed this loop is not called
									// The spawn cell sits just past the body: for right the width
									// minus one and for up the height minus one are applied, so a
									// body 3 wide facing right spawns 2 cells further out than a
									// one-cell body would.
									_pos_x = _gobject.tile.cell_x + _gobject.game.directions[_move_dir]["x"];
									_pos_y = _gobject.tile.cell_y + _gobject.game.directions[_move_dir]["y"];
									if(_move_dir=="right"){
										_pos_x += _gobject.getPartsWidth()-1;
									}
									if(_move_dir=="up"){
										_pos_y -= _gobject.getPartsHeight()-1;
									}
									_gobject.requestAnimation("spit",1,0,0,null,false,true);
									Sounds.playIfExists("Poop_"+_gobject.type,"Poop_default_sound");
									// Waits 10 frames of the extra animation pool before
									// launching.
									if(poop_from_center){
										int _wait_steps = 10;
										DORLERIO_GameObject _poop = new DORLERIO_GameObject(poop_type);
										
										ProceduralAnimationFunction _wait_animation = null;
										_wait_animation = new ProceduralAnimationFunction(_gobject.game.pa_extra,_gobject,delegate(float _f){
											if(_wait_steps-- <= 0){
												_wait_animation.removeListeners();
												poopCenter(_gobject,_poop,_pos_x,_pos_y,_move_dir,_max_dist);
											}
										});
									}else{
										//Poop where it belongs
										DORLERIO_GameObject _poop = Main.game.board.createObjectAt(_pos_x,_pos_y,poop_type);
										
										// Slides to the far end of the free run, _max_dist-1 cells
										// beyond the spawn cell.
										_poop.moveDirection(_move_dir,_max_dist-1,_poop.game.fast_speed,null,_poop.game.pa_important);
										_poop.setMovedThisTurn();
									}
									// The reset happens now, even though a centered poop is only
									// created after the wait.
									state = initial_state;
									food_eaten = 0;
								}
							}
						}
					}
				}
				break;
		}
		
	}//loop()
	
	
	private void  poopCenter (DORLERIO_GameObject _gobject, DORLERIO_GameObject _poop, int _pos_x, int _pos_y, string _move_dir, int _max_dist)
	{
		if(_gobject==null || _gobject.tile==null){ //Cancelled
			return;
		}
		float _scale = 0.4f;
				
		// Creates the poop at the spawn cell; only floor objects are then replaced by a flying
		// sprite, and others stay where they were created.
		_poop = Main.game.board.createObjectAt(_pos_x,_pos_y,poop_type);

		if(_poop.getDetail("floor_object")!=null){
			GFXSprite _aux_obj = _poop.createSpriteCopy(true);
			_poop.game.extra_animations_layer.addChild(_aux_obj,true);
			// The landing cell is _max_dist-1 cells beyond the spawn cell, so with _max_dist 4 it
			// lands 3 cells past the spawn, 4 from the body.
			int _new_cell_x = _poop.tile.cell_x + _gobject.game.directions[_move_dir]["x"]*(_max_dist-1);
			int _new_cell_y = _poop.tile.cell_y + _gobject.game.directions[_move_dir]["y"]*(_max_dist-1);
			Tile _new_tile = Main.game.board.getTileAt(_new_cell_x,_new_cell_y);
			int _end_x = (int)(_new_tile.getPosX());
			int _end_y = (int)(_new_tile.getPosY());
			
			_aux_obj.scaleX = _scale;
			_aux_obj.scaleY = _scale;
			// The real object is removed while the copy flies, and the copy grows from 0.4 to full
			// scale on the way.
			Main.game.board.removeObject(_poop);
			ProceduralAnimationMove _anim_move = new ProceduralAnimationMove(_gobject.game.pa_extra,_aux_obj,_end_x+Main.game.board.x,_end_y+_gobject.board.y,	Main.game.fast_speed*0.75f,delegate(){
				// Creates the landing poop only if the sprite is still on a layer when the flight
				// ends.
				if(_aux_obj!=null && _aux_obj.parent != null){
					_aux_obj.dispose();
					_aux_obj = null;
					_poop = Main.game.board.createObjectAt(_new_cell_x,_new_cell_y,poop_type);
					_poop.setMovedThisTurn();
				}
			});
			ProceduralAnimationScale _anim_scale = new ProceduralAnimationScale(_gobject.game.pa_extra,_aux_obj,1,1,6);
			
		}
	}//poopCenter()
	
	
	/// <summary>
	/// Saves only the changing fields plus the food and poop types; counts, digestion time and
	/// flags come from the constructor again.
	/// </summary>
	public override JSONObject addSaveData (DORLERIO_GameObject _gobject,JSONObject _gameobj)
	{
		JSONObject _object = new JSONObject();
		_object.AddField("state",state);
		_object.AddField("processing_food",processing_food);
		JSONObject _food_types = new JSONObject();
		for(int i=0; i<food_type.Length; i++){
			JSONObject _ft = JSONObject.CreateStringObject(food_type[i]);
			_food_types.Add(_ft);
		}
		_object.AddField("food_type",_food_types);
		_object.AddField("poop_type",poop_type);
		_object.AddField("food_eaten",food_eaten);
		
		JSONObject _result = Funcs.mergeObjects(_object,base.addSaveData(_gobject,_gameobj));
		
		return _result;
	}
	
	public override void getLoadData (DORLERIO_GameObject _gobject, JSONObject _gameobj, JSONObject _behaviorobj)
	{
		base.getLoadData (_gobject,_gameobj, _behaviorobj);
		if(_behaviorobj != null){
			// Expects state, processing_food, food_type, poop_type and food_eaten fields whenever
			// behavior data is present; food_type is replaced only when it holds a list.
			state = _behaviorobj.GetField("state").str;
			processing_food = Funcs.JSONToInt(_behaviorobj.GetField("processing_food"));
			List<JSONObject> _food_types = _behaviorobj.GetField("food_type").list;
			if(_food_types != null){
				food_type = new string[_food_types.Count];
				for(int i=0; i<_food_types.Count; i++){
					food_type[i] = _food_types[i].str;
				}
			}
			poop_type = _behaviorobj.GetField("poop_type").str;
			food_eaten = Funcs.JSONToInt(_behaviorobj.GetField("food_eaten"));
		}
	}
}
