// Stand-in for UnityEngine.Social: a local player who is signed in after Authenticate; achievement
// progress and leaderboard scores kept in memory; the native UIs only log that they were asked for.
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
		}

		public static void ShowLeaderboardUI()
		{
			Debug.Log("Social: leaderboard UI asked for");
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
