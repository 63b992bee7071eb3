using Renratix.Ui;
using UnityEngine;

namespace Start
{
	// The scene "GameScene": the game's controllers, the card locations of the table, the HUD, the board
	// with its camera, and the prefabs they make (calculator, score and game-over animations). The UI and
	// the cards are seen through two orthographic cameras of 22.5 x 40 units at the origin.
	public static class GameScene
	{
		/// <summary>
		/// Builds the whole scene. Every controller is wired before the roots are passed to
		/// Activate in the last step.
		/// </summary>
		public static void Build()
		{
			GameObject ui = Start.Build.Root("GameUI");
			Start.Build.Box(ui, 22.5f, 40f);
			// A half-height of 20 gives 40 units of height, matching the 22.5 x 40 box.
			Camera uiCamera = Start.Build.UiCamera(20f, ui);
			GameObject cardCameraObject = Start.Build.Root("CardCamera");
			// A Unity camera looks along +z, so z -10 keeps the z-0 card plane in front of it.
			cardCameraObject.transform.position = new Vector3(0f, 0f, -10f);
			Camera cardCamera = Start.Build.Add<Camera>(cardCameraObject);
			cardCamera.orthographic = true;
			// The same half-height as the UI camera, so cards and UI share one 40-unit-high view.
			cardCamera.orthographicSize = 20f;

			GameObject gameObject = Start.Build.Root("Game");
			GameController game = Start.Build.Add<GameController>(gameObject);
			GameActionRunner runner = Start.Build.Add<GameActionRunner>(gameObject);
			AnimationSkipper skipper = Start.Build.Add<AnimationSkipper>(gameObject);
			skipper.GameController = game;
			// The runner reaches the skipper, and the skipper reaches the game, so both references
			// must be set.
			runner.AnimationSkipper = skipper;
			Start.Build.Add<GameSceneController>(gameObject);
			game.ThemeResourceNames = new string[] { "classic_theme" };
			game.PhaseIndicator = Start.Build.Animator(Start.Build.Obj("PhaseIndicator", ui.transform), Start.Build.Clips("idle",
				"phaseindicator_inactive", "phaseindicator_inactive-discard", "phaseindicator_discard-cut", "phaseindicator_cut-play",
				"phaseindicator_play-counthand", "phaseindicator_counthand-countcrib"));

			GameObject cardsObject = Start.Build.Obj("Cards", ui.transform);
			Start.Build.Box(cardsObject, 22.5f, 40f);
			CardController cards = Start.Build.Add<CardController>(cardsObject);
			Start.Build.Add<ControlLayer>(cardsObject).layerName = "Default";
			cards.Camera3D = cardCamera;
			cards.GameController = game;

			Table t = new Table(Start.Build.Root("Table"), game, cards);
			// Computer rows sit above and human rows below, at y 15, 9 and 3 against -3, -9 and
			// -15. The 6-high boxes of neighbouring rows just touch.
			PlayerHandLocation computerHand = t.Hand<PlayerHandLocation>("ComputerHand", 0f, 15f, true);
			PlayerHandLocation computerCount = t.Hand<PlayerHandLocation>("ComputerCountHand", 0f, 9f, false);
			PlayerHandLocation computerAuto = t.Hand<PlayerHandLocation>("ComputerAutoCountHand", 0f, 3f, false);
			// In play spans y -2 to 4 around 1 and overlaps the two auto-count rows.
			PlayLocation inPlay = t.Add<PlayLocation>("InPlay", 0f, 1f);
			Start.Build.Box(inPlay.gameObject, 16f, 6f);
			inPlay.Controller = game;
			inPlay.cardGlow = Start.Build.Obj("CardGlow", inPlay.transform);
			PlayerHandLocation humanAuto = t.Hand<PlayerHandLocation>("HumanAutoCountHand", 0f, -3f, false);
			PlayerHandLocation humanCount = t.Hand<PlayerHandLocation>("HumanCountHand", 0f, -9f, false);
			// The count hands take taps. The human hand takes drags instead.
			Start.Build.Add<SelectCardInputHandler>(humanCount.gameObject);
			Start.Build.Add<SelectCardInputHandler>(humanAuto.gameObject);
			CardLocation floating = t.Add<CardLocation>("FloatingLayer", 0f, -10f);
			floating.CardLayer = CardView.CardLayer.GameUI;
			HumanPlayerHandLocation humanHand = t.Hand<HumanPlayerHandLocation>("HumanHand", 0f, -15f, false);
			DragCardInputHandler handInput = Start.Build.Add<DragCardInputHandler>(humanHand.gameObject);
			humanHand.SortCards = true;
			humanHand.FloatingLayer = floating;
			DeckFanLocation deckFan = t.Hand<DeckFanLocation>("DeckFan", 0f, 1f, true);
			Start.Build.Add<SelectCardInputHandler>(deckFan.gameObject);
			// x -30 lies past the left edge (half-width 11.25), so cards sent here leave the
			// screen. The trash spots below use the same x.
			SingleCardLocation fanOut = t.Add<SingleCardLocation>("FanOutOffScreen", -30f, 1f);
			SingleCardLocation chosenHuman = t.Add<SingleCardLocation>("CardChosenHuman", -5f, -7f);
			SingleCardLocation chosenComputer = t.Add<SingleCardLocation>("CardChosenComputer", 5f, 8f);
			DealFromLocation dealFromHuman = t.Add<DealFromLocation>("DealerDeckHuman", -8f, -7f);
			DealFromLocation dealFromComputer = t.Add<DealFromLocation>("DealerDeckComputer", -8f, 8f);
			SingleCardLocation cutCard = t.Add<SingleCardLocation>("CutCard", -8f, 1f);
			// The starter shares the cut card's point (-8, 1); the cut controller uses it as the
			// spot the cut card moves to.
			SingleCardLocation starter = t.Add<SingleCardLocation>("Starter", -8f, 1f);
			CutCardLocation cutMoving = t.Add<CutCardLocation>("CutCardMoving", 0f, 4f);
			CribDiscardLocation humanCrib = t.Add<CribDiscardLocation>("HumanCrib", 8f, -7f);
			humanCrib.TransformParent = humanCrib.transform;
			CribDiscardLocation computerCrib = t.Add<CribDiscardLocation>("ComputerCrib", 8f, 8f);
			computerCrib.TransformParent = computerCrib.transform;
			SingleCardLocation humanTrash = t.Add<SingleCardLocation>("HumanTrash", -30f, -15f);
			SingleCardLocation computerTrash = t.Add<SingleCardLocation>("ComputerTrash", -30f, 15f);

			CutController cut = Start.Build.Add<CutController>(Start.Build.Obj("CutController", t.Root.transform));
			cut.GameController = game;
			cut.CardController = cards;
			cut.DeckFanLocation = deckFan;
			cut.FanOutOffScreen = fanOut;
			cut.CardChosenHumanPosition = chosenHuman;
			cut.CardChosenComputerPosition = chosenComputer;
			cut.DealerDeckHuman = dealFromHuman;
			cut.DealerDeckComputer = dealFromComputer;
			cut.CutCardPosition = cutCard;
			cut.CutMoveToPosition = starter;
			cut.CutCardMovingLocation = cutMoving;
			GameObject cutPanel = Start.Build.Obj("CutMessage", ui.transform, 0f, 6f);
			cut.CutTutorial = Start.Build.Text("CutTutorial", cutPanel.transform, "", 0f, 0f, 18f, 1.5f);
			// Hidden until the cut needs its tutorial text.
			cutPanel.SetActive(false);

			// The count phase goes before dealing: both clear or fill the table when the cards are dealt.
			GameObject countObject = Start.Build.Container("CountPhase", ui.transform);
			CountPhaseController count = Start.Build.Add<CountPhaseController>(countObject);
			count.gameController = game;
			count.CardController = cards;
			count.CalculatorPrefab = Calculator();
			// The human tray is at y -8 and the computer's at 11, both at x 8.
			count.HumanCribTray = CribTray("HumanCribTray", ui.transform, game, true, -8f);
			count.ComputerCribTray = CribTray("ComputerCribTray", ui.transform, game, false, 11f);
			count.HumanCountHand = humanCount;
			count.ComputerCountHand = computerCount;
			count.HumanTrash = humanTrash;
			count.ComputerTrash = computerTrash;
			count.HumanAutoCountHand = humanAuto;
			count.ComputerAutoCountHand = computerAuto;
			// Points start at y -3 for the human and 3 for the computer, the same y as each side's
			// auto-count row.
			count.HumanAutoCountPointsCreation = Start.Build.Obj("HumanPointsCreation", countObject.transform, 0f, -3f).transform;
			count.ComputerAutoCountPointsCreation = Start.Build.Obj("ComputerPointsCreation", countObject.transform, 0f, 3f).transform;
			// The target (8, 0) is the spot where the auto-count ticker sits.
			count.AutoCountPointsTarget = Start.Build.Obj("PointsTarget", countObject.transform, 8f, 0f).transform;
			count.CalculatorCreationLocation = Start.Build.Obj("CalculatorPosition", countObject.transform, 0f, 6f).transform;
			// The scaled-down spot currently equals the normal one, (0, 6).
			count.CalculatorCreationLocationWhenScaledDown = Start.Build.Obj("CalculatorPositionSmall", countObject.transform, 0f, 6f).transform;
			count.AutoCountTicker = Start.Build.Obj("AutoCountTicker", countObject.transform, 8f, 0f);
			Start.Build.Text("AutoCount", count.AutoCountTicker.transform, "", 0f, 0f);
			// Hidden until auto-count runs. The HUD reads its transform, so it must exist before
			// the HUD is built.
			count.AutoCountTicker.SetActive(false);
			count.SkipAutocountReminder = Reminder("SkipCountReminder", countObject.transform, -6f);
			count.miscountPrefab = Miscount();

			DealingController dealing = Start.Build.Add<DealingController>(Start.Build.Obj("DealingController", t.Root.transform));
			dealing.GameController = game;
			dealing.CardController = cards;
			dealing.DealFromHuman = dealFromHuman;
			dealing.DealFromComputer = dealFromComputer;
			dealing.HumanHand = humanHand;
			dealing.ComputerHand = computerHand;

			GameObject playObject = Start.Build.Container("PlayPhase", ui.transform);
			PlayPhaseController play = Start.Build.Add<PlayPhaseController>(playObject);
			play.GameController = game;
			play.CardController = cards;
			play.InPlay = inPlay;
			play.HumanCountHand = humanCount;
			play.ComputerCountHand = computerCount;
			GameObject widget = Start.Build.Obj("PlayCountWidget", playObject.transform, 8f, 4.5f);
			play.PlayCountWidget = Start.Build.Animator(widget, Start.Build.Clips("idle", "IsVisible:true", "IsVisible:false"));
			play.PlayCountText = Start.Build.Text("PlayCount", widget.transform, "", 0f, 0f, 2f, 1f);
			play.PulsingPlayPrompt = Start.Build.Text("YourTurn", playObject.transform, "Your turn", 0f, -10.5f).gameObject;
			// Hidden at start; the play controller shows it on the human's turn.
			play.PulsingPlayPrompt.SetActive(false);
			play.TapStyleReminder = Reminder("TapStyleReminder", playObject.transform, -11.5f);
			// The hint lives under the table root, not the UI, like the other card locations.
			GameObject playHint = Start.Build.Obj("PlayHint", t.Root.transform);
			Start.Build.Add<ActionRunner>(playHint);
			AnimateToPlayController toPlay = Start.Build.Add<AnimateToPlayController>(playHint);
			toPlay.PlayAnimationPoint = inPlay.transform;
			toPlay.PlayerCardOrigin = humanHand.transform;
			toPlay.CardToAnimate = Start.Build.Sprite("PlayHintCard", playHint.transform, "Cards").gameObject;
			// The hint card stays hidden until a hint plays it.
			toPlay.CardToAnimate.SetActive(false);
			toPlay.AnimationTime = 1f;
			play.AnimateToPlay = toPlay;

			GameObject discardObject = Start.Build.Container("DiscardPhase", ui.transform);
			DiscardPhaseController discard = Start.Build.Add<DiscardPhaseController>(discardObject);
			discard.GameController = game;
			discard.CardController = cards;
			discard.HumanCribLocation = humanCrib;
			discard.ComputerCribLocation = computerCrib;
			// Two trays, at x -3 and 3, y -7, each holding one picked card.
			discard.DiscardTrays = new DiscardController[] { Tray("DiscardTray1", t, game, humanHand, -3f), Tray("DiscardTray2", t, game, humanHand, 3f) };
			// No target or method here; the DiscardToCrib on the button handles it. It stays
			// hidden until the discard can be sent.
			NinePointButton discardButton = Start.Build.Button("Discard", discardObject.transform, "Discard", null, null, 8f, -10.5f);
			Start.Build.Add<DiscardToCrib>(discardButton.gameObject).GameController = game;
			discardButton.gameObject.SetActive(false);
			discard.DiscardButton = discardButton.gameObject;
			GameObject cribHint = Start.Build.Obj("CribHint", t.Root.transform);
			Start.Build.Add<ActionRunner>(cribHint);
			AnimateToCribController toCrib = Start.Build.Add<AnimateToCribController>(cribHint);
			toCrib.PlayerCribAnimationPoints = new Transform[] { humanCrib.transform };
			toCrib.ComputerCribAnimationPoints = new Transform[] { computerCrib.transform };
			toCrib.PlayerCardOrigin = humanHand.transform;
			toCrib.CardToAnimate = Start.Build.Sprite("CribHintCard", cribHint.transform, "Cards").gameObject;
			toCrib.CardToAnimate.SetActive(false);
			toCrib.AnimationTime = 1f;
			discard.AnimateToCrib = toCrib;

			GameObject hud = Start.Build.Container("HUD", ui.transform);
			GameAnimations animations = Start.Build.Add<GameAnimations>(hud);
			animations.GameController = game;
			animations.CardController = cards;
			animations.CountController = count;
			animations.WinBasic = GameOver("WinBasic", "You won!");
			animations.WinSkunk = GameOver("WinSkunk", "You won with a skunk!");
			animations.WinDoubleSkunk = GameOver("WinDoubleSkunk", "You won with a double skunk!");
			animations.LoseBasic = GameOver("LoseBasic", "You lost.");
			animations.LoseSkunk = GameOver("LoseSkunk", "You lost to a skunk.");
			animations.LoseDoubleSkunk = GameOver("LoseDoubleSkunk", "You lost to a double skunk.");
			animations.PointsPrefab = ScoreAnimation("Points");
			animations.ParticlesPrefab = ScoreAnimation("Sparkles");
			animations.DuringScore = ScoreAnimation("Heels");
			// These three reuse the same Points prefab instead of separate assets.
			animations.DuringCount = animations.PointsPrefab;
			animations.DuringPlayPhase = animations.PointsPrefab;
			animations.DuringCalc = animations.PointsPrefab;
			// Count points fly to the play count widget.
			animations.CountPosition = widget.transform;
			animations.AutoCountTicker = count.AutoCountTicker.transform;
			// The scores sit at y -18.5 and 18.5, just inside the ±20 edge of the view.
			animations.HumanScore = Start.Build.Text("HumanScore", hud.transform, "0", 8f, -18.5f, 3f, 1f);
			animations.ComputerScore = Start.Build.Text("ComputerScore", hud.transform, "0", 8f, 18.5f, 3f, 1f);
			animations.MenuButton = Start.Build.Button("Menu", hud.transform, "Menu", game, "LeaveGame", -8f, 18.5f);
			animations.HumanHandInput = handInput;
			HelpButtonController help = Start.Build.Add<HelpButtonController>(Start.Build.Obj("Help", hud.transform));
			help.HelpScreen = Start.Build.Text("GameHelp", hud.transform, "Make 15s, pairs and runs to score; the dealer also scores the crib. First to 121 wins.", 0f, 12f, 18f, 3f).gameObject;
			help.HelpScreen.SetActive(false);
			Start.Build.Button("HelpButton", hud.transform, "?", help, "ToggleHelp", 8f, 16.5f);
			game.HelpButtonController = help;
			GrabberController grabber = Start.Build.Add<GrabberController>(hud);
			// Index 0 is the human and index 1 the computer.
			grabber.playerScores = new TextBox[] { animations.HumanScore, animations.ComputerScore };
			grabber.CutCardHolder = cutCard.transform;

			GameObject boardObject = Start.Build.Root("BoardController");
			// The board is at z 200 and its camera at z 180, so the camera is 20 units in front.
			boardObject.transform.position = new Vector3(0f, 0f, 200f);
			Start.Build.Add<BoardController>(boardObject).GameController = game;
			GameObject boardCameraObject = Start.Build.Root("BoardCamera");
			boardCameraObject.transform.position = new Vector3(0f, 6f, 180f);
			Start.Build.Add<Camera>(boardCameraObject);
			BoardCameraController boardCamera = Start.Build.Add<BoardCameraController>(boardCameraObject);
			// Reads the BoardController added just above on the board object.
			boardCamera.BoardController = boardObject.GetComponent<BoardController>();
			// These three arrays are read in step, so each must keep four entries.
			boardCamera.cameraZoomSizes = new float[] { 40f, 35f, 30f, 25f };
			boardCamera.timeSlow = new float[] { 1f, 0.75f, 0.5f, 0.35f };
			boardCamera.extraHeight = new float[] { 0f, 0f, 0f, 0f };

			ResumeGameController resume = Start.Build.Add<ResumeGameController>(Start.Build.Obj("ResumeGame", t.Root.transform));
			resume.GameController = game;
			resume.CardController = cards;
			resume.HumanCutLocation = chosenHuman;
			resume.ComputerCutLocation = chosenComputer;
			resume.HumanHandLocation = humanHand;
			resume.ComputerHandLocation = computerHand;
			resume.HumanCountLocation = humanCount;
			resume.ComputerCountLocation = computerCount;
			resume.HumanCribLocation = humanCrib;
			resume.ComputerCribLocation = computerCrib;
			resume.StarterCardLocation = starter;
			resume.InPlayLocation = inPlay;

			GameObject dialogs = Start.Build.Container("Dialogs", ui.transform);
			game.DialogParent = dialogs;

			Start.Build.Activate(uiCamera.gameObject, cardCameraObject, gameObject, ui, t.Root, boardObject, boardCameraObject);
		}

