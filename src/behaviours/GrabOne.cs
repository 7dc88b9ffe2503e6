/*
 * Lets an object pick up a neighbouring target and carry it until it comes near a drop-off type.
 * Each loop tries to grab and then to drop, unless the object is held, stunned or has already
 * moved. Because a grab marks the object as moved, a grab and a drop can't happen in the same
 * turn. Carried objects live in the object's items list. The force-allow and force-disallow hooks
 * let stalker and random moves step onto a carried object's tile only when every item can move,
 * and afterMove slides each item the same way.
 */
using System.Collections.Generic;

public class GrabOne : Behavior{
	/// <summary>
	/// These defaults are replaced in the constructor, which copies every string from _targets and
	/// _drop_near.
	/// </summary>
	public List<string> targets = new List<string>{ "kid", "needy_kid", "fake_kid" };
	public List<string> drop_near = new List<string>{ "cauldron" };
	public bool drop_if_this_is_near;
	public bool drop_if_grabbed_is_near;
	public bool target_sound_played;
	public bool pickup_sound_played_ever;
	/// <summary>
	/// Starts at -2 so that on turn 0 the cooldown check gives 0 - (-2) = 2, which passes.
	/// </summary>
	int last_turn_grabbed_or_dropped = -2;
	public bool dont_grab_or_drop_two_turns_in_a_row = true;

	public GrabOne(JSONObject _targets, JSONObject _drop_near, JSONObject _dont_grab_or_drop_two_turns_in_a_row, JSONObject _drop_if_this_is_near, JSONObject _drop_if_grabbed_is_near ) : base() {
		targets = new List<string>();
		for( int i=0; i<_targets.list.Count; i++ ){
			targets.Add( _targets.list[i].str );
		}
		drop_near = new List<string>();
		for( int i=0; i<_drop_near.list.Count; i++ ){
			drop_near.Add( _drop_near.list[i].str );
		}
		if( _dont_grab_or_drop_two_turns_in_a_row != null ){ dont_grab_or_drop_two_turns_in_a_row = _dont_grab_or_drop_two_turns_in_a_row.b; }
		if( _drop_if_this_is_near != null ){ drop_if_this_is_near = _drop_if_this_is_near.b; }
		if( _drop_if_grabbed_is_near != null ){ drop_if_grabbed_is_near = _drop_if_grabbed_is_near.b; }
	}

	public override void loop( DORLERIO_GameObject _gobject ){
		// The assertion fails unless the object rejects every kind of outside manipulation.
		Funcs.assert( _gobject.noManipulationAllowed(), "For now, objects with GrabOne behavior should have can_grab = false, cant_be_moled, cant_be_pushed, cant_be_teleported, and cant_be_potioned." );
		if( _gobject.grabed_by != null ){ return; }
		if( _gobject.hasBehaviorType("Stunned") ){ return; }
		// already moved this turn because of another behavior? dont grab / drop this turn then
		if( _gobject.hasMovedThisTurn() ){ return; }
		tryToGrab( _gobject );
		// dont drop an object after moving on same turn
		if( _gobject.hasMovedThisTurn() ){ return; }
		tryToDrop( _gobject );
	}

	void tryToGrab( DORLERIO_GameObject _gobject ){
		// An object that already holds anything won't grab again.
		if( _gobject.items.Count > 0 ){ return; }
		// Example: a grab on turn 5 blocks grabbing and dropping on turns 5 and 6; turn 7 gives 7
		// - 5 = 2 and passes.
		if( dont_grab_or_drop_two_turns_in_a_row && _gobject.game.current_turn - last_turn_grabbed_or_dropped <= 1 ){ return; }
		// Takes the first free target in the direction table's iteration order, which decides the
		// winner when several targets are adjacent.
		foreach( KeyValuePair<string, Dictionary<string, int>> entry in _gobject.game.directions ){
			int xx = _gobject.tile.cell_x + _gobject.game.directions[entry.Key]["x"];
			int yy = _gobject.tile.cell_y + _gobject.game.directions[entry.Key]["y"];
			DORLERIO_GameObject obj = Main.game.board.getObjectAt( xx, yy );
			if( obj != null && targets.IndexOf( obj.type ) != -1 ){
				if( forceDontGrabTarget( obj ) ){ continue; }
				if( obj.grabed_by == null ){
					grabTarget( _gobject, obj, entry.Key );
					break;
				}
			}
		}
	}

