using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using Renratix;
using Renratix.Config;
using Renratix.Saving;
using Renratix.Sauron;
using Renratix.Util;
using UnityEngine;
using Xunit;

namespace Cribbage.Tests
{
	/// <summary>
	/// xUnit runs the tests of one collection one after another, which matters because every test
	/// here rewrites process-wide static state.
	/// </summary>
	[Collection("Engine")]
	public class SavingTests : IDisposable
	{
		/// <summary>
		/// Handles to private static fields, read and written by reflection because the framework
		/// exposes no setter for either.
		/// </summary>
		static readonly FieldInfo StaticConfigField = typeof(StaticConfigurationFile).GetField("staticConfig", BindingFlags.NonPublic | BindingFlags.Static);
		static readonly FieldInfo CurrencyConfigsField = typeof(CurrencyTypeExtensions).GetField("currencyConfigurations", BindingFlags.NonPublic | BindingFlags.Static);
		/// <summary>
		/// xUnit builds a new instance for every test, so this captures the static config as it
		/// stood just before that test.
		/// </summary>
		readonly object savedStaticConfig = StaticConfigField.GetValue(null);

		// Other tests see the static config as it was, and no save manager or configuration file.
		public void Dispose()
		{
			StaticConfigField.SetValue(null, savedStaticConfig);
			((System.Collections.IDictionary)CurrencyConfigsField.GetValue(null)).Clear();
			// Clears the base class's abstractInstance, so the next test's Manager is not given
			// this one's game.
			Manager.Forget();
			Config.Forget();
		}

		// The game-side classes the framework's generic save types expect; the game itself has none.
		public class GameData : GameDataBase { }

		// The strategy is not inherited: like the base class, only [Serialize] members are saved.
		[SerializationInclusionStrategy(InclusionStrategyLevel.None, InclusionStrategyLevel.None)]
		public class Transactions : MergedTransactionDataBase { }

		/// <summary>
		/// The two constructors mirror the two CreateMainData overloads in Manager: one takes live
		/// objects, the other takes the serialized byte parts of a stored record.
		/// </summary>
		public class MainData : MainDataBase<GameData, Transactions>
		{
			public MainData(IdentityData i, Metadata m, GameData g, Transactions t) : base(i, m, g, t) { }
			public MainData(byte[] i, byte[] m, byte[] g, byte[] t) : base(i, m, g, t) { }
		}

		public class Redeemer : PromoCodeRedeemer
		{
			protected override string PromoCodeURLPrefix { get { return "cribbage://promo/"; } }
			protected override void ClaimPromoCodes()
			{
				// Iterates a ToList snapshot, so the claims made in the loop do not change the
				// sequence being enumerated.
				foreach (TransactionData tx in SaveGame.TransactionsBase.GetUnclaimedTransactions().ToList())
					SaveGame.TransactionsBase.ClaimTransaction(tx);
			}
			/// <summary>
			/// Left empty: tests read promo outcomes from the HandleCode callback instead of from a
			/// message.
			/// </summary>
			protected override void DisplayErrorMesssage(PromoCodeResult result) { }
		}

		public class SaveGame : SaveGameBase<MainData, GameData, Transactions, Redeemer>
		{
			public SaveGame(MainData data) : base(data) { }
			/// <summary>
			/// A brand-new game with empty data, identity and transactions; this is what
			/// CreateNewSaveGame hands the manager.
			/// </summary>
			public SaveGame() : base(new GameData(), new IdentityData(), new Transactions()) { }
		}

		public class Manager : SaveManager<MainData, SaveGame, GameData, Transactions, Redeemer>
		{
			/// <summary>
			/// Saves go to a local file; SavePath is the location the tests expect that file to
			/// have.
			/// </summary>
			public Manager() : base(new LocalFileSaveBacking()) { }
			protected override MainData CreateMainData(IdentityData i, Metadata m, GameData g, Transactions t) { return new MainData(i, m, g, t); }
			protected override MainData CreateMainData(byte[] i, byte[] m, byte[] g, byte[] t) { return new MainData(i, m, g, t); }
			protected override SaveGame CreateSaveGame(MainData data) { return new SaveGame(data); }
			protected override SaveGame CreateNewSaveGame() { return new SaveGame(); }
			public static void Forget() { abstractInstance = null; }
		}

