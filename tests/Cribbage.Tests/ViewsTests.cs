/*
 * Builds the game scene's components in code and drives them through a simulated engine host, so
 * xunit tests can check discarding, counting, playing, saving and the menus end to end. GameScene
 * wires each controller to the shared GameController and CardController, registers the theme
 * resource and the scene loaders, and activates the controller object only after every reference
 * is set. Each test starts from NewScene or NewMenu, which reset the host first, then advances
 * time with Host.Run, Host.Step or RunUntil, which cuts, discards and plays for the human between
 * steps. Observers added through Observe sit in a static list so Reset can remove them, and
 * Dispose runs Reset after every test.
 */
using System.Collections.Generic;
using System.IO;
using Renratix.Ui;
using Renratix.Util;
using UnityEngine;
using Xunit;

namespace Cribbage.Tests
{
	// The game scene's objects that the jobs below need, built in code as a scene would hold them.
	sealed class GameScene
	{
		/// <summary>
		/// Handles the tests reach into; Game.Game stays null until a game has started, which
		/// RunUntil treats as not yet ready.
		/// </summary>
		public GameController Game;
		public CardController Cards;
		public HumanPlayerHandLocation HumanHand;
		/// <summary>
		/// Both discard trays; RunUntil checks whether Trays[0] still holds a card so it does not
		/// tap the hand again while the first pick is in flight.
		/// </summary>
		public DiscardController[] Trays;
		public CardLocation HumanCrib, ComputerCrib, HumanCountHand;
		/// <summary>
		/// DiscardButton is active only while two cards are held in the trays; RunUntil clicks it
		/// then.
		/// </summary>
		public GameObject DiscardButton, Ticker;
		/// <summary>
		/// The ticker's text, read by the auto count test each time an auto count animation
		/// finishes.
		/// </summary>
		public TextBox TickerText;
		public CountPhaseController Count;
		public CardLocation InPlay;
		public GrabberController Grabber;
		/// <summary>
		/// The fan the cut is taken from; PlayForHuman taps its middle card while it still holds
		/// cards.
		/// </summary>
		public DeckFanLocation Fan;

		/// <summary>
		/// A null parent leaves the object at the root of the scene.
		/// </summary>
		static GameObject Make(string name, Transform parent = null)
		{
			GameObject go = new GameObject(name);
			go.transform.parent = parent;
			return go;
		}

		/// <summary>
		/// Every location needs the shared GameController and CardController, so this must run
		/// after Game and Cards are set; the constructor sets both before its first call.
		/// </summary>
		T Location<T>(string name) where T : CardLocation
		{
			T location = Make(name).AddComponent<T>();
			location.GameController = Game;
			location.CardController = Cards;
			return location;
		}

		/// <summary>
		/// Hands also get a 12 by 3 layout size, which the cards are laid out in.
		/// </summary>
		T Hand<T>(string name) where T : PlayerHandLocation
		{
			T hand = Location<T>(name);
			hand.gameObject.AddComponent<SizeBehavior>().LayoutSize = new Vector2(12f, 3f);
			return hand;
		}

		static TextBox Text(string name, Transform parent) { return Make(name, parent).AddComponent<TextBox>(); }

		// A controller with a clip a state (named as the state) that sends its events ('+' between) 0.2 s in.
		static RuntimeAnimatorController Clips(params string[] stateAndEvent)
		{
			// Arguments come in pairs of state name and event list, so an odd count would index
			// past the end at i + 1.
			List<AnimationClip> clips = new List<AnimationClip>();
			for (int i = 0; i < stateAndEvent.Length; i += 2)
			{
				AnimationClip clip = new AnimationClip();
				clip.name = stateAndEvent[i];
				// "ScoreAnimatedToScoreBox+AnimationFinished" splits into two events, both fired
				// 0.2 s into the clip.
				clip.events = System.Array.ConvertAll(stateAndEvent[i + 1].Split('+'), e => new AnimationEvent { time = 0.2f, functionName = e });
				clips.Add(clip);
			}
			RuntimeAnimatorController controller = new RuntimeAnimatorController();
			controller.animationClips = clips.ToArray();
			return controller;
		}

		static GameObject ScorePrefab(string name)
		{
			// The score asset holds a PlayScoreAnimation with a particles child and an animator
			// whose "score" clip sends both events that end the animation.
			return Host.MakeAsset(() => {
				GameObject go = Make(name);
				PlayScoreAnimation score = go.AddComponent<PlayScoreAnimation>();
				score.ParticleEffect = Make("particles", go.transform).transform;
				go.AddComponent<Animator>().runtimeAnimatorController = Clips("score", "ScoreAnimatedToScoreBox+AnimationFinished");
				return go;
			});
		}

		static void CountFace(CountDialog dialog)
		{
			// The count dialogs need a text and a submit button; the counting test reads countText
			// to check the keyed claim.
			dialog.countText = Text("count", dialog.transform);
			dialog.submitButton = Make("submit", dialog.transform);
		}

