/// <summary>
/// When this object is pushed, the root object in the next cell along the push is sent away, unless
/// it is a wall, a door, flagged cant_be_teleported, or a kid in the start room. This object glides
/// toward that cell over ten animation ticks, fading out and shrinking to half scale, and then it
/// is moved to a random board if it has an eternal detail or removed otherwise. If the target is
/// the hero, it is hidden and the important-animation counter is held until its teleport animation
/// finishes, after which it moves to a random room. Any other target is moved to a board chosen by
/// getRandomBoard. In both cases adjacencies are refreshed afterwards.
/// </summary>
public class Teleport : Behavior
{
	public Teleport()
	{
	}

	public override void afterPushed(DORLERIO_GameObject _gobject, string _direction, int _distance, bool _pushed_by_player, bool _charge_push = false)
	{
		int dest_x = _gobject.tile.cell_x + _gobject.game.directions[_direction]["x"];
		int dest_y = _gobject.tile.cell_y + _gobject.game.directions[_direction]["y"];
		DORLERIO_GameObject dest_obj = Main.game.board.getObjectAt(dest_x, dest_y);
		if (dest_obj != null)
		{
			while (dest_obj.the_parent != null)
			{
				dest_obj = dest_obj.the_parent;
			}
			if (!string.Equals(dest_obj.type, "wall") && !string.Equals(dest_obj.type, "door"))
			{
				if (dest_obj.getDetail("cant_be_teleported") == null || !dest_obj.getDetail("cant_be_teleported").b)
				{
					if (forceDontSnatchTarget(dest_obj))
					{
						return;
					}
					float start_x = _gobject.x;
					float start_y = _gobject.y;
					Tile dest_tile = Main.game.board.getTileAt(dest_x, dest_y);
					float end_x = dest_tile.getPosX();
					float end_y = dest_tile.getPosY();
					float pos = 0f;
					ProceduralAnimationFunction ani_scale = null;
					ani_scale = new ProceduralAnimationFunction(_gobject.game.pa_important, _gobject, delegate (float _speed)
					{
						pos += 0.1f;
						if (pos > 1f)
						{
							pos = 1f;
						}
						_gobject.alpha = 1f - pos;
						_gobject.scaleX = 1f - pos / 2f;
						_gobject.scaleY = _gobject.scaleX;
						_gobject.x = PA_Funcs.interpolationQuadricSineDeceleration(start_x, end_x, pos);
						_gobject.y = PA_Funcs.interpolationQuadricSineDeceleration(start_y, end_y, pos);
						if (pos >= 1f)
						{
							ani_scale.removeListeners(null, false, false, false);
							if (_gobject.getDetail("eternal") != null)
							{
								_gobject.moveToRandomBoard();
							}
							else
							{
								Main.game.board.removeObject(_gobject);
							}
							Main.game.updateAdjancencies(false);
						}
					}, null, null);
					if (dest_obj.game.hero == dest_obj)
					{
						dest_obj.game.hero.visible = false;
						dest_obj.game.waiting_important_animation++;
						DORLERIO_GameObject.teleportAnimation(dest_obj, delegate
						{
							dest_obj.game.waiting_important_animation--;
							dest_obj.game.hero.teleportToRandomRoom(-1);
							dest_obj.game.hero.visible = true;
						}, false);
					}
					else
					{
						var result = dest_obj.game.world.getRandomBoard(20, dest_obj.type, dest_obj.game.room_x, dest_obj.game.room_y, 0, 1000000, true);
						DORLERIO_GameObject.teleportAnimation(dest_obj, null, false);
						dest_obj.moveToBoard(result[0], result[1], null);
						Main.game.updateAdjancencies(false);
					}
				}
			}
		}
	}

	private bool forceDontSnatchTarget(DORLERIO_GameObject _targetObj)
	{
		if (_targetObj != null && _targetObj.type == "kid" && _targetObj.game != null && _targetObj.game.isStartRoom())
		{
			return true;
		}
		return false;
	}
}
