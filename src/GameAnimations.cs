using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Renratix;
using Renratix.Ui;
using Renratix.Util;
using Renratix.Sauron;

/// <summary>
/// Turns game notifications for scores and game over into queued on-screen animations, and gates
/// the human's hand input while they play.
/// </summary>
public class GameAnimations : MonoBehaviour
{
    public GameController GameController;
    public CardController CardController;
    public CountPhaseController CountController;

    public GameObject LoseBasic;
    public GameObject LoseSkunk;
    public GameObject LoseDoubleSkunk;
    public GameObject WinBasic;
    public GameObject WinSkunk;
    public GameObject WinDoubleSkunk;
    public GameObject PointsPrefab;
    public GameObject ParticlesPrefab;
    public GameObject DuringCount;
    public GameObject DuringPlayPhase;
    public GameObject DuringScore;
    public GameObject DuringCalc;

    public Transform CountPosition;
    public Transform AutoCountTicker;

    public TextBox ComputerScore;
    public TextBox HumanScore;
    public Button MenuButton;
    public DragCardInputHandler HumanHandInput;

    public float AnimationTime = 0.5f;

    public const string PlayerScoreAnimationCompleteNotification = "GameAnimationsPlayerScoreAnimationComplete";
    public const string TotalScoreKey = "score";

    void Start ()
    {
        NotificationCenter.DefaultCenter.AddObserver (PlayerScores, "PlayerScores", null, false);
        NotificationCenter.DefaultCenter.AddObserver (GameOver, "CribbageGameOver", null, false);
        NotificationCenter.DefaultCenter.AddObserver(CutCardReadyForGrab, "CutControllerAnimationFinished", null, false);
        // Applied once at start; a speed setting changed later has no effect on this instance.
        AnimationTime *= Settings.AnimationSpeedModifier;
    }

    void OnDestroy ()
    {
        NotificationCenter.DefaultCenter.RemoveObserver (this);
    }

    /// <summary>
    /// A score of zero still posts the completion notification, so score listeners update without
    /// an animation.
    /// </summary>
    private void PlayerScores (Notification note)
    {
        int points = (int)note.UserInfo ["PointsScored"];
        Player p = note.UserInfo ["player"] as Player;

        // If the player scored zero points, just update the score.
        if (points == 0) {
            GameController.AddAction ((RunnableAction.DoAction)delegate() {
                UpdateScore (note.UserInfo, p.Score);
            });
            return;
        }

        CribbageGame.ScoreType type = (CribbageGame.ScoreType)note.UserInfo ["type"];
        TextBox scoreBox = p == GameController.Human ? HumanScore : ComputerScore;

        // Run the animation appropriate for this score type
        if (GameController.Game.IsPlaying ()) {
            Transform src;
            // Pair, run and kind scores fly from the last played card; other play-phase scores fly
            // from the count position.
            if (IsScoreForCard (type)) {
                CardList playedCards = GameController.Game.GetAllPlayedCards ();
                Card c = playedCards [playedCards.Count - 1];
                src = CardController.GetCardView (c).transform;
            } else {
                src = CountPosition;
            }
            // Particles are skippable; the points animation after them is not, and the optional
            // wait between them depends on game speed.
            ShowAnimationCanSkip (note.UserInfo, p.Score, ParticlesPrefab, type, points, src, scoreBox.transform);
            if (Settings.SlowGameSpeed) {
                GameController.AddWait (1.0f);
            } else if (Settings.MediumGameSpeed) {
                GameController.AddWait (0.5f);
            }
            ShowAnimation (note.UserInfo, p.Score, PointsPrefab, type, points, src, scoreBox.transform);
        } else if (type == CribbageGame.ScoreType.Heels) {
            ShowAnimation (note.UserInfo, p.Score, DuringScore, type, scoreBox.transform);
        } else if (type == CribbageGame.ScoreType.Count) {
            CountController.GetActiveCountDialog ().countText.Text = string.Empty;
            // Count scoring shows the TruePointsScoredKey value rather than PointsScored, after
            // clearing the count dialog text.
            ShowAnimation (note.UserInfo, p.Score, PointsPrefab, type, (int)note.UserInfo ["TruePointsScoredKey"], CountController.GetActiveCountDialog ().countText.transform, scoreBox.transform);
        } else if (type == CribbageGame.ScoreType.AutoCount) {
            Transform src;
            // At fast speed the points start on the score box itself, so they appear without
            // travelling.
            if (Settings.FastGameSpeed) {
                src = scoreBox.transform;
            } else {
                src = AutoCountTicker;
            }
            ShowAnimationCanSkip (note.UserInfo, p.Score, PointsPrefab, type, (int)note.UserInfo ["TruePointsScoredKey"], src, scoreBox.transform);
        } else {
            Debug.Log ("Unknown score type " + type);
            UpdateScore (note.UserInfo, p.Score);
        }

        // While the game is ending, the menu stays disabled until the new-game prompt re-enables
        // it.
        if (GameController.Game.IsEnding () && MenuButton != null) {
                MenuButton.interactionEnabled = false;
        }
    }

