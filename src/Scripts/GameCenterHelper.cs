/*
 * Checks whether the local user of Unity's Social API is authenticated and logs the outcome. No
 * method here starts sign-in or shows a platform screen; each one only writes a log line.
 */
using UnityEngine;

public static class GameCenterHelper
{
	public static void init()
	{
		if (Social.localUser.authenticated)
		{
			Debug.Log("Games service signed in");
			return;
		}
		Debug.Log("Games service sign-in failed: not signed in");
	}

	public static void ShowAchievements()
	{
		if (!Social.localUser.authenticated)
		{
			Debug.Log("Cannot show achievements: the games service is not signed in");
			return;
		}
		Debug.Log("Showing achievements");
	}

	public static void ShowLeaderboards()
	{
		if (!Social.localUser.authenticated)
		{
			Debug.Log("Cannot show leaderboards: the games service is not signed in");
			return;
		}
		Debug.Log("Showing leaderboards");
	}
}
