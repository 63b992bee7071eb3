/*
 * Tests for the framework utilities: formula parsing and evaluation, server-side show/hide
 * conditions, the binary stream format, binary property lists, notifications, deferred and
 * coroutine work on the main thread, app lifecycle events, local notifications, reachability,
 * saved gameplay constants and the game clock. UtilTests needs no engine loop. UtilEngineTests
 * resets the Host in its constructor for every test, then steps, pauses or quits it to fire timers
 * and application messages. Evaluator variables live in the shared EvaluatorVariables.Instance, so
 * the tests name theirs with a "UtilTests." prefix. Observers and handlers added to shared
 * singletons are removed before each test ends.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Renratix;
using Renratix.Util;
using UnityEngine;
using Xunit;

namespace Cribbage.Tests
{
	// The framework utilities without the engine loop: the formula evaluator, server conditions, the wire format.
	public class UtilTests
	{
		static double Eval(string formula, EvaluatorVariables context = null)
		{
			IEvaluatorExpression expression = ExpressionParser.ParseInfixToExpression(formula);
			Assert.NotNull(expression);
			return Convert.ToDouble(expression.GetValue(context));
		}

		[Fact]
		public void FormulaWithNumbersVariablesFunctionsAndContextValuesEvaluates()
		{
			EvaluatorVariables.Instance.SetVariable("UtilTests.coins", 3);
			EvaluatorVariables context = new EvaluatorVariables();
			context.SetContextValue("bonus", 4);
			bool isConstant;
			// $bonus is read from the context, UtilTests.coins from the global variables, and 0x10
			// is hex 16: 1 + 2·4 + 3·2 - 16/4 = 11.
			EvaluatorFunc<double> f = ExpressionParser.ParseInfixToFunction<double>("1 + 2 * $bonus + UtilTests.coins * @max(1.5, 2) - 0x10 / 4", out isConstant);
			// The formula reads variables, so it is not a constant.
			Assert.False(isConstant);
			Assert.Equal(1 + 8 + 6 - 4, f(context));
			EvaluatorVariables.Instance.SetVariable("UtilTests.coins", 10);
			// The compiled function reads the variable on every call, so coins at 10 gives 1 + 8 +
			// 20 - 4 = 25.
			Assert.Equal(1 + 8 + 20 - 4, f(context));
		}

		[Theory]
		[InlineData("2 +* 3")]
		[InlineData("(1 +")]
		[InlineData("@nosuch(1)")]
		[InlineData("\"a\" * 2")]
		public void MalformedFormulaIsRefused(string formula)
		{
			Assert.Null(ExpressionParser.ParseInfixToExpression(formula));
			bool isConstant;
			// Even an unparsable formula yields a callable function, and it evaluates to 0.
			Assert.Equal(0, ExpressionParser.ParseInfixToFunction<double>(formula, out isConstant)(null));
		}

		[Theory]
		[InlineData("-(2+3)", -5)]
		[InlineData("-@abs(2)", -2)]
		[InlineData("4 / -(2) * 3", -6)]
		[InlineData("-(2) ** 2", -4)]
		[InlineData("-0x10", -16)]
		public void SignBeforeParenthesisFunctionOrHexNegates(string formula, double expected)
		{
			// Power binds tighter than the sign, so -(2) ** 2 is -4, and division and
			// multiplication go left to right, so 4 / -(2) * 3 is -2 · 3 = -6.
			Assert.Equal(expected, Eval(formula));
		}

		[Theory]
		[InlineData("2 ** 3 % 5", 3)]
		[InlineData("7 & 3 | 8", 11)]
		[InlineData("1 < 2 ? 10 : 20", 10)]
		[InlineData("0 && (UtilTests.never = 1)", 0)]
		[InlineData("UtilTests.undefined ?? 7", 7)]
		[InlineData("@switch(2, 10, 20, 30)", 30)]
		[InlineData("@clamp(5, 0, 3) + @lerp(0, 10, 0.5)", 8)]
		[InlineData("#5 * 2", 10)]
		[InlineData("\"ab\" + \"c\" == \"abc\"", 1)]
		public void OperatorsAndFunctionsEvaluate(string formula, double expected)
		{
			// 2 ** 3 % 5 is 8 % 5 = 3, 7 & 3 | 8 is 3 | 8 = 11, @switch picks its zero-based
			// second choice 30, and @clamp(5, 0, 3) + @lerp(0, 10, 0.5) is 3 + 5.
			Assert.Equal(expected, Eval(formula));
			// The && short-circuits on 0, so the assignment on its right never runs.
			Assert.False(EvaluatorVariables.Instance.HasVariable("UtilTests.never"));
		}

		[Fact]
		public void AssignmentAndIncrementStoreInTheVariable()
		{
			// Assignment yields the stored value, 5.
			Assert.Equal(5, Eval("UtilTests.n = 5"));
			// Post-increment yields the old value 5 and stores 6, so += 2 then gives 8.
			Assert.Equal(5, Eval("UtilTests.n++"));
			Assert.Equal(8, Eval("UtilTests.n += 2"));
			Assert.Equal(8, EvaluatorVariables.Instance["UtilTests.n"]);
		}

		[Theory]
		[InlineData("{\"evaluator\": \"UtilTests.level >= 3 && App.Version.Major >= 1\"}", 5, true)]
		[InlineData("{\"evaluator\": \"UtilTests.level >= 3 && App.Version.Major >= 1\"}", 1, false)]
		[InlineData("{\"_internal_rpn\": \"UtilTests.level 2 ==\"}", 2, true)]
		[InlineData("{}", 0, true)]
		public void ServerConditionDecidesShowOrHide(string json, double level, bool show)
		{
			// The "evaluator" key holds an infix formula and "_internal_rpn" a postfix one; an
			// empty condition shows.
			EvaluatorVariables.Instance.SetVariable("UtilTests.level", level);
			Conditional condition = new Conditional(JSONObject.Parse(json));
			Assert.Equal(show, condition.Evaluate());
			// The condition written to JSON and read back equals the original and gives the same
			// answer.
			Conditional stored = new Conditional(JSONObject.Parse(condition.ToJSON().ToString()));
			Assert.Equal(condition, stored);
			Assert.Equal(show, stored.Evaluate());
		}

		[Fact]
		public void ExtendedDataStreamsRoundTrip()
		{
			MemoryStream buffer = new MemoryStream();
			ExtendedDataOutputStream output = new ExtendedDataOutputStream(buffer);
			// "Grüße" is 7 UTF-8 bytes, since ü and ß take two each, so the stream opens with the
			// big-endian length 0, 7.
			output.WriteUTF("Grüße");
			output.WriteInt(-2);
			output.WriteLong(1L << 40);
			output.WriteShort(-3);
			output.WriteUnsignedInt(4294967295L);
			// The trailing 999 milliseconds are dropped on writing, which is why 1700000000000 is
			// read back.
			output.WriteTimestamp(new Timestamp(1700000000999L, Timestamp.TimestampType.ServerTime));
			// The segment's byte is held back, so its length can be written ahead of it before
			// WriteSegment emits it.
			output.BeginSegment();
			output.WriteByte(200);
			output.EndSegment();
			output.WriteInt(output.GetSegmentLength());
			output.WriteSegment();
			output.Flush();
			byte[] bytes = buffer.ToArray();
			Assert.Equal(new byte[] { 0, 7, (byte)'G', (byte)'r' }, bytes[0..4]);

			ExtendedDataInputStream input = new ExtendedDataInputStream(new MemoryStream(bytes));
			Assert.Equal("Grüße", input.ReadUTF());
			Assert.Equal(-2, input.ReadInt());
			Assert.Equal(1L << 40, input.ReadLong());
			Assert.Equal(-3, input.ReadShort());
			Assert.Equal(4294967295L, input.ReadUnsignedInt());
			Timestamp timestamp = input.ReadTimestamp();
			Assert.Equal(1700000000000L, timestamp.TimestampMillis);
			Assert.Equal(Timestamp.TimestampType.ServerTime, timestamp.TimeType);
			// The reader takes the length written before the segment and reads within that bound.
			input.BeginSegment(input.ReadInt());
			// The written 200 reads back unsigned, not as -56.
			Assert.Equal(200, input.ReadUnsignedByte());
			input.EndSegment();
		}
	}

	// The framework utilities on the engine loop: notifications, main-thread work, app messages, the device, clocks.
	[Collection("Engine")]
	public class UtilEngineTests
	{
		/// <summary>
		/// One fixed folder, reset afresh for every test.
		/// </summary>
		static readonly string DataFolder = Path.Combine(Path.GetTempPath(), "cribbage-util-tests");

		public UtilEngineTests()
		{
			// xUnit builds a new instance per test, so this reset and the empty heard list apply
			// to every test.
			Host.Reset(DataFolder);
			// As at the start, the main thread is the one that first touches ThreadingUtil.
			Assert.NotNull(ThreadingUtil.Instance);
		}

		/// <summary>
		/// Filled by the three handlers below, as "name:n" entries taken from each notification's
		/// UserInfo.
		/// </summary>
		List<string> heard = new List<string>();

		void First(Notification note)
		{
			heard.Add("first:" + note.UserInfo["n"]);
		}

		void Second(Notification note)
		{
			heard.Add("second:" + note.UserInfo["n"]);
		}

		void OnThread(Notification note)
		{
			// Records whether delivery happened on the main thread.
			heard.Add((ThreadingUtil.Instance.IsMainThread ? "main:" : "other:") + note.UserInfo["n"]);
		}

		[Fact]
		public void BinaryPropertyListIsReadPlainAndEncryptedGzipped()
		{
			Dictionary<string, object> config = new Dictionary<string, object>
			{
				{ "name", "Cribbage" },
				{ "version", 3 },
				{ "ratio", 0.25 },
				{ "ads", true },
				{ "hosts", new List<object> { "a", "b" } },
				{ "nested", new Dictionary<string, object> { { "key", "value" } } },
			};
			MemoryStream plist = new MemoryStream();
			PropertyListWriter.WriteObjectToStream(config, plist);
			byte[] bytes = plist.ToArray();
			// A binary property list opens with the 8 ASCII bytes "bplist00".
			Assert.Equal("bplist00", System.Text.Encoding.ASCII.GetString(bytes, 0, 8));

			MemoryStream zipped = new MemoryStream();
			using (System.IO.Compression.GZipStream zip = new System.IO.Compression.GZipStream(zipped, System.IO.Compression.CompressionMode.Compress, true))
			{
				zip.Write(bytes, 0, bytes.Length);
			}
			// Rounds the gzip output up to whole 16-byte blocks, as encrypting with
			// PaddingMode.None needs: 100 bytes become 112, zero-filled.
			byte[] padded = new byte[(zipped.Length + 15) / 16 * 16];
			Array.Copy(zipped.ToArray(), padded, zipped.Length);
			byte[] encrypted = EncryptionUtil.EncryptData(padded, "UtilTests key", System.Security.Cryptography.PaddingMode.None);

			// The same content is read both from the plain bytes with no key and from the
			// encrypted, gzipped bytes with the key.
			foreach (PropertyList read in new[] { new PropertyList(bytes, null), new PropertyList(encrypted, "UtilTests key") })
			{
				Dictionary<string, object> root = (Dictionary<string, object>)read.RootObject;
				Assert.Equal("Cribbage", root["name"]);
				// Integers may come back as int or long, so they are compared after conversion.
				Assert.Equal(3L, Convert.ToInt64(root["version"]));
				Assert.Equal(0.25, Convert.ToDouble(root["ratio"]));
				Assert.Equal(true, root["ads"]);
				Assert.Equal(new object[] { "a", "b" }, (IEnumerable<object>)root["hosts"]);
				Assert.Equal("value", ((IDictionary<string, object>)root["nested"])["key"]);
			}
		}

		[Fact]
		public void NotificationReachesObserversInOrderAndNotAfterRemoval()
		{
			NotificationCenter center = NotificationCenter.DefaultCenter;
			// Second listens to every sender, while First listens only to notes whose sender is
			// this.
			center.AddObserver(Second, "UtilTests.Note");
			center.AddObserver(First, "UtilTests.Note", this);
			center.PostNotification("UtilTests.Note", this, new Dictionary<string, object> { { "n", 1 } });
			// A note with no sender reaches only Second.
			center.PostNotification("UtilTests.Note", null, new Dictionary<string, object> { { "n", 2 } });
			// Both handlers are methods of this object, so both go, and note 3 reaches no one.
			center.RemoveObserver(this, "UtilTests.Note");
			center.PostNotification("UtilTests.Note", this, new Dictionary<string, object> { { "n", 3 } });
			Assert.Equal(new[] { "second:1", "first:1", "second:2" }, heard);

			center.AddObserver(OnThread, "UtilTests.Note");
			System.Threading.Thread other = new System.Threading.Thread(() => center.PostNotificationOnMainThread("UtilTests.Note", null, new Dictionary<string, object> { { "n", 4 } }));
			other.Start();
			other.Join();
			// A note posted on the main thread from another thread is queued until the next frame.
			Assert.Equal(3, heard.Count);
			Host.Step(0.1f);
			// The step delivers it, on the main thread.
			Assert.Equal("main:4", heard[3]);
			center.RemoveObserver(this);
		}

		static IEnumerator TwoSteps(List<string> log)
		{
			log.Add("start");
			yield return null;
			log.Add("end");
		}

		static IEnumerator Nested()
		{
			yield return 1;
			yield return Inner();
			yield return 3;
		}

		static IEnumerator Inner()
		{
			yield return 2;
		}

		[Fact]
		public void RunLaterStartsAtOnceOnTheMainThreadAndDelayedWorkRunsOnTime()
		{
			List<string> log = new List<string>();
			// With no delay the coroutine starts before RunLater returns, and it resumes on a
			// later frame.
			ThreadingUtil.Instance.RunLater(TwoSteps(log), 0f);
			Assert.Equal(new[] { "start" }, log);
			ThreadingUtil.Instance.RunLater(() => log.Add("late"), 0.5f);
			object canceled = ThreadingUtil.Instance.RunLater(() => log.Add("canceled"), 0.2f);
			ThreadingUtil.Instance.CancelRunLater(canceled);
			// 0.2 s resumes the coroutine; the canceled work never runs, and the 0.5 s work is not
			// yet due.
			Host.Run(0.2f);
			Assert.Equal(new[] { "start", "end" }, log);
			// At 0.7 s in total the 0.5 s work has run.
			Host.Run(0.5f);
			Assert.Equal(new[] { "start", "end", "late" }, log);

			// Nested enumerators are expanded in place, giving 1, 2, 3 as one sequence.
			IEnumerator flat = ThreadingUtil.FlattenCoroutine(Nested());
			List<object> steps = new List<object>();
			while (flat.MoveNext())
			{
				steps.Add(flat.Current);
			}
			Assert.Equal(new object[] { 1, 2, 3 }, steps);

			// The theme is loaded this way: the prefab's component comes back before the call returns.
			Host.RegisterResource("UtilTests/prefab", () => Host.MakeAsset(() => new GameObject("prefab", typeof(BoxCollider))));
			Assert.NotNull(PrefabLoader.GetPrefabComponent<BoxCollider>("UtilTests/prefab"));
		}

		// Aragog lives for the process; after a reset its hidden object is gone, so a new one is attached as the player would have it.
		static void AttachAragog()
		{
			Aragog aragog = Aragog.Instance;
			if (GameObject.Find("Aragog") == null)
			{
				new GameObject("Aragog").AddComponent(typeof(Aragog).GetNestedType("AragogBehaviour", System.Reflection.BindingFlags.NonPublic));
			}
		}

		[Fact]
		public void AragogEventsFireFromApplicationMessages()
		{
			// Aragog outlives each reset, so its behaviour object is attached again first.
			AttachAragog();
			Aragog aragog = Aragog.Instance;
			List<string> log = new List<string>();
			Action pause = () => log.Add("pause");
			Action early = () => log.Add("early");
			Action late = () => log.Add("late");
			Action resume = () => log.Add("resume");
			Action shutdown = () => log.Add("shutdown");
			aragog.OnPause += pause;
			// Priority 5 runs after OnPause and -5 before it, which gives early, pause, late.
			aragog.RunOnPause(late, 5);
			aragog.RunOnPause(early, -5);
			aragog.OnResume += resume;
			aragog.RunOnShutdown(shutdown, 1);
			try
			{
				Host.Pause(true);
				Host.Pause(false);
				aragog.RemoveRunOnPause(early, -5);
				// With early removed, the second pause logs only pause and late.
				Host.Pause(true);
				// Quitting runs the shutdown work without another pause.
				Host.Quit();
				Assert.Equal(new[] { "early", "pause", "late", "resume", "pause", "late", "shutdown" }, log);
			}
			finally
			{
				aragog.OnPause -= pause;
				aragog.RemoveRunOnPause(late, 5);
				aragog.OnResume -= resume;
				aragog.RemoveRunOnShutdown(shutdown, 1);
			}
		}

		[Fact]
		public void LocalNotificationsAreScheduledOnPauseAndCancelledOnResume()
		{
			AttachAragog();
			LocalNotificationManager.CancelAllLocalNotifications();
			GameObject boot = new GameObject("Boot");
			boot.AddComponent<CribbageLocalNotifications>();
			// Initialization is started by message, as on the boot object.
			boot.SendMessage("DoInitialization");
			// Sent to the background straight from the start: the start's reminders are not queued twice.
			int atStart = LocalNotificationManager.ScheduledLocalNotifications.Length;
			Host.Pause(true);
			Assert.Equal(atStart, LocalNotificationManager.ScheduledLocalNotifications.Length);
			Host.Pause(false);
			// Coming back to the foreground cancels every scheduled reminder.
			Assert.Empty(LocalNotificationManager.ScheduledLocalNotifications);

			Host.Pause(true);
			LocalNotification[] scheduled = LocalNotificationManager.ScheduledLocalNotifications;
			Assert.NotEmpty(scheduled);
			// Each reminder fires in the future and can no longer be changed once scheduled.
			Assert.All(scheduled, n => Assert.True(n.FireDate > DateTime.Now));
			Assert.Throws<InvalidOperationException>(() => scheduled[0].Title = "changed");

			Host.Pause(false);
			Assert.Empty(LocalNotificationManager.ScheduledLocalNotifications);
		}

		[Fact]
		public void ReachabilityCheckAnswersUnreachableForThePlaceholderHost()
		{
			AttachAragog();
			List<bool> answers = new List<bool>();
			ReachabilityChecker.Instance.CheckNow(answers.Add);
			// Waits until the answer has arrived, failing the test if it never does.
			Assert.True(Host.RunUntil(() => answers.Count > 0, 20));
			Assert.Equal(new[] { false }, answers);
			// A failed check also records the host as unreachable and its headers as not mangled.
			Assert.False(ReachabilityChecker.Instance.IsReachable.Value);
			Assert.False(ReachabilityChecker.Instance.HeadersMangled.Value);
		}

		[Fact]
		public void GameplayConstantsAreKeptInSaveSlots()
		{
			// Slot -1 gives the defaults without reading any save.
			DefaultGameplayConfigurationConstants constants = GameplayConfigurationConstantsManager.Initialize<DefaultGameplayConfigurationConstants>(-1);
			constants.UseLocalTime = true;
			constants.DesignConsoleValueOverrides["Coins"] = 5;
			Assert.True(GameplayConfigurationConstantsManager.SaveFile(1));
			Assert.True(GameplayConfigurationConstantsManager.GetSaveFileExists(1));

			PlayerPrefs.SetInt(GameplayConfigurationConstantsManager.EnabledSaveSlotKey, 1);
			// The slot number is read from PlayerPrefs, as at the start, and loading builds a
			// fresh object that carries the saved values.
			DefaultGameplayConfigurationConstants loaded = GameplayConfigurationConstantsManager.Initialize<DefaultGameplayConfigurationConstants>(
				PlayerPrefs.GetInt(GameplayConfigurationConstantsManager.EnabledSaveSlotKey, -1));
			Assert.NotSame(constants, loaded);
			// Loading applies UseLocalTime, which puts the game clock on device time.
			Assert.True(loaded.UseLocalTime && GameTime.UsingDeviceTime);
			Assert.Equal(5, loaded.DesignConsoleValueOverrides["Coins"]);

			// Resetting to the defaults turns device time off again.
			GameplayConfigurationConstantsManager.ResetToDefaults();
			Assert.False(GameTime.UsingDeviceTime);
			Assert.Null(GameplayConfigurationConstantsManager.LoadFile(1));
			Assert.False(GameTime.UsingDeviceTime);
			Assert.True(GameplayConfigurationConstantsManager.DeleteFile(1));
			Assert.NotNull(GameplayConfigurationConstantsManager.LoadFile(1));
		}

		[Fact]
		public void GameClockAdvancesAndTakesServerTime()
		{
			// Starts from a clock that has no server time; the finally block resets it for later
			// tests.
			TimeManager.UnitTestResetInstance();
			try
			{
				Assert.False(TimeUtil.HasServerTime);
				long running = TimeUtil.AppRunningTime;
				DateTime before = TimeUtil.BestGuessCurrentDateTime;
				System.Threading.Thread.Sleep(50);
				// 50 ms of sleep must advance the running time, counted in milliseconds, by at
				// least 40, allowing for timer slack.
				Assert.True(TimeUtil.AppRunningTime >= running + 40);
				Assert.True((TimeUtil.BestGuessCurrentDateTime - before).TotalMilliseconds >= 40);

				List<string> sources = new List<string>();
				NotificationCenter.NotificationHandler changed = note => sources.Add((string)note.UserInfo[TimeManager.TimestampSourceKey]);
				NotificationCenter.DefaultCenter.AddObserver(changed, TimeManager.TimestampChangedNotification);
				DateTime server = new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc);
				// The server time in milliseconds is paired with the current elapsed realtime and
				// the source named in the notification.
				TimeManager.Instance.SetReceivedTimestampFromServer((long)(server.ToSecondsSince1970() * 1000), TimeManager.GetElapsedRealtime(), "analytics");
				// The handler's closure is the target it was registered under, so removing by
				// target takes it off.
				NotificationCenter.DefaultCenter.RemoveObserver(changed.Target);
				// Setting the server time posts one change notification, tagged with the source
				// passed in.
				Assert.Equal(new[] { "analytics" }, sources);
				Assert.True(TimeUtil.HasServerTime);
				// The best guess now follows the server time rather than the device clock.
				Assert.True(Math.Abs((TimeUtil.BestGuessCurrentDateTime - server).TotalSeconds) < 1);

				GameplayConfigurationConstantsManager.Initialize<DefaultGameplayConfigurationConstants>(-1);
				// With the default constants the game clock also follows the server time, not
				// device time.
				Assert.True(Math.Abs((GameTime.Now - server).TotalSeconds) < 1);
				Assert.False(GameTime.UsingDeviceTime);
			}
			finally
			{
				TimeManager.UnitTestResetInstance();
			}
		}
	}
}
