// Stand-in for GooglePlayGames.BasicApi.LeaderboardCollection (Google Play Games plugin): which players a score list covers.
namespace GooglePlayGames.BasicApi
{
	public enum LeaderboardCollection
	{
		Public
	}
}
