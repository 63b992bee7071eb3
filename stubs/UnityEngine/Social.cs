// Stand-in for UnityEngine.Social: a local player who is signed in after Authenticate; achievement
// progress and leaderboard scores kept in memory; the native UIs log that they were asked for and the kept
// entries (achievement id and percent, board and score).
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static class Social
	{
		static LocalUser user = new LocalUser();
		internal static Dictionary<string, double> achievements = new Dictionary<string, double>();
		internal static Dictionary<string, long> scores = new Dictionary<string, long>();

		public static ILocalUser localUser
		{
			get { return user; }
		}

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			bool ok = user.authenticated;
			if (ok)
			{
				lock (achievements)
				{
					double old;
					if (!achievements.TryGetValue(achievementID, out old) || progress > old)
					{
						achievements[achievementID] = progress;
					}
				}
			}
			if (callback != null)
			{
				callback(ok);
			}
		}

		public static void ReportScore(long score, string board, Action<bool> callback)
		{
			bool ok = user.authenticated;
			if (ok)
			{
				lock (scores)
				{
					long old;
					if (!scores.TryGetValue(board, out old) || score > old)
					{
						scores[board] = score;
					}
				}
			}
			if (callback != null)
			{
				callback(ok);
			}
		}

		public static void ShowAchievementsUI()
		{
			Debug.Log("Social: achievements UI asked for");
			lock (achievements)
			{
				foreach (KeyValuePair<string, double> entry in achievements)
					Debug.Log("  achievement " + entry.Key + ": " + entry.Value + "%");
			}
		}

		public static void ShowLeaderboardUI()
		{
			Debug.Log("Social: leaderboard UI asked for");
			lock (scores)
			{
				foreach (KeyValuePair<string, long> entry in scores)
					Debug.Log("  leaderboard " + entry.Key + ": " + entry.Value);
			}
		}

		internal static long ScoreOf(string board)
		{
			lock (scores)
			{
				long score;
				scores.TryGetValue(board, out score);
				return score;
			}
		}

		internal static void ResetSocial()
		{
			user = new LocalUser();
			lock (achievements)
			{
				achievements.Clear();
			}
			lock (scores)
			{
				scores.Clear();
			}
		}
	}
}