		public GameScene()
		{
			// The theme named in ThemeResourceNames: all 52 card prefabs share one face object,
			// the back is separate, and there are two peg sprites.
			Host.RegisterResource("classic_theme", () => Host.MakeAsset(() => {
				GameObject face = Make("face");
				Make("art", face.transform).AddComponent<SpriteRenderer>();
				GameObject back = Make("back");
				Make("art", back.transform).AddComponent<SpriteRenderer>();
				Theme theme = Make("classic_theme").AddComponent<Theme>();
				theme.CardPrefabs = new Object[52];
				for (int i = 0; i < 52; i++)
					theme.CardPrefabs[i] = face;
				theme.CardBack = back;
				theme.Pegs = new Sprite[] { new Sprite(), new Sprite() };
				return theme.gameObject;
			}));

			GameObject controllerObject = Make("GameController");
			// Kept inactive so the components added below are fully wired before their Awake and
			// OnEnable run; it is activated as the constructor's last step.
			controllerObject.SetActive(false);
			Game = controllerObject.AddComponent<GameController>();
			Game.ThemeResourceNames = new[] { "classic_theme" };
			Game.DialogParent = Make("Dialogs");
			Game.PhaseIndicator = Make("PhaseIndicator").AddComponent<Animator>();
			// The action runner gets an animation skipper tied to the same GameController; the
			// intro lasts 0.5 s.
			GameActionRunner runner = controllerObject.AddComponent<GameActionRunner>();
			runner.AnimationSkipper = controllerObject.AddComponent<AnimationSkipper>();
			runner.AnimationSkipper.GameController = Game;
			controllerObject.AddComponent<GameSceneController>().IntroTime = 0.5f;

			Cards = Make("Cards").AddComponent<CardController>();
			Cards.GameController = Game;

			// The human hand sorts its cards and takes drags; dragged cards float in their own
			// layer until dropped.
			HumanHand = Hand<HumanPlayerHandLocation>("HumanHand");
			DragCardInputHandler humanInput = HumanHand.gameObject.AddComponent<DragCardInputHandler>();
			HumanHand.FloatingLayer = Location<CardLocation>("Floating");
			HumanHand.SortCards = true;
			// The computer's hand shows card backs.
			PlayerHandLocation ComputerHand = Hand<PlayerHandLocation>("ComputerHand");
			ComputerHand.FaceDown = true;

			CutController cut = Make("Cut").AddComponent<CutController>();
			cut.GameController = Game;
			cut.CardController = Cards;
			DeckFanLocation fan = Hand<DeckFanLocation>("DeckFan");
			fan.gameObject.AddComponent<SelectCardInputHandler>();
			// The fan is both handed to the cut and kept in Fan, so PlayForHuman can tap it.
			cut.DeckFanLocation = Fan = fan;
			cut.FanOutOffScreen = Location<SingleCardLocation>("OffScreen");
			cut.CardChosenHumanPosition = Location<SingleCardLocation>("ChosenHuman");
			cut.CardChosenComputerPosition = Location<SingleCardLocation>("ChosenComputer");
			cut.DealerDeckHuman = Location<DealFromLocation>("DealFromHuman");
			cut.DealerDeckComputer = Location<DealFromLocation>("DealFromComputer");
			cut.CutCardPosition = Location<SingleCardLocation>("CutCard");
			cut.CutMoveToPosition = Location<SingleCardLocation>("Starter");
			cut.CutCardMovingLocation = Location<SingleCardLocation>("CutMoving");
			cut.CutTutorial = Text("CutTutorial", Make("CutTutorialPanel").transform);

			Grabber = Make("Grabber").AddComponent<GrabberController>();
			// Two score texts; the auto count test indexes them by each player's PegType.
			Grabber.playerScores = new[] { Text("ScoreA", Grabber.transform), Text("ScoreB", Grabber.transform) };
			Grabber.CutCardHolder = Make("StarterHolder", Grabber.transform).transform;

			Trays = new DiscardController[2];
			// Each tray starts inactive; its "Open:true" clip fires CardReleaseFinished and
			// "Open:false" fires CardCaptureFinished, which end the tray's open and close.
			for (int i = 0; i < 2; i++)
			{
				GameObject trayObject = Make("Tray" + i);
				trayObject.SetActive(false);
				DiscardController tray = trayObject.AddComponent<DiscardController>();
				trayObject.AddComponent<Animator>().runtimeAnimatorController = Clips("Open:true", "CardReleaseFinished", "Open:false", "CardCaptureFinished");
				tray.GameController = Game;
				// A card tapped again while held goes back to the human hand, as the first test
				// checks.
				tray.ReturnLocation = HumanHand;
				tray.HeldCardLocation = Location<SingleCardLocation>("Held" + i);
				// The held card's location sits under the tray and has its own input handler, so a
				// tap on a held card reaches the tray.
				tray.HeldCardLocation.transform.parent = trayObject.transform;
				tray.HeldCardLocation.gameObject.AddComponent<DiscardCardInputHandler>();
				Trays[i] = tray;
			}
			HumanCrib = Location<CribDiscardLocation>("HumanCrib");
			((CribDiscardLocation)HumanCrib).TransformParent = HumanCrib.transform;
			ComputerCrib = Location<CribDiscardLocation>("ComputerCrib");
			((CribDiscardLocation)ComputerCrib).TransformParent = ComputerCrib.transform;

			GameObject hint = Make("CribHint");
			// The crib hint is wired while inactive and turned on once its card, origin and
			// targets are set.
			hint.SetActive(false);
			AnimateToCribController toCrib = hint.AddComponent<AnimateToCribController>();
			hint.AddComponent<ActionRunner>();
			toCrib.CardToAnimate = Make("GhostCard", hint.transform);
			toCrib.PlayerCardOrigin = HumanHand.transform;
			toCrib.PlayerCribAnimationPoints = new[] { HumanCrib.transform };
			toCrib.ComputerCribAnimationPoints = new[] { ComputerCrib.transform };
			toCrib.RenderersToAnimateColor = new SpriteRenderer[0];
			toCrib.AnimationTime = 0.5f;
			hint.SetActive(true);

			DiscardButton = Make("DiscardButton");
			DiscardButton.AddComponent<Button>();
			DiscardButton.AddComponent<DiscardToCrib>().GameController = Game;

			DiscardPhaseController discard = Make("Discard").AddComponent<DiscardPhaseController>();
			discard.GameController = Game;
			discard.CardController = Cards;
			discard.DiscardTrays = Trays;
			discard.HumanCribLocation = HumanCrib;
			discard.ComputerCribLocation = ComputerCrib;
			discard.AnimateToCrib = toCrib;
			discard.DiscardButton = DiscardButton;

			// One calculator asset holds both the Basic and the Expert dialog under
			// "calculatorAnimation".
			GameObject calculator = Host.MakeAsset(() => {
				GameObject root = Make("Calculator");
				GameObject animation = Make("calculatorAnimation", root.transform);
				CountFace(Make("Basic", animation.transform).AddComponent<BasicCountDialog>());
				CountFace(Make("Expert", animation.transform).AddComponent<ExpertCountDialog>());
				return root;
			});
			GameObject miscount = Host.MakeAsset(() => {
				// The miscount asset exposes the over and under markers and the points text the
				// overcount test reads.
				MiscountController m = Make("Miscount").AddComponent<MiscountController>();
				m.Overcount = Make("over", m.transform);
				m.Undercount = Make("under", m.transform);
				m.PointDisplay = Text("points", m.transform);
				return m.gameObject;
			});
			Count = Make("Count").AddComponent<CountPhaseController>();
			Count.gameController = Game;
			Count.CardController = Cards;
			Count.CalculatorPrefab = calculator;
			Count.miscountPrefab = miscount;
			Count.HumanCribTray = Tray(true);
			Count.ComputerCribTray = Tray(false);
			HumanCountHand = Count.HumanCountHand = Hand<PlayerHandLocation>("HumanCount");
			HumanCountHand.gameObject.AddComponent<SelectCardInputHandler>();
			Count.ComputerCountHand = Hand<PlayerHandLocation>("ComputerCount");
			Count.HumanAutoCountHand = Hand<PlayerHandLocation>("HumanAutoCount");
			Count.ComputerAutoCountHand = Hand<PlayerHandLocation>("ComputerAutoCount");
			Count.HumanTrash = Location<SingleCardLocation>("HumanTrash");
			Count.ComputerTrash = Location<SingleCardLocation>("ComputerTrash");
			// One transform serves both as the normal and the scaled down place the calculator
			// appears.
			Count.CalculatorCreationLocation = Count.CalculatorCreationLocationWhenScaledDown = Make("CalculatorAt").transform;
			Ticker = Make("Ticker");
			TickerText = Text("ticks", Ticker.transform);
			// The ticker starts hidden; it is text under an object passed to both the count
			// controller and the animations.
			Ticker.SetActive(false);
			Count.AutoCountTicker = Ticker;
			Count.SkipAutocountReminder = Make("SkipReminder");
			Text("reminder", Count.SkipAutocountReminder.transform);

			// Made after the count phase controller: both clear and deal on the same notification, in this order.
			DealingController dealing = Make("Dealing").AddComponent<DealingController>();
			dealing.GameController = Game;
			dealing.CardController = Cards;
			// Dealing starts from the same two decks the cut uses.
			dealing.DealFromHuman = cut.DealerDeckHuman;
			dealing.DealFromComputer = cut.DealerDeckComputer;
			dealing.HumanHand = HumanHand;
			dealing.ComputerHand = ComputerHand;

			PlayPhaseController play = Make("Play").AddComponent<PlayPhaseController>();
			play.GameController = Game;
			play.CardController = Cards;
			// The play area is 10 by 4 and gets its own glow object and GameController.
			InPlay = play.InPlay = Location<PlayLocation>("InPlay");
			InPlay.gameObject.AddComponent<SizeBehavior>().LayoutSize = new Vector2(10f, 4f);
			((PlayLocation)InPlay).cardGlow = Make("Glow");
			((PlayLocation)InPlay).Controller = Game;
			play.HumanCountHand = HumanCountHand;
			play.ComputerCountHand = Count.ComputerCountHand;
			play.PlayCountText = Text("PlayCount", null);
			play.PlayCountWidget = Make("PlayCountWidget").AddComponent<Animator>();
			play.PulsingPlayPrompt = Make("PlayPrompt");
			play.TapStyleReminder = Make("TapReminder");
			Text("reminder", play.TapStyleReminder.transform);
			GameObject toPlay = Make("PlayHint");
			// Same pattern as the crib hint: wired while inactive, then switched on.
			toPlay.SetActive(false);
			play.AnimateToPlay = toPlay.AddComponent<AnimateToPlayController>();
			toPlay.AddComponent<ActionRunner>();
			play.AnimateToPlay.CardToAnimate = Make("GhostCard", toPlay.transform);
			play.AnimateToPlay.PlayerCardOrigin = HumanHand.transform;
			play.AnimateToPlay.PlayAnimationPoint = InPlay.transform;
			play.AnimateToPlay.RenderersToAnimateColor = new SpriteRenderer[0];
			toPlay.SetActive(true);

			GameAnimations animations = Make("Animations").AddComponent<GameAnimations>();
			animations.GameController = Game;
			animations.CardController = Cards;
			animations.CountController = Count;
			// One score asset serves as points, particles and during-score animation.
			animations.PointsPrefab = animations.ParticlesPrefab = animations.DuringScore = ScorePrefab("Points");
			animations.CountPosition = Make("CountPosition").transform;
			animations.AutoCountTicker = Ticker.transform;
			animations.HumanScore = Text("HumanScore", null);
			animations.ComputerScore = Text("ComputerScore", null);
			animations.HumanHandInput = humanInput;
			GameObject gameOver = Host.MakeAsset(() => {
				GameObject go = Make("GameOver");
				go.AddComponent<GameOverAnimation>();
				go.AddComponent<Animator>().runtimeAnimatorController = Clips("gameover", "AnimationFinished");
				return go;
			});
			// One game over asset serves every win and every loss, each ending on
			// AnimationFinished.
			animations.WinBasic = animations.WinSkunk = animations.WinDoubleSkunk = gameOver;
			animations.LoseBasic = animations.LoseSkunk = animations.LoseDoubleSkunk = gameOver;

			// Resuming points at the same locations play uses, so a loaded save puts each card
			// back where the game held it, as the resume test checks.
			ResumeGameController resume = Make("Resume").AddComponent<ResumeGameController>();
			resume.GameController = Game;
			resume.CardController = Cards;
			resume.HumanCutLocation = cut.CardChosenHumanPosition;
			resume.ComputerCutLocation = cut.CardChosenComputerPosition;
			resume.HumanHandLocation = HumanHand;
			resume.ComputerHandLocation = ComputerHand;
			resume.HumanCountLocation = HumanCountHand;
			resume.ComputerCountLocation = Count.ComputerCountHand;
			resume.HumanCribLocation = HumanCrib;
			resume.ComputerCribLocation = ComputerCrib;
			resume.StarterCardLocation = cut.CutMoveToPosition;
			resume.InPlayLocation = InPlay;

			// Sets Asked whenever the human is asked to choose a card.
			NotificationCenter.DefaultCenter.AddObserver(HumanAsked, HumanPlayer.ChooseCardNotification);
			// Loading "MainScene" only makes an object named MainMenu, which the back key test
			// looks for; loading "GameScene" builds a fresh GameScene, as a rematch does.
			Host.RegisterScene("MainScene", delegate { Make("MainMenu"); });
			Host.RegisterScene("GameScene", delegate { new GameScene(); });
			// Now every reference is set, so the controller's components may wake up.
			controllerObject.SetActive(true);
		}