		// The card locations of the table: each knows the game and the cards, and lays out in its box.
		sealed class Table
		{
			/// <summary>
			/// Every location made here gets the game, the cards and the GameUI layer.
			/// </summary>
			public readonly GameObject Root;
			readonly GameController game;
			readonly CardController cards;

			public Table(GameObject root, GameController game, CardController cards)
			{
				Root = root;
				this.game = game;
				this.cards = cards;
			}

			public T Add<T>(string name, float x, float y) where T : CardLocation
			{
				T location = Start.Build.Add<T>(Start.Build.Obj(name, Root.transform, x, y));
				location.GameController = game;
				location.CardController = cards;
				location.CardLayer = CardView.CardLayer.GameUI;
				return location;
			}

			public T Hand<T>(string name, float x, float y, bool faceDown) where T : PlayerHandLocation
			{
				T hand = Add<T>(name, x, y);
				// All hands share a 20 x 6 box; rows 6 apart therefore just touch.
				Start.Build.Box(hand.gameObject, 20f, 6f);
				hand.FaceDown = faceDown;
				return hand;
			}
		}

		static GameObject Reminder(string name, Transform parent, float y)
		{
			GameObject go = Start.Build.Obj(name, parent, 0f, y);
			Start.Build.Text(name + "Text", go.transform, "", 0f, 0f, 18f, 1f);
			// Starts empty and hidden; the owning controller fills and shows it.
			go.SetActive(false);
			return go;
		}