		public class Config : ConfigurationFile
		{
			public Config(Dictionary<string, object> root) : base(root) { }
			/// <summary>
			/// Unloads the current instance before dropping it, so a later loader starts with no
			/// configuration.
			/// </summary>
			public static void Forget() { if (Instance != null) Instance.Unload(); Instance = null; }
		}

		// Only tells the readers how long a signature is; checks nothing.
		class LengthOnlyValidator : IConfigurationFileValidator
		{
			public bool Validate(IConfigurationFileReader reader, byte[] data, int signatureStart) { return false; }
			public void AddData(byte[] data, int start, int length, bool final) { }
			/// <summary>
			/// Matches the 256 random bytes that ConfigFile appends to the JSON form, so the reader
			/// can cut the signature off the end.
			/// </summary>
			public int SignatureLength { get { return 256; } }
		}

		/// <summary>
		/// Keys and values alternate, and each key must be a string or the cast throws; a later
		/// duplicate key overwrites an earlier one. For example, D("a", 1L, "b", 2L) yields {a: 1,
		/// b: 2}.
		/// </summary>
		static Dictionary<string, object> D(params object[] kv)
		{
			var d = new Dictionary<string, object>();
			for (int i = 0; i < kv.Length; i += 2)
				d[(string)kv[i]] = kv[i + 1];
			return d;
		}

		static List<object> L(params object[] items)
		{
			return new List<object>(items);
		}

		static Dictionary<string, object> ConfigRoot()
		{
			// Numbers are longs, as the JSON reader produces them. The tests rely on revision 3, a
			// currency maximum of 1000, a 3600-second boost, a gem_pack costing ¢30 for 3 gems, a
			// no_ads bundle tied to the remove_ads purchase, and two codes: FREE100 and one with a
			// start and end window.
			return D("revision", 3L,
				"values", D("Currency", D("None", D("Max", 1000L))),
				"inventory", L(D("type", "generic", "id", "gem", "name", "Gem"), D("type", "generic", "id", "key", "name", "Key")),
				"expirables", L(D("type", "duration", "id", "boost", "name", "Boost", "duration", 3600L)),
				"store", L(D("type", "bundle", "id", "gem_pack", "name", "Gems", "tags", "gems", "price", "¢30", "contents", D("inv", L(D("id", "gem", "amt", 3L)))),
					D("type", "bundle", "id", "no_ads", "name", "No ads", "tags", "iap", "iapID", "remove_ads", "contents", D("inv", "no_ads"))),
				"iap", L(D("id", "remove_ads", "productID", "com.example.cribbage.removeads", "consumable", false)),
				"codes", L(D("id", "FREE100", "name", "Free", "contents", D("None", 100L)),
					D("id", "SPRING", "name", "Spring", "start", "2026-03-01T00:00:00Z", "end", "2026-04-01T00:00:00Z", "contents", D("None", 5L))));
		}

		static string SavePath
		{
			// The file the local backing writes for the main record under the persistent data
			// path; Setup deletes it and the tests check for it.
			get { return Path.Combine(ApplicationUtils.PersistentDataPath, "FakeCognito", "Main", "Main"); }
		}

		// A fresh engine, the test configuration, no save on disk and a manager with a new game.
		static Manager Start()
		{
			// Every test that uses Start shares this one temp folder, which is why Setup deletes
			// the save before building a manager.
			Host.Reset(Path.Combine(Path.GetTempPath(), "cribbage-saving-tests"));
			return Setup();
		}

		static Manager Setup()
		{
			// The game's static config names no currency symbols; prices need one for CurrencyType.None.
			var staticConfig = new Dictionary<string, object>(StaticConfigurationFile.StaticConfig ?? new Dictionary<string, object>());
			// DisplayPrice uses the format string, giving "¢30" for a price of 30.
			staticConfig["Currency"] = D("None", D("ConfigSymbols", "¢", "FormatString", "¢{0}"));
			StaticConfigField.SetValue(null, staticConfig);
			((System.Collections.IDictionary)CurrencyConfigsField.GetValue(null)).Clear();
			// Loads the tree directly, bypassing file reading and signature checks, so every test
			// has the same configuration.
			Loader(new JSONConfigurationFileReader()).LoadCustomData(ConfigRoot());
			if (File.Exists(SavePath))
				File.Delete(SavePath);
			Manager manager = new Manager();
			// NoData shows the delete worked and leaves the manager holding a new game.
			Assert.Equal(ErrorCode.NoData, manager.Load().Code);
			return manager;
		}

