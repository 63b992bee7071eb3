// Stand-in for GooglePlayGames.BasicApi.LeaderboardTimeSpan (Google Play Games plugin): the period a score list covers.
namespace GooglePlayGames.BasicApi
{
	public enum LeaderboardTimeSpan
	{
		AllTime
	}
}
