/*
 * Menu controls: moving does nothing, and select plays a click and then requests the leaderboards.
 */
using System;

public class LeaderboardMenuCtrls
{
	public Action escapePressed;

	public void moveUp()
	{
	}

	public void moveDown()
	{
	}

	public void select()
	{
		Sounds.play("Click");
		GameCenterHelper.ShowLeaderboards();
	}
}