		// Ends the scene as a scene load does (OnDestroy on every object, so observers go), then resets
		// the engine.
		public static void Reset()
		{
			// Loading an empty scene destroys every scene object, and a 0.01 s step lets the load
			// take effect before observers and the host are cleared.
			Host.RegisterScene("Empty", delegate { });
			UnityEngine.SceneManagement.SceneManager.LoadScene("Empty");
			Host.Step(0.01f);
			// Observers added through Observe are removed by their target and forgotten.
			foreach (NotificationCenter.NotificationHandler handler in TestObservers)
				NotificationCenter.DefaultCenter.RemoveObserver(handler.Target);
			TestObservers.Clear();
			// The host is reset with a folder in the temp directory named by the process id, so
			// each test process has its own.
			Host.Reset(Path.Combine(Path.GetTempPath(), "cribbage-views-tests-" + System.Environment.ProcessId));
		}

		/// <summary>
		/// Every handler passed to Observe, kept so Reset can remove them all.
		/// </summary>
		static readonly List<NotificationCenter.NotificationHandler> TestObservers = new List<NotificationCenter.NotificationHandler>();

		public static void Observe(string name, NotificationCenter.NotificationHandler handler)
		{
			TestObservers.Add(handler);
			NotificationCenter.DefaultCenter.AddObserver(handler, name);
		}