		// Error dialogs go to the given displayer or nowhere: the GUI dialog of a refused file would ask again and again.
		static ConfigurationFileLoader<Config> Loader(IConfigurationFileReader reader, ConfigurationFileLoader<Config>.MessageDisplayer display = null)
		{
			// The default displayer discards every dialog.
			return new ConfigurationFileLoader<Config>("config", reader, "https://localhost/config/{0}", "https://localhost/test/{0}",
				root => new Config(root), display ?? ((message, title, ok, cancel, onClose) => { }));
		}

		/// <summary>
		/// Builds a transaction stamped with the current game time. It pays out only once added:
		/// Purchase(game, "order-1", 100, "gem", 2) then adds 100 currency and 2 gems.
		/// </summary>
		static TransactionData Purchase(ISaveGameBase game, string id, int currency, string item, int count)
		{
			var tx = new TransactionData(game, id, GameTime.Now);
			tx.Contents = new AwardData().AddCurrency(CurrencyType.None, currency).AddInventory(item, count);
			return tx;
		}

		[Fact]
		public void SaveGameKeepsTransactionsAcrossRestartAndAddsLaterOnes()
		{
			Manager manager = Start();
			manager.CurrentSaveGame.Transactions.AddTransaction(Purchase(manager.CurrentSaveGame, "order-1", 100, "gem", 2));
			Assert.Equal(AbstractSaveManager.SaveResult.Success, manager.SaveData(false));
			// Nothing has changed since the first save, so the manager reports that no write was
			// needed.
			Assert.Equal(AbstractSaveManager.SaveResult.NotRequired, manager.SaveData(false));
			Assert.True(File.Exists(SavePath));

			Manager restarted = new Manager();
			Assert.Equal(ErrorCode.NoError, restarted.Load().Code);
			SaveGame game = restarted.CurrentSaveGame;
			Assert.Equal(1, game.Transactions.Count);

			// The same item and currency bought again after the restart add to what was owned.
			game.Transactions.AddTransaction(Purchase(game, "order-2", 50, "gem", 1));
			// The restored 100 plus the new 50 gives 150, and the 2 saved gems plus 1 more gives
			// 3.
			Assert.Equal(150, game.Currency.GetCurrency(CurrencyType.None).Balance);
			Assert.Equal(3, game.Inventory["gem"]);
		}

		[Fact]
		public void SecondDevicesSaveMergesByTransactionAndTakesItsIdentity()
		{
			Manager manager = Start();
			SaveGame local = manager.CurrentSaveGame;
			local.Transactions.AddTransaction(Purchase(local, "order-1", 100, "gem", 1));
			local.Inventory.AwardInGame("key", 4);

			SaveGame remote = new SaveGame();
			remote.Identity.ID = "player-7";
			remote.Identity.IdentityName = "Pat";
			remote.Transactions.AddTransaction(Purchase(remote, "order-1", 100, "gem", 1));
			remote.Transactions.AddTransaction(Purchase(remote, "order-2", 20, "key", 1));
			var meta = new Metadata(manager.CurrentAppVersion, manager.MinAppVersion);

			// The handler takes the local record first and the remote one second, both as saved
			// strings.
			ConflictResolution resolution = manager.Backing.ConflictHandler(manager.SaveCurrentDataToString(), manager.SaveDataToString(remote, meta));
			Assert.Equal(ConflictResolutionType.NewData, resolution.Type);
			MainData merged;
			Assert.Equal(ErrorCode.NoError, manager.LoadMainRecord(resolution.NewData, out merged).Code);
			SaveGame game = new SaveGame(merged);
			// order-1 appears on both sides and is counted once, so only order-2 adds to it. That
			// gives 100 + 20 currency, and 4 keys awarded in game plus 1 from order-2 makes 5.
			Assert.Equal(2, game.Transactions.Count);
			Assert.Equal(120, game.Currency.GetCurrency(CurrencyType.None).Balance);
			Assert.Equal(5, game.Inventory["key"]);
			// The merged identity is the remote one.
			Assert.Equal("player-7", game.Identity.ID);

			// Unreadable remote data keeps the local save.
			Assert.Equal(ConflictResolutionType.Local, manager.Backing.ConflictHandler(manager.SaveCurrentDataToString(), "{broken").Type);
		}

