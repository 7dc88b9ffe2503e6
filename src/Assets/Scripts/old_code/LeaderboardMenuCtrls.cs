using System;
using System.Collections.Generic;

public class LeaderboardMenuCtrls
{
	public List<DORLERIOLeaderboardEntry> entries;
	public int current_entry = 0;
	public Action escapePressed;
	private int last_move_time = 0;

	public LeaderboardMenuCtrls(Game_Controls _controls, List<DORLERIOLeaderboardEntry> _entries)
	{
		entries = _entries;
		escapePressed = delegate {
			if (_controls.leaderboard_menu == this)
			{
				_controls.leaderboard_menu = null;
			}
		};
		_controls.leaderboard_menu = this;
	}

	private bool canMove()
	{
		if (Funcs.getTimer() - last_move_time <= Main.menu_throttle)
		{
			return false;
		}
		last_move_time = Funcs.getTimer();
		return true;
	}

	public void moveUp()
	{
		if (!canMove() || current_entry <= 0)
		{
			return;
		}
		current_entry--;
		Sounds.play("Scroll");
	}

	public void moveDown()
	{
		if (!canMove() || current_entry + 1 >= entries.Count)
		{
			return;
		}
		current_entry++;
		Sounds.play("Scroll");
	}

	public void select()
	{
		Sounds.play("Click");
		GameCenterHelper.ShowLeaderboards();
	}
}