		AvatarCribTray Tray(bool human)
		{
			// A crib tray whose "TrayIn" clip fires SlideInFinished and "TrayOut" fires
			// SlideOutFinished, with name text, avatar animator and peg renderer.
			AvatarCribTray tray = Make(human ? "HumanTray" : "ComputerTray").AddComponent<AvatarCribTray>();
			tray.GameController = Game;
			tray.IsHuman = human;
			tray.NameBox = Text("name", tray.transform);
			tray.Avatar = Make("avatar", tray.transform).AddComponent<Animator>();
			tray.TrayAnimator = tray.gameObject.AddComponent<Animator>();
			tray.TrayAnimator.runtimeAnimatorController = Clips("TrayIn", "SlideInFinished", "TrayOut", "SlideOutFinished");
			tray.PegRenderer = Make("peg", tray.transform).AddComponent<SpriteRenderer>();
			return tray;
		}

		public HumanPlayer Human { get { return Game.Human; } }

		// A tap on a card through the input handler of the location holding it, as CardController passes a
		// touch on.
		public void Tap(Card card)
		{
			CardView view = Cards.GetCardView(card);
			CardLocationInputHandler handler = view.Location.InputHandler;
			// The touch starts and stays at the card's own position, so begin and end with no move
			// in between reads as a tap.
			ConcreteTouch touch = new ConcreteTouch(TouchPhase.Began, view.transform.position, view.transform.position, view.transform.position, 1);
			handler.TouchBegan(Cards, touch, view);
			handler.TouchEnded(Cards, touch);
		}