		[Fact]
		public void RecoveryDataMergesIntoTheSaveUnlessItBelongsToAnotherUser()
		{
			Manager manager = Start();
			// game is the manager's live save, so the balance check below sees the recovered data
			// merged into it.
			SaveGame game = manager.CurrentSaveGame;
			game.Identity.ID = "player-7";
			SaveGame old = new SaveGame();
			old.Transactions.AddTransaction(Purchase(old, "order-1", 100, "gem", 1));
			var meta = new Metadata(manager.CurrentAppVersion, manager.MinAppVersion);

			// The old save has no identity ID of its own, so it merges.
			Assert.Equal(ErrorCode.NoError, manager.LoadRecoveryData(manager.SaveDataToString(old, meta), false).Code);
			Assert.Equal(100, game.Currency.GetCurrency(CurrencyType.None).Balance);
			// The merge was also written to disk, as a fresh load shows.
			Assert.Equal(1, LoadAgain().Transactions.Count);

			old.Identity.ID = "player-8";
			old.Identity.IdentityName = "Sam";
			// A different ID makes the load refuse, and UserInfo names the account the data
			// belongs to.
			Error error = manager.LoadRecoveryData(manager.SaveDataToString(old, meta), false);
			Assert.Equal(ErrorCode.InvalidUser, error.Code);
			Assert.Equal("Sam", error.UserInfo[Error.RequiredUserKey]);
		}

		class Alerts : AlertDisplayer
		{
			public readonly List<string> Titles = new List<string>();
			/// <summary>
			/// Records each title and returns it as the alert object.
			/// </summary>
			public override object DisplayAlert(string message, string title, Action dismissed = null, bool showOK = true)
			{
				Titles.Add(title);
				return title;
			}
		}

		[Fact]
		public void RecoveryLinkLoadsTheSaveStoredOnTheServer()
		{
			string folder = Path.Combine(Path.GetTempPath(), "cribbage-saving-" + Guid.NewGuid().ToString("N"));
			SauronTests.BootAndConnect(folder);
			// Setup rather than Start: Start would reset the Host that BootAndConnect has just
			// booted.
			Manager manager = Setup();
			SaveGame old = new SaveGame();
			old.Transactions.AddTransaction(Purchase(old, "order-1", 100, "gem", 2));
			string record = manager.SaveDataToString(old, new Metadata(manager.CurrentAppVersion, manager.MinAppVersion));
			// Stays null until the upload callback runs, so any answer, success or error, ends the
			// wait below.
			GameDataTransfer.Error? uploaded = null;
			GameDataTransfer.Instance.TransferToServer(Encoding.UTF8.GetBytes(record), false, false, true, error => uploaded = error);
			Assert.True(Host.RunUntil(() => uploaded != null, 2f));
			// The key reaches the player by mail (the recovery link); here it is read off the server's store.
			string key = System.Text.Json.JsonDocument.Parse(File.ReadAllText(Path.Combine(folder, "makerserver.json"))).RootElement
				.GetProperty("SaveKeys").GetProperty("user:" + RequestParameters.Instance.UserID).GetString();

			// RecoveryManager reads this URL during DoInitialization and uses its query as the
			// save key; the finally block clears it so later tests see no link.
			Aragog.Instance.LastHandledURL = "valdarel://recovery?" + key;
			try
			{
				GameObject boot = new GameObject("Recovery");
				RecoveryManager recovery = boot.AddComponent<RecoveryManager>();
				Alerts alerts = boot.AddComponent<Alerts>();
				recovery.MessageDisplayer = alerts;
				boot.SendMessage("DoInitialization");
				// Recovery loads asynchronously, so the engine is stepped until the single
				// transaction appears.
				Assert.True(Host.RunUntil(() => manager.CurrentSaveGame.Transactions.Count == 1, 3f));
				Assert.Equal(100, manager.CurrentSaveGame.Currency.GetCurrency(CurrencyType.None).Balance);
				// Exactly one alert is shown, titled "Data Recovery".
				Assert.Equal(new[] { "Data Recovery" }, alerts.Titles);
			}
			finally
			{
				Aragog.Instance.LastHandledURL = null;
			}
		}

