/// <summary>
/// Plain data record for one leaderboard row: rank, player name and score.
/// </summary>
public class DORLERIOLeaderboardEntry
{
	public int rank;
	public string player_name;
	public int score;

	public DORLERIOLeaderboardEntry(int rank, string player_name, int score)
	{
		this.rank=rank;
		this.player_name=player_name;
		this.score = score;
	}
}
