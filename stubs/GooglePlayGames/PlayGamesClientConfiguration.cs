// Stand-in for the Google Play Games sign-in service (GooglePlayGames.BasicApi): the client configuration and its builder, holding nothing.
namespace GooglePlayGames.BasicApi
{
	public class PlayGamesClientConfiguration
	{
		public class Builder
		{
			public Builder()
			{
			}

			public PlayGamesClientConfiguration Build()
			{
				return new PlayGamesClientConfiguration();
			}
		}
	}
}