    private void ShowAnimation(IDictionary<string, object> userInfo, int totalScore, GameObject animationPrefab, CribbageGame.ScoreType scoreType, int amount, 
                               Transform scoreSource, Transform scoreDestination)
    {
        // Source position is read when the queued action runs, not when it is queued, so a card
        // that has moved is followed.
        GameController.AddAction ((RunnableAction.DoAction)delegate() {
            Vector2 loc = scoreSource.position;
            
            GameObject animation = Instantiate(animationPrefab);
            animation.transform.parent = transform;
            
            DisablePlayerCards();
            animation.GetComponent<PlayScoreAnimation> ().ShowScore (GameController, scoreType, amount, scoreDestination, delegate() {
                UpdateScore(userInfo, totalScore);
                EnablePlayerCards();
            });
            
            animation.transform.position = loc;
        });
    }

    private void ShowAnimationCanSkip(IDictionary<string, object> userInfo, int totalScore, GameObject animationPrefab, CribbageGame.ScoreType scoreType, int amount,
                               Transform scoreSource, Transform scoreDestination)
    {
        GameController.AddAction ((RunnableAction.DoAction)delegate() {
            Vector2 loc = scoreSource.position;
            
            GameObject animation = Instantiate(animationPrefab);
            animation.transform.parent = transform;
            
            DisablePlayerCards();
            animation.GetComponent<PlayScoreAnimation> ().ShowScoreCanSkip (GameController, scoreType, amount, scoreDestination, delegate() {
                UpdateScore(userInfo, totalScore);
                EnablePlayerCards();
            });
            
            animation.transform.position = loc;
        });
    }

    /// <summary>
    /// Runs immediately rather than queued; used for heels, whose completion leaves the hand
    /// disabled.
    /// </summary>
    private void ShowAnimation (IDictionary<string, object> userInfo, int totalScore, GameObject animationPrefab, CribbageGame.ScoreType scoreType, Transform scorePosition)
    {
        GameObject animation = Instantiate (animationPrefab);
        animation.transform.parent = transform;

        DisablePlayerCards ();
        animation.GetComponent<PlayScoreAnimation> ().ShowScore (GameController, scoreType, scorePosition, delegate() {
            UpdateScore (userInfo, totalScore);
            if (scoreType != CribbageGame.ScoreType.Heels) {
                // During heel animations, don't reenable the players cards until the count is done
                EnablePlayerCards ();
            }
        });
    }
    
    private void AnimateParticles(GameObject particlesPrefab, Transform source)
    {
        GameObject particles = Instantiate (particlesPrefab);
        particles.transform.parent = transform;
        particles.transform.position = source.position;
    }

	/// <summary>
	/// Copies the incoming info so adding the total score never touches the original dictionary;
	/// Add throws if it already has that key.
	/// </summary>
	private void UpdateScore(IDictionary<string, object> oldUserInfo, int totalScore)
	{
        Dictionary<string, object> userInfo = new Dictionary<string, object>(oldUserInfo);
        userInfo.Add (GameAnimations.TotalScoreKey, totalScore);
        NotificationCenter.DefaultCenter.PostNotification (GameAnimations.PlayerScoreAnimationCompleteNotification, this, userInfo);
	}
	
	/// <summary>
	/// Scores tied to the card just played; all other types return false.
	/// </summary>
	private static bool IsScoreForCard(CribbageGame.ScoreType scoreType)
	{
		switch(scoreType)
		{
            case CribbageGame.ScoreType.FourOfAKind:
            case CribbageGame.ScoreType.ThreeOfAKind:
            case CribbageGame.ScoreType.Pair:
            case CribbageGame.ScoreType.Run:
                return true;
            case CribbageGame.ScoreType.Fifteen:
            case CribbageGame.ScoreType.ThirtyOne:
            case CribbageGame.ScoreType.Go:
            case CribbageGame.ScoreType.LastCard:
                return false;
            default:
                return false;
		}
    }

