/*
 * Drives the Sauron server client end to end. Each test boots it through SauronBehaviour on its
 * own temp folder and connects, which ends once AppConfigID is non-zero. A second Boot on the same
 * folder acts as an app restart that reads back saved ids, config, inbox state and preferences.
 * Server answers come from files written into the folder, such as appconfig.plist and
 * makerserver.json. Every Unity log line is captured so tests can check, by substring, what the
 * host did: native dialogs, opened URLs, ad roll over and push registration. JavaRandom, the
 * AppInstance checksum and the tournament cache are checked directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;
using Renratix;
using Renratix.Saving;
using Renratix.Sauron;
using Renratix.Sauron.TeamPlay;
using Renratix.Ui;
using Renratix.Util;
using UnityEngine;
using Xunit;

namespace Cribbage.Tests
{
	[Collection("Engine")]
	public class SauronTests : IDisposable
	{
		/// <summary>
		/// A fresh Guid gives each test instance its own folder, so saved ids and server data from
		/// one test never reach another. Restarts within a test reuse the folder.
		/// </summary>
		readonly string folder = Path.Combine(Path.GetTempPath(), "cribbage-sauron-" + Guid.NewGuid().ToString("N"));
		readonly List<string> log = new List<string>();

		public SauronTests()
		{
			Directory.CreateDirectory(folder);
			// Capture starts at construction. Dispose unhooks it, because the log event is static
			// and would otherwise keep feeding an old test's list.
			Application.logMessageReceived += Logged;
		}

		public void Dispose()
		{
			Application.logMessageReceived -= Logged;
		}

		void Logged(string condition, string stackTrace, LogType type)
		{
			// Writers and readers take the same lock, so Saw, the FindAll checks and the log.Clear
			// calls each see a whole list.
			lock (log)
			{
				log.Add(condition);
			}
		}

		bool Saw(string text)
		{
			lock (log)
			{
				// A match is any line containing the text, not an equal line. So a later
				// "RatingsPrompt: shown, declined" also satisfies Saw("RatingsPrompt: shown"),
				// which is why the ratings test clears the log before its last check.
				return log.Exists(line => line.Contains(text));
			}
		}

		static byte[] Plist(Dictionary<string, object> root)
		{
			MemoryStream stream = new MemoryStream();
			// PropertyListWriter encodes the dictionary into the stream, and the bytes are
			// returned for a file or an asset.
			PropertyListWriter.WriteObjectToStream(root, stream);
			return stream.ToArray();
		}

		// The app config the server hands out, as its data file beside it.
		void ServerConfig(Dictionary<string, object> config)
		{
			// Tests write this before booting, so the very first connection already receives the
			// config.
			File.WriteAllBytes(Path.Combine(folder, "appconfig.plist"), Plist(config));
		}

		void Boot()
		{
			Boot(folder);
		}

		// The server client of an earlier start gone, as in a new process.
		internal static void TearDown()
		{
			// Before the first boot of a run there is no instance, and there is nothing to remove.
			if (Sauron.Instance != null)
			{
				// The old app instance manager, the client and the ad and push singletons are
				// unhooked from the shared notification center first. Otherwise notifications from
				// the next boot would still reach the old handlers.
				NotificationCenter.DefaultCenter.RemoveObserver(Sauron.Instance.GetAppInstanceManager());
				NotificationCenter.DefaultCenter.RemoveObserver(Sauron.Instance);
				NotificationCenter.DefaultCenter.RemoveObserver(AdManager.Instance);
				NotificationCenter.DefaultCenter.RemoveObserver(PushManager.Instance);
				Sauron.TearDownUnitTestingSauron();
			}
		}

		// The start: the boot object with the SauronBehaviour of the build, sent DoInitialization. A
		// second call is a restart of the app on the same data folder.
		internal static void Boot(string folder)
		{
			// Order matters: the old client is removed before Host.Reset, and NewProcess runs
			// after the reset whose damage it repairs.
			TearDown();
			Host.Reset(folder);
			NewProcess();
			GameplayConfigurationConstants.Initialize();
			// The bundled default config holds only an empty "app" dictionary, so any app value a
			// test reads was not supplied by this asset.
			byte[] bundled = Plist(new Dictionary<string, object> { { "app", new Dictionary<string, object>() } });
			MemoryStream file = new MemoryStream();
			file.WriteByte(0);
			// The asset is one zero byte, then a four-byte big-endian length, then the plist. The
			// two high bytes are always zero, so the framing holds lengths up to 65535. For
			// example, 300 bytes are written as 0, 0, 1, 44.
			file.Write(new byte[] { 0, 0, (byte)(bundled.Length >> 8), (byte)bundled.Length }, 0, 4);
			file.Write(bundled, 0, bundled.Length);
			GameObject boot = new GameObject("Boot");
			boot.AddComponent<GoogleAnalyticsV4>();
			SauronBehaviour sauron = boot.AddComponent<SauronBehaviour>();
			sauron.AppID = "cribbage";
			sauron.BuildType = "release";
			// This sender id is the one the push test expects to find in each GcmBridge.register
			// log line.
			sauron.GooglePushRegistrationID = "402958106";
			sauron.defaultAndroidAppConfigFile = new TextAsset(file.ToArray());
			// SendMessage calls DoInitialization on every component of the boot object that
			// defines it, which starts the client as the game's boot object would.
			boot.SendMessage("DoInitialization");
		}

		// What a new process starts with and an engine reset does not give back: the Aragog object (destroyed
		// by the reset), the data folder as the app first reads it, and the process-wide inbox and
		// reachability check (whose coroutines the reset stopped half way).
		static void NewProcess()
		{
			// The reset destroyed the object, so it is made again only when it is gone.
			// AragogBehaviour is non-public and is reached by reflection.
			if (GameObject.Find("Aragog") == null)
			{
				new GameObject("Aragog").AddComponent(typeof(Aragog).GetNestedType("AragogBehaviour", BindingFlags.NonPublic));
			}
			// Clearing both cached statics makes the next boot build them afresh, so nothing
			// carries over from the earlier boot.
			typeof(ApplicationUtils).GetField("persistentDataPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			typeof(ReachabilityChecker).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			// The old inbox's pause and resume handlers are unhooked before it is replaced.
			// Otherwise the old instance would still save and fetch on every pause and resume.
			// This must come first, because InboxManager.Instance still names the old inbox here.
			Aragog.Instance.OnPause -= InboxManager.Instance.SaveContentList;
			Aragog.Instance.OnResume -= InboxManager.Instance.CheckForMailNow;
			// The new InboxManager is made through its non-public constructor and stored in the
			// static field that Instance reads.
			typeof(InboxManager).GetField("instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Activator.CreateInstance(typeof(InboxManager), true));
		}

		void BootAndConnect()
		{
			BootAndConnect(folder);
		}

		internal static void BootAndConnect(string folder)
		{
			Boot(folder);
			// A non-zero AppConfigID marks a finished connection. The wait gives up after five
			// seconds of host time.
			Assert.True(Host.RunUntil(() => Sauron.Instance.AppConfigID != 0, 5f));
		}

		[Fact]
		public void SessionControlRegistersDeviceKeepsIdsAcrossRestartAndCachesConfig()
		{
			int configsLoaded = 0;
			// Counts ConfigurationLoadedNotification over both boots. The try/finally removes the
			// counter even when an assert fails.
			NotificationCenter.NotificationHandler counter = note => configsLoaded++;
			NotificationCenter.DefaultCenter.AddObserver(counter, Sauron.ConfigurationLoadedNotification);
			try
			{
				BootAndConnect();
				ulong userID = RequestParameters.Instance.UserID;
				ulong appInstanceID = Sauron.Instance.GetAppInstanceManager().GetCurrentAppInstanceID();
				Assert.NotEqual(0UL, userID);
				Assert.NotEqual(0UL, appInstanceID);
				Assert.Equal(1, configsLoaded);
				Assert.Equal("true", Sauron.Instance.GetAppDictionary()["ratingsPromptEnabled"]);

				// A restart on the same folder. No host time runs before the next two asserts, so
				// their values can only have come from disk.
				Boot();
				// Before the server answers again: the ids and the config come from the data folder.
				Assert.Equal(appInstanceID, Sauron.Instance.GetAppInstanceManager().GetCurrentAppInstanceID());
				Assert.Equal("true", Sauron.Instance.GetAppDictionary()["ratingsPromptEnabled"]);
				Assert.True(Host.RunUntil(() => Sauron.Instance.AppConfigID != 0, 5f));
				Assert.Equal(userID, RequestParameters.Instance.UserID);
				Assert.Equal(appInstanceID, Sauron.Instance.GetAppInstanceManager().GetCurrentAppInstanceID());
				// Exactly one load per connection: two over the two boots.
				Assert.Equal(2, configsLoaded);
			}
			finally
			{
				NotificationCenter.DefaultCenter.RemoveObserver(counter.Target);
			}
		}

		[Fact]
		public void AppInstanceChecksumIsTheSameInEveryProcess()
		{
			// The checksum is saved with the app instance id and checked at the next launch, in another process.
			AppInstance instance = new AppInstance(AppInstance.EncodeVersion("1.0"), "1.0", "Pixel 3", AppInstance.EncodeVersion("9"), "9", 1080, 2160, 1080, 2160);
			// A constant is compared, so any input to Check that differs from one process to the
			// next would fail this.
			Assert.Equal(-500274928L, instance.Check());
		}

		[Theory]
		[InlineData("Install Update Now", true)]
		[InlineData("Later", false)]
		public void VersionCheckShowsUpdateDialogWhenConfigSaysExpiredAndItsButtonIsAnswered(string button, bool opensUrl)
		{
			// The expired entry carries no title, yet the asserts below expect "Update Available",
			// so the title is supplied when the notification is raised.
			ServerConfig(new Dictionary<string, object> {
				{ "app", new Dictionary<string, object>() },
				{ "expired", new Dictionary<string, object> { { "critical", false }, { "message", "Version 2 is out." },
					{ "cancelTitle", "Later" }, { "url", "https://example.com/update" } } },
			});
			Dictionary<string, object> shown = null;
			NotificationCenter.NotificationHandler handler = note => shown = note.UserInfo;
			NotificationCenter.DefaultCenter.AddObserver(handler, VersionManager.VersionExpiredNotification);
			try
			{
				BootAndConnect();
				Assert.NotNull(shown);
				Assert.Equal(false, shown[VersionManager.CriticalExpirationKey]);
				Assert.Equal("Update Available", shown[VersionManager.TitleKey]);
				Assert.Equal("Version 2 is out.", shown[VersionManager.MessageKey]);
				// A short run gives the dialog time to reach the host, which logs it with its
				// buttons in that order.
				Host.Run(0.2f);
				Assert.True(Saw("NativeDialog: Update Available / Version 2 is out. [Install Update Now, Later]"));
				Assert.True(Host.PressNativeDialogButton(button));
				Host.Run(0.2f);
				// Only the install button opens the update URL; "Later" does not. Either way no
				// dialog is left, and with critical false neither answer asks the app to quit.
				Assert.Equal(opensUrl, Saw("OpenURL: https://example.com/update"));
				Assert.Empty(Host.NativeDialogs);
				Assert.False(Host.QuitRequested);
			}
			finally
			{
				NotificationCenter.DefaultCenter.RemoveObserver(handler.Target);
			}
		}

		[Fact]
		public void RatingsPromptAfterWinFollowsGatesAndDeviceDeclinesForGood()
		{
			// 25 minutes played in earlier launches, as a new process reads it from the preferences.
			FieldInfo pastSessions = typeof(TimeUtil).GetField("totalPastSessionTime", BindingFlags.NonPublic | BindingFlags.Static);
			// The field is static and outlives the test, so its old value is kept and restored in
			// finally.
			object before = pastSessions.GetValue(null);
			// 25 × 60 × 1000 = 1,500,000 milliseconds, the 25 minutes.
			pastSessions.SetValue(null, 25 * 60 * 1000L);
			try
			{
				BootAndConnect();
				RatingsPromptManager.Instance.ShowRatingsPromptMessage(false);
				Host.Run(1f);
				// Right after connecting, the request shows nothing.
				Assert.False(Saw("RatingsPrompt: shown"));

				Host.Run(120f);
				RatingsPromptManager.Instance.ShowRatingsPromptMessage(false);
				// After 120 more host seconds the same request shows the prompt, and it is
				// declined. The decline is stored as the dontShowAgain preference, which this
				// waits for.
				Assert.True(Host.RunUntil(() => PlayerPrefs.GetString("RatingsPromptManager:dontShowAgain") == "true", 2f));
				Assert.True(Saw("RatingsPrompt: shown, declined"));

				// The restart plus 121 seconds recreate the conditions under which the prompt
				// showed before, so the stored decline is what must keep it hidden.
				Boot();
				Host.Run(121f);
				lock (log)
				{
					log.Clear();
				}
				RatingsPromptManager.Instance.ShowRatingsPromptMessage(false);
				Host.Run(1f);
				Assert.False(Saw("RatingsPrompt: shown"));
			}
			finally
			{
				pastSessions.SetValue(null, before);
			}
		}

		[Fact]
		public void InterstitialTimerGatesTheCountPhaseAndGameOverAds()
		{
			BootAndConnect();
			// Nothing is due right after connecting. After 61 seconds an interstitial is due, and
			// marking one shown starts the wait over.
			Assert.False(AdManager.Instance.ShouldShowInterstitialOnTimer());
			Host.Run(61f);
			Assert.True(AdManager.Instance.ShouldShowInterstitialOnTimer());
			AdManager.Instance.MarkInterstitialShown();
			Assert.False(AdManager.Instance.ShouldShowInterstitialOnTimer());
			Host.Run(61f);
			Assert.True(AdManager.Instance.ShouldShowInterstitialOnTimer());
		}

		[Fact]
		public void AdPointFromConfigRollsOverItsNetworks()
		{
			// MainBanner lists two networks. The first type has no adapter and is skipped, the
			// second is tried, and after it the list is exhausted.
			ServerConfig(new Dictionary<string, object> {
				{ "app", new Dictionary<string, object>() },
				{ "adPoints", new Dictionary<string, object> {
					{ "MainBanner", new Dictionary<string, object> {
						{ "settings", new Dictionary<string, object> { { "refreshInterval", 30 }, { "weightsAreOrder", true } } },
						{ "configs", new Dictionary<string, object> {
							{ "1", new Dictionary<string, object> { { "type", "InMobiInterstitial" }, { "frequency", 90 } } },
							{ "2", new Dictionary<string, object> { { "type", "ConcreteAd" }, { "frequency", 50 }, { "adPoint", "MainBanner" } } },
						} },
					} },
				} },
			});
			BootAndConnect();
			BannerAdPoint banner = AdManager.Instance.GetBannerAdPoint("MainBanner", 320, 50);
			Assert.True(Host.RunUntil(() => Saw("Exhausted all available ad networks"), 5f));
			Assert.True(Saw("Failed to get adapter for type InMobiInterstitial. Skipping."));
			Assert.True(Saw("Trying adapter of type: ConcreteAd"));
			// With every network gone through, the banner has no view on screen.
			Assert.False(banner.GetViewOnScreen());

			// Retrying waits while the app is paused and starts again when it resumes.
			lock (log)
			{
				log.Clear();
			}
			Host.Pause(true);
			Host.Pause(false);
			Host.Pause(true);
			// The first pause cancels the wait already running after the roll over. The resume
			// starts a ten-second wait, and the second pause cancels it again. The three lines
			// must appear in exactly this order.
			Assert.Equal(new[] { "Cancelling roll over waiting timer", "Waiting 10 seconds before retrying ads.", "Cancelling roll over waiting timer" },
				log.FindAll(line => line.Contains("waiting timer") || line.Contains("before retrying")));
		}

		// The inbox prefab: a scroller, a container and the message prefabs with their displayer.
		InboxDisplayer OpenInbox()
		{
			// One message prefab is built as an asset, and all four prefab slots of the displayer
			// share it.
			GameObject message = Host.MakeAsset(() => {
				GameObject prefab = new GameObject("InboxMessage");
				prefab.AddComponent<SizeBehavior>().Size = new Vector2(400, 100);
				prefab.AddComponent<InboxMessageDisplayer>();
				return prefab;
			});
			GameObject inbox = new GameObject("Inbox");
			// The object stays inactive until every field below is set. Unity delays Awake on an
			// inactive object, so the displayer only starts once SetActive(true) runs on a
			// complete setup.
			inbox.SetActive(false);
			inbox.AddComponent<SizeBehavior>().Size = new Vector2(400, 0);
			InboxDisplayer displayer = inbox.AddComponent<InboxDisplayer>();
			GameObject scroller = new GameObject("Scroller");
			scroller.transform.parent = inbox.transform;
			scroller.AddComponent<SizeBehavior>().Size = new Vector2(400, 300);
			displayer.MainScroller = scroller.AddComponent<ScrollController>();
			displayer.MainScroller.editorScrollables = new ScrollableGameObject[0];
			displayer.PushNotifications = new GameObject("Pushes").AddComponent<Renratix.Ui.Button>();
			displayer.NoActionPrefab = displayer.ActionPrefab = displayer.LoadingActionPrefab = displayer.LoadingNoActionPrefab = message;
			displayer.DefaultMessageHeight = 100;
			inbox.SetActive(true);
			return displayer;
		}

		[Fact]
		public void InboxListsTheStoredMessagesNewestFirstAndKeepsReadAndDeletedAcrossRestart()
		{
			// The server's store is seeded with four messages in no date order, so the displayed
			// order shows the sort. The third carries an action and a button title.
			File.WriteAllText(Path.Combine(folder, "makerserver.json"), "{\"Inbox\":[" +
				"{\"messageID\":1,\"messageDate\":\"2026-01-05\",\"title\":\"Old\",\"messageText\":\"a\"}," +
				"{\"messageID\":2,\"messageDate\":\"2026-03-01\",\"title\":\"Newest\",\"messageText\":\"b\"}," +
				"{\"messageID\":3,\"messageDate\":\"2026-02-01\",\"title\":\"Middle\",\"messageText\":\"c\",\"appAction\":\"OpenURL:https://example.com\",\"buttonTitle\":\"Read\"}," +
				"{\"messageID\":4,\"messageDate\":\"2026-01-01\",\"title\":\"Oldest\",\"messageText\":\"d\"}]}");
			BootAndConnect();
			// Messages arrive after the connection, not with it, so this waits for all four. All
			// of them start unread.
			Assert.True(Host.RunUntil(() => InboxManager.Instance.GetAvailableMessages().Count == 4, 5f));
			Assert.Equal(4, InboxManager.Instance.CountUnreadMessages());

			InboxDisplayer inbox = OpenInbox();
			Host.Run(0.2f);
			InboxMessageDisplayer[] shown = inbox.GetComponentsInChildren<InboxMessageDisplayer>();
			Assert.Equal(new[] { "Newest", "Middle", "Old", "Oldest" }, Array.ConvertAll(shown, displayer => displayer.Message.Title));
			Assert.Equal("Read", shown[1].Message.ButtonTitle);
			// Opening the inbox marks every shown message read.
			Assert.Equal(0, InboxManager.Instance.CountUnreadMessages());

			// shown[1] is the message titled "Middle". After deleting it, the inbox is closed and
			// the app paused, which is when the inbox saves its list, before the restart.
			shown[1].DeleteMessage();
			inbox.Close();
			Host.Pause(true);
			BootAndConnect();
			Host.Run(1f);
			// After the restart the deleted message stays gone and the rest stay read.
			Assert.Equal(new[] { "Newest", "Old", "Oldest" }, InboxManager.Instance.GetAvailableMessages().ConvertAll(message => message.Title));
			Assert.Equal(0, InboxManager.Instance.CountUnreadMessages());
		}

		[Fact]
		public void InboxMessageActionsOpenUrlOpenStoreAndPurchaseUnpaid()
		{
			BootAndConnect();
			Assert.True(Host.RunUntil(() => InboxManager.Instance.GetAvailableMessages().Count > 0, 5f));
			IAP.init("key");
			IAPCompletionEventArgs purchase = null;
			EventHandler<IAPCompletionEventArgs> completed = (sender, e) => purchase = e;
			IAP.PurchaseCompleted += completed;
			try
			{
				// Each action gets a freshly opened inbox, because a handled action closes it. The
				// null check relies on Unity's overloaded equality, which is true for a destroyed
				// object.
				foreach (string action in new[] { "OpenURL:https://example.com/news", "OpenStore:com.example.other", "Purchase:aces_cribbage_remove_ads" })
				{
					InboxDisplayer inbox = OpenInbox();
					Host.Run(0.2f);
					inbox.GetComponentInChildren<InboxMessageDisplayer>().PerformCustomAction(action);
					Host.Run(0.2f);
					// A handled action closes the inbox.
					Assert.True(inbox == null);
				}
				Assert.True(Saw("OpenURL: https://example.com/news"));
				// OpenStore turns the package name into a market details URL.
				Assert.True(Saw("OpenURL: market://details?id=com.example.other"));
				Assert.True(Host.RunUntil(() => purchase != null, 2f));
				// The purchase completes but reports no success.
				Assert.False(purchase.Success);
			}
			finally
			{
				IAP.PurchaseCompleted -= completed;
			}
		}

		[Fact]
		public void PushesRegisterWithoutTokenAndTurnOffAndOn()
		{
			BootAndConnect();
			Assert.True(PushManager.Instance.ArePushesEnabled());
			int sent = 0;
			NotificationCenter.NotificationHandler counter = note => sent++;
			NotificationCenter.DefaultCenter.AddObserver(counter, Sauron.SessionControlResponseNotification);
			try
			{
				PushManager.Instance.SetPushesEnabled(false);
				// Turning pushes off sends one session control request, and the wait ends on its
				// response.
				Assert.True(Host.RunUntil(() => sent == 1, 2f));
				Assert.False(PushManager.Instance.ArePushesEnabled());
				PushManager.Instance.SetPushesEnabled(true);
				Assert.True(PushManager.Instance.ArePushesEnabled());
				// Turned on again, the device is asked to register again.
				lock (log)
					Assert.Equal(2, log.FindAll(line => line.StartsWith("GcmBridge.register: sender 402958106, pushes on")).Count);
				Assert.True(Saw("Client disconnected"));
			}
			finally
			{
				NotificationCenter.DefaultCenter.RemoveObserver(counter.Target);
			}
		}

		[Fact]
		public void SaveUploadsAndDownloadsByKeyAndUnknownKeyIsAnError()
		{
			BootAndConnect();
			GameDataTransfer.Error? uploaded = null;
			GameDataTransfer.Instance.TransferToServer(Encoding.UTF8.GetBytes("{\"wins\":3}"), false, false, true, error => uploaded = error);
			Assert.True(Host.RunUntil(() => uploaded != null, 2f));
			// uploaded is nullable, so the wait can tell no answer from an answer of NoError.
			Assert.Equal(GameDataTransfer.Error.Type.NoError, uploaded.Value.ErrorType);

			// The key reaches the player by mail (the recovery link); here it is read off the server's store.
			string key = JsonDocument.Parse(File.ReadAllText(Path.Combine(folder, "makerserver.json"))).RootElement
				.GetProperty("SaveKeys").GetProperty("user:" + RequestParameters.Instance.UserID).GetString();
			byte[] downloaded = null;
			// Downloading by that key must return exactly the uploaded bytes.
			GameDataTransfer.Instance.TransferFromServer(key, (data, error) => downloaded = data);
			Assert.True(Host.RunUntil(() => downloaded != null, 2f));
			Assert.Equal("{\"wins\":3}", Encoding.UTF8.GetString(downloaded));

			// A recovery link with a key the server does not know: the app opened by the link shows why.
			Aragog.Instance.LastHandledURL = "valdarel://recovery?NOSUCHKEY";
			try
			{
				// The URL was set before RecoveryManager initialises, as if the link had opened
				// the app. Its key is unknown, so an alert titled "No Data" must appear. The
				// finally clears the URL, because Aragog.Instance outlives the test.
				GameObject boot = new GameObject("Recovery");
				RecoveryManager recovery = boot.AddComponent<RecoveryManager>();
				AlertSpy alerts = boot.AddComponent<AlertSpy>();
				recovery.MessageDisplayer = alerts;
				boot.SendMessage("DoInitialization");
				Assert.True(Host.RunUntil(() => alerts.Titles.Contains("No Data"), 2f));
			}
			finally
			{
				Aragog.Instance.LastHandledURL = null;
			}
		}

		// The game's alert view, as far as the recovery link needs it.
		class AlertSpy : AlertDisplayer
		{
			/// <summary>
			/// Titles are kept in the order the alerts were asked for. DisplayAlert returns the
			/// title as its result and never calls dismissed.
			/// </summary>
			public readonly List<string> Titles = new List<string>();

			public override object DisplayAlert(string message, string title, Action dismissed = null, bool showOK = true)
			{
				Titles.Add(title);
				return title;
			}
		}

		[Fact]
		public void TeamPlayRegistersJoinsSubmitsAScoreAndRanksIt()
		{
			BootAndConnect();
			// The session uses the same app id that Boot set.
			TeamPlaySession session = new TeamPlaySession("cribbage");
			LocalPlayer me = session.LocalPlayer;
			me.Name = "Ann";
			me.ProfileData = "{}";
			Response registered = null;
			// Each step below waits on its own callback before the next step uses its result.
			me.Register("ann-key", (response, player) => registered = response);
			Assert.True(Host.RunUntil(() => registered != null, 2f));
			Assert.Null(registered.Error);
			Assert.Equal(LocalPlayerRegistrationState.ExistingPlayer, me.RegistrationState);

			TournamentSchedule schedule = null;
			// The schedule fetched here must hold exactly one current tournament, and that
			// tournament must be active.
			session.TournamentScheduleFactory.Get(1, TeamPlaySession.NoTimeRequirement, null, (response, value) => schedule = value);
			Assert.True(Host.RunUntil(() => schedule != null, 2f));
			Tournament[] current = null;
			schedule.GetCurrentTournaments(TeamPlaySession.NoTimeRequirement, (response, value) => current = value);
			Assert.True(Host.RunUntil(() => current != null, 2f));
			Tournament today = Assert.Single(current);
			Assert.Equal(TournamentState.Active, today.State);

			Response joined = null;
			today.Join(null, (response, value) => joined = response);
			Assert.True(Host.RunUntil(() => joined != null, 2f));
			Assert.Null(joined.Error);
			// The join is confirmed and the tournament shows this player as registered before any
			// score is sent.
			Assert.True(today.Registered);

			Response submitted = null;
			today.SubmitScore(121, 1, (response, value) => submitted = response);
			Assert.True(Host.RunUntil(() => submitted != null, 2f));
			Assert.Null(submitted.Error);

			ScoreList<PlayerScore> rankings = null;
			// As the only entrant, the score of 121 must come back ranked first, under this
			// player's id.
			today.GetTopPlayersScores(DateTime.MaxValue, (response, tournament, list) => rankings = list);
			Assert.True(Host.RunUntil(() => rankings != null, 2f));
			PlayerScore mine = Assert.Single(rankings.Scores);
			Assert.Equal(me.PlayerID, mine.PlayerID);
			Assert.Equal(121, mine.Value);
			Assert.Equal(1, mine.OverallRank);
		}

		[Fact]
		public void TournamentReleasedFromItsSlotStaysCached()
		{
			// As TournamentSchedule does when a tournament moves from the current to the recent ones.
			Host.Reset(folder);
			TeamPlaySession session = new TeamPlaySession("cribbage");
			Tournament yesterday = session.TournamentFactory.GetCachedOrCreateNew(20000);
			session.TournamentFactory.Retain(20000, yesterday);
			// Retain and then Release on the same id: Release reports true, yet both lookups below
			// still return the same object. Releasing frees the slot but keeps the cached
			// tournament.
			Assert.True(session.TournamentFactory.Release(20000));
			Assert.Same(yesterday, session.TournamentFactory.GetCached(20000));
			Assert.Same(yesterday, session.TournamentFactory.GetCachedOrCreateNew(20000));
		}

		[Theory]
		[InlineData(42L, -1170105035, 234785527)]
		[InlineData(0L, -1155484576, -723955400)]
		public void JavaRandomDrawsWhatJavaUtilRandomDraws(long seed, int first, int second)
		{
			// For seeds 42 and 0, the first two NextInt values must equal those java.util.Random
			// gives for the same seed.
			JavaRandom random = new JavaRandom(seed);
			Assert.Equal(first, random.NextInt());
			Assert.Equal(second, random.NextInt());
		}
	}
}
