/// <summary>
/// Guides Stalker's direction scan over web. A move is force-allowed when the cell ahead of the
/// object, and the cell ahead of each of its children, holds no top-priority object, a Web object,
/// or part of itself (including, for a child, that child's parent). Stalker still takes such a
/// direction only if it improves the distance. When only_walk_on_web is set, which defaults to
/// false when absent, any direction whose cell ahead of the main object lacks a Web top object is
/// forbidden. Children are not checked for that rule. A missing game or direction entry logs an
/// error.
/// </summary>
public class WalkOnWeb : Behavior
{
	private bool only_walk_on_web;

	public WalkOnWeb(JSONObject _only_walk_on_web)
	{
		if (_only_walk_on_web != null)
		{
			only_walk_on_web = _only_walk_on_web.b;
		}
	}
	
	public override bool shouldForceAllowStalkerMove(DORLERIO_GameObject _gobject, string _direction)
	{
		Game game = _gobject.game;
		Tile tile = _gobject.tile;
		int child_offset_x = 0;
		int child_offset_y = 0;
		if (game == null || game.directions == null || game.directions[_direction] == null)
		{
			Main.error("maxMove: game: " + game + " directions: " + game.directions + " direction " + _direction, true);
		}
		child_offset_x += game.directions[_direction]["x"];
		child_offset_y += game.directions[_direction]["y"];
		DORLERIO_GameObject possible_triple_web = Main.game.board.getTileAt(tile.cell_x + child_offset_x, tile.cell_y + child_offset_y).getBestPriorityObject();
		if (possible_triple_web != null && !possible_triple_web.hasBehaviorType("Web") && _gobject.the_childs.IndexOf(possible_triple_web) == -1)
		{
			return false;
		}
		foreach (DORLERIO_GameObject child in _gobject.the_childs)
		{
			possible_triple_web = Main.game.board.getTileAt(child.tile.cell_x + child_offset_x, child.tile.cell_y + child_offset_y).getBestPriorityObject();
			if (possible_triple_web != null && !possible_triple_web.hasBehaviorType("Web") && _gobject.the_childs.IndexOf(possible_triple_web) == -1 && child.the_parent != possible_triple_web)
			{
				return false;
			}
		}
		return true;
	}

	public override bool shouldForceDisallowStalkerMove(DORLERIO_GameObject _gobject, string _direction)
	{
		if (!only_walk_on_web)
		{
			return false;
		}
		Game game = _gobject.game;
		Tile tile = _gobject.tile;
		int child_offset_x = 0;
		int child_offset_y = 0;
		if (game == null || game.directions == null || game.directions[_direction] == null)
		{
			Main.error("maxMove: game: " + game + " directions: " + game.directions + " direction " + _direction, true);
		}
		child_offset_x += game.directions[_direction]["x"];
		child_offset_y += game.directions[_direction]["y"];
		DORLERIO_GameObject possible_triple_web = Main.game.board.getTileAt(tile.cell_x + child_offset_x, tile.cell_y + child_offset_y).getBestPriorityObject();
		if (possible_triple_web != null && possible_triple_web.hasBehaviorType("Web"))
		{
			return false;
		}
		return true;
	}
}
