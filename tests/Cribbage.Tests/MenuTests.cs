using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Renratix;
using Renratix.Analytics;
using Renratix.Sauron;
using Renratix.Ui;
using Renratix.Util;
using UnityEngine;
using Xunit;

namespace Cribbage.Tests
{
	// The menus' and the game's remaining jobs, through the start's scenes and its finger.
	[Collection("Engine")]
	public class MenuTests : System.IDisposable
	{
		readonly List<string> log = new List<string>();

		void Record(string text, string stack, LogType type)
		{
			lock (log)
			{
				log.Add(text);
			}
		}

		public MenuTests()
		{
			Application.logMessageReceived += Record;
		}

		public void Dispose()
		{
			Application.logMessageReceived -= Record;
			// The boot's dialog prefabs are static: later tests get the GUI dialogs again.
			Dialog.SetGenericDialogPrefabs(null);
			TutorialDialog.SetTutorialDialogPrefab(null);
			Host.Quit();
			GameScene.Reset();
			typeof(TestDevice).GetField("hasCachedTestDevice", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		}

		// A first launch of the start in a new data folder (with theme, if given, chosen before), no game
		// saved: it opens Settings.
		static void Boot(int theme = 0)
		{
			GameScene.Reset();
			Host.Reset(Path.Combine(Path.GetTempPath(), "menu-tests-" + Path.GetRandomFileName()));
			Directory.CreateDirectory(SaveUtil.PersistentDataPath());
			PersistentData.DeleteSaveGame();
			// A first launch's stats: read again from the new folder.
			typeof(Stats).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			Settings.Theme = theme;
			Start.Boot.Run();
			NewProcess();
			Host.Run(1f);
		}

		// What a new process has and a later boot in the same one does not get back (the boot's
		// initialization runs once a process, an engine reset destroys its objects): the Aragog object
		// that takes the device's answers, the dialog prefabs, no game started this session (after three
		// the menu opens the inbox over itself).
		static void NewProcess()
		{
			Stats.Instance.GamesStartedThisSession = 0;
			if (GameObject.Find("Aragog") == null)
				new GameObject("Aragog").AddComponent(typeof(Aragog).GetNestedType("AragogBehaviour", BindingFlags.NonPublic));
			DialogInitialization dialogs = Find<DialogInitialization>();
			Dialog.SetGenericDialogPrefabs(dialogs.DialogPrefabs);
			TutorialDialog.SetTutorialDialogPrefab(dialogs.TutorialDialogPrefab);
		}

		static void Do(params string[] commands)
		{
			foreach (string command in commands)
				Start.Program.Command(command);
		}

		static T Find<T>() where T : Object { return Object.FindObjectOfType<T>(); }

		static int Count(string location)
		{
			GameObject go = GameObject.Find(location);
			return go == null ? 0 : go.GetComponent<CardLocation>().Cards.Count;
		}

		static string DialogText()
		{
			Dialog dialog = Find<Dialog>();
			return dialog == null ? null : dialog.text.Text;
		}

		// Plays for the human by touches (the refresher question answered, tutorial messages dismissed, two
		// cards discarded, cuts, a card dragged to the table on its turn) until done.
		static bool PlayUntil(System.Func<bool> done, string refresher = "No")
		{
			int next = 1;
			for (int step = 0; step < 400; step++)
			{
				if (done())
					return true;
				GameController game = Find<GameController>();
				if (DialogText() == "Need a refresher?")
					Do("tap " + refresher);
				else if (TutorialDialog.shown)
					Do("tap TutorialMessage");
				else if (game == null || DialogText() != null) { }
				else if (game.CurrentPhase == GameController.PhaseDiscard && GameObject.Find("Discard") != null)
					Do("tap Discard");
				else if (game.CurrentPhase == GameController.PhaseDiscard && Count("HumanHand") > 4)
					Do("drag HumanHand#1 InPlay");
				else if (Count("DeckFan") > 0)
					// The fan stays a moment as the cards move: no second tap, which would skip on.
					Do("tap DeckFan#" + (Count("DeckFan") / 2 + 1), "wait 2.5");
				else if (game.CurrentPhase == GameController.PhasePlay && GameObject.Find("YourTurn") != null)
				{
					next = next % Count("HumanHand") + 1;
					Do("drag HumanHand#" + next + " InPlay");
				}
				Do("wait 0.5");
			}
			return false;
		}

		[Fact]
		public void SettingsSlidersAvatarThemeAndNameWriteTheSettings()
		{
			Boot(1);
			SettingsMenuController settings = Find<SettingsMenuController>();
			Assert.NotNull(settings);
			// The first run fills the name from the signed-in player.
			Assert.Equal("Player", settings.NameField.Text);
			Assert.False(settings.ThemeButtons[0].Selected);

			Do("drag DifficultyHandle Hard", "drag CountingHandle CountBasic", "drag GameSpeedHandle Fast", "drag TapStyleHandle Tap");
			Do("drag AvatarScroller CountBasic", "wait 1", "tap ClassicTheme", "tap EditName", "type Alice", "wait 0.2");
			Assert.Equal(Intelligence.AboveAverage, Settings.Difficulty);
			Assert.Equal(CountDialog.CountingMode.Basic, Settings.Counting);
			Assert.Equal(GameSpeed.Fast, Settings.GameSpeed);
			Assert.False(Settings.TapStyleIsDrag);
			Assert.NotEqual(0, Settings.Avatar);
			Assert.Equal(0, Settings.Theme);
			Assert.True(settings.ThemeButtons[0].Selected);
			Assert.Equal("Alice", Settings.PlayerName);
			Assert.Equal("Alice", settings.NameField.Text);

			// Back to the menu; the next visit shows what was chosen.
			Do("key escape", "wait 1", "tap Settings", "wait 1");
			settings = Find<SettingsMenuController>();
			Assert.Equal(2, settings.Difficulty.SelectedItemIndex);
			Assert.Equal(0, settings.Counting.SelectedItemIndex);
			Assert.Equal(1, settings.TapStyle.SelectedItemIndex);
			Assert.Equal("Alice", settings.NameField.Text);
		}

		[Fact]
		public void RestorePurchasesAsksTheStoreAndRemoveAdsAnswersUnpaidAndTheAdsStay()
		{
			Boot();
			typeof(IAP).GetProperty("IsUnconsumedPurchasesInitialized").SetValue(null, false);
			Do("tap RestorePurchases", "wait 0.5", "key escape", "wait 1");
			Assert.True(IAP.IsUnconsumedPurchasesInitialized);
			Assert.False(InAppPurchases.Instance.AdsRemoved);
			Do("tap RemoveAds", "wait 1");
			Assert.Equal("Unable to complete the purchase. ", DialogText());
			Do("tap OK", "wait 0.5");
			Assert.Null(Find<Dialog>());
			Assert.False(InAppPurchases.Instance.AdsRemoved);
			Assert.True(GameObject.Find("RemoveAds").activeSelf);
			Assert.False(GameObject.Find("RemoveAds").GetComponent<NinePointButton>().Disabled);
		}

		[Fact]
		public void GameServicesOpensThePickerOfTheSignedInPlayerAndTheBackKeyClosesIt()
		{
			Boot();
			Do("key escape", "wait 1", "tap GameServices", "wait 0.5");
			Assert.True(Social.localUser.authenticated);
			Assert.NotNull(GameObject.Find("Achievements"));
			Do("key escape", "wait 0.5");
			Assert.Null(GameObject.Find("Achievements"));
			Assert.Null(Find<Dialog>());
			Do("tap GameServices", "wait 0.5", "tap Leaderboards", "wait 0.5");
			Assert.Contains("Social: leaderboard UI asked for", log);
			Assert.Null(GameObject.Find("Leaderboards"));
		}

		[Fact]
		public void TheInboxShowsTheServersMessageTakesTheTapsOverTheMenuSwitchesTabsAndDeletesTheMessageForGood()
		{
			Boot();
			Do("key escape", "wait 1", "tap Inbox", "wait 1");
			Assert.Equal("Welcome", GameObject.Find("MessageTitle").GetComponent<TextBox>().Text);
			Assert.NotNull(GameObject.Find("MessagesTab"));
			Assert.Null(GameObject.Find("SocialTab"));
			// The menu's button under the inbox does not get the tap.
			Do("tap RemoveAds", "wait 0.5");
			Assert.Null(Find<Dialog>());
			Do("tap SocialTabButton", "wait 0.5");
			Assert.Null(GameObject.Find("MessagesTab"));
			Assert.NotNull(GameObject.Find("OpenFacebook"));
			Do("key escape", "wait 0.5");
			Assert.Null(Find<InboxDisplayer>());
			Assert.NotNull(GameObject.Find("Play"));

			Do("tap Inbox", "wait 1", "tap DeleteMessage", "wait 0.5");
			Assert.Null(GameObject.Find("MessageTitle"));
			// The app goes to the background, and the next launch reads the inbox from the data folder.
			Host.Pause(true);
			InboxManager next = (InboxManager)System.Activator.CreateInstance(typeof(InboxManager), true);
			Aragog.Instance.OnPause -= next.SaveContentList;
			Aragog.Instance.OnResume -= next.CheckForMailNow;
			Assert.Empty(next.GetAvailableMessages());
			Host.Pause(false);
		}

		[Fact]
		public void TheBootsAnalyticsLogTheMenuAndGameEventsAndItRegistersForPushesWithoutAToken()
		{
			// A new process: the boot's initialization runs again, with no analytics backend or server client yet.
			typeof(Renratix.InitializationScript).GetField("initialized", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			typeof(AnalyticsManager).GetField("Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			SauronTests.TearDown();
			Boot();
			Assert.Contains(log, l => l.StartsWith("GcmBridge.register: ") && l.EndsWith(", no token"));
			Stats.Instance.SetHasCompletedTutorial(true);
			Do("key escape", "wait 1", "tap Play");
			Assert.True(PlayUntil(() => Find<GameController>() != null && Find<GameController>().CurrentPhase == GameController.PhaseDiscard));
			Do("key escape", "wait 1", "tap NewGame", "wait 0.5", "tap Yes", "wait 1");
			Assert.True(PlayUntil(() => Find<GameController>() != null && Find<GameController>().CurrentPhase == GameController.PhaseDiscard));
			Find<GameController>().Human.Score = 120;
			Assert.True(PlayUntil(() => DialogText() == "You won! Play another game?"));
			Do("tap NO", "wait 1", "tap Inbox", "wait 1");
			Assert.Contains(log, l => l.StartsWith("Analytics.CustomEvent: New Game Started gamesPlayed="));
			Assert.Contains(log, l => l.StartsWith("FB.LogAppEvent: Cribbage Game Completed") && l.EndsWith("gameStatus=forfeit"));
			Assert.Contains(log, l => l.StartsWith("FB.LogAppEvent: Cribbage Game Completed") && l.EndsWith("gameStatus=finished"));
			Assert.Contains("GoogleAnalyticsV4.LogEvent: Uncategorized / Inbox Opened /  / 0", log);
		}

		// On a test device, the design console opened by ten taps on the menu's logo, on its Game Scores
		// screen, kept open into a new game that waits for the human's discard.
		static GameController ConsoleOpenIntoAGame()
		{
			Boot();
			Host.IsTestDevice = true;
			typeof(TestDevice).GetField("hasCachedTestDevice", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			Do("key escape", "wait 1");
			for (int i = 0; i < 10; i++)
				Do("tap Logo");
			Do("press Game Scores", "tap Play");
			Assert.True(PlayUntil(() => Find<GameController>() != null && Find<GameController>().CurrentPhase == GameController.PhaseDiscard));
			return Find<GameController>();
		}

		[Fact]
		public void TheConsolesRootScreenReturnedToInAGameShowsAndSetsThePlayersScores()
		{
			GameController game = ConsoleOpenIntoAGame();
			Do("press Back", "wait 0.1");
			Assert.Contains("Player Score: 0", Host.GuiLabels);
			Assert.Contains(game.Computer.Name + ": 0", Host.GuiLabels);
			Do("press " + game.Computer.Name, "type 50");
			Assert.Equal(50, game.Computer.Score);
			Assert.Equal(0, game.Human.Score);
		}

		[Fact]
		public void AScoreLoweredInTheConsoleShowsOnResume()
		{
			ConsoleOpenIntoAGame();
			Do("press Human Player", "type 30", "press Set Score Now", "type 10", "press Set Score Now", "press Close");
			// Discarding saves the game as the next phase begins.
			Assert.True(PlayUntil(() => Find<GameController>().CurrentPhase != GameController.PhaseDiscard));
			Do("key escape", "wait 1", "tap Resume", "wait 2");
			GameController game = Find<GameController>();
			BoardView board = Find<BoardController>().BoardView;
			Assert.Equal(10, game.Human.Score);
			Assert.Equal(-1, board.GetCurrentPegHoleIndex(game.Human.PegType, 0));
			Assert.Equal(10, board.GetCurrentPegHoleIndex(game.Human.PegType, 1));
		}

		[Fact]
		public void AResetTutorialShowsItsMessagesOnTheNextGameAndTheHelpButtonShowsHelp()
		{
			Boot();
			// A deal the human cuts: the lift of that tap comes before the scoring message it brings is up.
			UnityEngine.Random.InitState(2);
			Stats.Instance.SetHasCompletedTutorial(true);
			Do("tap ResetTutorial", "wait 0.5");
			Assert.Equal("Tutorial has been reset.", DialogText());
			Assert.False(Stats.Instance.GetHasSeenTutorial("ScoringFade"));
			Do("tap OK", "wait 0.5", "key escape", "wait 1", "tap Play");
			Assert.True(PlayUntil(() => GameObject.Find("CutTutorial") != null, "Yes"));
			Assert.Equal("Tap to Cut Deck and Determine Dealer", GameObject.Find("CutTutorial").GetComponent<TextBox>().Text);

			Do("tap ?");
			Assert.True(GameObject.Find("GameHelp").activeSelf);
			Do("tap ?");
			Assert.Null(GameObject.Find("GameHelp"));

			// On the human's first turn, the game stops behind the scoring message.
			string message = "Score points by playing card combos that add up to 15 Points, and by playing Pairs, Straights, and Flushes.";
			Assert.True(PlayUntil(() => Find<TutorialDialog>() != null && Find<TutorialDialog>().messageText.Text == message, "Yes"));
			Assert.True(Host.RunUntil(() => GameObject.Find("TutorialMessage") != null, 2f));
			Assert.Equal(0f, Time.timeScale);
			Do("tap TutorialMessage", "wait 0.5");
			Assert.False(TutorialDialog.shown);
			Assert.Equal(1f, Time.timeScale);
		}

		[Fact]
		public void AWinAsksForARatingThenShowsTheInterstitialThenOffersAnotherGameAndGameServicesShowItsEntries()
		{
			// 25 minutes played in earlier launches, as a new process reads it from the preferences.
			FieldInfo pastSessions = typeof(TimeUtil).GetField("totalPastSessionTime", BindingFlags.NonPublic | BindingFlags.Static);
			object before = pastSessions.GetValue(null);
			pastSessions.SetValue(null, 25 * 60 * 1000L);
			try
			{
				Boot();
				// The prompt's answers as a new process reads them from the preferences.
				typeof(RatingsPromptManager).GetMethod("Initialize", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
				Stats.Instance.SetHasCompletedTutorial(true);
				// Two minutes in this launch before the prompt may show.
				Host.Run(121f, 1f);
				Do("key escape", "wait 1", "tap Play");
				Assert.True(PlayUntil(() => Find<GameController>() != null && Find<GameController>().CurrentPhase == GameController.PhaseDiscard));
				Find<GameController>().Human.Score = 120;
				Assert.True(PlayUntil(() => DialogText() != null && DialogText().EndsWith("Play another game?")));
				Assert.Equal("You won! Play another game?", DialogText());
				Do("wait 0.2");
				int rating = log.IndexOf("RatingsPrompt: shown, declined"), ad = log.IndexOf("Enhance.ShowInterstitialAd: betweenGamesInterstitial");
				Assert.True(rating >= 0 && ad > rating);
				Assert.Equal("true", PlayerPrefs.GetString("RatingsPromptManager:dontShowAgain"));

				Do("tap NO", "wait 1");
				Assert.Null(Find<GameController>());
				Assert.NotNull(Find<MainMenuController>());

				Do("tap GameServices", "wait 0.5", "tap Achievements", "wait 0.5", "tap GameServices", "wait 0.5", "tap Leaderboards", "wait 0.5");
				Assert.Contains("  achievement YOUR_ACHIEVEMENT_ID_TOTAL_GAME_WINS: 100%", log);
				Assert.Contains("  leaderboard " + LeaderboardsManager.Wins + ": " + Stats.Instance.TotalWins, log);
			}
			finally
			{
				pastSessions.SetValue(null, before);
			}
		}
	}
}
