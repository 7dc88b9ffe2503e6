/*
 * Records the highest progress reported for each achievement, but only while Unity's Social API
 * has an authenticated local user, and logs each report it accepts.
 */
using System.Collections.Generic;
using UnityEngine;

public class AchievementWrapper
{
	public static AchievementWrapper inst;

	private Dictionary<string, float> reported = new Dictionary<string, float>();

	public AchievementWrapper()
	{
		inst = this;
	}

	public void complete(string _achievement, float _progress)
	{
		if (!Social.localUser.authenticated)
		{
			Debug.Log("Achievement " + _achievement + " not reported: the games service is not signed in");
			return;
		}
		// A report at or below the stored progress is dropped, so 0.5 after 0.8 is ignored while
		// 0.8 after 0.5 replaces it.
		if (reported.ContainsKey(_achievement) && reported[_achievement] >= _progress)
		{
			return;
		}
		reported[_achievement] = _progress;
		Debug.Log("Achievement " + _achievement + " reported at " + (int)(_progress * 100) + "%");
	}

	public void resetAll()
	{
		reported.Clear();
		Debug.Log("Achievements reset");
	}
}
