/*
 * Keeps an object's sprite facing matched to its horizontal movement by flipping the sign of
 * scaleX. Each loop compares the current tile column with lastX. A push turns the object to face
 * against the push direction, and interact turns it toward the hero. afterPushed then refreshes
 * lastX so the push itself isn't read as movement on the next loop. faceRight and faceLeft stop
 * early when the sign doesn't change, and for a hero they swap in a mirrored flame part.
 */
using UnityEngine;

public class Flip : Behavior{
	public int lastX;
	public bool flip_reverse;

	public Flip(bool _flip_reverse) : base() {
		flip_reverse = _flip_reverse;
	}
	
	public override void init(DORLERIO_GameObject _gobject) {
		// Seeding lastX with the current column means the first loop sees no movement and keeps
		// the initial facing.
		lastX = _gobject.tile.cell_x;
		_gobject.removeBehaviour(this);
		_gobject.addBehavior(id, this, false);
	}
	
	public override void loop( DORLERIO_GameObject _gobject ){
		if( _gobject.tile == null ){ return; }
		// During or after the victory sequence a kid always faces right, and its movement is
		// ignored.
		if( _gobject.game.victory_sequence_played || _gobject.game.playing_victory_sequence ){
			if( _gobject.type == "kid" ){
				faceRight( _gobject );
				return;
			}
		}
		// Moving to a lower column (for example from 5 to 4) faces right, a higher column faces
		// left, and an unchanged column keeps the facing. flip_reverse inverts which sign each of
		// these gives.
		if( _gobject.tile.cell_x < lastX ){
			faceRight( _gobject );
		} else if( _gobject.tile.cell_x > lastX ){
			faceLeft( _gobject );
		}
		lastX = _gobject.tile.cell_x;
	}
	
	void flip(DORLERIO_GameObject _gobject){
	}
	
	public override void pushed( DORLERIO_GameObject _gobject, string _direction, int _distance, bool _pushed_by_player ){
		if( _direction == "left" ){
			faceRight( _gobject );
		}
		if( _direction == "right" ){
			faceLeft( _gobject );
		}
	}
	
	public override void afterPushed( DORLERIO_GameObject _gobject, string _direction, int _distance, bool _pushed_by_player, bool _charge_push = false ){
		if( _gobject.tile == null ){ return; }
		lastX = _gobject.tile.cell_x;
	}
	
	public override void interact( DORLERIO_GameObject _gobject ){
		if( _gobject.tile == null ){ return; }
		if( _gobject.game.hero.tile.cell_x > _gobject.tile.cell_x ){
			faceLeft( _gobject );
		} else if( _gobject.game.hero.tile.cell_x < _gobject.tile.cell_x ){
			faceRight( _gobject );
		}
	}
	
	public void faceRight( DORLERIO_GameObject _gobject ){
		float previous_scaleX = _gobject.scaleX;
		// Abs keeps the size and only sets the sign; with flip_reverse false, facing right means
		// positive scaleX, so -1.5 becomes 1.5.
		_gobject.scaleX = Mathf.Abs(_gobject.scaleX) * (flip_reverse?-1:1);
		// Only a real change of sign goes on, so the hero's flame part isn't rebuilt on every
		// call.
		if( _gobject.scaleX == previous_scaleX ){ return; }
		
		if( _gobject.type == "hero" ){
			GenericAnimationSprite fl = Assets.getGenericGfx("flame");
			fl.scaleX = -1;
			_gobject.the_ani_sprite.replacePart("flame_placeholder", fl);
			Main.game.board.initWindAnimation(fl, string.Empty);
		}
	}
	
	public void faceLeft( DORLERIO_GameObject _gobject ){
		float previous_scaleX = _gobject.scaleX;
		_gobject.scaleX = Mathf.Abs(_gobject.scaleX) * (flip_reverse?1:-1);
		if( _gobject.scaleX == previous_scaleX ){ return; }
		
		if( _gobject.type == "hero" ){
			GenericAnimationSprite fl = Assets.getGenericGfx("flame");
			fl.scaleX = 1;
			_gobject.the_ani_sprite.replacePart("flame_placeholder", fl);
			Main.game.board.initWindAnimation(fl, string.Empty);
		}
	}
}
