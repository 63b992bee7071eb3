/*
 * Runs the counting phase of a cribbage round in response to notifications. When a player starts
 * counting, it stores the game, player and crib flag, and may first ask the human about
 * auto-count. It then moves the hand or crib to the middle and builds the calculator with linked
 * Basic and Expert dialogs. From there it either queues an automatic count or waits for the human.
 * A count result may show a miscount label, and the end of the score animation destroys the
 * calculator and sends the counted cards to that player's trash. SetupDialog must run before
 * HideDialogs, GetActiveCountDialog or ChangeCountDialogType, because those read the transforms it
 * finds.
 */
using UnityEngine;
using Renratix.Util;
using Renratix.Ui;
using Renratix.Sauron;


public class CountPhaseController : MonoBehaviour {
	
	public GameController gameController;
	public CardController CardController;

	public GameObject CalculatorPrefab;

	public AvatarCribTray HumanCribTray;
	public AvatarCribTray ComputerCribTray;

	public CardLocation HumanCountHand;
	public CardLocation ComputerCountHand;

	public CardLocation HumanTrash;
	public CardLocation ComputerTrash;

	public CardLocation HumanAutoCountHand;
	public CardLocation ComputerAutoCountHand;

	public Transform HumanAutoCountPointsCreation;
	public Transform ComputerAutoCountPointsCreation;

	public Transform AutoCountPointsTarget;

	public Transform CalculatorCreationLocation;
	public Transform CalculatorCreationLocationWhenScaledDown;

	public GameObject AutoCountTicker;

	public GameObject SkipAutocountReminder;
	private string skipAutocountMessage = "Tap to skip counting";

	/// <summary>
	/// Child paths inside the calculator prefab; the dialogs are found again each time a calculator
	/// is built.
	/// </summary>
	private const string BasicPath = "calculatorAnimation/Basic";
	private Transform BasicTransform;

	private const string ExpertPath = "calculatorAnimation/Expert";
	private Transform ExpertTransform;
	
	/// <summary>
	/// Per-count state, written when counting starts and read by the later handlers for the same
	/// count.
	/// </summary>
	private Player player;
	private CardList cards;
	private Card starter;
	private GameObject countDialog;
	private bool isCrib;
	private CribbageGame game;

	public GameObject miscountPrefab; 

	void Start () {
		NotificationCenter.DefaultCenter.AddObserver(StartPlayerCounting, "PlayerStartsCountingNotification");
		NotificationCenter.DefaultCenter.AddObserver(PlayerCounts, "PlayerCountsNotification");
		NotificationCenter.DefaultCenter.AddObserver(StartNewRound, "DealPhaseCardsDealt");
		NotificationCenter.DefaultCenter.AddObserver(CountAnimationFinished, "GameAnimationsPlayerScoreAnimationComplete");
		NotificationCenter.DefaultCenter.AddObserver(CountPhaseEnding, "PlayersFinishedCountingNotification");
	} 

	void OnDestroy() {
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}
	
	public CountDialog CountDialog {
		get {
			return countDialog.GetComponent<CountDialog>();
		}
	}

	void StartPlayerCounting(Notification note) {
		// Stored before the optional prompt, because the answer resumes through
		// CountTypeDialogResult, which relies on these fields.
		game = (CribbageGame)note.Sender;
		player = (Player) note.UserInfo["player"];
		isCrib = (bool) note.UserInfo["IsCribKey"];
		bool isHuman = (player == gameController.Human);

		// The prompt appears once, for the human only, and not when auto-count is already on.
		if (isHuman && !Stats.Instance.GetHasSeenTutorial("ChooseCountStyleMessage") && Settings.Counting != CountDialog.CountingMode.Auto) {
			Dialog.ShowAlert(gameObject, "Would you like to enable auto-count? You can change this later in settings.", string.Empty, "YES", "NO", CountTypeDialogResult);
		} else {
			ContinueWithPlayerCounting();
		}
	}