		// A discard tray: it holds one picked card, which a tap returns to the hand.
		static DiscardController Tray(string name, Table t, GameController game, CardLocation hand, float x)
		{
			// The held card sits at the tray's own point (x, -7).
			SingleCardLocation held = t.Add<SingleCardLocation>(name + "Card", x, -7f);
			Start.Build.Add<DiscardCardInputHandler>(held.gameObject);
			GameObject go = Start.Build.Obj(name, t.Root.transform, x, -7f);
			DiscardController tray = Start.Build.Add<DiscardController>(go);
			tray.GameController = game;
			tray.HeldCardLocation = held;
			tray.ReturnLocation = hand;
			// Open:true raises CardReleaseFinished and Open:false raises CardCaptureFinished, each
			// at 0.25.
			Start.Build.Animator(go, Start.Build.Clip("idle"), Start.Build.Clip("Open:true", 0.25f, "CardReleaseFinished"), Start.Build.Clip("Open:false", 0.25f, "CardCaptureFinished"));
			Start.Build.Sprite("TrayArt", go.transform, "UI");
			// Hidden until the discard phase shows the tray.
			go.SetActive(false);
			return tray;
		}

		static AvatarCribTray CribTray(string name, Transform parent, GameController game, bool human, float y)
		{
			GameObject go = Start.Build.Obj(name, parent, 8f, y);
			AvatarCribTray tray = Start.Build.Add<AvatarCribTray>(go);
			tray.GameController = game;
			tray.IsHuman = human;
			tray.NameBox = Start.Build.Text(human ? "HumanName" : "ComputerName", go.transform, "", 0f, 1.5f, 5f, 1f);
			tray.Avatar = Start.Build.Animator(Start.Build.Obj(name + "Avatar", go.transform), Start.Build.Clips("idle"));
			tray.Avatars = MainScene.Avatars(go);
			tray.TrayAnimator = Start.Build.Animator(go, Start.Build.Clip("idle"),
				Start.Build.Clip("TrayOut", 0.5f, "SlideOutFinished"), Start.Build.Clip("TrayIn", 0.5f, "SlideInFinished"));
			tray.PegRenderer = Start.Build.Sprite(name + "Peg", go.transform, "UI");
			return tray;
		}

