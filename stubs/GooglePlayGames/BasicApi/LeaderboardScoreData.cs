// Stand-in for GooglePlayGames.BasicApi.LeaderboardScoreData (Google Play Games plugin): a loaded score list.
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
	public class LeaderboardScoreData
	{
		internal LeaderboardScoreData(IScore playerScore)
		{
			PlayerScore = playerScore;
		}

		public IScore PlayerScore { get; private set; }
	}
}
