/*
 * Keeps the last value per leaderboard key while a games-service user is signed in: a key's first
 * value is taken, and later ones only when _beaten is true.
 */
using System.Collections.Generic;
using UnityEngine;

public class LeaderboardWrapper
{
	private Dictionary<string, int> reported = new Dictionary<string, int>();

	public LeaderboardWrapper()
	{
	}

	public void update(string _key, int _value, bool _beaten)
	{
		if (!Social.localUser.authenticated)
		{
			Debug.Log("Leaderboard " + _key + " not updated: the games service is not signed in");
			return;
		}
		if (!_beaten && reported.ContainsKey(_key))
		{
			return;
		}
		reported[_key] = _value;
		Debug.Log("Leaderboard " + _key + " updated to " + _value);
	}
}
