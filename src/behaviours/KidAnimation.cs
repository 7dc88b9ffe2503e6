/// <summary>
/// Drives a kid's look and wandering from how long it has gone without being held. Outside the
/// start room, turns_left_alone counts up each loop while nothing holds the kid and resets on a
/// grab. The animation turns cold at 4 turns and blue at 10. In the start room the kid gets a
/// RandomMove behaviour instead, which is removed in other rooms and during or after the victory
/// sequence.
/// </summary>
public class KidAnimation : Behavior{
	public int turns_left_alone;
	
	public KidAnimation() : base() {}

	public override void init( DORLERIO_GameObject _gobject ){
		// start room
		if( _gobject.game.isStartRoom() ){ return; }
		// in other rooms
		if( _gobject.grabed_by != null ){ turns_left_alone = 0; }
		else {
			// A kid found alone on entering a room is treated as long abandoned and starts out
			// blue.
			turns_left_alone = 999;
			if( _gobject.isIdle() ){
				_gobject.requestAnimation("blue");
			}
		}
		setMoveBehaviour( _gobject );
	}

	public override void loop( DORLERIO_GameObject _gobject ){
		if( _gobject.grabed_by == null ){ turns_left_alone += 1; }
		setAnimation( _gobject );
		setMoveBehaviour( _gobject );
	}

	void setMoveBehaviour( DORLERIO_GameObject _gobject ){
		// start room
		if( _gobject.game.isStartRoom() &&
			!_gobject.hasBehaviorType( "RandomMove" ) ){
			// A chance of 0.2 per turn with an empty list of specific directions.
			JSONObject valueObj = new JSONObject( 0.2f );
			_gobject.addBehavior("RandomMove", new RandomMove(
				valueObj, // chance per turn
				new JSONObject() // specific directions
				), false
			);
		}
		if( !_gobject.game.isStartRoom() ||
			_gobject.game.playing_victory_sequence ||
			_gobject.game.victory_sequence_played ){
			if( _gobject.hasBehaviorType( "RandomMove" ) ){
				_gobject.removeBehaviour( _gobject.getBehaviourOfType( "RandomMove" ) );
			}
		}
	}

	public override void grabbed( DORLERIO_GameObject _gobject ){
		turns_left_alone = 0;
		setAnimation( _gobject );
	}

	public void setAnimation( DORLERIO_GameObject _gobject ){
		// start room
		if( _gobject.game.isStartRoom() ){ return; }
		if( _gobject.game.victory_sequence_played || _gobject.game.playing_victory_sequence ){ return; }
		// Below 4 turns the current animation is left as it is.
		if( turns_left_alone < 4 ){ ; }
		else if( turns_left_alone < 10 ){
			if( _gobject.isIdle() ){
				_gobject.requestAnimation( "turn_cold", 1, 0, 0, ()=>{
					_gobject.requestAnimation( "cold" );
				} );
			}
		} else {
			// The blue transition can also start from the cold animation, so a kid that is already
			// cold goes on to blue once 10 turns pass.
			if( _gobject.isIdle() || _gobject.the_ani_sprite.current_animation_name == "cold" ){
				_gobject.requestAnimation( "turn_blue", 1, 0, 0, ()=>{
					_gobject.requestAnimation("blue");
				} );
			}
		}
	}
}