		[Fact]
		public void SaveOfNewerAppIsRefusedAsIncompatible()
		{
			Manager manager = Start();
			// Both the current and minimum versions are one above this app's, so the record is
			// refused as IncompatibleData; text that is not a save at all gives
			// IncomprehensibleData.
			var meta = new Metadata(manager.CurrentAppVersion + 1, manager.CurrentAppVersion + 1);
			MainData data;
			Assert.Equal(ErrorCode.IncompatibleData, manager.LoadMainRecord(manager.SaveDataToString(manager.CurrentSaveGame, meta), out data).Code);
			Assert.Equal(ErrorCode.IncomprehensibleData, manager.LoadMainRecord("not a save", out data).Code);
		}

		[Fact]
		public void AwardsAreGrantedAndWrittenOut()
		{
			Manager manager = Start();
			SaveGame game = manager.CurrentSaveGame;
			// "2*5" yields 10 currency and "gem,key" gives one of each. Each trust fund has an
			// amount and a daily payment (30 paying 10 a day, 20 paying 5 a day), and the real
			// item's verification code becomes a transaction ID.
			AwardData award = AwardDataParser.Instance.ConstructFromDictionary(D(
				"None", "2*5", "inv", "gem,key", "exp", L("boost"),
				"tf", L(D("typ", "None", "amt", 30L, "pay", 10L), D("typ", "None", "amt", 20L, "pay", 5L)),
				"real", D("id", "mug", "name", "Mug", "verificationCode", "A1")));
			Assert.True(award.ApplyAwards(game, "test"));
			// Only the 10 from "2*5" is paid at this point; the trust funds pay nothing yet.
			Assert.Equal(10, game.Currency.GetCurrency(CurrencyType.None).Balance);
			Assert.Equal(1, game.Inventory["key"]);
			Assert.True(ConfigurationFile.Instance.Expirables.Get("boost").IsActive(game));
			Assert.True(game.Transactions.TransactionExists("A1"));

			// Written out, both trust funds are kept and read back.
			Dictionary<string, object> written = JSONObject.Parse(award.ToString()).ToDictionary();
			Assert.Equal(2, ((List<object>)written["tf"]).Count);
			Assert.Equal(2, AwardDataParser.Instance.ConstructFromDictionary(written).OfType<AwardEntryTrustFund>().Count());

			// Trust funds in a transaction pay their daily amount once a day, and survive a save.
			var tx = new TransactionData(game, "fund-1", GameTime.Now);
			tx.Contents = new AwardData().AddRange(award.OfType<AwardEntryTrustFund>());
			game.Transactions.AddTransaction(tx);
			DateTime today = DateTime.Now;
			// The two funds pay 10 + 5 on the first withdrawal, giving 25; a second call on the
			// same day pays nothing and returns false.
			Assert.True(game.Transactions.WithdrawAll(today));
			Assert.False(game.Transactions.WithdrawAll(today));
			Assert.Equal(25, game.Currency.GetCurrency(CurrencyType.None).Balance);
			manager.SaveData(false);
			SaveGame restarted = LoadAgain();
			Assert.Equal(25, restarted.Currency.GetCurrency(CurrencyType.None).Balance);
			// A day later they pay another 15, giving 40.
			Assert.True(restarted.Transactions.WithdrawAll(today.AddDays(1)));
			Assert.Equal(40, restarted.Currency.GetCurrency(CurrencyType.None).Balance);
		}

		static SaveGame LoadAgain()
		{
			// A NoError load shows a save file was written.
			Manager manager = new Manager();
			Assert.Equal(ErrorCode.NoError, manager.Load().Code);
			return manager.CurrentSaveGame;
		}

		[Fact]
		public void TwoRealPrizesOfOneNameAreBothKept()
		{
			// Both entries are kept even though they share an ID and name; only the verification
			// codes differ.
			AwardData award = new AwardData().AddRealItem("mug", "Mug", "A1").AddRealItem("mug", "Mug", "A2");
			Assert.Equal(2, award.Count);
			Assert.Equal("Mug and Mug", award.GetDisplayString());
		}

