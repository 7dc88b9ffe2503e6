/*
 * Moves an object, or the root of its multi-part body, in a straight line to the cell just before
 * the first target found in one of four directions. If damage is positive it hurts the hero, and
 * then it either ends as a push or plays a bump and may teleport the target and itself. loop
 * chooses which part scans, testCharge finds a target and queues the chain of animation callbacks,
 * and forceDontChargeTarget filters candidates. Game.waiting_important_animation is raised once
 * per charge and lowered on each path that ends it. Teleporting waits until that counter is back
 * to zero.
 */
using UnityEngine;
using System.Collections.Generic;

public class Charge : Behavior  
{
	public int damage;
	/// <summary>
	/// Keyed by direction name; each value is how many cells testCharge scans in that direction.
	/// </summary>
	public JSONObject max_distances;
	public bool teleport;
	/// <summary>
	/// Object type names that can be charged; when null only objects of type "hero" are looked for
	/// and forceDontChargeTarget is not applied.
	/// </summary>
	public List<JSONObject> targets;
	public bool teleport_self;
	public int teleport_min_dist;
	/// <summary>
	/// Subtracted from the current room distance to choose the random teleport room's distance,
	/// which is then floored at teleport_min_dist.
	/// </summary>
	public int teleport_max_dist_decrease;
	public bool teleport_to_same_room;
	public bool act_as_push;
	
	/// <summary>
	/// Flags whose JSON is null stay false and targets stays null; damage and the teleport
	/// distances go through Funcs.JSONToInt.
	/// </summary>
	public Charge(JSONObject _damage,JSONObject _max_distances,JSONObject _teleport,JSONObject _targets,JSONObject _teleport_self,JSONObject _teleport_min_dist,JSONObject _teleport_max_dist_decrease,JSONObject _teleport_to_same_room,JSONObject _act_as_push){
		damage = Funcs.JSONToInt(_damage);
		max_distances = _max_distances;

		if(_targets!=null && _targets.list!=null){
			targets = _targets.list;
		}
		
		if(_teleport!=null){
			teleport = _teleport.b;
		}
		if(_teleport_self!=null){
			teleport_self = _teleport_self.b;
		}
		teleport_min_dist = Funcs.JSONToInt(_teleport_min_dist);
		teleport_max_dist_decrease = Funcs.JSONToInt(_teleport_max_dist_decrease);
		
		if(_teleport_to_same_room!=null){
			teleport_to_same_room = _teleport_to_same_room.b;
		}
		if(_act_as_push!=null){
			act_as_push = _act_as_push.b;
		}
		
	}	
	
