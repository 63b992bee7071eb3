/*
 * Keeps three leaderboards in step with Google Play Games by loading the player's server scores
 * into a cache and reporting new totals. The initial loads run through a queue, so only one
 * LoadScores call is in flight at a time. Each callback stores its result, clears the pending flag
 * and starts the next request. InitializeHandlers queues the loads once per signed-in session
 * through GameServices.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Renratix.Ui;

using GooglePlayGames;
using GooglePlayGames.BasicApi;

using Renratix.Util;

public static class LeaderboardsManager {
	public const string Wins = "LEADERBOARD_ID_WINS";
	public const string Skunks = "LEADERBOARD_ID_SKUNKS";
	public const string DoubleSkunks = "LEADERBOARD_ID_DOUBLE_SKUNKS";

	struct LoadScoreRequest {
		public string leaderboardID;
		public long localScore;
	}

	/// <summary>
	/// FIFO queue of loads; this list also serves as the lock for the queue and the pending flag.
	/// </summary>
	static List<LoadScoreRequest> scoreRequests = new List<LoadScoreRequest>();
	static bool loadScoreRequestPending;

	/// <summary>
	/// Cache of the best known score for each leaderboard ID, created lazily by the property.
	/// </summary>
	static Dictionary<string, long> currentLeaderboardScores;
	public static Dictionary<string, long> CurrentLeaderboardScores {
		get { 
			if (currentLeaderboardScores == null) {
				currentLeaderboardScores = new Dictionary<string, long>();
			}
			return currentLeaderboardScores;
		}
		set { currentLeaderboardScores = value; }
	}

	static bool isInitialized = false;

	static void LoadScore (string leaderboardID, long localScore) {
		if (GameServices.IsAuthenticated()) {
			// Asks for one entry centered on the player, so PlayerScore holds the player's
			// all-time public score.
			PlayGamesPlatform.Instance.LoadScores(
				leaderboardID,   
				LeaderboardStart.PlayerCentered,   
				1,  
				LeaderboardCollection.Public,   
				LeaderboardTimeSpan.AllTime,   
				(data) => {
					// Keeps the higher value. Example: a server score of 12 and a device score of
					// 15 stores 15.
					var score = Math.Max(data.PlayerScore.value, localScore);
					
					if (CurrentLeaderboardScores.ContainsKey(leaderboardID)) {
						CurrentLeaderboardScores[leaderboardID] = score;
					} else {
						CurrentLeaderboardScores.Add (leaderboardID, score);
					}

					// Clearing the flag lets the next queued request run; C# locks are re-entrant,
					// so SendNextScoreRequest can take this lock again.
					lock(scoreRequests) {
						loadScoreRequestPending = false;
						SendNextScoreRequest();
					}
				});
		}
		else {
			CurrentLeaderboardScores.Add(leaderboardID, localScore);
		}
	}

	static void SendNextScoreRequest() {
		LoadScoreRequest current;
		lock(scoreRequests) {
			if (loadScoreRequestPending) {
				return;
			}

			if(scoreRequests.Count == 0) {
				return;
			}
			loadScoreRequestPending = true;

			current = scoreRequests[0];
			// The request is dequeued under the lock, but LoadScore is called after the lock is
			// released.
			scoreRequests.RemoveAt(0);
		}

		LoadScore(current.leaderboardID, current.localScore);
	}

	static void CreateAndLoadLeaderboard (string id, long score) {
		lock(scoreRequests) {
			scoreRequests.Add(new LoadScoreRequest() {
				leaderboardID = id, 
				localScore = score});
			// C# locks are re-entrant, so entering the same lock again here does not block.
			SendNextScoreRequest();
		}
	}

	//Updates scores for leaderboards
	public static void UpdateScore (string leaderboardID, long deviceTotal) {
		// Both branches submit the score; only an ID already in the cache has its cached value
		// replaced.
		if (!CurrentLeaderboardScores.ContainsKey(leaderboardID)) {
			//Need to create the new stat online and submit the score directly
			SubmitScore(leaderboardID, deviceTotal);
		} else {
			CurrentLeaderboardScores[leaderboardID] = deviceTotal;
			SubmitScore(leaderboardID, deviceTotal);
		}
	}

	static void SubmitScore (string leaderboardID, long score) {
		if (GameServices.IsAuthenticated()) {
			// Scores are reported only while signed in, and no completion callback is used.
			Social.ReportScore(score, leaderboardID, null);
		}
	}

	public static void ShowLeaderboards () {
		Social.ShowLeaderboardUI();
	}

	public static void InitializeHandlers () {
		//Reset initialization state
		if (!GameServices.IsAuthenticated()) {
			// Clearing the flag while signed out lets the loads run again after the next sign-in.
			isInitialized = false;
		} else if (isInitialized) {
			//We're already authenticated; do not re-initialize
			return;
		}
		GameServices.RunOnAuthenticated(() => {
			// Checked again because several queued copies of this action can run after a single
			// sign-in.
			if(isInitialized) {
				return;
			}
			CreateAndLoadLeaderboard(Wins, Stats.Instance.TotalWins);
			CreateAndLoadLeaderboard(Skunks, Stats.Instance.SkunkWins);
			CreateAndLoadLeaderboard(DoubleSkunks, Stats.Instance.DoubleSkunkWins);
			isInitialized = true;
		});
	}
}