		[Fact]
		public void PromoCodeIsRedeemedOnceAndRefusedTheSecondTime()
		{
			Manager manager = Start();
			SaveGame game = manager.CurrentSaveGame;
			var results = new List<PromoCodeResult>();
			// The second call differs only in case and is refused as already redeemed, so codes
			// are matched regardless of case.
			game.PromoCodes.HandleCode("FREE100", results.Add);
			game.PromoCodes.HandleCode("free100", results.Add);
			Assert.Equal(new[] { PromoCodeResult.Success, PromoCodeResult.AlreadyRedeemedLocally }, results);

			// A code past its end date is refused: Expired by the server's time, Unavailable without it.
			game.PromoCodes.HandleCode("spring", results.Add);
			Assert.Contains(results[2], new[] { PromoCodeResult.Expired, PromoCodeResult.Unavailable });
			Assert.False(game.Transactions.TransactionExists("spring"));

			// Redeeming saved the unclaimed award; claiming it pays out.
			Assert.Single(LoadAgain().Transactions.GetUnclaimedTransactions());
			game.Transactions.ClaimTransaction(game.Transactions.GetUnclaimedTransactions()[0]);
			Assert.Equal(100, game.Currency.GetCurrency(CurrencyType.None).Balance);
		}

		static byte[] Gzip(byte[] data)
		{
			using (var output = new MemoryStream())
			{
				// The GZipStream is disposed before ToArray so it writes its final block; reading
				// the buffer inside that using would give truncated data.
				using (var gzip = new GZipStream(output, CompressionLevel.Optimal))
					gzip.Write(data, 0, data.Length);
				return output.ToArray();
			}
		}

		// The file as a server would send it: JSON text followed by a 256-byte signature, or a binary
		// plist (whose signature sits before its offset table); signed here with no key (random bytes).
		static byte[] ConfigFile(string format)
		{
			byte[] file;
			if (format.StartsWith("json"))
			{
				byte[] signature = new byte[256];
				// Seed 7 gives the same bytes on every call, so every copy of a given format is
				// byte-for-byte the same.
				new System.Random(7).NextBytes(signature);
				file = Encoding.UTF8.GetBytes(ConfigRoot().ToJson()).Concat(signature).ToArray();
			}
			else
			{
				var stream = new MemoryStream();
				PropertyListWriter.WriteObjectToStream(ConfigRoot(), stream);
				file = stream.ToArray();
			}
			// A ".gz" suffix compresses whichever form was built, so "plist.gz" is a gzipped
			// binary plist.
			return format.EndsWith(".gz") ? Gzip(file) : file;
		}

		static IConfigurationFileReader Reader(string format)
		{
			// Uses the same format string as ConfigFile, so each reader matches its file; the gzip
			// reader wraps the inner one.
			IConfigurationFileReader reader = format.StartsWith("json") ? (IConfigurationFileReader)new JSONConfigurationFileReader() : new PListConfigurationFileReader();
			return format.EndsWith(".gz") ? new GZippedConfigurationFileReader(reader) : reader;
		}

		[Theory]
		[InlineData("json")]
		[InlineData("plist")]
		[InlineData("json.gz")]
		[InlineData("plist.gz")]
		public void ConfigurationFileIsReadAndItsItemsLookedUp(string format)
		{
			Start();
			IConfigurationFileReader reader = Reader(format);
			// Each reader's extension is the very format string that selected it.
			Assert.Equal(format, reader.FileExtension);
			int signatureStart;
			// GetData drops the signature, whose length the validator reports, and returns the
			// rest; the signature position is not used.
			byte[] data = reader.GetData(ConfigFile(format), new LengthOnlyValidator(), out signatureStart);
			Loader(reader).LoadCustomData(reader.ReadDictionary(data));

			ConfigurationFile config = ConfigurationFile.Instance;
			Assert.Equal(3, config.Revision);
			Assert.Equal(1000, config.GetIntValue("Currency.None.Max"));
			Assert.Equal("Gem", config.Inventory.Get("gem").Name);
			// The 3600 seconds in ConfigRoot read back as one hour.
			Assert.Equal(TimeSpan.FromHours(1), ((DurationItem)config.Expirables.Get("boost")).Duration);
			// The price "¢30" parses to 30 once the symbol is stripped.
			Assert.Equal(30, config.Store.Get("gem_pack").Price);
			Assert.Equal(new[] { "gem_pack" }, config.Store.GetItems("gems").Select(i => i.ID));
			Assert.Equal("com.example.cribbage.removeads", config.InAppPurchases.Get("remove_ads").ProductID);
			// Same instance: the bundle's iapID is resolved to the entry loaded from the purchases
			// list.
			Assert.Same(config.InAppPurchases.Get("remove_ads"), config.Store.Get("no_ads").Product);
			// The lower-case lookup finds FREE100.
			Assert.NotNull(config.UniversalCodes.Get("free100"));
		}