	void ContinueWithPlayerCounting() {
		bool isHuman = (player == gameController.Human);

		// if the player was the dealer, show the crib and add that to the list of hands to score
		if (game.dealerIndex == System.Array.IndexOf<Player>(game.players, player) && isCrib) {
			AnimateShowCrib(game);
			cards = game.crib;
		}
		else {
			cards = player.Hand;
			AnimateCountCardsToMiddle(game, isHuman);
		}
		
		starter = game.starterCard;

		// The computer keeps both defaults, so it always counts automatically using the Basic
		// dialog.
		bool isBasic = true;
		bool autoCount = true;
		if (isHuman) {
			isBasic = (Settings.Counting != CountDialog.CountingMode.Expert);
			autoCount = (Settings.Counting == CountDialog.CountingMode.Auto);
		}
				
		SetupDialog(isBasic);

		// Prevent the cards from being presented immediately
		if (Settings.SlowGameSpeed) {
			gameController.AddWait(0.5f);
		}

		if (isHuman && HumanCountHand.InputHandler != null) {
			HumanCountHand.InputHandler.enabled = !autoCount;
		}
		
		if (isHuman && HumanAutoCountHand.InputHandler != null) {
			HumanAutoCountHand.InputHandler.enabled = !autoCount;
		}
		
		if (autoCount) {
			// If autocount mode is enabled, make the calculator invisible
			HideDialogs(false);

			// Run the autocount
			if (!Settings.FastGameSpeed && !Stats.Instance.GetHasSeenTutorial("SkipCountMessage")) {
				SkipAutocountReminder.SetActive(true);
				SkipAutocountReminder.GetComponentInChildren<TextBox>().Text = skipAutocountMessage;
				Stats.Instance.SetHasSeenTutorial("SkipCountMessage", true);
			}

			// AutoCount is handed to the game controller after a break point rather than called
			// here.
			gameController.AddBreakPoint();
			gameController.AddAction(() => BasicTransform.gameObject.GetComponent<CountDialog>().AutoCount());
		} else if (isHuman) {
			// If the player is human, do not enable interaction until the count is completed
			CardController.interactionEnabled = false;
		}
	}

	private void SetupDialog(bool isBasic) {
		// instantiate new board
		countDialog = (GameObject) Instantiate(CalculatorPrefab);

		// For devices with a narrow aspect ratio, scale down the calculator
		float aspectRatio = ((float) Screen.width) / ((float) Screen.height);
		countDialog.transform.parent = transform;
		if (aspectRatio < 1.55f) {
			countDialog.transform.position = CalculatorCreationLocationWhenScaledDown.transform.position;
			countDialog.transform.localScale = new Vector3(0.8f, 0.8f, 1.0f);
		} else {
			countDialog.transform.position = CalculatorCreationLocation.transform.position;
		}
		BasicTransform = countDialog.transform.Find(BasicPath);
		ExpertTransform = countDialog.transform.Find(ExpertPath);

		BasicCountDialog basicCountDialog = BasicTransform.gameObject.GetComponent<BasicCountDialog>();
		ExpertCountDialog expertCountDialog = ExpertTransform.gameObject.GetComponent<ExpertCountDialog>();

		// Each dialog is given the other one, along with the same cards, starter and crib flag.
		basicCountDialog.SetupForPlayer(player, this, gameController, this.CardController, cards, starter, isCrib, AutoCountTicker, expertCountDialog);
		expertCountDialog.SetupForPlayer(player, this, gameController, this.CardController, cards, starter, isCrib, AutoCountTicker, basicCountDialog);

		// Only the Expert case changes activation; Basic keeps the state the prefab gives it.
		if (!isBasic) {
			BasicTransform.gameObject.SetActive(false);
			ExpertTransform.gameObject.SetActive(true);
		}
	}

