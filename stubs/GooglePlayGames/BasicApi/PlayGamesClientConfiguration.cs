// Stand-in for GooglePlayGames.BasicApi.PlayGamesClientConfiguration (Google Play Games plugin): client
// settings; the game sets none.
namespace GooglePlayGames.BasicApi
{
	public class PlayGamesClientConfiguration
	{
		PlayGamesClientConfiguration()
		{
		}

		public class Builder
		{
			public PlayGamesClientConfiguration Build()
			{
				return new PlayGamesClientConfiguration();
			}
		}
	}
}