    /// <summary>
    /// Maps the win state to its animation; an unknown state skips straight to the new-game prompt.
    /// </summary>
    private void GameOver (Notification note)
    {
        Player winner = note.UserInfo ["winner"] as Player;
        CribbageGame.WinState state = (CribbageGame.WinState)note.UserInfo ["winState"];
        GameObject gameOverAnimation;
        bool playerWon = false;

        switch (state) {
        case CribbageGame.WinState.NormalWin:
            gameOverAnimation = WinBasic;
            playerWon = true;
            break;
        case CribbageGame.WinState.SkunkWin:
            gameOverAnimation = WinSkunk;
            playerWon = true;
            break;
        case CribbageGame.WinState.DoubleSkunkWin:
            gameOverAnimation = WinDoubleSkunk;
            playerWon = true;
            break;
        case CribbageGame.WinState.NormalLoss:
            gameOverAnimation = LoseBasic;
            break;
        case CribbageGame.WinState.SkunkLoss:
            gameOverAnimation = LoseSkunk;
            break;
        case CribbageGame.WinState.DoubleSkunkLoss:
            gameOverAnimation = LoseDoubleSkunk;
            break;
        default:
            Debug.Log("Invalid Win State encountered while instantiating game over animation: " + state);
            gameOverAnimation = null;
            // PromptNewGame is an iterator, so it is run as a coroutine.
            GameController.AddAction((RunnableAction.DoAction)delegate() {
                StartCoroutine(PromptNewGame(winner));
            });
            break;
        }

        if (gameOverAnimation != null) {
            GameController.AddAction ((RunnableAction.DoAction)delegate() {
                GameObject animationInstance = Instantiate (gameOverAnimation);
                animationInstance.transform.parent = transform;
                animationInstance.GetComponent<GameOverAnimation> ().GameOverAnimationFinished += delegate(object sender, System.EventArgs e) {
                    // The ratings prompt is offered only after a win.
                    if (playerWon && RatingsPromptManager.Instance != null) {
                        RatingsPromptManager.Instance.ShowRatingsPromptMessage(false);
                    }
                    StartCoroutine (PromptNewGame (winner));
                };
            });
        }
	}

    private IEnumerator PromptNewGame(Player winner)
    {
        // Gives the win or loss animation time to be seen before the menu unlocks and the prompt
        // appears.
        yield return new WaitForSeconds(3.6f);
        if (MenuButton != null) {
            MenuButton.interactionEnabled = true;
        }

        System.Action showNewGamePrompt = delegate() {
            Dialog.ShowAlert(GameController.DialogParent, "You " + (winner == GameController.Human ? "won!" : "lost.") + " Play another game?", "Game Over", "YEAH!", "NO", AfterGameOverPrompt);
        };

		// With ads enabled the prompt waits for the interstitial to finish or fail to show; only a
		// completed ad is marked as shown.
		if (AdManager.Instance != null && !InAppPurchases.Instance.AdsRemoved) 
        {
			Enhance.SetOnCompleteCallback(delegate(string s1, string s2, string s3) {
				showNewGamePrompt.Invoke();
				AdManager.Instance.MarkInterstitialShown();
			});
			Enhance.SetOnFailedToShowCallback(delegate(string s1, string s2, string s3) {
				showNewGamePrompt.Invoke();
			});
			Enhance.ShowInterstitialAd("betweenGamesInterstitial");
		} else 
        {
			showNewGamePrompt.Invoke();
		}
    }

    void AfterGameOverPrompt (bool startNewGame)
    {
        if (startNewGame) {
            // A rematch reloads the scene and skips the intro.
            GameInstanceContainer.Instance.SkipIntro = true;
            UnityEngine.SceneManagement.SceneManager.LoadScene("GameScene");
        } else {
            GameController.SendMessage("LeaveGame");
        }
    }

    /// <summary>
    /// Only slow speed locks the hand during animations; EnablePlayerCards unlocks it at any speed.
    /// </summary>
    void DisablePlayerCards()
    {
        if (Settings.SlowGameSpeed) {
            HumanHandInput.enabled = false;
        }
    }

    void EnablePlayerCards()
    {
        HumanHandInput.enabled = true;
    }

    /// <summary>
    /// The hand becomes usable once the cut animation ends, after an extra 0.6s at slow speed.
    /// </summary>
    private void CutCardReadyForGrab(Notification note)
    {
        if (Settings.SlowGameSpeed) {
            GameController.AddWait(0.6f);
        }
        GameController.AddAction ((RunnableAction.DoAction)EnablePlayerCards);
    }

}
