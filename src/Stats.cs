/*
 * Lifetime player statistics held as a lazily loaded singleton, saved through PersistentData after
 * most changes. It records hand, game and play-time events and turns them into achievement unlocks
 * or progress. Wins that feed the leaderboards are counted only while the player is signed in and
 * online. Otherwise they build up in pending counters, and SyncWithServices merges these with the
 * server scores at the next game over. The tutorial flag array is sized to TutorialPrefs, and
 * Validate grows it when the enum has more names.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Stats {
    private const string Hand20PointsAchievementId = "YOUR_ACHIEVEMENT_ID_20PT_HAND";
    private const string Hand27PointsAchievementId = "YOUR_ACHIEVEMENT_ID_27PT_HAND";
    private const string FortyPointsInAHandAchievementId = "YOUR_ACHIEVEMENT_ID_40PTS_IN_A_HAND";
    private const string TotalWinsLeaderboardId = LeaderboardsManager.Wins;
    private const string SkunksLeaderboardId = LeaderboardsManager.Skunks;
    private const string DoubleSkunksLeaderboardId = LeaderboardsManager.DoubleSkunks;
    private const string TotalGameWinsAchievementId = "YOUR_ACHIEVEMENT_ID_TOTAL_GAME_WINS";
    private const string TotalWins50AchievementId = "YOUR_ACHIEVEMENT_ID_TOTAL_WINS_50";
    private const string TotalWins262AchievementId = "YOUR_ACHIEVEMENT_ID_TOTAL_WINS_262";
    private const string Win5Within24HoursAchievementId = "YOUR_ACHIEVEMENT_ID_WIN_5_WITHIN_24_HOURS";
    private const string Win10Within24HoursAchievementId = "YOUR_ACHIEVEMENT_ID_WIN_10_WITHIN_24_HOURS";
    private const string Win20Within24HoursAchievementId = "YOUR_ACHIEVEMENT_ID_WIN_20_WITHIN_24_HOURS";
    private const string WinWithin240sAchievementId = "YOUR_ACHIEVEMENT_ID_WIN_WITHIN_240S";
    private const string WinWithin180sAchievementId = "YOUR_ACHIEVEMENT_ID_WIN_WITHIN_180S";
    private const string LessThan6RoundsAchievementId = "YOUR_ACHIEVEMENT_ID_LESS_THAN_6_ROUNDS";
    private const string Lose120AchievementId = "YOUR_ACHIEVEMENT_ID_LOSE_120";
    private const string TotalSkunkWinsAchievementId = "YOUR_ACHIEVEMENT_ID_TOTAL_SKUNK_WINS";
    private const string TotalDoubleSkunkWinsAchievementId = "YOUR_ACHIEVEMENT_ID_TOTAL_DOUBLE_SKUNK_WINS";
    private const string ThirtyMinutesInASessionAchievementId = "YOUR_ACHIEVEMENT_ID_30_MINUTES_IN_A_SESSION";
    private const string HoursPlayed2AchievementId = "YOUR_ACHIEVEMENT_ID_HOURS_PLAYED_2";
    private const string HoursPlayed5AchievementId = "YOUR_ACHIEVEMENT_ID_HOURS_PLAYED_5";

    /// <summary>
    /// Counts of wins recorded while ShouldSubmit was false; SyncWithServices folds them into the
    /// totals and sets them back to zero.
    /// </summary>
    private int TotalWinsPending = 0, SkunkWinsPending = 0, DoubleSkunkWinsPending = 0;

    public int GamesPlayed { get; private set; }
    public int HighestPointHand { get; private set; }
    public double SecondsPlayed { get; private set; }
    public int TotalWins { get; private set; }
    public int SkunkWins { get; private set; }
    public int DoubleSkunkWins { get; private set; }
    public int PointsAheadWinsTotal { get; private set; }
    public int TotalLosses { get; private set; }
    public int SkunkLosses { get; private set; }
    public int DoubleSkunkLosses { get; private set; }
    public int PointsAheadLossesTotal { get; private set; }

    /// <summary>
    /// One flag per TutorialPrefs name, indexed by the enum's int value, so those values must fall
    /// within 0..Length-1.
    /// </summary>
    public bool[] HasSeenTutorial = new bool[System.Enum.GetNames(typeof(TutorialPrefs)).Length];

    public bool HasSeenHelpDialog { get; private set; }
    public bool HasSeenSocialSignup { get; private set; }

    public int NumberOfAppLaunches { get; private set; }

    public bool attemptedAutoSignIn;

    /// <summary>
    /// Start times of the human's consecutive wins, oldest first and capped at 20. It is null until
    /// the first win and cleared on any loss.
    /// </summary>
    private List<System.DateTime> LastGameWonStartTimes;

    //Session variables, do not persist
    [System.NonSerialized]
    private double SecondsPlayedThisSession = 0;
    /// <summary>
    /// Like SecondsPlayedThisSession, this is NonSerialized, so it starts at 0 in every instance
    /// created by loading or construction.
    /// </summary>
    [System.NonSerialized]
    public int GamesStartedThisSession = 0;

    /// <summary>
    /// Grows a saved array that is shorter than the enum; the new entries start false. If the first
    /// new entry is TutorialPlayMore, it is marked seen. For example, with 4 saved flags,
    /// TutorialPlayMore at 4 and 6 enum names, the array becomes 6 long with entry 4 true. A longer
    /// array is never shrunk, so the result is false in that case.
    /// </summary>
    public bool Validate() {
        int savedLength = HasSeenTutorial.Length;
        int optionsLength = System.Enum.GetNames(typeof(TutorialPrefs)).Length;
        if (savedLength < optionsLength) {
            System.Array.Resize(ref HasSeenTutorial, optionsLength);
            if (savedLength == (int)TutorialPrefs.TutorialPlayMore)
                HasSeenTutorial[(int)TutorialPrefs.TutorialPlayMore] = true;
        }

        return HasSeenTutorial != null && HasSeenTutorial.Length == System.Enum.GetNames(typeof(TutorialPrefs)).Length;
    }

    private static Stats instance = null;
    /// <summary>
    /// On first access it loads saved stats, falls back to a fresh instance when the load returns
    /// null, and runs Validate in both cases.
    /// </summary>
    public static Stats Instance {
        get {
            if (instance == null) {
                instance = PersistentData.LoadStats();
                if (instance == null)
                    instance = new Stats();

                instance.Validate();
            }
            return instance;
        }
    }

    /// <summary>
    /// Saves the whole object even though only a session counter changed.
    /// </summary>
    public void RecordStatsForGameStarted() {
        GamesStartedThisSession++;

        PersistentData.SaveStats(this);
    }

    /// <summary>
    /// Saves only when a new highest hand is set. The forty-point check uses the change in total
    /// score rather than handScore: with a previous total of 60 and a new total of 102, the
    /// difference is 42 and the achievement unlocks.
    /// </summary>
    public void RecordStatsForHandOver(int totalScore, int previousTotalScore, int handScore) {
        if (handScore > HighestPointHand) {
            HighestPointHand = handScore;
            PersistentData.SaveStats(this);
        }

        if (handScore >= 20)
            AchievementsManager.UnlockAchievement(Hand20PointsAchievementId);

        if (handScore >= 27)
            AchievementsManager.UnlockAchievement(Hand27PointsAchievementId);

        if (totalScore - previousTotalScore >= 40)
            AchievementsManager.UnlockAchievement(FortyPointsInAHandAchievementId);     
    }

    public void SeenHelpDialog(bool hasSeen) {
        HasSeenHelpDialog = hasSeen;
    }

    public void SeenSocialSignup(bool hasSeen) {
        HasSeenSocialSignup = hasSeen;
    }

    public void SetHasCompletedTutorial(bool hasSeen) {
        //Tutorial is complete
        for (int i=0; i < HasSeenTutorial.Length; i++)
            HasSeenTutorial[i] = hasSeen;

        PersistentData.SaveStats(this);
    }

    /// <summary>
    /// Enum.Parse throws ArgumentException for a name that is not in TutorialPrefs, and the match
    /// is case-sensitive.
    /// </summary>
    public bool GetHasSeenTutorial(string tutorialPref) {
        TutorialPrefs index = (TutorialPrefs)System.Enum.Parse(typeof(TutorialPrefs), tutorialPref);
        return HasSeenTutorial[(int)index];
    }

    /// <summary>
    /// Unlike SetHasCompletedTutorial, this does not save; the change persists only at the next
    /// SaveStats call.
    /// </summary>
    public void SetHasSeenTutorial(string tutorialPref, bool value) {
        TutorialPrefs index = (TutorialPrefs)System.Enum.Parse(typeof(TutorialPrefs), tutorialPref);
        HasSeenTutorial[(int)index] = value;

        // Track analytic
        AnalyticsEvents.CribbageTutorialStepShown(index.ToString());
    }

    //Offline play during Google Play Games sign-in conflict caused win totals to not update online, closing the offline time
    //Additionally, saving local stats while offline prevents the true stats from being recorded cloudwise
    private static bool ShouldSubmit() {
        // Both sign-in and some network reachability are required; failing either sends wins to
        // the pending counters.
        return GameServices.IsAuthenticated() && Renratix.Util.ApplicationUtils.InternetReachability != NetworkReachability.NotReachable;
    }

    /// <summary>
    /// Sync runs before this game's win is counted, so any earlier pending wins are merged with the
    /// server first. The difficulty is converted to the Difficulty enum by its int value for the
    /// analytics label.
    /// </summary>
    public void RecordStatsForGameOver(Player winner, int humanScore, int highestLoserScore, CribbageGame.WinState winState,
                                       System.DateTime gameStartTime, int totalRounds, bool unitTest = false) {
        GamesPlayed++;

        //Track number of games played for analytics
        AnalyticsEvents.CribbageGameCompleted(GamesPlayed, ((Difficulty)Settings.Difficulty).ToString(), "finished");

        SyncWithServices();

        if (winner is HumanPlayer) {
            // While not submitting, TotalWins stays unchanged, so the progress calls below report
            // a count that excludes pending wins.
            if (ShouldSubmit()) {
                TotalWins++;
                if (!unitTest)
                    LeaderboardsManager.UpdateScore(TotalWinsLeaderboardId, TotalWins);
            } else {
                TotalWinsPending++;
            }

            AchievementsManager.UnlockAchievement(TotalGameWinsAchievementId);

            AchievementsManager.SetAchievementProgress(TotalWins50AchievementId, TotalWins, 50);
            AchievementsManager.SetAchievementProgress(TotalWins262AchievementId, TotalWins, 262);
            // Adds how far the loser fell short of 121; a loser on 95 adds 26.
            PointsAheadWinsTotal += 121 - highestLoserScore;

            if (LastGameWonStartTimes == null)
                LastGameWonStartTimes = new List<System.DateTime>();

            LastGameWonStartTimes.Add(gameStartTime);

            // Keeps only the latest 20 start times, because the largest window checked needs 20
            // wins.
            if (LastGameWonStartTimes.Count > 20)
                LastGameWonStartTimes.RemoveRange(0, LastGameWonStartTimes.Count - 20);

            var gameEndTime = System.DateTime.UtcNow;
            // gameEndTime comes from UtcNow, so gameStartTime must also be in UTC for these
            // windows and the duration below to be correct.
            UnlockTimedWins(5, 24, gameEndTime, Win5Within24HoursAchievementId);
            UnlockTimedWins(10, 24, gameEndTime, Win10Within24HoursAchievementId);
            UnlockTimedWins(20, 24, gameEndTime, Win20Within24HoursAchievementId);

            var replayDuration = gameEndTime - gameStartTime;
            // The 240-second check is strict (<) while the 180-second check is inclusive (<=), so
            // a 180-second win unlocks both.
            if (replayDuration.TotalSeconds < 4 * 60)
                AchievementsManager.UnlockAchievement(WinWithin240sAchievementId);
            if (replayDuration.TotalSeconds <= 3 * 60)
                AchievementsManager.UnlockAchievement(WinWithin180sAchievementId);

            if (totalRounds <= 6)
                AchievementsManager.UnlockAchievement(LessThan6RoundsAchievementId);
        } else {
            // A loss breaks the streak, so the timed-win windows only ever span consecutive wins.
            if (LastGameWonStartTimes != null)
                LastGameWonStartTimes.Clear();

            TotalLosses++;
            // Adds the human's shortfall from 121; finishing on 100 adds 21.
            PointsAheadLossesTotal += 121 - humanScore;

            if (humanScore == 120)
                AchievementsManager.UnlockAchievement(Lose120AchievementId);
        }

        // Win outcomes follow the same submit-or-pending rule as total wins, while loss outcomes
        // are counted only locally.
        switch (winState) {
            case CribbageGame.WinState.SkunkWin:
                if (ShouldSubmit()) {
                    SkunkWins++;
                    if (!unitTest)
                        LeaderboardsManager.UpdateScore(SkunksLeaderboardId, SkunkWins);
                } else {
                    SkunkWinsPending++;
                }
                AchievementsManager.UnlockAchievement(TotalSkunkWinsAchievementId);
                break;

            case CribbageGame.WinState.DoubleSkunkWin:
                if (ShouldSubmit()) {
                    DoubleSkunkWins++;
                    if (!unitTest)
                        LeaderboardsManager.UpdateScore(DoubleSkunksLeaderboardId, DoubleSkunkWins);
                } else {
                    DoubleSkunkWinsPending++;
                }
                AchievementsManager.UnlockAchievement(TotalDoubleSkunkWinsAchievementId);
                break;

            case CribbageGame.WinState.DoubleSkunkLoss:
                DoubleSkunkLosses++;
                break;

            case CribbageGame.WinState.SkunkLoss:
                SkunkLosses++;
                break;

            default:
                break;
        }

        // A single save at the end covers every counter changed above.
        PersistentData.SaveStats(this);
    }

    /// <summary>
    /// Does nothing unless signed in, and only merges a board whose score is present in
    /// CurrentLeaderboardScores. The merge is pending + max(local, server): with 10 local wins, 12
    /// on the server and 3 pending, the new total is 15, it is uploaded, and pending returns to 0.
    /// </summary>
    private void SyncWithServices() {
        if (!GameServices.IsAuthenticated())
            return;

        LeaderboardsManager.InitializeHandlers();

        //had to track local values until GPGS was authenticated, clear them before syncing/max-ing them so no double
        //count occurs if the dev mixes stat setting and issues
        if (LeaderboardsManager.CurrentLeaderboardScores.ContainsKey(TotalWinsLeaderboardId)) {
            TotalWins = TotalWinsPending + Mathf.Max(TotalWins, (int) LeaderboardsManager.CurrentLeaderboardScores[TotalWinsLeaderboardId]);
            LeaderboardsManager.UpdateScore(TotalWinsLeaderboardId, TotalWins);
            TotalWinsPending = 0;
        }
        
        if (LeaderboardsManager.CurrentLeaderboardScores.ContainsKey(SkunksLeaderboardId)) {
            SkunkWins = SkunkWinsPending + Mathf.Max(SkunkWins, (int)LeaderboardsManager.CurrentLeaderboardScores[SkunksLeaderboardId]);
            LeaderboardsManager.UpdateScore(SkunksLeaderboardId, SkunkWins);
            SkunkWinsPending = 0;
        }

        // Double skunk wins use the same pending-plus-maximum merge; the result is uploaded and
        // the pending count cleared.
        if (LeaderboardsManager.CurrentLeaderboardScores.ContainsKey(DoubleSkunksLeaderboardId)) {
            DoubleSkunkWins = (int)System.Math.Max((long)DoubleSkunkWins, LeaderboardsManager.CurrentLeaderboardScores[DoubleSkunksLeaderboardId]);
            DoubleSkunkWins = DoubleSkunkWinsPending + Mathf.Max(DoubleSkunkWins, (int)LeaderboardsManager.CurrentLeaderboardScores[DoubleSkunksLeaderboardId]);
            LeaderboardsManager.UpdateScore(DoubleSkunksLeaderboardId, DoubleSkunkWins);
            DoubleSkunkWinsPending = 0;
        }
    }

    /// <summary>
    /// Looks gameCount entries back from the newest start time. With 7 stored times and gameCount
    /// 5, it reads index 2, the start of the fifth most recent win, and unlocks the achievement if
    /// endTime is no more than maxTotalHours after it. With fewer stored wins than gameCount, it
    /// does nothing.
    /// </summary>
    private void UnlockTimedWins(int gameCount, double maxTotalHours, System.DateTime endTime, string achievementID) {
        if (LastGameWonStartTimes.Count >= gameCount) {
            var earliestGameStartTime = LastGameWonStartTimes[LastGameWonStartTimes.Count - gameCount];
            var timeSpan = endTime - earliestGameStartTime;
            if (timeSpan.TotalHours <= maxTotalHours)
                AchievementsManager.UnlockAchievement(achievementID);
        }
    }

	public void AddTimePlayed(float deltaTime) {
        double oldSeconds = SecondsPlayed;
		SecondsPlayed += deltaTime;

        // A negative value means the session achievement was already unlocked, and it stops any
        // further session counting.
        if (SecondsPlayedThisSession >= 0)
            SecondsPlayedThisSession += deltaTime;

        // Saves when a single step is at least a minute or when the total crosses a multiple of
        // 60. Going from 119.5 to 120.5 gives remainders of 59.5 and then 0.5, which triggers a
        // save. The later checks only run inside this branch.
        if (deltaTime >= 60f || SecondsPlayed % 60.0 < oldSeconds % 60.0) {
            PersistentData.SaveStats(this);

            if (SecondsPlayedThisSession >= 30 * 60) {
                AchievementsManager.UnlockAchievement(ThirtyMinutesInASessionAchievementId);
                // Sets the -1 sentinel so the unlock happens once per instance.
                SecondsPlayedThisSession = -1;
            }

			double minutesOld = oldSeconds / 60.0;
			double minutesNew = SecondsPlayed / 60.0;

			// The same wrap test applied to hours: going from 7199 to 7201 seconds moves minutes
			// mod 60 from about 59.98 to about 0.02, so hoursPlayed becomes 2 and progress is
			// reported.
			if (deltaTime >= 60 * 60 || minutesNew % 60 < minutesOld % 60) {
				int hoursPlayed = (int)(SecondsPlayed / (60 * 60));

                AchievementsManager.SetAchievementProgress(HoursPlayed2AchievementId, hoursPlayed, 2);
                AchievementsManager.SetAchievementProgress(HoursPlayed5AchievementId, hoursPlayed, 5);
            }
        }
	}

    /// <summary>
    /// Each change is saved immediately.
    /// </summary>
    public void IncrementNumberOfAppLaunches() {
        NumberOfAppLaunches++;
        PersistentData.SaveStats(this);
    }

    public void ResetAppLaunches() {
        NumberOfAppLaunches = 0;
        PersistentData.SaveStats(this);
    }
}