		// The count calculator: the basic face adds a hand's parts, the expert face takes the total.
		static GameObject Calculator()
		{
			return Host.MakeAsset(() => {
				GameObject go = Start.Build.Container("Calculator", null);
				GameObject animation = Start.Build.Container("calculatorAnimation", go.transform);

				GameObject basicObject = Start.Build.Container("Basic", animation.transform);
				BasicCountDialog basic = Start.Build.Add<BasicCountDialog>(basicObject);
				basic.countText = Start.Build.Text("CountTotal", basicObject.transform, "0", 0f, 3.5f, 3f, 1f);
				// The selected tab has no target, so tapping it does nothing.
				basic.selectedTabButton = Start.Build.Button("BasicTab", basicObject.transform, "Basic", null, null, -4.8f, 4.8f);
				Start.Build.Button("ExpertTab", basicObject.transform, "Expert", basic, "ChangeCountDialogType", 4.8f, 4.8f);
				string[] parts = { "Fifteen", "Pair", "Run3", "Run4", "Run5", "Flush4", "Flush5", "Nobs", "PairRoyal", "DoublePairRoyal" };
				// This runs parallel to parts, one entry per name. Both must keep the same length.
				int[] points = { 2, 2, 3, 4, 5, 4, 5, 1, 6, 12 };
				for (int i = 0; i < parts.Length; i++)
				{
					// Four columns at x -4.8, -1.6, 1.6 and 4.8, with rows at y 2, 0.5 and -1. For
					// example, i = 9 lands at (-1.6, -1).
					Start.Build.Button<NinePointButton>(parts[i], basicObject.transform, parts[i] + " +" + points[i], basic, "AddPoints", points[i], -4.8f + 3.2f * (i % 4), 2f - 1.5f * (i / 4));
				}
				// Undo and Clear take columns 2 and 3 of the last row, which items 8 and 9 leave
				// free.
				Start.Build.Button("Undo", basicObject.transform, "Undo", basic, "Undo", 1.6f, -1f);
				Start.Build.Button("Clear", basicObject.transform, "Clear", basic, "ResetCount", 4.8f, -1f);
				basic.submitButton = Start.Build.Button("Submit", basicObject.transform, "Submit", basic, "SubmitCount", 0f, -2.5f).gameObject;

				GameObject expertObject = Start.Build.Container("Expert", animation.transform);
				ExpertCountDialog expert = Start.Build.Add<ExpertCountDialog>(expertObject);
				expert.countText = Start.Build.Text("CountTotal", expertObject.transform, "0", 0f, 3.5f, 3f, 1f);
				expert.selectedTabButton = Start.Build.Button("ExpertTab", expertObject.transform, "Expert", null, null, 4.8f, 4.8f);
				Start.Build.Button("BasicTab", expertObject.transform, "Basic", expert, "ChangeCountDialogType", -4.8f, 4.8f);
				for (int digit = 0; digit < 10; digit++)
				{
					// Same grid as the basic face: digit 9 at (-1.6, -1), leaving the last two
					// columns for Undo and Clear.
					Start.Build.Button<NinePointButton>("Digit" + digit, expertObject.transform, digit.ToString(), expert, "EnterDigit", digit, -4.8f + 3.2f * (digit % 4), 2f - 1.5f * (digit / 4));
				}
				Start.Build.Button("Undo", expertObject.transform, "Undo", expert, "Undo", 1.6f, -1f);
				Start.Build.Button("Clear", expertObject.transform, "Clear", expert, "ResetCount", 4.8f, -1f);
				expert.submitButton = Start.Build.Button("Submit", expertObject.transform, "Submit", expert, "SubmitCount", 0f, -2.5f).gameObject;
				// The basic face shows first.
				expertObject.SetActive(false);
				return go;
			});
		}