	/// <summary>
	/// Returns true as soon as one charge has been scheduled; everything after that runs later in
	/// animation callbacks, so the caller learns only that a charge started, not how it ended.
	/// </summary>
	public bool  testCharge (DORLERIO_GameObject _gobject,List<DORLERIO_GameObject> _ignore_objects)
	{
		string[] allDir = new string[4]{"up","down","left","right"};
		Game _game = Main.game;
		
		
		// The whole body moves, so movement checks and the destination use the topmost parent.
		DORLERIO_GameObject _parent_object = _gobject;
		while(_parent_object.the_parent!=null){
			_parent_object = _parent_object.the_parent;
		}
		
		// Offset from this part to the root, added to the destination so the root lands where this
		// part ends up beside the target. Example: root at x=4 and part at x=5 give -1; a target
		// at x=8, in a direction whose x step is 1, puts the root at 6 and the part at 7.
		int _pos_due_to_parent_x = _parent_object.tile.cell_x-_gobject.tile.cell_x;
		int _pos_due_to_parent_y = _parent_object.tile.cell_y-_gobject.tile.cell_y;

		foreach (string _direction in allDir){
			int _x = _gobject.tile.cell_x + _game.directions[_direction]["x"];
			int _y = _gobject.tile.cell_y + _game.directions[_direction]["y"];
			int _dist_left = Funcs.JSONToInt(max_distances[_direction]);
			int _dist = 0;
			
			// Scans outward until it leaves the normal board area or uses up the direction's
			// distance; _dist counts the cells checked, including this one.
			while(!Main.game.board.outOfNormalLimits(_x,_y) && _dist_left-- >0){
				_dist++;
				DORLERIO_GameObject _targetObj;
				if(targets==null){
					_targetObj = Main.game.board.getObjectOfTypeAt(_x,_y,"hero");
				}else{
					List<string> _target_obj_types = new List<string>();
					foreach(JSONObject obj_type in targets){
						_target_obj_types.Add(obj_type.str);
					}
					_targetObj = Main.game.board.getObjectOfTheseTypesAt(_x,_y,_target_obj_types);
					// Objects held by something else are not charged.
					if(_targetObj!=null && _targetObj.grabed_by!=null){
						_targetObj = null;
					}
					if(forceDontChargeTarget(_targetObj)){
						_targetObj = null;
					}
				}
				
				// The body must be able to travel _dist-1 cells, the gap before the target cell,
				// while ignoring its own parts; a target right beside it needs 0.
				if(_parent_object.canMove(_direction,_dist-1,_ignore_objects)){
					if(_targetObj != null){
						// Both are marked moved so neither acts again this turn.
						_gobject.setMovedThisTurn();
						_targetObj.setMovedThisTurn();
		
						// Raised once here and lowered by whichever callback below ends this
						// charge.
						_game.waiting_important_animation++;
						
						int _dest_x = _x - _game.directions[_direction]["x"] + _pos_due_to_parent_x;
						int _dest_y = _y - _game.directions[_direction]["y"] + _pos_due_to_parent_y;
						// What occupies the destination now, often null; it is checked again
						// before moving, and the charge is dropped if the cell has changed while
						// waiting.
						DORLERIO_GameObject _expected_object = Main.game.board.getObjectAt(_dest_x,_dest_y);
						
						int _wait_steps = 100; //To timeout in case enter frame listener of hero is not dispatched in as many steps (prevents stuck in important animation)
						ProceduralAnimationFunction.proceduralAnimationDoneDelegate _charge_cancel = delegate(){
							_game.waiting_important_animation--;
						};
						ProceduralAnimationFunction _wait_animation = new ProceduralAnimationFunction(_game.pa_important,_gobject,null,null,_charge_cancel);
						_wait_animation.on_enter_frame = delegate(float f){
							// A null tile on the root ends the wait and lowers the counter.
							if(_parent_object.tile==null){
								_game.waiting_important_animation--;
								_wait_animation.removeListeners();
								Main.log("Canceling doCharge because object "+_gobject.type+" has null tile");
								return;
							}
							// Starts once the hero has a move animation or after 100 frames,
							// whichever comes first.
							if(_wait_steps-- <= 0 || _game.hero.move_animation!=null){
								_wait_animation.removeListeners();
								
								if(Main.game.board.getObjectAt(_dest_x,_dest_y) != _expected_object){
									_game.waiting_important_animation--;
									return;
								}
								
								Sounds.playIfExists("Charge_"+_parent_object.type,"Charge_Generic");
								_parent_object.requestAnimation("charge",1,0,0,null,false,true);
								// Charges travel at three times the generic speed.
								float _speed = _game.generic_speed*3;
								if(act_as_push){
									_parent_object.requestAnimation("fly",1,0,0,null,false,true);
								}
								_parent_object.moveTo(_dest_x,_dest_y,_speed,delegate(){
									if(_parent_object==null || _parent_object.tile==null){//It was dying (shield extinguished by itself)
										_game.waiting_important_animation--;
										return;
									}
									
									if(damage>0){
										// Damage is passed negated and goes to the hero, whatever
										// target type was found.
										_game.hero.enemyDamage(-damage,"charge",_parent_object.type);
										_game.hurtAnimation("harm",1);
										Sounds.play("Hurt_When_Grabbed");
									}
									
									if(act_as_push){
										// As a push, the charge ends by reporting a push of
										// _dist-1 cells instead of bumping the target.
										_parent_object.pushedDone(_direction,_dist-1,false,true);
										_game.waiting_important_animation--;
									}else{
										DORLERIO_GameObject _obj1 = _targetObj;
										float _bump_dist = 0;
										float _modulus = 0.15f;
										float _bump_speed = 0.35f;
										// Bump offsets point along the charge direction with the y
										// component negated; the target swings by the full amount
										// and the charger by half.
										float _bump_speed_x = _game.directions[_direction]["x"]*_modulus*Main.getScaleX();
										float _bump_speed_y = -_game.directions[_direction]["y"]*_modulus*Main.getScaleY();
										DORLERIO_GameObject _obj2 = _gobject;
										
										// Runs after the bump; the counter is lowered first so the
										// check below can see zero when this was the last pending
										// animation.
										ProceduralAnimation.ProceduralAnimationDoneDelegate bumpFinish = delegate(){
											_game.waiting_important_animation--;
											if(_game.hero.energy<=0){//Hero died while bumping
												return;
											}
											// Distance of the current room, taken before anything
											// teleports.
											int _cur_dist_from_start = _game.world.roomDist(_game.room_x,_game.room_y,-1,-1);
											
											ProceduralAnimation.ProceduralAnimationDoneDelegate _teleportfunc = delegate(){
												TeleportRandomResult _tp_room_result = null;
												//Teleport object
												if(teleport){
													// Teleport acts on the target's whole body, so it
													// climbs to the root first.
													while(_targetObj.the_parent!=null){
														_targetObj = _targetObj.the_parent;
													}
													if(_targetObj.destroyed){
														return;
													}
													
													// Teleports unless the target has cant_be_teleported
													// set to true.
													if(_targetObj.getDetail("cant_be_teleported")==null || !_targetObj.getDetail("cant_be_teleported").b){
														if(teleport_to_same_room){
														    Point _resp_same_room = _targetObj.teleportToFixedRoom(_game.room_x,_game.room_y);
															_tp_room_result = new TeleportRandomResult();
															_tp_room_result.room_x = _game.room_x;
															_tp_room_result.room_y = _game.room_y;
															_tp_room_result.cell = _resp_same_room;
														}else{
															// Example: current distance 5, decrease 2 and
															// minimum 1 give distance 3; with current distance 2
															// the result 0 is raised to the minimum 1.
															_tp_room_result = _targetObj.teleportToRandomRoom(Mathf.Max(teleport_min_dist,_cur_dist_from_start-teleport_max_dist_decrease));
														}
													}
												}
												//Teleport self
												if(teleport_self){
													// With no target teleport result, the charger picks
													// its own random room at the current distance;
													// otherwise it follows the target to the same room
													// and cell.
													if(_tp_room_result == null){
														_cur_dist_from_start = _game.world.roomDist(_game.room_x,_game.room_y,-1,-1);
														_gobject.teleportToRandomRoom(_cur_dist_from_start);
													}else{
														_gobject.teleportToFixedRoom(_tp_room_result.room_x,_tp_room_result.room_y,_tp_room_result.cell);
													}
												}
											};//delegate()
											
											// Teleporting waits until no important animation is
											// pending; otherwise it is retried each frame through
											// an enter-frame event on the target, which is removed
											// once it runs.
											if(_game.waiting_important_animation == 0){
												_teleportfunc();
											}else{
												CallbacksList.CallbackDelegate _checkIfCanTeleport = null;
												_checkIfCanTeleport =  delegate(){
													if(_game.waiting_important_animation == 0){
														Main.removeEnterFrameEvent(_targetObj,_checkIfCanTeleport);
														_teleportfunc();
													}
													
												};
												
												Main.addEnterFrameEvent(_targetObj,_checkIfCanTeleport);
											}
											
										}; //delegate(){ bumpFinish
										
										ProceduralAnimationFunction _bump_animation = null;
										
										// Each frame offsets both objects from their tile
										// positions by sin(_bump_dist); _bump_dist grows by 0.35
										// and stops at 3.14 or more, so 9 frames move out and back
										// before both snap to their tiles.
										_bump_animation = new ProceduralAnimationFunction(_game.pa_important,_obj1,delegate(float _fDoBump){
											// If either object has lost its tile, the bump and the
											// charge end without bumpFinish, so no teleport
											// happens.
											if(_obj1.tile==null || _obj2.tile==null){
												_game.waiting_important_animation--;
												_bump_animation.removeListeners();
												Main.log("Canceling doBump because object "+(_obj1.tile==null?_obj2:_obj1)+" has null tile");
												return;
											}
											_obj1.x = _obj1.tile.getPosX() + _bump_speed_x*Mathf.Sin(_bump_dist)*Main.getScaleX();
											_obj1.y = _obj1.tile.getPosY() + _bump_speed_y*Mathf.Sin(_bump_dist)*Main.getScaleY();
											
											_obj2.x = _obj2.tile.getPosX() + _bump_speed_x*0.5f*Mathf.Sin(_bump_dist)*Main.getScaleX();
											_obj2.y = _obj2.tile.getPosY() + _bump_speed_y*0.5f*Mathf.Sin(_bump_dist)*Main.getScaleY();
											
											_bump_dist += _bump_speed;
											
											if(_bump_dist >= 3.14f){
												_obj1.x = _obj1.tile.getPosX();
												_obj1.y = _obj1.tile.getPosY();
												_obj2.x = _obj2.tile.getPosX();
												_obj2.y = _obj2.tile.getPosY();
												
												_bump_animation.removeListeners();
												bumpFinish();
											}
											
										},null,_charge_cancel); //delegate(float _fDoBump){
									}//if Act_as_push
								},_game.pa_important);//_speed,delegate()
								
								
							}
						};//wait_animation delegate(float f){
						return true;
						
					}
					
				} //if _parent_obj.canMove
				
				//Sight blocked before max_dist
				if(Main.game.board.getObjectAt(_x,_y)!=null){
					// Any object stops the scan in this direction, including a target that could
					// not be reached.
					break;
				}else{
					_x += _game.directions[_direction]["x"];
					_y += _game.directions[_direction]["y"];
				}
				
			} //while
		}
		
		
		// No direction had a reachable target.
		return false;
	}
	
