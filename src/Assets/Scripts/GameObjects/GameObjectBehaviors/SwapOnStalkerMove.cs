/*
 * Lets a stalker trade places with what occupies its next cell. In Stalker's scan it force-allows
 * the direction, and just before the stalker moves it pushes that occupant back the opposite way.
 */
using System.Collections.Generic;

public class SwapOnStalkerMove : Behavior
{
	public SwapOnStalkerMove()
	{
	}

	public override void beforeStalkerMove(DORLERIO_GameObject _gobject, string _direction)
	{
		int dest_x = _gobject.tile.cell_x + _gobject.game.directions[_direction]["x"];
		int dest_y = _gobject.tile.cell_y + _gobject.game.directions[_direction]["y"];
		DORLERIO_GameObject dest_obj = Main.game.board.getObjectAt(dest_x, dest_y);
		if (dest_obj != null)
		{
			// Occupants flagged cant_be_moled are not pushed, and neither are walls or doors,
			// which are checked after resolving to the topmost parent.
			if (dest_obj.getDetail("cant_be_moled") == null || !dest_obj.getDetail("cant_be_moled").b)
			{
				while (dest_obj.the_parent != null)
				{
					dest_obj = dest_obj.the_parent;
				}
				if (!string.Equals(dest_obj.type, "wall") && !string.Equals(dest_obj.type, "door"))
				{
					string oposite_direction = _gobject.game.getOpositeDirection(_direction);
					int max_move = dest_obj.maxMove(oposite_direction, 1, new List<DORLERIO_GameObject>() { _gobject }, false, false);
					if (max_move >= 1)
					{
						// The duration is SPEED*0.5 + SPEED*0.5*max_move, which is exactly SPEED
						// for a single-cell push.
						float SPEED = _gobject.game.generic_speed;
						Sounds.playIfExists("Swap_" + _gobject.type, "Swap_default_sound");
						DORLERIO_GameObject copy_dest_obj = dest_obj;
						dest_obj.moveDirection(oposite_direction, max_move, SPEED * 0.5f + SPEED * 0.5f * max_move, delegate
						{
							if (copy_dest_obj != null && copy_dest_obj.tile != null)
							{
								foreach (var copy in copy_dest_obj.behaviors)
								{
									// pushed_by_player is false here, so a SwapWhenPushed on the
									// occupant does not swap again.
									copy.afterPushed(copy_dest_obj, oposite_direction, max_move, false, false);
								}
							}
						}, _gobject.game.pa_important, null);
					}
				}
			}
		}
	}

	public override bool shouldForceAllowStalkerMove(DORLERIO_GameObject _gobject, string _direction)
	{
		// maxMove with both flags set must allow exactly one cell for the direction to be forced
		// open.
		return _gobject.maxMove(_direction, 1, new List<DORLERIO_GameObject>(), true, true) == 1;
	}
}