	void tryToDrop( DORLERIO_GameObject _gobject ){
		if( _gobject.items.Count == 0 ){ return; }
		if( dont_grab_or_drop_two_turns_in_a_row && _gobject.game.current_turn - last_turn_grabbed_or_dropped <= 1 ){ return; }
		foreach( string drop_type in drop_near ){
			// Once dropAll has run, items is empty, so the later checks in this loop find nothing
			// more to drop.
			if( drop_if_this_is_near && _gobject.isAdjacentToType( drop_type ) ){
				dropAll( _gobject );
			}
			if( drop_if_grabbed_is_near ){
				foreach( DORLERIO_GameObject obj in _gobject.items ){
					if( obj.isAdjacentToType( drop_type ) ){
						dropAll( _gobject );
						return;
					}
				}
			}
		}
	}

	void grabTarget( DORLERIO_GameObject _gobject, DORLERIO_GameObject _target, string _grab_direction ){
		_gobject.items.Add( _target );
		_target.startFloating();
		target_sound_played = false;
		string sound_carry_name = "Grab_"+_target.type;
		if( Sounds.isSound( sound_carry_name ) ){
			target_sound_played = true;
			Sounds.play( sound_carry_name );
		}
		// should play pickup sound only 1x even if grabbing different entities
		if( !pickup_sound_played_ever ){
			string sound_pickup_name = "Grab_By_"+_gobject.type;
			if( Sounds.isSound( sound_pickup_name ) ){
				pickup_sound_played_ever = true;
				Sounds.play( sound_pickup_name );
			}
		}
		string ani_name = "pickup";
		_gobject.requestAnimation( ani_name, 1, 0, 0, ()=>{
			if( _gobject != null && _gobject.tile != null ){
				_gobject.requestAnimation( "pickup_idle", 0, 0, 0 );
			}
		} );
		// Adjacencies are updated and the object is marked as moved, so the rest of this loop sees
		// the new layout and skips tryToDrop.
		_target.grabbedBy( _gobject, _grab_direction );
		_gobject.game.updateAdjancencies();
		_gobject.setMovedThisTurn();
		last_turn_grabbed_or_dropped = _gobject.game.current_turn;
	}

	void dropAll( DORLERIO_GameObject _gobject ){
		// Loops over a copy of items because dropTarget clears each one from the object.
		foreach( DORLERIO_GameObject obj in new List<DORLERIO_GameObject>( _gobject.items ) ){
			dropTarget( _gobject, obj );
		}
	}
	void dropTarget( DORLERIO_GameObject _gobject, DORLERIO_GameObject _target ){
		_gobject.clearItem( _target );
		_target.stopFloating( true );
		string ani_name = "throw";
		_gobject.requestAnimation( ani_name, 1 );
		_gobject.game.updateAdjancencies();
		_gobject.setMovedThisTurn();
		last_turn_grabbed_or_dropped = _gobject.game.current_turn;
	}

	// stalker or random move
	public override bool shouldForceDisallowStalkerMove( DORLERIO_GameObject _gobject, string _direction ){
		return shouldForceDisallowMove( _gobject, _direction );
	}
	public override bool shouldForceDisallowRandomMove( DORLERIO_GameObject _gobject, string _direction ){
		return shouldForceDisallowMove( _gobject, _direction );
	}
	bool shouldForceDisallowMove( DORLERIO_GameObject _gobject, string _direction ){
		foreach ( DORLERIO_GameObject obj in _gobject.items ){
			// A single blocked item vetoes the move; with no items, this check never vetoes.
			if( !obj.checkItemCanMove( _direction, _gobject ) ){
				return true;
			}
		}
		return false;
	}

