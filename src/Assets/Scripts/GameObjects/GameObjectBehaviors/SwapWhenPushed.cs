/*
 * When the player pushes this object, it swaps past up to num_swaps objects lying ahead of it.
 * Each of those is shoved back, opposite the push, by up to 1 + move_after_swap cells. This object
 * then advances by the combined size of the objects it swapped with.
 */
using System.Collections.Generic;

public class SwapWhenPushed : Behavior
{
	public int move_after_swap;
	public int num_swaps = 1;

	public SwapWhenPushed(JSONObject _num_swaps, JSONObject _move_after_swap)
	{
		num_swaps = Funcs.JSONToInt(_num_swaps);
		move_after_swap = Funcs.JSONToInt(_move_after_swap);
	}

	public override void afterPushed(DORLERIO_GameObject _gobject, string _direction, int _distance, bool _pushed_by_player, bool _charge_push = false)
	{
		// Only player pushes swap, so the afterPushed calls made below for the shoved objects
		// cannot start a chain.
		if (!_pushed_by_player)
		{
			return;
		}
		// Offset from this object to the next cell examined. It grows by each swapped object's
		// extent along the push axis.
		int dist_to_first_object = 0;
		float SPEED = _gobject.game.generic_speed;
		for (int i = 0; i < num_swaps; i++)
		{
			int dest_x = _gobject.tile.cell_x + _gobject.game.directions[_direction]["x"] * (dist_to_first_object + 1);
			int dest_y = _gobject.tile.cell_y + _gobject.game.directions[_direction]["y"] * (dist_to_first_object + 1);
			DORLERIO_GameObject dest_obj = Main.game.board.getObjectAt(dest_x, dest_y);
			// An empty cell, a cant_be_moled object, or a wall or door (resolved to its topmost
			// parent) ends the swaps.
			if (dest_obj == null)
			{
				break;
			}
			if (dest_obj.getDetail("cant_be_moled") != null && dest_obj.getDetail("cant_be_moled").b)
			{
				break;
			}
			while (dest_obj.the_parent != null)
			{
				dest_obj = dest_obj.the_parent;
			}
			if (string.Equals(dest_obj.type, "wall") || string.Equals(dest_obj.type, "door"))
			{
				break;
			}
			string oposite_direction = _gobject.game.getOpositeDirection(_direction);
			// The object's width is used for horizontal pushes and its height for vertical ones.
			int obj_width = ((string.Equals(_direction, "left") || string.Equals(_direction, "right")) ? dest_obj.getPartsWidth() : dest_obj.getPartsHeight());
			// Example: move_after_swap 1 allows up to 2 cells, and a max_move of 2 animates over
			// SPEED*0.5 + SPEED = 1.5*SPEED.
			int max_move = dest_obj.maxMove(oposite_direction, 1 + move_after_swap, new List<DORLERIO_GameObject>() { _gobject }, false, false);
			if (max_move >= 1)
			{
				Sounds.playIfExists("Swap_" + _gobject.type, "Swap_default_sound");
				DORLERIO_GameObject copy_dest_obj = dest_obj;
				dest_obj.moveDirection(oposite_direction, max_move, SPEED * 0.5f + SPEED * 0.5f * max_move, delegate
				{
					if (copy_dest_obj != null && copy_dest_obj.tile != null)
					{
						foreach (var copy in copy_dest_obj.behaviors)
						{
							copy.afterPushed(copy_dest_obj, oposite_direction, max_move, false, false);
						}
					}
					// Match checking runs only for objects still on a tile and not destroyed after
					// their push hooks.
					if (copy_dest_obj != null && copy_dest_obj.tile != null && !copy_dest_obj.destroyed)
					{
						copy_dest_obj.checkIfMatch();
					}
				}, _gobject.game.pa_important, null);
				// Example: two swaps past a 1-wide object and then a 2-wide object give an offset
				// of 3, and this object moves 3 cells.
				dist_to_first_object += obj_width;
			}
		}
		if (dist_to_first_object != 0)
		{
			_gobject.moveDirection(_direction, dist_to_first_object, SPEED, null, _gobject.game.pa_important, null);
		}
	}
}