	/// <summary>
	/// Skips objects that are grabbed, stunned or already moved, then tries the object itself and,
	/// if that fails, each child in order, stopping at the first one that starts a charge.
	/// </summary>
	public override void  loop (DORLERIO_GameObject _gobject)
	{
		if(_gobject.grabed_by!=null){
			return;
		}
		if(_gobject.hasBehaviorType("Stunned")){
			return;
		}
		if(_gobject.hasMovedThisTurn()){
			return;
		}
		
		List<DORLERIO_GameObject> _ignore_objects = new List<DORLERIO_GameObject>();
		
		
		
		// For multi-part bodies the root and all parts are ignored by canMove so the body does not
		// block itself.
		if(_gobject.the_childs.Count>0){
			_ignore_objects.Add(_gobject);
			
			foreach(DORLERIO_GameObject _child in _gobject.the_childs){
				_ignore_objects.Add(_child);
			}
		}
		
		if(!testCharge(_gobject,_ignore_objects)){
			foreach(DORLERIO_GameObject _child in _gobject.the_childs){
				
				if(testCharge(_child,_ignore_objects)){
					return;
				}
				
			}
		}
	}
	
	/// <summary>
	/// Returns true to veto a candidate: a kid while in the start room, or any non-hero that
	/// already moved this turn. Null is never vetoed.
	/// </summary>
	private bool forceDontChargeTarget(DORLERIO_GameObject _targetObj){
		if(_targetObj==null){
			return false;
		}
		if(_targetObj.type=="kid" && Main.game!=null && Main.game.isStartRoom()){
			return true;
		}
		if(_targetObj!=null && _targetObj.hasMovedThisTurn() && _targetObj.type!="hero"){
			return true;
		}
		return false;
	}
	
	
}