		[Theory]
		[InlineData("json")]
		[InlineData("plist.gz")]
		public void ConfigurationFileWithoutTheMakersSignatureIsDroppedAndRefusedWithTheNoGameDataDialog(string format)
		{
			Start();
			// The built-in copy that the loader falls back to, registered as an engine resource
			// under the loader's file name.
			Host.RegisterResource("config." + format, () => new TextAsset(ConfigFile(format)));
			var dialogs = new List<string>();
			ConfigurationFileLoader<Config> loader = Loader(Reader(format), (message, title, ok, cancel, onClose) => dialogs.Add(title + ": " + message));
			File.WriteAllBytes(loader.CachedConfigPath, ConfigFile(format));
			var log = new List<string>();
			// Captures Unity log output; the finally block unsubscribes so later tests do not feed
			// this list.
			Application.LogCallback record = (text, stack, type) => log.Add(type + " " + text);
			Application.logMessageReceived += record;
			try
			{
				loader.InitializeConfigurationFile();
			}
			finally
			{
				Application.logMessageReceived -= record;
			}
			// The key in the code is a placeholder: neither the cached nor the built-in file passes.
			Assert.Null(loader.Instance);
			// The refused cached file is deleted, not kept for the next start.
			Assert.False(File.Exists(loader.CachedConfigPath));
			Assert.Contains("Error No valid config. This is a very serious error!", log);
			Assert.Equal(new[] { "No Game Data: Critical error. Connect to the internet and try again." }, dialogs);
		}

		[Fact]
		public void StoreItemIsBoughtWithCurrencyAndAnIapItemAnswersUnpaid()
		{
			Manager manager = Start();
			SaveGame game = manager.CurrentSaveGame;
			// 40 covers one gem_pack at 30 but not two.
			game.Currency.GetCurrency(CurrencyType.None).AwardInGame(40, "test");
			StoreItem pack = ConfigurationFile.Instance.Store.Get("gem_pack");
			Assert.Equal("¢30", pack.DisplayPrice);

			var outcomes = new List<string>();
			pack.Purchase(game, "shop").HandlePurchaseResult(game, () => outcomes.Add("paid"), () => outcomes.Add("failed"));
			pack.Purchase(game, "shop").HandlePurchaseResult(game, () => outcomes.Add("paid"), () => outcomes.Add("failed"));
			// The first purchase pays 30 and leaves 10; the second fails because 10 is less than
			// 30.
			Assert.Equal(new[] { "paid", "failed" }, outcomes);
			Assert.Equal(10, game.Currency.GetCurrency(CurrencyType.None).Balance);
			// The purchase was saved, as the reload's 3 gems show.
			Assert.Equal(3, LoadAgain().Inventory["gem"]);

			var iapOutcomes = new List<string>();
			StoreItem noAds = ConfigurationFile.Instance.Store.Get("no_ads");
			noAds.Purchase(game, "shop").HandlePurchaseResult(game, () => iapOutcomes.Add("paid"), () => iapOutcomes.Add("failed"), () => iapOutcomes.Add("canceled"));
			// The store answer is asynchronous, so the engine runs for a second before the single
			// outcome is checked.
			Host.Run(1f);
			Assert.Single(iapOutcomes);
			Assert.NotEqual("paid", iapOutcomes[0]);
			Assert.Equal(0, game.Inventory["no_ads"]);
		}
	}
}
