// Stand-in for GooglePlayGames.PlayGamesPlatform (Google Play Games plugin): sign-in and scores go through
// UnityEngine.Social's in-memory player; LoadScores answers at once with the score kept for the board.
using System;
using GooglePlayGames.BasicApi;
using UnityEngine;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		static PlayGamesPlatform instance = new PlayGamesPlatform();

		PlayGamesPlatform()
		{
		}

		public static bool DebugLogEnabled { get; set; }

		public static PlayGamesPlatform Instance
		{
			get { return instance; }
		}

		public static void InitializeInstance(PlayGamesClientConfiguration configuration)
		{
		}

		public static PlayGamesPlatform Activate()
		{
			return instance;
		}

		public void LoadScores(string leaderboardId, LeaderboardStart start, int rowCount, LeaderboardCollection collection, LeaderboardTimeSpan timeSpan, Action<LeaderboardScoreData> callback)
		{
			callback(new LeaderboardScoreData(new PlayGamesScore(Social.ScoreOf(leaderboardId))));
		}
	}
}
