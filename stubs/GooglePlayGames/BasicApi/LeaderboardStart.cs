// Stand-in for GooglePlayGames.BasicApi.LeaderboardStart (Google Play Games plugin): where a score list starts.
namespace GooglePlayGames.BasicApi
{
	public enum LeaderboardStart
	{
		PlayerCentered
	}
}
