// Stand-in for GooglePlayGames.PlayGamesScore (Google Play Games plugin): a score value.
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
	internal class PlayGamesScore : IScore
	{
		internal PlayGamesScore(long value)
		{
			this.value = value;
		}

		public long value { get; private set; }
	}
}