	// stalker or random move
	public override bool shouldForceAllowStalkerMove( DORLERIO_GameObject _gobject, string _direction ){
		return shouldForceAllowMove( _gobject, _direction );
	}
	public override bool shouldForceAllowRandomMove( DORLERIO_GameObject _gobject, string _direction ){
		return shouldForceAllowMove( _gobject, _direction );
	}
	bool shouldForceAllowMove( DORLERIO_GameObject _gobject, string _direction ){
		int xx = _gobject.tile.cell_x + _gobject.game.directions[ _direction ][ "x" ];
		int yy = _gobject.tile.cell_y + _gobject.game.directions[ _direction ][ "y" ];
		// Off-board tiles are refused before any lookup is made.
		if( Main.game.board.outOfLimits( xx, yy ) ){ return false; }
		DORLERIO_GameObject obj = Main.game.board.getObjectAt( xx, yy );
		// Allowed only when the destination holds an item this object carries and no item blocks
		// the move.
		if( obj != null && obj != _gobject && _gobject.hasItem( obj ) &&
			!shouldForceDisallowMove( _gobject, _direction ) ){
			return true;
		}
		return false;
	}

	// afterStalkerMove or afterRandomMove
	public override void afterStalkerMove( DORLERIO_GameObject _gobject, string _direction ){
		afterMove( _gobject, _direction );
	}
	public override void afterRandomMove( DORLERIO_GameObject _gobject, string _direction ){
		afterMove( _gobject, _direction );
	}
	void afterMove( DORLERIO_GameObject _gobject, string _direction ){
		float _speed = _gobject.game.generic_speed;
		foreach( DORLERIO_GameObject obj in _gobject.items ){
			target_sound_played = false;
			string target_carry_sound_name = "Carry_"+obj.type;
			if( Sounds.isSound( target_carry_sound_name ) ){
				target_sound_played = true;
				Sounds.play( target_carry_sound_name );
			}
			DORLERIO_GameObject _gobjmove = obj;
			bool _is_already_moving = _gobjmove.move_animation != null;
			_gobjmove.moveDirection( _direction, 1, _speed, null, _gobject.game.pa_important, (DORLERIO_GameObject _spr, float _pos_x, float _pos_y )=>{
				if( _gobjmove == null || _gobjmove.tile == null ){ return; }
				// After its move, each item waits 4 extra frames when animation_speed is 1 and 1
				// frame otherwise, or none if it was already moving. It then moves back to the
				// tile position passed to this callback.
				int _extra_wait = _gobject.game.game_controls.animation_speed == 1 ? 4 : 1;
				if( _is_already_moving ){ _extra_wait = 0; }
				ProceduralAnimationDelay extraFramesDel = new ProceduralAnimationDelay( _gobject.game.pa_extra, _spr, _extra_wait, ()=>{
					if( _gobjmove == null || _gobjmove.tile == null ){ return; }
					ProceduralAnimationMove moveBackToTile = new ProceduralAnimationMove( _gobject.game.pa_extra, _spr, _pos_x, _pos_y, _speed, ()=>{
						if( _gobjmove == null || _gobjmove.tile == null ){ return; }
						_gobjmove.move_animation = null;
					}, null );
					// move_animation tracks whichever stage is active and is cleared when the move
					// back ends; the next afterMove reads it to detect an item already in motion.
					_gobjmove.move_animation = moveBackToTile;
				} );
				_gobjmove.move_animation = extraFramesDel;
			} );
		}
	}

	bool forceDontGrabTarget( DORLERIO_GameObject _targetObj ){
		// force dont grab Needy Kid from Start Room, so they dont leave
		if( _targetObj != null && string.Equals(_targetObj.type,"kid") && _targetObj.game != null && _targetObj.game.isStartRoom() ){
			return true;
		}
		return false;
	}
}
