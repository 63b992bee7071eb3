using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Renratix.Analytics;
using Renratix.Ui;
using Renratix.Util;
using UnityEngine;
using Xunit;

namespace Cribbage.Tests
{
	// The game's services through the real classes as the game scene joins them: GameController,
	// GameActionRunner and AnimationSkipper on one object, the loop ticked by the engine stand-in.
	[Collection("Engine")]
	public class ServicesTests : IDisposable
	{
		// One folder a test process, so runs side by side keep their saves apart.
		static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "cribbage-services-tests-" + Environment.ProcessId);
		/// <summary>
		/// Every notification of the names registered in the constructor, in posting order; Posted
		/// filters it by name.
		/// </summary>
		readonly List<Notification> notes = new List<Notification>();
		readonly List<string> logs = new List<string>();
		/// <summary>
		/// Set by MakeGameController; Record and Dispose do nothing with it while it is null.
		/// </summary>
		GameController gc;

		public ServicesTests()
		{
			// xUnit builds a new instance for every test, so each test starts here with an empty
			// save and fresh lists.
			Directory.CreateDirectory(DataFolder);
			Host.Reset(DataFolder);
			// The saves follow the data folder (the game caches it once a process).
			typeof(SaveUtil).GetField("cachedPersistentDataPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			typeof(ApplicationUtils).GetField("persistentDataPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			Host.AddResourceFolder(Path.Combine(AppContext.BaseDirectory, "Resources"));
			// The theme the game controller loads by name, with nothing in it.
			Host.RegisterResource("classic_theme", () => Host.MakeAsset(() => new GameObject("classic_theme").AddComponent<Theme>().gameObject));
			// As the start's initialization does.
			GameplayConfigurationConstants.Initialize();
			// Removes any game a previous test left in the shared folder.
			PersistentData.DeleteSaveGame();
			Application.logMessageReceived += OnLog;
			foreach (string name in new[] { "CribbageGameOver", "PlayerCountsNotification", "HumanPlayerChooseCard", "CribbageGamePhasedLoaded",
				"PlayerScores", "ChooseDealerPhasePlayerCutDeck", "CribbageGameCardsDiscarded", InAppPurchases.AdsNotRemovedNotification,
				InAppPurchases.AdsRemovedNotification })
			{
				NotificationCenter.DefaultCenter.AddObserver(Record, name);
			}
		}

		public void Dispose()
		{
			Application.logMessageReceived -= OnLog;
			NotificationCenter.DefaultCenter.RemoveObserver(this);
			if (gc != null)
			{
				// Unity defers Destroy, so the zero-length step below lets the engine carry it out
				// before the next test.
				UnityEngine.Object.Destroy(gc.gameObject);
			}
			Host.Step(0f);
		}

		void OnLog(string message, string stack, LogType type)
		{
			logs.Add(message);
		}

		void Record(Notification note)
		{
			notes.Add(note);
			// What GameAnimations does for a score: once its animation has run, it reports it done.
			if (note.Name == "PlayerScores" && gc != null)
			{
				// A copy, so the "score" added here does not change the posted notification's own
				// dictionary.
				var userInfo = new Dictionary<string, object>(note.UserInfo);
				// The player's score at the moment of posting, read as the animation would read
				// it.
				userInfo["score"] = ((Player)note.UserInfo["player"]).Score;
				// Queued on the controller's action runner rather than posted from inside this
				// handler.
				gc.AddAction(() => NotificationCenter.DefaultCenter.PostNotification("GameAnimationsPlayerScoreAnimationComplete", this, userInfo));
			}
		}

		List<Notification> Posted(string name)
		{
			return notes.Where(n => n.Name == name).ToList();
		}

		// The game scene's object: controller, its action runner and the skipper, with the plainest view objects.
		GameController MakeGameController()
		{
			var go = new GameObject("GameController");
			gc = go.AddComponent<GameController>();
			var runner = go.AddComponent<GameActionRunner>();
			var skipper = go.AddComponent<AnimationSkipper>();
			// The runner and the skipper are linked both ways, as the scene joins them.
			runner.AnimationSkipper = skipper;
			skipper.GameController = gc;
			// The name registered in the constructor, which resolves to an empty theme.
			gc.ThemeResourceNames = new[] { "classic_theme" };
			gc.PhaseIndicator = new GameObject("PhaseIndicator").AddComponent<Animator>();
			gc.DialogParent = new GameObject("Dialogs");
			return gc;
		}

		bool GameOver()
		{
			return Posted("CribbageGameOver").Count > 0;
		}

		// The human's moves, made as the views make them, whenever the game waits for one.
		void PlayHuman(HumanPlayer human, CribbageGame game, int overcountFirst = 0, Func<bool> stop = null)
		{
			stop = stop ?? GameOver;
			// Which move the game is waiting for: "discard", "play", "hand" or "crib", and empty
			// once the move has been accepted.
			var phase = "";
			NotificationCenter.NotificationHandler watch = note =>
			{
				if (note.Name == "CribbageGameDiscardPhaseWillBegin")
					phase = "discard";
				else if (note.Name == "HumanPlayerChooseCard")
					phase = "play";
				else if (note.Name == "PlayerStartsCountingNotification" && note.UserInfo["player"] == human)
					phase = (bool)note.UserInfo["IsCribKey"] ? "crib" : "hand";
			};
			foreach (string name in new[] { "CribbageGameDiscardPhaseWillBegin", "HumanPlayerChooseCard", "PlayerStartsCountingNotification" })
				NotificationCenter.DefaultCenter.AddObserver(watch, name);
			try
			{
				Assert.True(Host.RunUntil(() =>
				{
					if (GameOver() || stop())
						return true;
					// Tried on every step; only a deck of more than 10 cards is offered.
					if (game.deck != null && game.deck.Count > 10)
						human.UserTriesToCutCard(game.deck[game.deck.Count / 2]);   // refused outside the two cuts
					if (phase == "discard")
					{
						human.UserTriesToPlayCard(human.Hand[0]);
						human.UserTriesToPlayCard(human.Hand[1]);
						// If the discard is refused, phase stays as it was and the discard is
						// tried again on the next step.
						if (human.FinishDiscard())
							phase = "";
					}
					else if (phase == "play")
					{
						int total = game.GetCurrentPlay().GetTotalValue();
						// The first card in hand order that keeps the play total at 31 or below:
						// with 25 on the table and a hand of 10 then 6, the 6 is played.
						Card card = human.Hand.First(c => total + c.Value <= 31);
						if (human.UserTriesToPlayCard(card))
							phase = "";
					}
					else if (phase == "hand" || phase == "crib")
					{
						CardList cards = phase == "crib" ? game.crib : human.Hand;
						// The counter's true score plus the overstatement. overcountFirst is set
						// to 0 after the first accepted count, so only that count is overstated.
						int count = new CribbageCounter(cards, game.starterCard, phase == "crib").GetTotalScore() + overcountFirst;
						if (human.UserTriesToCount(count, false))
						{
							phase = "";
							overcountFirst = 0;
						}
					}
					return GameOver() || stop();
				}, 3600f));
			}
			finally
			{
				// watch.Target is the closure object behind this handler, so only this watcher is
				// removed and the test's other observers stay.
				NotificationCenter.DefaultCenter.RemoveObserver(watch.Target);
			}
		}

		[Fact]
		public void ComputerAgainstComputerPlaysTo121ThroughGameControllerAndRecordsTheResult()
		{
			int gamesPlayed = Stats.Instance.GamesPlayed;
			MakeGameController().NewGame();
			Host.Step(1f / 30f);
			CribbageGame game = gc.Game;
			var first = new ComputerPlayer(game, Intelligence.Dimwit);
			var second = new ComputerPlayer(game, Intelligence.Superlative);
			game.BeginGame(first, second);
			bool saved = false;
			// saved records whether a save existed at any step during play, because one is written
			// mid-game and deleted at the end.
			Assert.True(Host.RunUntil(() => { saved |= PersistentData.HasSaveGame(); return GameOver(); }, 3600f));

			var result = Posted("CribbageGameOver").Single().UserInfo;
			var winner = (Player)result["winner"];
			var loser = (Player)result["loser"];
			Assert.Equal(121, winner.Score);
			Assert.True(loser.Score < 121);
			// The loser's score sets the result: 60 or below is a double skunk, 61–90 a skunk,
			// otherwise a normal loss. A loser on 75, for example, gives SkunkLoss.
			var expected = loser.Score <= 60 ? CribbageGame.WinState.DoubleSkunkLoss : loser.Score <= 90 ? CribbageGame.WinState.SkunkLoss : CribbageGame.WinState.NormalLoss;
			Assert.Equal(expected, result["winState"]);
			Assert.Equal(gamesPlayed + 1, Stats.Instance.GamesPlayed);
			// The incremented count was also written to the stored stats.
			Assert.Equal(Stats.Instance.GamesPlayed, PersistentData.LoadStats().GamesPlayed);
			Assert.True(saved);
			// The finished game's save is deleted.
			Assert.False(PersistentData.HasSaveGame());
		}

		[Fact]
		public void HumanMovesGoThroughHumanPlayerAndTheCountIsCheckedAgainstTheCounter()
		{
			// Marks the help dialog as unseen, so StartGame asks the refresher question.
			Stats.Instance.SeenHelpDialog(false);
			MakeGameController().NewGame();
			Host.Step(1f / 30f);
			var wrongPrevious = new List<string>();
			// Runs when the starter card is cut and notes every player whose previous score
			// differs from their current one.
			NotificationCenter.NotificationHandler cut = note =>
			{
				foreach (Player p in gc.Game.players.Where(p => p.PreviousScore != p.Score))
					wrongPrevious.Add(p.Name + " " + p.PreviousScore + "/" + p.Score);
			};
			NotificationCenter.DefaultCenter.AddObserver(cut, "CribbageGameStarterCardDetermined");
			gc.SendMessage("StartGame");
			// A first game asks "Need a refresher?"; no: the tutorial counts as done and the game begins.
			Host.PressGuiButton("NO");
			PlayHuman(gc.Human, gc.Game, 2);
			NotificationCenter.DefaultCenter.RemoveObserver(cut.Target);

			Assert.True(Stats.Instance.HasSeenHelpDialog);
			var counts = Posted("PlayerCountsNotification").Select(n => n.UserInfo).Where(u => u["player"] == gc.Human).ToList();
			Assert.NotEmpty(counts);
			// The first count claimed two too many and lost them; the others were taken as counted.
			Assert.Equal(Math.Max(0, (int)counts[0]["MaximumPoints"] - 2), counts[0]["TruePointsScoredKey"]);
			foreach (var count in counts.Skip(1))
				Assert.Equal(count["MaximumPoints"], count["TruePointsScoredKey"]);
			Assert.Contains(Posted("ChooseDealerPhasePlayerCutDeck"), n => n.UserInfo["player"] == gc.Human);
			Assert.Contains(Posted("CribbageGameCardsDiscarded"), n => n.UserInfo["player"] == gc.Human);
			Assert.Contains(Posted("HumanPlayerChooseCard"), n => n.Sender == gc.Human);
			Assert.Equal(121, Math.Max(gc.Human.Score, gc.Computer.Score));
			// Each player's previous score is the score it had when the starter was cut.
			Assert.Empty(wrongPrevious);
		}

		[Fact]
		public void GameSavedMidPlayResumesThroughLoadGameAndStartGameWhereItStopped()
		{
			Stats.Instance.SeenHelpDialog(true);
			Settings.Difficulty = Intelligence.Dimwit;
			MakeGameController().NewGame();
			Host.Step(1f / 30f);
			gc.SendMessage("StartGame");
			// Play into the second round and leave the scene just after a card was played and saved.
			bool stop = false;
			NotificationCenter.NotificationHandler played = note =>
				stop |= gc.Game.Round >= 2 && gc.Game.GetCurrentPlay().GetTotalValue() < 31 && gc.Game.players.All(p => p.Score < 121);
			NotificationCenter.DefaultCenter.AddObserver(played, "AfterPlayCard");
			PlayHuman(gc.Human, gc.Game, 0, () => stop);
			NotificationCenter.DefaultCenter.RemoveObserver(played.Target);
			Assert.True(stop);
			CribbageGame before = gc.Game;
			int humanScore = before.players[0].Score, computerScore = before.players[1].Score, round = before.Round;
			int playCount = before.GetCurrentPlay().Count;
			Assert.True(PersistentData.HasSaveGame());
			// Leaving the scene: the destroy takes effect on the next step.
			UnityEngine.Object.Destroy(gc.gameObject);
			Host.Step(1f / 30f);

			// The player raised the difficulty before coming back.
			Settings.Difficulty = Intelligence.Superlative;
			// Cleared so that Posted only sees the resumed scene's notifications.
			notes.Clear();
			MakeGameController();
			Assert.True(gc.LoadGame());
			Host.Step(1f / 30f);
			gc.SendMessage("StartGame");
			Assert.Single(Posted("CribbageGamePhasedLoaded"));
			// Exactly one phase-loaded notice, and it names the play phase.
			Assert.Equal(GameController.PhasePlay, Posted("CribbageGamePhasedLoaded")[0].UserInfo["phase"].ToString());
			Assert.Equal(new[] { humanScore, computerScore }, gc.Game.players.Select(p => p.Score));
			Assert.Equal(round, gc.Game.Round);
			Assert.Equal(playCount, gc.Game.GetCurrentPlay().Count);
			// The computer both discards and plays at the new level.
			Assert.Equal(Intelligence.Superlative, gc.Computer.Intelligence);
			// Reflection reads the private play decider, to show that its level changed along with
			// the discard level.
			var decider = typeof(ComputerPlayer).GetField("playDecider", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gc.Computer);
			Assert.Equal(Intelligence.Superlative, typeof(PlayDecider).GetField("intelligence", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(decider));
			PlayHuman(gc.Human, gc.Game);
			// Playing the resumed game to the end deletes its save.
			Assert.False(PersistentData.HasSaveGame());
		}

		[Fact]
		public void StatsAcrossGamesReachSocialOnceSignedInAndOfflineWinsMerge()
		{
			Stats stats = Stats.Instance;
			int wins = stats.TotalWins, doubleSkunks = stats.DoubleSkunkWins;
			double seconds = stats.SecondsPlayed;
			float played = 0f;
			// Two wins by a double skunk: the first signed out, the second after sign-in at start.
			for (int i = 0; i < 2; i++)
			{
				if (i == 1)
				{
					int ran = 0;
					// The callback runs immediately, even before sign-in, and
					// StartupAuthentication does not run it again.
					GameServices.RunOnAuthenticated(() => ran++);
					Assert.Equal(1, ran);
					GameServices.StartupAuthentication();
					Assert.True(GameServices.IsAuthenticated());
					Assert.Equal(1, ran);
				}
				notes.Clear();
				Stats.Instance.SeenHelpDialog(true);
				MakeGameController().NewGame();
				Host.Step(1f / 30f);
				gc.SendMessage("StartGame");
				// Waits until a dealer is chosen, so the scores set below are not overwritten by
				// the deal; the result is not asserted.
				Host.RunUntil(() => gc.Game.Round >= 1 && gc.Game.dealerIndex >= 0, 10f);
				// At 120 against 20 the human's next point wins, and the computer is at 60 or
				// below, giving a double skunk.
				gc.Human.Score = 120;
				gc.Computer.Score = 20;
				float start = Time.time;
				PlayHuman(gc.Human, gc.Game);
				// The engine time the game took, compared below with the growth of SecondsPlayed.
				played += Time.time - start;
				Assert.Equal(CribbageGame.WinState.DoubleSkunkWin, Posted("CribbageGameOver").Single().UserInfo["winState"]);
				UnityEngine.Object.Destroy(gc.gameObject);
				Host.Step(1f / 30f);
			}
			// The offline win was held back, then merged once signed in; both count.
			Assert.True(Stats.Instance.TotalWins >= wins + 2);
			Assert.True(Stats.Instance.DoubleSkunkWins >= doubleSkunks + 2);
			Assert.Equal(Stats.Instance.TotalWins, Host.LeaderboardScores[LeaderboardsManager.Wins]);
			Assert.Equal(Stats.Instance.DoubleSkunkWins, Host.LeaderboardScores[LeaderboardsManager.DoubleSkunks]);
			Assert.Equal(100.0, Host.AchievementProgress["YOUR_ACHIEVEMENT_ID_TOTAL_DOUBLE_SKUNK_WINS"]);
			Assert.Equal(100.0, Host.AchievementProgress["YOUR_ACHIEVEMENT_ID_WIN_WITHIN_180S"]);
			// One second of slack allows for the time counted outside the measured span.
			Assert.True(Stats.Instance.SecondsPlayed - seconds >= played - 1);
		}

		[Fact]
		public void AnalyticsEventsReachEachTargetedBackendAlsoWhenLoggedBeforeTheBackendIsSet()
		{
			// No backend yet, as at start.
			foreach (string field in new[] { "Instance", "FastStartAnalytics" })
				typeof(AnalyticsManager).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			new GameObject("GoogleAnalytics").AddComponent<GoogleAnalyticsV4>();
			Facebook.Unity.FB.Init(null, null);
			// Logged before any backend is set; the asserts below show it is still delivered,
			// once, to each backend.
			AnalyticsEvents.StatsViewed();
			AnalyticsManager.AnalyticsInstance = new CompoundAnalytics(null);
			AnalyticsEvents.NewGameStarted(3, "Easy", "classic_theme");
			Host.Run(0.2f);

			Assert.Single(logs, l => l.StartsWith("Analytics.CustomEvent: Stats Viewed"));
			Assert.Single(logs, l => l.StartsWith("FB.LogAppEvent: Stats Viewed"));
			Assert.Single(logs, l => l.StartsWith("GoogleAnalyticsV4.LogEvent: Uncategorized / Stats Viewed"));
			Assert.Single(logs, l => l.StartsWith("Analytics.CustomEvent: New Game Started"));
			Assert.Single(logs, l => l.StartsWith("FB.LogAppEvent: New Game Started"));
			// Google's form is category / action / label / value, with the games-played count as
			// the value.
			Assert.Single(logs, l => l == "GoogleAnalyticsV4.LogEvent: Uncategorized / New Game Started / gamesPlayed / 3");
			// Google's copy goes to Google only.
			Assert.DoesNotContain(logs, l => l.StartsWith("Analytics.CustomEvent: Uncategorized") || l.StartsWith("FB.LogAppEvent: Uncategorized"));
		}

		[Fact]
		public void RemoveAdsPurchaseAnswersUnpaidAndAdsStayOn()
		{
			InAppPurchases purchases = InAppPurchases.Instance;
			Assert.True(purchases.CanRemoveAds);
			purchases.PurchaseRemoveAds();
			// The unpaid purchase is reported asynchronously, within five seconds of engine time.
			Assert.True(Host.RunUntil(() => Posted(InAppPurchases.AdsNotRemovedNotification).Count > 0, 5f));
			Assert.Empty(Posted(InAppPurchases.AdsRemovedNotification));
			Assert.False(purchases.AdsRemoved);
			Assert.True(purchases.CanRemoveAds);
			// Either no purchase info was stored or it does not mark ads as removed.
			Assert.False(PersistentData.HasPurchaseInfo() && PersistentData.LoadPurchaseInfo().AdsRemoved);
		}

		[Fact]
		public void CheatCodesRunFromThePromptOnlyWhenCheatsAreEnabled()
		{
			var camera = new GameObject("Camera");
			// The camera stays inactive while its components are added, so Unity does not wake
			// TouchDispatcher before its private layer names are set by reflection.
			camera.SetActive(false);
			camera.AddComponent<Camera>().orthographic = true;
			typeof(TouchDispatcher).GetField("sortingLayerNames", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(camera.AddComponent<TouchDispatcher>(), new[] { "Default" });
			camera.SetActive(true);
			var init = new GameObject("Init");
			init.AddComponent<CheatCodes>();
			// A saved game, so the resetGame cheat below has something to delete.
			PersistentData.SaveGame(new CribbageGame(null));
			Action tapCorner = () =>
			{
				// A tap 5 pixels from the left and top edges, since Unity's screen y grows upward
				// from the bottom.
				Host.QueueTouch(new Touch { fingerId = 0, phase = TouchPhase.Began, position = new Vector2(5, Screen.height - 5) });
				Host.Step(1f / 30f);
				Host.QueueTouch(new Touch { fingerId = 0, phase = TouchPhase.Ended, position = new Vector2(5, Screen.height - 5) });
				Host.Step(1f / 30f);
			};

			init.SendMessage("DoInitialization");
			Assert.False(CheatCodes.CheatsEnabled);
			tapCorner();
			Assert.Null(GameObject.Find("Cheat Dialog"));

			// The flag is read during DoInitialization, which is why initialization runs again.
			PlayerPrefs.SetInt("CheatsEnabled", 1);
			init.SendMessage("DoInitialization");
			try
			{
				Assert.True(CheatCodes.CheatsEnabled);
				foreach (string cheat in new[] { "timePlayed=7200", "resetGame", "resetSettings" })
				{
					tapCorner();
					Assert.NotNull(GameObject.Find("Cheat Dialog"));
					Host.TypeGuiText(cheat);
					Host.PressGuiButton("Done");
					Host.Run(0.1f);
					Assert.Null(GameObject.Find("Cheat Dialog"));
				}
				// Set by timePlayed=7200.
				Assert.InRange(Stats.Instance.SecondsPlayed, 7199.9, 7200.1);
				Assert.True(CheatCodes.Cheated);
				// Deleted by resetGame.
				Assert.False(PersistentData.HasSaveGame());
				// Cleared by resetSettings, which also removed the enable flag set above.
				Assert.Equal(0, PlayerPrefs.GetInt("CheatsEnabled"));
			}
			finally
			{
				// The static flag outlives the test, so it is turned off here even when an assert
				// fails.
				CheatCodes.CheatsEnabled = false;
			}
		}

		[Theory]
		[InlineData("RESETGAME", true, false)]        // commands match in any case
		[InlineData("timePlayed:abc", true, true)]    // a known variable with a bad number does nothing
		[InlineData("timePlayed", false, true)]       // a variable command needs a value
		[InlineData("unknown=5", false, true)]
		[InlineData("=5", false, true)]
		public void CheatCommandsAreParsedByNameAndValue(string cheat, bool known, bool gameKept)
		{
			new GameObject("Init").AddComponent<CheatCodes>().SendMessage("DoInitialization");
			// Each case starts with a saved game, so a missing save afterwards shows that
			// resetGame ran.
			PersistentData.SaveGame(new CribbageGame(null));
			double seconds = Stats.Instance.SecondsPlayed;
			Assert.Equal(known, CheatCodes.DoCheat(cheat));
			Assert.Equal(gameKept, PersistentData.HasSaveGame());
			// No case changes the time played, including the malformed timePlayed values.
			Assert.Equal(seconds, Stats.Instance.SecondsPlayed);
		}

		[Fact]
		public void FiveWinsWithinADayUnlockTheStreakAndALossBreaksIt()
		{
			GameServices.StartupAuthentication();
			var stats = new Stats();
			var human = new HumanPlayer(new CribbageGame(null));
			DateTime now = DateTime.UtcNow;
			const string streak = "YOUR_ACHIEVEMENT_ID_WIN_5_WITHIN_24_HOURS";
			for (int i = 0; i < 4; i++)
				stats.RecordStatsForGameOver(human, 121, 100, CribbageGame.WinState.NormalWin, now.AddHours(-30 + i), 8, true);
			// The loss at 5 hours ago comes before the later wins.
			stats.RecordStatsForGameOver(null, 100, 121, CribbageGame.WinState.NormalLoss, now.AddHours(-5), 8, true);
			for (int i = 0; i < 4; i++)
				stats.RecordStatsForGameOver(human, 121, 100, CribbageGame.WinState.NormalWin, now.AddHours(-4 + i), 8, true);
			// Only the four wins from 4 hours ago to 1 hour ago follow the loss, one short of
			// five.
			Assert.False(Host.AchievementProgress.ContainsKey(streak));
			// The fifth win since the loss, within 24 hours, unlocks the streak.
			stats.RecordStatsForGameOver(human, 121, 100, CribbageGame.WinState.NormalWin, now.AddMinutes(-10), 8, true);
			Assert.Equal(100.0, Host.AchievementProgress[streak]);
			Assert.Equal(1, stats.TotalLosses);
		}

		[Theory]
		[InlineData(3, 10, 30.0)]
		[InlineData(12, 10, 100.0)]   // capped at the maximum
		[InlineData(-1, 10, 0.0)]
		[InlineData(1, 0, 100.0)]     // a maximum below one counts as one step
		public void AchievementProgressIsAPercentageOfTheSteps(int steps, int maxSteps, double percent)
		{
			// Signs in first; the progress table is checked only after that.
			Social.localUser.Authenticate(null);
			// Progress is steps divided by the maximum, as a percentage kept between 0 and 100: 3
			// of 10 is 30, and 12 of 10 stops at 100.
			AchievementsManager.SetAchievementProgress("progress", steps, maxSteps);
			Assert.Equal(percent, Host.AchievementProgress["progress"]);
		}

		[Theory]
		[InlineData(1, true)]    // saved before the last step existed: that step counts as seen
		[InlineData(2, false)]   // older still: the new steps are unseen
		public void OldTutorialFlagsGrowToTheCurrentSteps(int missing, bool lastSeen)
		{
			var stats = new Stats();
			int count = Enum.GetNames(typeof(TutorialPrefs)).Length;
			// A flag array saved before the newest tutorial steps existed, shorter than the enum
			// by missing.
			stats.HasSeenTutorial = new bool[count - missing];
			// Validate pads the array to the current enum length; the test then checks how the
			// last flag was filled.
			Assert.True(stats.Validate());
			Assert.Equal(count, stats.HasSeenTutorial.Length);
			Assert.Equal(lastSeen, stats.HasSeenTutorial[count - 1]);
		}

		[Fact]
		public void UnreadableSavedGameIsNotLoadedAndANewGameCanStart()
		{
			// A save file counts as present as soon as it exists, whatever its contents.
			File.WriteAllText(Path.Combine(SaveUtil.PersistentDataPath(), "game.csd"), "not a game");
			Assert.True(PersistentData.HasSaveGame());
			// Loading fails instead of throwing, and a new game can still be started.
			Assert.False(MakeGameController().LoadGame());
			gc.NewGame();
			Assert.NotNull(gc.Game);
		}
	}
}
