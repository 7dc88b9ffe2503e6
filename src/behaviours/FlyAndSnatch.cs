/*
 * After a push, the object flies to whatever sits on the next tile in the push direction and sends
 * it to a random board, then removes or relocates itself. Each push adds one to both the game-wide
 * waiting_important_animation counter and the static waiting_fly_and_snatch counter. testTeleport
 * runs once the two are equal, meaning only snatches are pending, and it subtracts one from both.
 * A snatch chains a five-frame delay, a two-phase flight, a carry animation and a float-away of
 * the target. _dest_obj holds the target across these callbacks.
 */
using System.Collections.Generic;
using UnityEngine;

public class FlyAndSnatch : Behavior{
	bool dont_teleport_self;
	bool only_on_charge;
	public FlyAndSnatch(JSONObject _dont_teleport_self, JSONObject _only_on_charge) : base() {
		if( _dont_teleport_self != null ){ dont_teleport_self = _dont_teleport_self.b; }
		if( _only_on_charge != null ){ only_on_charge = _only_on_charge.b; }
	}

	/// <summary>
	/// Shared by every FlyAndSnatch instance; it counts snatches that have been queued but not yet
	/// tested.
	/// </summary>
	static int waiting_fly_and_snatch = 0;
	public override void afterPushed( DORLERIO_GameObject _gobject, string _direction, int _distance, bool _pushed_by_player, bool _charge_push = false ){
		// prevent glitch of getting snatched twice by keeping reference in _dest_obj
		if( _dest_obj != null ){ return; }
		if( only_on_charge && !_charge_push ){ return; }
		Main.game.waiting_important_animation++;
		waiting_fly_and_snatch++;
		// Example: with no other important animation, a push raises both counters to 1 and the
		// test runs at once. If another animation already holds the game counter at 1, a push
		// makes it 2 against 1, and this object waits each frame until the other animation
		// finishes.
		if( Main.game.waiting_important_animation == waiting_fly_and_snatch ){
			testTeleport( _gobject, _direction );
		} else {
			// The delegate is declared before it is assigned so the lambda can remove itself from
			// the per-frame list once it fires.
			CallbacksList.CallbackDelegate checkIfCanTeleport = null;
			checkIfCanTeleport = ()=>{
				if( Main.game.waiting_important_animation == waiting_fly_and_snatch ){
					Main.removeEnterFrameEvent( _gobject, checkIfCanTeleport );
					testTeleport( _gobject, _direction );
				}
			};
			Main.addEnterFrameEvent( _gobject, checkIfCanTeleport );
		}
	}