		/// <summary>
		/// Set by the ChooseCardNotification observer, cleared by PlayForHuman once it has played.
		/// </summary>
		public bool Asked;

		void HumanAsked(Notification note) { Asked = true; }

		// Plays for the human: taps the middle card of the deck fan (to cut when asked), plays its first card
		// that fits when asked.
		public void PlayForHuman(bool play)
		{
			// Integer division picks the middle: with 5 cards it taps index 2.
			if (Fan.Cards.Count > 0)
				Tap(Fan.Cards[Fan.Cards.Count / 2].Card);
			if (Asked && play)
			{
				// Cleared first, so one request leads to at most one play.
				Asked = false;
				// A copy is walked because a played card leaves Human.Hand; the first card
				// UserTriesToPlayCard accepts ends the loop.
				foreach (Card card in new List<Card>(Human.Hand))
				{
					if (Human.UserTriesToPlayCard(card))
						break;
				}
			}
		}

		// Runs the game until done, cutting and playing for the human (and discarding its first two cards when
		// discard is set).
		public bool RunUntil(System.Func<bool> done, bool discard = false, bool play = true, float seconds = 120f)
		{
			// The lambda is checked between host steps until done holds or the time runs out; the
			// result says whether done was reached.
			return Host.RunUntil(() => {
				if (done())
					return true;
				// No game yet, as during the intro: wait.
				if (Game.Game == null)
					return false;
				// Outside discarding the human cuts or plays; play false leaves playing to the
				// test itself.
				if (!Game.Game.IsDiscarding())
					PlayForHuman(play);
				else if (discard && Human.Hand.Count == 6 && !DiscardButton.activeSelf && Trays[0].HeldCard == null)
				{
					Tap(Human.Hand[0]);
					Tap(Human.Hand[1]);
				}
				else if (discard && DiscardButton.activeSelf)
					DiscardButton.GetComponent<Button>().Click();
				return false;
			}, seconds, 0.1f);
		}

		public CardLocation LocationOf(Card card) { return Cards.GetCardView(card).Location; }
	}

	/// <summary>
	/// Tests in the "Engine" collection share the one static host, so xunit runs them one after
	/// another.
	/// </summary>
	[Collection("Engine")]
	public class ViewsTests : System.IDisposable
	{
		// The scene goes as a scene load ends it, so no listener of it stays behind for the next test.
		public void Dispose()
		{
			GameScene.Reset();
		}

		static GameScene NewScene(GameSpeed speed, CountDialog.CountingMode counting)
		{
			// Resets first, seeds Random with 3 so each run deals the same cards, removes any save
			// so no game resumes, and sets the speed, counting and tap settings.
			GameScene.Reset();
			UnityEngine.Random.InitState(3);
			PersistentData.DeleteSaveGame();
			Settings.GameSpeed = speed;
			Settings.Counting = counting;
			Settings.TapStyleIsDrag = false;
			// The tutorial is marked completed and the help dialog seen, so each scene starts from
			// the same state.
			Stats.Instance.SetHasCompletedTutorial(true);
			Stats.Instance.SeenHelpDialog(true);
			return new GameScene();
		}

		[Fact]
		public void PickedCardsGoIntoTheTraysAndTheDiscardButtonSendsThemToTheDealersCrib()
		{
			GameScene scene = NewScene(GameSpeed.Slow, CountDialog.CountingMode.Auto);
			// Dealt, and the computer has discarded.
			Assert.True(scene.RunUntil(() => scene.Game.Game != null && scene.Game.Game.IsDiscarding() && scene.Game.Computer.Hand.Count == 4));
			// A dealerIndex of 0 means the human deals, so the crib is the human's.
			CardLocation crib = scene.Game.Game.dealerIndex == 0 ? scene.HumanCrib : scene.ComputerCrib;
			// The computer's two discards are already in the crib.
			Assert.Equal(2, crib.Cards.Count);
			Card a = scene.Human.Hand[0], b = scene.Human.Hand[1], c = scene.Human.Hand[2];

			// The first tap fills tray 0 and the second tray 1; with both full the button shows.
			scene.Tap(a);
			scene.Tap(b);
			Host.Run(1f);
			Assert.Same(scene.Trays[0].HeldCardLocation, scene.LocationOf(a));
			Assert.Same(scene.Trays[1].HeldCardLocation, scene.LocationOf(b));
			Assert.True(scene.DiscardButton.activeSelf);

			// Tapping a held card sends it back to the hand and hides the button again.
			scene.Tap(a);
			Host.Run(1f);
			Assert.Same(scene.HumanHand, scene.LocationOf(a));
			Assert.False(scene.DiscardButton.activeSelf);

			// Discarded at once, while the tray still closes over the card.
			scene.Tap(c);
			scene.DiscardButton.GetComponent<Button>().Click();
			Host.Run(3f);
			// Four cards: the computer's two plus b and c.
			Assert.Equal(4, crib.Cards.Count);
			Assert.Same(crib, scene.LocationOf(b));
			Assert.Same(crib, scene.LocationOf(c));
			// Crib cards lie face down.
			Assert.False(scene.Cards.GetCardView(c).FaceActive);
			Assert.False(scene.Game.Game.IsDiscarding());
			Assert.False(scene.Trays[0].gameObject.activeSelf);
		}