		static GameObject Miscount()
		{
			return Host.MakeAsset(() => {
				GameObject go = Start.Build.Obj("Miscount", null);
				MiscountController miscount = Start.Build.Add<MiscountController>(go);
				miscount.Overcount = Start.Build.Text("Overcount", go.transform, "Overcount", 0f, 0.6f).gameObject;
				miscount.Undercount = Start.Build.Text("Undercount", go.transform, "Undercount", 0f, 0.6f).gameObject;
				miscount.PointDisplay = Start.Build.Text("MiscountPoints", go.transform, "", 0f, 0f);
				return go;
			});
		}

		// A score animation: its clip brings the points to the score box, then ends.
		static GameObject ScoreAnimation(string name)
		{
			return Host.MakeAsset(() => {
				GameObject go = Start.Build.Obj(name, null);
				PlayScoreAnimation score = Start.Build.Add<PlayScoreAnimation>(go);
				score.Type = Start.Build.Sprite("ScoreType", go.transform, "UI", 20);
				score.Plus = Start.Build.Sprite("Plus", go.transform, "UI", 20);
				score.Digit1 = Start.Build.Sprite("Digit1", go.transform, "UI", 20);
				score.Digit2 = Start.Build.Sprite("Digit2", go.transform, "UI", 20);
				score.ParticleEffect = Start.Build.Obj("ParticleEffect", go.transform).transform;
				score.ParticleEffect.gameObject.SetActive(false);
				for (int i = 0; i < 10; i++)
				{
					// Digits must already hold at least ten slots, indexed by digit value.
					score.Digits[i] = ThemeAssets.Named(i.ToString());
				}
				score.FourOfAKind = ThemeAssets.Named("Four of a kind");
				score.ThreeOfAKind = ThemeAssets.Named("Three of a kind");
				score.Pair = ThemeAssets.Named("Pair");
				score.Run = ThemeAssets.Named("Run");
				score.Fifteen = ThemeAssets.Named("Fifteen");
				score.ThirtyOne = ThemeAssets.Named("Thirty-one");
				score.Go = ThemeAssets.Named("Go");
				score.LastCard = ThemeAssets.Named("Last card");
				score.Flush = ThemeAssets.Named("Flush");
				score.Nobs = ThemeAssets.Named("Nobs");
				// PlayParticles fires at 0.1, ScoreAnimatedToScoreBox at 0.6 and AnimationFinished
				// at 1.
				Start.Build.Animator(go, Start.Build.Clip("score", 0.1f, "PlayParticles", 0.6f, "ScoreAnimatedToScoreBox", 1f, "AnimationFinished"));
				return go;
			});
		}

		static GameObject GameOver(string name, string text)
		{
			return Host.MakeAsset(() => {
				GameObject go = Start.Build.Obj(name, null);
				Start.Build.Add<GameOverAnimation>(go);
				Start.Build.Text("GameOverText", go.transform, text, 0f, 0f, 18f, 2f);
				// One 2-long clip that ends by raising AnimationFinished.
				Start.Build.Animator(go, Start.Build.Clip("gameover", 2f, "AnimationFinished"));
				return go;
			});
		}
	}
}