	void PlayerCounts(Notification note) {
		// only do this count on the human player
		if (note.UserInfo["player"] == (object)gameController.Human) {
			// if the human player entered anything other than what was right, he gets nothing
			int maxPoints = (int) note.UserInfo["MaximumPoints"];
			int pointScored = (int) note.UserInfo["PointsScored"];

			// Positive when PointsScored is below MaximumPoints. For example, 8 available and 6
			// entered gives 2, shown with Initialize(false, 2); 10 entered gives -2, shown with
			// Initialize(true, 2).
			int adjustment = (maxPoints - pointScored);

			if (adjustment != 0) {
				CountDialog activeDialog = GetActiveCountDialog().GetComponent<CountDialog>();
				Transform target = activeDialog.submitButton.transform;
				// Placed one unit above the submit button of the active dialog.
				GameObject miscount = Instantiate(miscountPrefab, new Vector3(target.position.x, target.position.y + 1, target.position.z), Quaternion.identity) as GameObject;
				miscount.transform.parent = transform;

				MiscountController miscountController = miscount.GetComponent<MiscountController>();

				if (adjustment > 0) {
					miscountController.Initialize(false, adjustment);
				}
				else if (adjustment < 0) {
					miscountController.Initialize(true, -adjustment);
				}

				// Pause to show the new count
				if (Settings.SlowGameSpeed) {
					// The label stays up for this wait and is destroyed by the next queued action.
					this.game.ActionQueue.AddWait(1.2f);
				} else {
					this.game.ActionQueue.AddWait(0.5f);
				}

				// Get rid of the miscount label
				this.game.ActionQueue.AddAction(() => {
					Destroy(miscount);
				});
			}
		}

		// Runs for every count notification, the computer's included, lifting the lock set in
		// ContinueWithPlayerCounting.
		CardController.interactionEnabled = true;
	}

	void CountAnimationFinished(Notification note) {
		// The peg hint is shown once, and only after the scoring hint has been seen.
		if (!Stats.Instance.GetHasSeenTutorial("PegFade") && Stats.Instance.GetHasSeenTutorial("ScoringFade")) {
			TutorialDialog.ShowMessage(gameController.DialogParent, "The pegs represent your score.");
			Stats.Instance.SetHasSeenTutorial("PegFade", true);
		}

		if ((CribbageGame.ScoreType) note.UserInfo["type"] == CribbageGame.ScoreType.Count || (CribbageGame.ScoreType) note.UserInfo["type"] == CribbageGame.ScoreType.AutoCount) {
			SkipAutocountReminder.SetActive(false);

			Destroy(countDialog);

			// An automatic count that scores nothing adds a pause scaled by animation speed, for
			// example 4 seconds at a modifier of 1.
			if (Settings.Counting == CountDialog.CountingMode.Auto && (int) note.UserInfo["PointsScored"] == 0) {
				gameController.AddWait(4.0f * Settings.AnimationSpeedModifier);
			}

			// if they were scoring the crib animate the hiding of the crib to go back to trash
			if (isCrib) {
				AnimateHideCribTray(gameController.Game);
			}

			// The trash is chosen per player. The starter is compared by reference and left in
			// place, so only the counted cards move, all in one animation group.
			CardLocation aggregateLocation = note.UserInfo["player"] == (object)gameController.Human ? HumanTrash : ComputerTrash;
			CardLocation.BeginAnimationGroup();
			foreach (var card in (CardList) note.UserInfo["cards"]) {
				if ((object)card != (object)gameController.Game.starterCard) {
					CardController.GetCardView(card).Location = aggregateLocation;
				}
			}
			CardLocation.EndAnimationGroup();

			// Give the animation a little extra time after finishing
			if (Settings.SlowGameSpeed) {
				gameController.AddWait(0.5f);
			}
		}
	}

	public bool SubmitCount(int count, bool isAuto) {
		if (this.player is HumanPlayer) {
			// Only a human's entry is checked; any other player's count is accepted.
			return ((HumanPlayer)this.player).UserTriesToCount(count, isAuto);
		} 
		return true;
	}
	
	public void ChangeCountDialogType() {
		bool isBasic = true;
		// Basic switches to Expert; Expert and Auto both switch to Basic.
		if (Settings.Counting == CountDialog.CountingMode.Basic) {
			Settings.Counting = CountDialog.CountingMode.Expert;
			isBasic = false;
		} else {
			Settings.Counting = CountDialog.CountingMode.Basic;
		}
		
		ExpertTransform.gameObject.SetActive(!isBasic);
		BasicTransform.gameObject.SetActive(isBasic);
	}	
	