	DORLERIO_GameObject _dest_obj;
	delegate void teleportDel();
	void testTeleport( DORLERIO_GameObject _gobject, string _direction ){
		Main.game.waiting_important_animation--;
		waiting_fly_and_snatch--;
		// The target tile is one step from the snatcher in the push direction, taken from the
		// game's table of direction offsets.
		int xx = _gobject.tile.cell_x + _gobject.game.directions[ _direction ][ "x" ];
		int yy = _gobject.tile.cell_y + _gobject.game.directions[ _direction ][ "y" ];
		_dest_obj = Main.game.board.getObjectAt( xx, yy );
		if( _dest_obj != null ){
			// Climbs to the topmost parent so the whole composite object is moved rather than one
			// of its parts.
			while( _dest_obj.the_parent != null ){ _dest_obj = _dest_obj.the_parent; }
			// The room distance is clamped to at least 1 and then passed with 0 to getRandomBoard.
			int maxDist = Mathf.Max( 1, _gobject.game.world.roomDist( _gobject.game.room_x, _gobject.game.room_y, -1,-1 ) );
			List<int> _rand_board = _gobject.game.world.getRandomBoard( 20, _dest_obj.type, _gobject.game.room_x, _gobject.game.room_y, 0, maxDist, true );
			// A result of (0,0) counts as no board found. Walls, doors, objects flagged
			// cant_be_teleported and the start-room kid are also skipped, and every such case
			// falls through to clear _dest_obj.
			if( _rand_board[0] != 0 || _rand_board[1] != 0 ){
				if( _dest_obj.type != "wall" && _dest_obj.type != "door" ){
					if( _dest_obj.getDetail("cant_be_teleported") == null || !_dest_obj.getDetail("cant_be_teleported").b ){
						if( !forceDontSnatchTarget( _dest_obj ) ){
							// fly
							float _start_x = _gobject.x;
							float _start_y = _gobject.y;
							// The end point lies half a cell left of the target's centre and half
							// a tile above its top. Pixel sizes are divided by 100 to match object
							// coordinates.
							float _end_x = _dest_obj.findCenterX() - Main.game.board.cell_width/2.0f/100.0f;
							float _end_y = _dest_obj.findTopY() - Main.game.board.getPixelsInTileSpan(1)/2.0f/100.0f;
							// The snatch point is a quarter tile below the hover point and is
							// reached in phase 2.
							float _end_y_snatch = _end_y + Main.game.board.getPixelsInTileSpan(1)/4.0f/100.0f;
							float _pos = 0;
							int _frames_wait = 5;
							int _fly_diag_frames = 10;
							// Held until the carry animation's callback finishes, or released
							// early if the snatcher has left the board.
							_gobject.game.waiting_important_animation++;
							_gobject.requestAnimation( "idle1", 1 );
							ProceduralAnimationFunction.proceduralAnimationDoneDelegate flyDiag = ()=>{
								if( _gobject.tile == null ){ if( Main.game != null ){ Main.game.waiting_important_animation--; } return; }
								Sounds.playIfExists( "FlyAndSnatch_"+_gobject.type );
								_gobject.requestAnimation( "carry", 1, 0, 0, ()=>{
									if( _gobject.tile == null ){ if( Main.game != null ){ Main.game.waiting_important_animation--; } return; }
									if( !dont_teleport_self ){
										if( _gobject.getDetail("eternal") != null && _gobject.getDetail("eternal").b ){
											_gobject.moveToRandomBoard();
										} else {
											Main.game.board.removeObject( _gobject );
										}
									}
									if( Main.game != null ){
										Main.game.updateAdjancencies();
										Main.game.waiting_important_animation--;
									}
								} );
								// diagonal move
								int _phase = 1;
								ProceduralAnimationFunction _ani_scale = null;
								_ani_scale = new ProceduralAnimationFunction( _gobject.game.pa_important, _gobject, (float _speed) => {
									if( _gobject.tile == null ){ _ani_scale.removeListeners(); return; }
									if( _phase == 1 ){
										// With 10 diagonal frames, each phase advances _pos by
										// 0.2, so the flight takes five steps and the dip another
										// five.
										_pos += (1.0f/(_fly_diag_frames/2.0f));
										if( _pos > 1 ){ _pos = 1; }
										_gobject.x = PA_Funcs.interpolationQuadricSineDeceleration( _start_x, _end_x, _pos );
										_gobject.y = PA_Funcs.interpolationQuadricSineDeceleration( _start_y, _end_y, _pos );
										if( _pos >= 1 ){
											_pos = 0;
											_phase = 2;
										}
									}
									if( _phase == 2 ){
										_pos += (1.0f/(_fly_diag_frames/2.0f));
										_gobject.y = PA_Funcs.interpolationQuadricSineDeceleration( _end_y, _end_y_snatch, _pos );
										if( _pos >= 1 ){ _ani_scale.removeListeners();  }
									}
								} );
								// The target may have left the board during the delay; the carry
								// callback still releases its own counter.
								if( _dest_obj.tile == null ){ return; }
								// disappear float
								if( _dest_obj.type == "hero" ){
									// A hero is hidden during the float-away and shown again after
									// the teleport to a random room.
									if( _dest_obj != null && _dest_obj.the_sprite != null ){ _dest_obj.the_sprite.visible = false; }
									if( _dest_obj != null && _dest_obj.shadow != null ){ _dest_obj.shadow.visible = false; }
									DORLERIO_GameObject.floatDisappearAnimation( _dest_obj, ()=>{
										if( _dest_obj.tile == null ){ return; }
										teleportDel doTheTeleport = ()=>{
											Main.game.waiting_important_animation--;
											_dest_obj.teleportToRandomRoom(-1);
											if( _dest_obj != null && _dest_obj.the_sprite != null ){ _dest_obj.the_sprite.visible = true; }
											if( _dest_obj != null && _dest_obj.shadow != null ){ _dest_obj.shadow.visible = true; }
										};
										// Raised here and lowered inside doTheTeleport, so the
										// threshold of 1 counts this teleport itself.
										Main.game.waiting_important_animation++;
										// The teleport waits until at most this one important
										// animation and no parent rescue animation remain.
										if( Main.game.waiting_important_animation <= 1 && Main.game.waiting_parent_rescue_animation <= 0 ){
											// should teleport right away
											doTheTeleport();
										} else {
											// wait till other animations are done before doing teleport
											CallbacksList.CallbackDelegate waitBeforeTeleport = null;
											waitBeforeTeleport = ()=>{
												if( Main.game.waiting_important_animation <= 1 && Main.game.waiting_parent_rescue_animation <= 0 ){
													if( Main.game.waiting_important_animation < 0 ){ Main.game.waiting_important_animation = 0; }
													Main.removeEnterFrameEvent( _dest_obj, waitBeforeTeleport );
													doTheTeleport();
												}
											};
											Main.addEnterFrameEvent( _dest_obj, waitBeforeTeleport );
										}
									} );
								} else {
									// Any target other than the hero starts the float effect with
									// no callback and moves to the chosen board at once.
									DORLERIO_GameObject.floatDisappearAnimation( _dest_obj, null );
									_dest_obj.moveToBoard( _rand_board[0], _rand_board[1] );
									if( Main.game != null ){ Main.game.updateAdjancencies(); }
								}
							};
							ProceduralAnimationDelay extraFramesDel = new ProceduralAnimationDelay( _gobject.game.pa_important, _gobject, _frames_wait, flyDiag );
							return;
						}
					}
				}
			}
			// Reached only when no snatch was started, so a later push is not blocked by the early
			// return in afterPushed.
			_dest_obj = null;
		}
	}

	bool forceDontSnatchTarget( DORLERIO_GameObject _targetObj ){
		// force dont snatch Needy Kid from Start Room
		if( _targetObj != null && _targetObj.type == "kid" && _targetObj.game != null && _targetObj.game.isStartRoom() ){
			return true;
		}
		return false;
	}
}
