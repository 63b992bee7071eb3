/*
 * Tests for the UI framework: action sequencing with break points, touch dispatch to buttons,
 * sliders and paged scroll views, text fitting, the in-app purchase wrapper and JSON.
 * UiEngineTests drives the engine through Host. Each test resets it, builds objects inactive where
 * their fields must be set before Awake, activates them, then steps frames while queuing touches.
 * MakeScreen and MakeControlObject build the camera, dispatcher and sized controls the touch tests
 * share, and Touch turns world points into screen pixels. The IAP tests swap out the static
 * purchase events' listeners and restore them afterwards. UiTests needs no engine and covers
 * JSONObject parsing, printing and merging.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Renratix;
using Renratix.Ui;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

namespace Cribbage.Tests
{
	// Receives what a SendMessageOnClick sends.
	public class ClickReceiver : MonoBehaviour
	{
		/// <summary>
		/// Each argument Pick receives, in arrival order; the tests count these to check how often
		/// a click arrived.
		/// </summary>
		public List<int> Picked = new List<int>();

		/// <summary>
		/// Private and never called directly: it is reached only by name, because the button's
		/// SendMessageOnClick is given "Pick" as its MethodName.
		/// </summary>
		void Pick(int n)
		{
			Picked.Add(n);
		}
	}

	/// <summary>
	/// All engine tests share this xUnit collection, so they run one at a time over the single
	/// static Host.
	/// </summary>
	[Collection("Engine")]
	public class UiEngineTests
	{
		/// <summary>
		/// One frame at 30 frames a second; each queued touch is held for exactly one such step.
		/// </summary>
		const float Frame = 1f / 30f;

		static void ResetEngine()
		{
			// The data folder is keyed by process id, so every test in one run reuses it while
			// separate runs stay apart.
			Host.Reset(Path.Combine(Path.GetTempPath(), "cribbage-ui-tests-" + System.Environment.ProcessId));
		}

		// The camera (orthographic size 6.4 on the 720x1280 screen: 100 pixels a unit) with its touch
		// dispatcher and a full-screen root; built inactive so the serialized fields are set before Awake.
		static GameObject MakeScreen(out GameObject root)
		{
			root = new GameObject("Root");
			root.SetActive(false);
			SizeBehavior rootSize = root.AddComponent<SizeBehavior>();
			// 7.2 by 12.8 units is the 720x1280 screen at 100 pixels a unit, so the root covers
			// the whole view.
			rootSize.LayoutSize = new Vector2(7.2f, 12.8f);
			rootSize.Anchor = new Vector2(0.5f, 0.5f);
			GameObject camera = new GameObject("Camera");
			camera.SetActive(false);
			camera.tag = "MainCamera";
			// Half of the root's 12.8-unit height, which makes one world unit 100 screen pixels.
			camera.AddComponent<Camera>().orthographicSize = 6.4f;
			TouchDispatcher dispatcher = camera.AddComponent<TouchDispatcher>();
			dispatcher.rootObject = root;
			// The dispatcher's private layer list is set by reflection; "Default" is the sorting
			// layer every new SpriteRenderer starts on.
			typeof(TouchDispatcher).GetField("sortingLayerNames", BindingFlags.NonPublic | BindingFlags.Instance)
				.SetValue(dispatcher, new[] { "Default" });
			return camera;
		}

		/// <summary>
		/// The control is centred on its local position and spans half its size each way, so (1, 2)
		/// with size (2, 1) covers x 0 to 2 and y 1.5 to 2.5.
		/// </summary>
		static GameObject MakeControlObject(string name, Transform parent, Vector3 position, Vector2 size)
		{
			GameObject go = new GameObject(name);
			go.transform.parent = parent;
			go.transform.localPosition = position;
			SizeBehavior sizeBehavior = go.AddComponent<SizeBehavior>();
			sizeBehavior.LayoutSize = size;
			sizeBehavior.Anchor = new Vector2(0.5f, 0.5f);
			go.AddComponent<SpriteRenderer>();
			return go;
		}

		// One finger at a world point (camera at the origin), for one frame.
		static void Touch(TouchPhase phase, float x, float y)
		{
			// The screen centre (360, 640) is the world origin at 100 pixels a unit, so the point
			// (1.5, 2.2) becomes pixel (510, 860).
			Host.QueueTouch(new UnityEngine.Touch { fingerId = 0, phase = phase, position = new Vector2(x * 100 + 360, y * 100 + 640), tapCount = 1 });
			Host.Step(Frame);
		}

		[Fact]
		public void ActionRunnerRunsStepsInOrderOverFramesAndATapSkipsToTheBreakPoint()
		{
			ResetEngine();
			GameObject go = new GameObject("Runner");
			List<string> log = new List<string>();
			// Step a runs only once its 0.1 s has passed, and b follows at once: nothing is logged
			// at 0.05 s, and both are logged by 0.15 s.
			go.AddAction(new RunnableAction(() => log.Add("a"), 0.1f).ThenRun(() => log.Add("b")));
			go.AddWait(1f);
			go.AddAction(() => log.Add("c"));
			go.AddBreakPoint();
			go.AddAction(new MoveAction(go.transform, 1f, new Vector3(3, 0, 0)));
			go.AddAction(() => log.Add("d"));

			Host.Step(0.05f);
			Assert.Empty(log);
			Host.Step(0.1f);
			Assert.Equal(new[] { "a", "b" }, log);
			// By 0.25 s the one-second wait still holds c back.
			Host.Step(0.1f);
			Assert.Equal(2, log.Count);

			// Skipping ends the wait and runs c at once, then halts at the break point, so the
			// move has not yet started.
			go.GetActionRunner().FinishToNextBreakPoint();
			Assert.Equal(new[] { "a", "b", "c" }, log);
			// Half of the move's one second has gone by, so x sits at 1.5 of its 3.
			Host.Step(0.5f);
			Assert.Equal(1.5f, go.transform.position.x, 3);
			Assert.Equal(3, log.Count);
			Host.Run(1f);
			Assert.Equal(new[] { "a", "b", "c", "d" }, log);
			Assert.Equal(3f, go.transform.position.x, 3);
			// Once its queue is empty the runner removes itself; Unity's == null also catches a
			// destroyed component.
			Assert.True(go.GetComponent<ActionRunner>() == null);
		}

		[Fact]
		public void BreakPointsAddedTwiceInARowStopATapOnlyOnce()
		{
			ResetEngine();
			ActionRunner runner = new GameObject("Runner").AddComponent<ActionRunner>();
			List<string> log = new List<string>();
			runner.AddAction(new RunnableAction(() => log.Add("a"), 1f));
			runner.AddBreakPoint();
			// Two break points in a row act as one, so the first skip stops after a and the second
			// still reaches b.
			runner.AddBreakPoint();
			runner.AddAction(new RunnableAction(() => log.Add("b"), 1f));

			// Skipping also cuts short a's one-second delay, so a runs without any frame being
			// stepped.
			runner.FinishToNextBreakPoint();
			Assert.Equal(new[] { "a" }, log);
			runner.FinishToNextBreakPoint();
			Assert.Equal(new[] { "a", "b" }, log);
		}

		[Fact]
		public void SkippingASequenceRunsOnlyTheStepsNotYetRun()
		{
			ResetEngine();
			ActionRunner runner = new GameObject("Runner").AddComponent<ActionRunner>();
			List<string> log = new List<string>();
			GameObject dialog = new GameObject("Dialog");
			dialog.transform.localScale = Vector3.one * 0.25f;
			runner.AddAction(new RunnableAction(() => log.Add("deal"))
				.Then(new ScaleAction(dialog.transform, 1f, Vector3.one).EaseIn())
				.ThenWait(1f)
				.ThenRun(() => log.Add("count")));
			runner.AddBreakPoint();

			// After one frame, deal has run and the scale from 0.25 is only just under way.
			Host.Step(Frame);
			Assert.Equal(new[] { "deal" }, log);
			// The skip completes the scale and the wait and runs count without running deal a
			// second time.
			runner.FinishToNextBreakPoint();
			Assert.Equal(new[] { "deal", "count" }, log);
			Assert.Equal(Vector3.one, dialog.transform.localScale);
		}

		[Fact]
		public void ATapReachesTheButtonUnderItAndItsSendMessageOnClickTarget()
		{
			ResetEngine();
			GameObject root;
			GameObject camera = MakeScreen(out root);
			ClickReceiver receiver = new GameObject("Receiver").AddComponent<ClickReceiver>();
			// The second button, at x -3 to -1 and y -3.5 to -2.5, is far from both touch points
			// and must never catch them.
			GameObject other = MakeControlObject("Other", root.transform, new Vector3(-2, -3, 0), new Vector2(2, 1));
			other.AddComponent<Renratix.Ui.Button>();
			GameObject button = MakeControlObject("Button", root.transform, new Vector3(1, 2, 0), new Vector2(2, 1));
			button.AddComponent<Renratix.Ui.Button>();
			SendMessageOnClick onClick = button.AddComponent<SendMessageOnClick>();
			onClick.Target = receiver;
			onClick.MethodName = "Pick";
			onClick.IntArgument = 3;
			// Root first, then the camera, so the dispatcher's Awake sees an active root; the step
			// lets Awake and Start run before any touch.
			root.SetActive(true);
			camera.SetActive(true);
			Host.Step(Frame);

			// The point (1.5, 2.2) lies inside the button's area of x 0 to 2 and y 1.5 to 2.5.
			Touch(TouchPhase.Began, 1.5f, 2.2f);
			Assert.True(button.GetComponent<Renratix.Ui.Button>().Down);
			Touch(TouchPhase.Ended, 1.5f, 2.2f);
			// Releasing over the button sends IntArgument 3 to Pick, once.
			Assert.Equal(new[] { 3 }, receiver.Picked);

			// A tap beside every control reaches nothing.
			Touch(TouchPhase.Began, 2.5f, 2.2f);
			Touch(TouchPhase.Ended, 2.5f, 2.2f);
			// x 2.5 lies just past the button's right edge at 2, so the count stays at one.
			Assert.Single(receiver.Picked);
		}

		[Fact]
		public void DraggingTheSliderHandleSnapsItToTheNearestNotch()
		{
			ResetEngine();
			GameObject root;
			GameObject camera = MakeScreen(out root);
			GameObject slider = new GameObject("Slider");
			slider.transform.parent = root.transform;
			SizeBehavior sliderSize = slider.AddComponent<SizeBehavior>();
			sliderSize.LayoutSize = new Vector2(6, 1);
			sliderSize.Anchor = new Vector2(0.5f, 0.5f);
			// The handle starts at the left end, -2, so the first touch lands on it.
			GameObject handle = MakeControlObject("Handle", slider.transform, new Vector3(-2, 0, 0), new Vector2(0.5f, 0.5f));
			ValueSlider valueSlider = slider.AddComponent<ValueSlider>();
			valueSlider.SliderHandle = handle;
			valueSlider.HandleLeftX = -2;
			valueSlider.HandleRightX = 2;
			// Five positions spread evenly from -2 to 2 put notches at -2, -1, 0, 1 and 2, for
			// indices 0 to 4.
			valueSlider.SliderPositions = 5;
			List<int> values = new List<int>();
			valueSlider.ValueChange += (sender, e) => values.Add(e.Value);
			root.SetActive(true);
			camera.SetActive(true);
			Host.Step(Frame);

			Touch(TouchPhase.Began, -2f, 0f);
			// While dragged, the handle follows the finger's x freely between notches.
			Touch(TouchPhase.Moved, -0.4f, 0.1f);
			Assert.Equal(-0.4f, handle.transform.localPosition.x, 3);
			Touch(TouchPhase.Moved, 0.55f, 0.1f);
			Assert.Equal(0.55f, handle.transform.localPosition.x, 3);
			Touch(TouchPhase.Ended, 0.55f, 0.1f);

			// On release, 0.55 is nearest the notch at 1, which is index 3, and the handle snaps
			// back onto the slider's line at y 0.
			Assert.Equal(3, valueSlider.SelectedItemIndex);
			Assert.Equal(1f, handle.transform.localPosition.x, 3);
			Assert.Equal(0f, handle.transform.localPosition.y, 3);
			// ValueChange fired only once, on release, and not during the drag.
			Assert.Equal(new[] { 3 }, values);
		}

		[Fact]
		public void SwipingAPagedScrollViewMovesItsContentOnePage()
		{
			ResetEngine();
			GameObject root;
			GameObject camera = MakeScreen(out root);
			GameObject view = MakeControlObject("View", root.transform, Vector3.zero, new Vector2(7.2f, 12.8f));
			GameObject content = new GameObject("Content");
			content.transform.parent = view.transform;
			ScrollController scroller = view.AddComponent<ScrollController>();
			scroller.PagingEnabled = true;
			// Each page is one screen wide, so the three pages span 21.6 units.
			scroller.PageWidth = 7.2f;
			scroller.PageCountX = 3;
			scroller.AllowsHorizontalScrolling = true;
			// The content object is what the scroller moves, given here in place of the serialized
			// list.
			scroller.editorScrollables = new[] { content.AddComponent<ScrollableGameObject>() };
			List<int> pages = new List<int>();
			scroller.CurrentPageChange += (sender, e) => pages.Add(e.NewPageX);
			root.SetActive(true);
			camera.SetActive(true);
			Host.Step(Frame);

			// The swipe covers only 3 units to the left, less than half a page, yet it still turns
			// one page.
			Touch(TouchPhase.Began, 2f, 0f);
			Touch(TouchPhase.Moved, 1f, 0f);
			Touch(TouchPhase.Moved, 0f, 0f);
			Touch(TouchPhase.Moved, -1f, 0f);
			Touch(TouchPhase.Ended, -1f, 0f);
			// Two seconds lets the snap to the page settle.
			Host.Run(2f);

			Assert.Equal(1, scroller.CurrentPageIndexX);
			// Page 1 starts one page width to the right, so the content sits at -7.2.
			Assert.Equal(-7.2f, content.transform.localPosition.x, 2);
			Assert.Equal(new[] { 1 }, pages);
		}

		static TextBox MakeTextBox(string text, bool wrap)
		{
			TextBox box = new GameObject("Text").AddComponent<TextBox>();
			box.Size = new Vector2(4, 3);
			box.Wrap = wrap;
			box.Text = text;
			// One frame lets the box lay out its text before the caller reads it.
			Host.Step(Frame);
			return box;
		}

		// The stand-in's text measure: a character of the default box font (24) is 0.48 units wide.
		[Theory]
		[InlineData("a well-known game", "a well-\nknown\ngame")]
		[InlineData("deal the cards now", "deal the\ncards\nnow")]
		public void TextBoxWrapsWordsToItsWidth(string text, string expected)
		{
			ResetEngine();
			TextBox box = MakeTextBox(text, true);
			// Using 0.48 units a character, the 4-unit box fits at most 8 characters a line: "deal
			// the" is 3.84 units, while "cards now" is 4.32, so "now" wraps; "a well-known" breaks
			// after its hyphen.
			Assert.Equal(expected, box.GetComponentInChildren<TextMesh>().text);
		}

		[Fact]
		public void TextBoxSqueezesALineAndCutsItWithAnEllipsisPastTheLeastSqueeze()
		{
			ResetEngine();
			TextBox box = MakeTextBox("Your turn", false);
			TextMesh mesh = box.GetComponentInChildren<TextMesh>();
			Assert.Equal("Your turn", mesh.text);
			// The 9 characters measure 4.32 units, so the line is squeezed by 4 / 4.32, about
			// 0.926, to fit the box.
			Assert.Equal(4f / (9 * 0.48f), mesh.transform.localScale.x, 3);

			// At 26 characters this text measures 12.48 units, and even the least squeeze allowed
			// cannot bring that down to 4.
			box.Text = "The computer wins the game";
			Host.Step(Frame);
			Assert.EndsWith("...", mesh.text);
			Assert.StartsWith("The co", mesh.text);
			Assert.True(box.TextWidth <= 4.001f);
			// The cut text fits the width while its squeeze stays at 0.8 or above.
			Assert.True(mesh.transform.localScale.x >= 0.8f);
		}

		// Runs the body with only the test's own listeners on IAP's events (the game's InAppPurchases, once
		// made, listens too and would turn ads off on any success).
		static void WithOwnIapListeners(System.Action body)
		{
			// A field-like event keeps its delegates in a private static field of the same name,
			// which is read and written here.
			FieldInfo completed = typeof(IAP).GetField("PurchaseCompleted", BindingFlags.NonPublic | BindingFlags.Static);
			FieldInfo listed = typeof(IAP).GetField("ProductListReceived", BindingFlags.NonPublic | BindingFlags.Static);
			object others = completed.GetValue(null), otherLists = listed.GetValue(null);
			// Nulling both fields leaves only the listeners the body adds.
			completed.SetValue(null, null);
			listed.SetValue(null, null);
			try
			{
				body();
			}
			finally
			{
				// Put back even when the body throws, so later tests see the game's listeners
				// again.
				completed.SetValue(null, others);
				listed.SetValue(null, otherLists);
			}
		}

		[Fact]
		public void RemoveAdsPurchaseThroughIapEndsUnpaidAndTheProductListArrives()
		{
			ResetEngine();
			WithOwnIapListeners(() =>
			{
				List<IAPCompletionEventArgs> results = new List<IAPCompletionEventArgs>();
				List<IAPProductListReceivedEventArgs> lists = new List<IAPProductListReceivedEventArgs>();
				IAP.PurchaseCompleted += (sender, e) => results.Add(e);
				IAP.ProductListReceived += (sender, e) => lists.Add(e);
				IAP.init("key");
				IAP.requestProductData(new List<ProductDefinition> { new ProductDefinition("aces_cribbage_remove_ads", ProductType.NonConsumable) });
				// The product list event has fired by the time requestProductData returns, so
				// lists[0] can be read at once.
				Assert.True(lists[0].Success);
				Assert.Equal("aces_cribbage_remove_ads", lists[0].Products[0].ProductId);

				// This product was never marked bought on the Host, so the purchase fails with the
				// decline message rather than being canceled.
				IAP.purchaseNonconsumableProduct("aces_cribbage_remove_ads");
				Assert.False(results[0].Success);
				Assert.False(results[0].Canceled);
				Assert.Equal("payment was declined", results[0].Error);
			});
		}

		[Fact]
		public void RestoreReportsWhatTheStoreHoldsAReceiptForUntilItIsConsumed()
		{
			ResetEngine();
			WithOwnIapListeners(() =>
			{
				List<IAPCompletionEventArgs> results = new List<IAPCompletionEventArgs>();
				IAP.PurchaseCompleted += (sender, e) => results.Add(e);
				IAP.init("key");
				IAP.requestProductData(new List<ProductDefinition> { new ProductDefinition("aces_cribbage_coins", ProductType.Consumable) });
				// With nothing bought, restoring reports no purchase, yet it still marks the
				// unconsumed purchases as initialized.
				IAP.restoreCompletedTransactions();
				Assert.Empty(results);
				Assert.True(IAP.IsUnconsumedPurchasesInitialized);

				// Marking the product bought lets the following purchase succeed.
				Host.MarkProductBought("aces_cribbage_coins");
				IAP.purchaseConsumableProduct("aces_cribbage_coins");
				IAP.restoreCompletedTransactions();
				Assert.Equal(2, results.Count);
				Assert.True(results[1].Success);
				// results[0] is the purchase and results[1] is its restore, which both carry the
				// same purchase id.
				Assert.Equal(results[0].Purchase.PurchaseID, results[1].Purchase.PurchaseID);
				IAPPurchase unconsumed = IAP.UnconsumedPurchases["aces_cribbage_coins"];

				// After consuming, the store holds no receipt, so the next restore adds nothing
				// and the count stays 2.
				IAP.consumePurchase(unconsumed);
				Assert.False(IAP.UnconsumedPurchases.ContainsKey("aces_cribbage_coins"));
				IAP.restoreCompletedTransactions();
				Assert.Equal(2, results.Count);
			});
		}

		[Fact]
		public void ProductPriceReadsTheSameOnACommaLocale()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			try
			{
				// German formatting uses a decimal comma, which the parsed price must not depend
				// on.
				CultureInfo.CurrentCulture = new CultureInfo("de-DE");
				IStoreController controller = null;
				IAPStoreListener listener = new IAPStoreListener();
				listener.InitializedCallback = (c, e) => controller = c;
				ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
				builder.AddProducts(new List<ProductDefinition> { new ProductDefinition("aces_cribbage_remove_ads", ProductType.NonConsumable) });
				// The controller is read straight after this call, relying on the initialized
				// callback having already fired.
				UnityPurchasing.Initialize(listener, builder);

				IAPProduct product = new IAPProduct(controller.products.all[0]);
				// The price reads as 0.99 and not 99 under the comma locale.
				Assert.Equal(0.99m, product.ParsedPrice);
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}
	}

	public class UiTests
	{
		[Fact]
		public void JsonRoundTripKeepsValuesAndNumberKinds()
		{
			// The text mixes escaped quotes and a newline, an integer, a number above long's
			// range, a fraction, a boolean, null, and nested arrays and objects.
			string text = "{\"name\":\"Ace \\\"high\\\"\\n\",\"score\":121,\"big\":18446744073709551615,\"rate\":0.5,"
				+ "\"won\":true,\"none\":null,\"hands\":[1,{\"crib\":[]}]}";
			JSONObject parsed = JSONObject.Parse(text);
			// Compact printing gives back the exact input, escapes and key order included.
			Assert.Equal(text, parsed.ToString());
			// Pretty printing parses back to the same compact text.
			Assert.Equal(text, JSONObject.Parse(parsed.ToString(true, 0)).ToString());

			Dictionary<string, object> dictionary = parsed.ToDictionary();
			Assert.Equal("Ace \"high\"\n", dictionary["name"]);
			// Whole numbers come back as long, a number past long's range as ulong, and a fraction
			// as double.
			Assert.Equal(121L, dictionary["score"]);
			Assert.Equal(ulong.MaxValue, dictionary["big"]);
			Assert.Equal(0.5, dictionary["rate"]);
			Assert.Equal(true, dictionary["won"]);
			Assert.Null(dictionary["none"]);
			Assert.Equal(2, parsed.GetArray("hands").Length);
		}

		[Theory]
		[InlineData("")]
		[InlineData("[1,2]")]
		[InlineData("{\"a\":1")]
		[InlineData("{\"a\" 1}")]
		[InlineData("{\"a\":tru}")]
		[InlineData("{\"a\":\"open}")]
		public void BadJsonParsesToNull(string text)
		{
			// Each case fails in its own way (no text, a top-level array, an unclosed object, a
			// missing colon, a bad literal, an unterminated string) and each one yields null
			// rather than an exception.
			Assert.Null(JSONObject.Parse(text));
		}

		[Fact]
		public void JsonParseIgnoresTheSignatureAfterTheObject()
		{
			// Parsing stops at the brace that closes the first object, so the trailing bytes are
			// never read.
			JSONObject parsed = JSONObject.Parse("{\"PublicKey\":\"abc\"}\u0001\u00ff{garbage");
			Assert.Equal("abc", parsed.GetString("PublicKey"));
		}

		[Fact]
		public void MergedJsonTakesTheKeysOfTheObjectPutOverIt()
		{
			JSONObject tournament = JSONObject.Parse("{\"name\":\"Weekly\",\"prize\":{\"coins\":10,\"badge\":\"gold\"}}");
			JSONObject player = JSONObject.Parse("{\"prize\":{\"coins\":25},\"rank\":3}");
			// Nested objects merge key by key, with the player's coins winning and the badge kept;
			// keys the base lacks, such as rank, are appended after its own.
			Assert.Equal("{\"name\":\"Weekly\",\"prize\":{\"coins\":25,\"badge\":\"gold\"},\"rank\":3}", tournament.MergedObject(player).ToString());
			// The merge builds a new object and leaves the base unchanged.
			Assert.Equal("{\"name\":\"Weekly\",\"prize\":{\"coins\":10,\"badge\":\"gold\"}}", tournament.ToString());
		}
	}
}