	void AnimateShowCrib(CribbageGame game) {
		game.crib.Sort();

		AvatarCribTray cribTray;
		CardLocation aggregateLocation;
		// Dealer index 0 is treated as the human seat, both for the tray and for the middle
		// location.
		if (game.dealerIndex == 0) {
			cribTray = HumanCribTray;
			aggregateLocation = HumanAutoCountHand;
		} else {
			cribTray = ComputerCribTray;
			aggregateLocation = ComputerAutoCountHand;
		}

		cribTray.AnimateSlideOutNow();

		// Send the cards to the middle area
		CardLocation.BeginAnimationGroup();
		foreach (var card in game.crib) {
			// Passing the location creates a view there for any crib card that has none yet, then
			// setting Location moves views that already existed.
			CardView cardView = CardController.GetCardView(card, aggregateLocation);
			cardView.Location = aggregateLocation;
		}
		CardLocation.EndAnimationGroup();
	}
	
	void AnimateCountCardsToMiddle(CribbageGame game, bool isHuman) {
		CardLocation.BeginAnimationGroup();
		// A human counting manually leaves the hand in place; the empty animation group is still
		// opened and closed.
		if (isHuman && Settings.Counting == CountDialog.CountingMode.Auto) {
			foreach (var card in cards) {
				CardView cardView = CardController.GetCardView(card);
				cardView.Location = HumanAutoCountHand;
			}
		} else if (!isHuman) {
			foreach (var card in cards) {
				CardView cardView = CardController.GetCardView(card);
				cardView.Location = ComputerAutoCountHand;
			}
		}
		CardLocation.EndAnimationGroup();
	}
	
	void AnimateHideCribTray(CribbageGame game) {
		AvatarCribTray cribTray;
		if (game.dealerIndex == 0) {
			cribTray = HumanCribTray;
		} else {
			cribTray = ComputerCribTray;
		}

		cribTray.AnimateSlideInNow();
	}

	void StartNewRound(Notification note) {
		// Queued instead of run at once, so the old views are destroyed after actions already
		// waiting.
		gameController.AddAction(CardController.DestroyAllCards);
	}

	void CountPhaseEnding(Notification note) {
		string placement = "betweenHandsInterstitial";
		// An interstitial is shown only when an ad manager exists, ads were not removed and its
		// timer allows it.
		if (AdManager.Instance == null || InAppPurchases.Instance.AdsRemoved || !AdManager.Instance.ShouldShowInterstitialOnTimer()) {
			return;
		}
		BoardCameraController cameraController = FindObjectOfType<BoardCameraController>();
		if (cameraController != null) {
			cameraController.enabled = false;
		}

		float savedTimeScale = Time.timeScale;
		// The game is frozen and the camera controller disabled while the ad shows. The callback
		// restores the saved time scale and the camera on completion or failure, but only
		// completion marks the ad as shown.
		Time.timeScale = 0.0f;
		System.Action callback = () => {
			Time.timeScale = savedTimeScale;
			if (cameraController != null) {
				cameraController.enabled = true;
			}
		};

		Enhance.SetOnCompleteCallback((s1, s2, s3) => {
			callback();
			AdManager.Instance.MarkInterstitialShown();
		});
		Enhance.SetOnFailedToShowCallback((s1, s2, s3) => { callback(); });
		Enhance.ShowInterstitialAd(placement);
	}

	private void CountTypeDialogResult(bool isAuto) {
		if (isAuto) {
			Settings.Counting = CountDialog.CountingMode.Auto;
		}
		else {
			// Declining selects Basic. Either answer marks the prompt as seen, so it is not asked
			// again.
			Settings.Counting = CountDialog.CountingMode.Basic;
		}
		Stats.Instance.SetHasSeenTutorial("ChooseCountStyleMessage", true);
		ContinueWithPlayerCounting();
	}

	public void HideDialogs(bool visible) {
		// The argument is passed straight through, so HideDialogs(false) hides both dialogs.
		BasicTransform.gameObject.GetComponent<CountDialog>().SetVisible(visible);
		ExpertTransform.gameObject.GetComponent<CountDialog>().SetVisible(visible);
	}

	public CountDialog GetActiveCountDialog() {
		// Auto is served by the Basic dialog, the one AutoCount runs on.
		if (Settings.Counting == CountDialog.CountingMode.Basic || Settings.Counting == CountDialog.CountingMode.Auto) {
			return BasicTransform.gameObject.GetComponent<CountDialog>();
		} else {
			return ExpertTransform.gameObject.GetComponent<CountDialog>();
		}
	}
}