		[Fact]
		public void AutoCountTicksEachHandsScoreSubmitsItAndTheRoundGoesOn()
		{
			GameScene scene = NewScene(GameSpeed.Medium, CountDialog.CountingMode.Auto);
			List<string> counts = new List<string>();
			// Each count is kept as scored over maximum, such as "8/8".
			GameScene.Observe("PlayerCountsNotification", delegate(Notification note) {
				counts.Add(note.UserInfo["PointsScored"] + "/" + note.UserInfo["MaximumPoints"]);
			});
			List<string> ticked = new List<string>();
			// Auto count scores only, each paired with the ticker's text when its animation lands.
			GameScene.Observe(GameAnimations.PlayerScoreAnimationCompleteNotification, delegate(Notification note) {
				if ((CribbageGame.ScoreType)note.UserInfo["type"] == CribbageGame.ScoreType.AutoCount)
					ticked.Add(note.UserInfo["PointsScored"] + "/" + scene.TickerText.Text);
			});
			// Through a round to the next deal.
			Assert.True(scene.RunUntil(() => counts.Count == 3 && scene.Game.Game.IsDiscarding(), true));
			// Each hand and the crib: the full score, shown on the ticker.
			foreach (string count in counts)
				Assert.Equal(count.Split('/')[1], count.Split('/')[0]);
			// One tick per count, each ending on the full score.
			Assert.Equal(3, ticked.Count);
			foreach (string tick in ticked)
				Assert.Equal(tick.Split('/')[1], tick.Split('/')[0]);
			// The HUD shows each score as its animation lands.
			Assert.Equal(scene.Game.Human.Score.ToString(), scene.Grabber.playerScores[scene.Game.Human.PegType].Text);
			Assert.Equal(scene.Game.Computer.Score.ToString(), scene.Grabber.playerScores[scene.Game.Computer.PegType].Text);
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void TheHumanPlaysACardByTapOrByDraggingItUp(bool drag)
		{
			GameScene scene = NewScene(GameSpeed.Medium, CountDialog.CountingMode.Auto);
			// Discards but leaves playing to the test; the condition waits until the human is
			// asked during the play.
			Assert.True(scene.RunUntil(() => scene.Asked && scene.Game.Game.IsPlaying(), true, false));
			Host.Run(2f);
			Settings.TapStyleIsDrag = drag;
			CribbageGame game = scene.Game.Game;
			// The HUD holds the starter card.
			Assert.Same(scene.Grabber.CutCardHolder, scene.Cards.GetCardView(game.starterCard).transform.parent);
			// The first card that keeps the play total at 31 or under; with this seed one exists.
			Card card = scene.Human.Hand.Find(c => c.Value + game.GetCurrentPlay().GetTotalValue() <= 31);
			CardView view = scene.Cards.GetCardView(card);
			Assert.Same(scene.HumanHand, view.Location);
			// Dimmed by two plays past 31 in a row, then lit again as a new play starts: it takes touches again.
			scene.Cards.DimCardView(view);
			scene.Cards.DimCardView(view);
			scene.Cards.UnDimCardView(view);
			Assert.True(view.GetComponent<Collider>().enabled);
			if (drag)
			{
				// A drag starts on the card and moves 2 units up; while held it sits in the
				// floating layer, and ending the touch there plays it.
				Vector2 at = view.transform.position;
				DragCardInputHandler handler = (DragCardInputHandler)view.Location.InputHandler;
				handler.TouchBegan(scene.Cards, new ConcreteTouch(TouchPhase.Began, at, at, at, 1), view);
				Vector2 up = at + new Vector2(0f, 2f);
				handler.TouchMoved(scene.Cards, new ConcreteTouch(TouchPhase.Moved, up, at, up, 1));
				Assert.Same(scene.HumanHand.FloatingLayer, view.Location);
				handler.TouchEnded(scene.Cards, new ConcreteTouch(TouchPhase.Ended, up, up, up, 1));
			}
			else
			{
				scene.Tap(card);
			}
			// The card counts as played as soon as the touch ends; the next second moves it into
			// the play area.
			Assert.Contains(card, game.GetAllPlayedCards());
			Host.Run(1f);
			Assert.Same(scene.InPlay, view.Location);
		}

		[Theory]
		[InlineData(CountDialog.CountingMode.Basic)]
		[InlineData(CountDialog.CountingMode.Expert)]
		public void AnOvercountKeyedIntoTheCalculatorShowsAMiscountAndCostsItsExcess(CountDialog.CountingMode mode)
		{
			GameScene scene = NewScene(GameSpeed.Medium, mode);
			bool humanCounts = false;
			GameScene.Observe("PlayerStartsCountingNotification", delegate(Notification note) {
				// Only the human's own hand, not the crib; the player is compared by reference.
				humanCounts |= note.UserInfo["player"] == (object)scene.Human && !(bool)note.UserInfo["IsCribKey"];
			});
			Assert.True(scene.RunUntil(() => humanCounts, true));
			Host.Run(2f);
			CribbageGame game = scene.Game.Game;
			// The best score of the hand with the starter; the claim overcounts it by 2, so with 8
			// the claim is 10.
			int best = new CribbageCounter(scene.Human.Hand, game.starterCard, false).GetTotalScore();
			int claim = best + 2, before = scene.Human.Score;
			CountDialog dialog = scene.Count.GetActiveCountDialog();
			if (mode == CountDialog.CountingMode.Basic)
			{
				// A part's cards are picked (they rise), then the part's button adds its points.
				CardView picked = scene.Cards.GetCardView(scene.Human.Hand[0]);
				Assert.Same(scene.HumanCountHand, picked.Location);
				float y = picked.transform.position.y;
				scene.Tap(picked.Card);
				Assert.True(picked.Selected);
				Assert.Equal(y + 1f, picked.transform.position.y, 3);
				// Points go in 2 at a time with the remainder last: a claim of 10 is 2,2,2,2,2 and
				// 7 is 2,2,2,1.
				for (int left = claim; left > 0; left -= 2)
					dialog.SendMessage("AddPoints", Mathf.Min(2, left));
				Assert.False(picked.Selected);
				Assert.Equal(y, picked.transform.position.y, 3);
			}
			else
			{
				// Digits are keyed tens first: 12 is 1 then 2, while 7 needs only the 7.
				if (claim >= 10)
					dialog.SendMessage("EnterDigit", claim / 10);
				dialog.SendMessage("EnterDigit", claim % 10);
			}
			Assert.Equal(claim.ToString(), dialog.countText.Text);
			dialog.SendMessage("SubmitCount", 0);
			MiscountController miscount = Object.FindObjectOfType<MiscountController>();
			Assert.Equal("By 2", miscount.PointDisplay.Text);
			Assert.True(miscount.Overcount.activeSelf);
			// The human gets the best score less the 2 overcounted: with best 8 and claim 10 the
			// score rises by 6.
			Assert.Equal(before + best - 2, scene.Human.Score);
		}

		[Fact]
		public void TheBackKeyLeavesToTheMenuAndTheSavedGameResumesWithItsCardsWhereTheyWere()
		{
			GameScene scene = NewScene(GameSpeed.Medium, CountDialog.CountingMode.Auto);
			Assert.True(scene.RunUntil(() => scene.Game.Game != null && scene.Game.Game.IsDiscarding() && scene.Game.Computer.Hand.Count == 4));
			List<Card> hand = new List<Card>(scene.Human.Hand);
			// The back key during discarding leaves for the menu scene, whose loader makes the
			// MainMenu object, and the game controller goes with the game scene.
			Host.PressKey(KeyCode.Escape);
			Host.Run(0.2f);
			Assert.NotNull(GameObject.Find("MainMenu"));
			Assert.Null(Object.FindObjectOfType<GameController>());

			// Resume: the game scene again.
			scene = new GameScene();
			Host.Run(1f);
			Assert.True(scene.Game.Game.IsDiscarding());
			// Six cards, as the human had not discarded yet.
			Assert.Equal(6, scene.HumanHand.Cards.Count);
			foreach (Card card in hand)
				Assert.Same(scene.HumanHand, scene.LocationOf(card));
		}

		[Fact]
		public void TheBootObjectLoadsTheMainScene()
		{
			// No scene is built; the MainScene loader here only records that it ran.
			GameScene.Reset();
			bool loaded = false;
			Host.RegisterScene("MainScene", delegate { loaded = true; });
			GameObject boot = new GameObject("Boot");
			boot.AddComponent<Renratix.LoadMainScreen>();
			// Both boot components together load the main scene within 0.1 s.
			boot.AddComponent<DetermineInitialScene>();
			Host.Run(0.1f);
			Assert.True(loaded);
		}

		[Fact]
		public void AWonGameShowsItsAnimationAndARematchStartsANewGameWithoutTheIntro()
		{
			GameScene scene = NewScene(GameSpeed.Medium, CountDialog.CountingMode.Auto);
			Assert.True(scene.RunUntil(() => scene.Game.Game != null && scene.Game.Game.IsDiscarding()));
			// One point short of the 121 that wins a game of cribbage.
			scene.Human.Score = 120;
			bool over = false;
			GameScene.Observe("CribbageGameOver", delegate(Notification note) { over = true; });
			Assert.True(scene.RunUntil(() => over, true));
			// The win prompt can take up to 10 s to show.
			Assert.True(Host.RunUntil(() => Host.GuiLabels.Contains("You won! Play another game?"), 10f));
			Host.PressGuiButton("YEAH!");
			Host.Run(0.5f);
			GameController next = Object.FindObjectOfType<GameController>();
			// "YEAH!" loads a new game scene with a new controller, the intro not skipped and the
			// score back at 0.
			Assert.NotSame(scene.Game, next);
			Assert.False(GameInstanceContainer.Instance.SkipIntro);
			Assert.Equal(0, next.Human.Score);
		}

		// The main menu with the buttons its code reaches, a save waiting when saved is set.
		static MainMenuController NewMenu(bool saved)
		{
			GameScene.Reset();
			// The menu sees the settings as set up, and a save is made or removed as asked.
			Settings.IsInitialized = true;
			if (saved)
				PersistentData.SaveGame(new CribbageGame(new GameObject("runner").GetActionRunner()));
			else
				PersistentData.DeleteSaveGame();
			GameObject camera = new GameObject("Camera");
			// The camera stays inactive until the dispatcher's private sortingLayerNames is set by
			// reflection to the one "Default" layer.
			camera.SetActive(false);
			camera.AddComponent<Camera>();
			typeof(TouchDispatcher).GetField("sortingLayerNames", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
				.SetValue(camera.AddComponent<TouchDispatcher>(), new[] { "Default" });
			camera.SetActive(true);
			GameObject music = new GameObject("Music");
			// The music player is wired while inactive, then switched on.
			music.SetActive(false);
			music.AddComponent<MusicPlayer>().MusicObject = music.AddComponent<AudioSource>();
			music.SetActive(true);
			// Help and settings share one asset, a menu placed at ScreenX 1.
			GameObject help = Host.MakeAsset(() => {
				GameObject go = new GameObject("Help");
				go.AddComponent<SizeBehavior>();
				go.AddComponent<MenuController>().ScreenX = 1;
				return go;
			});
			GameObject menuObject = new GameObject("MainMenu");
			// The menu is wired while inactive; the 0.1 s step after activation lets it settle
			// before the tests check it.
			menuObject.SetActive(false);
			menuObject.AddComponent<SizeBehavior>().LayoutSize = new Vector2(7.2f, 12.8f);
			MainMenuController menu = menuObject.AddComponent<MainMenuController>();
			menu.contentRoot = menuObject.transform;
			menu.SettingsScreen = menu.HelpScreen = help;
			menu.PlayButton = NewButton("Play", null);
			menu.NewResumeButtons = new GameObject("NewResume");
			NewButton("New", menu.NewResumeButtons.transform);
			NewButton("Resume", menu.NewResumeButtons.transform);
			menu.RemoveAdsButton = NewButton("RemoveAds", null);
			menu.SoundOnButton = new GameObject("SoundOn");
			menu.SoundOffButton = new GameObject("SoundOff");
			menu.AchievementsLeaderboardsSelection = new GameObject("Picker");
			menu.AchievementsLeaderboardsSelection.SetActive(false);
			menu.rightDecorAnimator = menuObject.AddComponent<Animator>();
			menuObject.SetActive(true);
			Host.Step(0.1f);
			return menu;
		}

		static GameObject NewButton(string name, Transform parent)
		{
			// Each menu button has a layout size and a nine point button.
			GameObject go = new GameObject(name);
			go.transform.parent = parent;
			go.AddComponent<SizeBehavior>();
			go.AddComponent<NinePointButton>();
			return go;
		}

		[Fact]
		public void NewGameAsksToForfeitTheSavedGameAndYesStartsAFreshOne()
		{
			MainMenuController menu = NewMenu(true);
			bool gameScene = false;
			// Loading "GameScene" only records that it ran.
			Host.RegisterScene("GameScene", delegate { gameScene = true; });
			// With a save, Play is hidden and New and Resume show instead.
			Assert.False(menu.PlayButton.activeSelf);
			Assert.True(menu.NewResumeButtons.activeSelf);
			// New game asks before throwing the save away; Yes loads the game scene and deletes
			// the save.
			menu.SendMessage("NewGame", 0);
			Host.Step(0.1f);
			Assert.Contains("Forfeit current game and start a new one?", Host.GuiLabels);
			Host.PressGuiButton("Yes");
			Assert.True(Host.RunUntil(() => gameScene, 2f));
			Assert.False(PersistentData.HasSaveGame());
		}

		[Fact]
		public void SoundTogglesTheMusicAndItsButtons()
		{
			MainMenuController menu = NewMenu(false);
			Settings.SoundEnabled = true;
			menu.SendMessage("ToggleSound", 0);
			Assert.False(Settings.SoundEnabled);
			Assert.True(menu.SoundOffButton.activeSelf);
			Assert.False(menu.SoundOnButton.activeSelf);
			// Sound off silences the listener (volume 0) and shows the off button; on again
			// restores volume 1.
			Assert.Equal(0f, AudioListener.volume);
			menu.SendMessage("ToggleSound", 0);
			Assert.True(Settings.SoundEnabled);
			Assert.Equal(1f, AudioListener.volume);
		}

		[Fact]
		public void HelpSlidesInAndTheBackKeyGoesBackThenAsksBeforeLeaving()
		{
			MainMenuController menu = NewMenu(false);
			menu.SendMessage("Help", 0);
			Host.Run(1f);
			// The menu hides while help shows; the back key brings it back and destroys the help
			// copy.
			Assert.False(menu.gameObject.activeSelf);
			Host.PressKey(KeyCode.Escape);
			Host.Run(1f);
			Assert.True(menu.gameObject.activeSelf);
			Assert.Null(GameObject.Find("Help(Clone)"));
			// A second back key asks before leaving, and Yes asks the host to quit.
			Host.PressKey(KeyCode.Escape);
			Assert.True(Host.RunUntil(() => Host.GuiLabels.Contains("Are you sure you want to leave?"), 1f));
			Host.PressGuiButton("Yes");
			Host.Step(0.1f);
			Assert.True(Host.QuitRequested);
		}

		[Theory]
		[InlineData("Facebook", "OpenURL: http://www.facebook.com/GamesStudioPage")]
		[InlineData("Twitter", "OpenURL: http://www.twitter.com/GamesStudioPage")]
		[InlineData("MoreGames", "OpenURL: http://www.games-studio.example/web/games/")]
		[InlineData("Achievements", "Social: achievements UI asked for")]
		[InlineData("Leaderboards", "Social: leaderboard UI asked for")]
		public void MenuButtonsOpenTheirPagesAndTheGameServicesScreens(string button, string opened)
		{
			MainMenuController menu = NewMenu(false);
			List<string> log = new List<string>();
			// Log messages are captured only while the button runs; the handler is removed right
			// after, so later logs do not land in the list.
			Application.LogCallback record = (text, stack, type) => log.Add(text);
			Application.logMessageReceived += record;
			menu.SendMessage(button, 0);
			Application.logMessageReceived -= record;
			Assert.Contains(opened, log);
		}
	}
}
