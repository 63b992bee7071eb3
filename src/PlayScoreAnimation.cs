using UnityEngine;
using Renratix;
using Renratix.Ui;
using Renratix.Util;

/// <summary>
/// Arranges and performs the animations used to display a player score 
/// move from the scoreboard.
/// </summary>
public class PlayScoreAnimation : MonoBehaviour
{
    public SpriteRenderer Type;
    public SpriteRenderer Plus;
    public SpriteRenderer Digit1;
    public SpriteRenderer Digit2;
    public Transform ParticleEffect;
    public Sprite[] Digits = new Sprite[10];

    public Sprite FourOfAKind;
    public Sprite ThreeOfAKind;
    public Sprite Pair;
    public Sprite Run;
    public Sprite Fifteen;
    public Sprite ThirtyOne;
    public Sprite Go;
    public Sprite LastCard;
    public Sprite Flush;
    public Sprite Nobs;

    public AudioClip GetPointsSound;

    /// <summary>
    /// The wait until animation finished, used when the user can skip an animation.
    /// </summary>
    /// <value>The wait until animation finished.</value>
    private WaitUntilSignaledAction WaitUntilAnimationFinished;

    private Transform target;
    private System.Action onComplete;

    public void Awake ()
    {
        // Signaled by whatever triggers "Skip" or by AnimationFinished; queued waits on it hold
        // the game's action runner.
        WaitUntilAnimationFinished = new WaitUntilSignaledAction (null, AnimationFinished, "Skip");
    }

    /// <summary>
    /// Shows the score.
    /// </summary>
    /// <param name="gameController">Game controller.</param>
    /// <param name="scoreType">Score type.</param>
    /// <param name="scorePosition">Score position.</param>
    /// <param name="onComplete">On complete.</param>
    public void ShowScore (GameController gameController, CribbageGame.ScoreType scoreType, Transform scorePosition, System.Action onComplete)
    {
        this.onComplete = onComplete;

        // Reset so a wait queued below blocks until this animation finishes.
        WaitUntilAnimationFinished.Signaled = false;

        // If the game speed is slow, always pause the gameController until the animation finishes
        // If the game is ending, always pause the gameController until the animation finishes
        if (Settings.SlowGameSpeed || gameController.Game.IsEnding ()) {
            // At slow speed or game end, taps cannot skip past the wait; Finishable is restored
            // once the animation signals.
            gameController.GetComponent<GameActionRunner> ().Finishable = false;
            gameController.AddAction(WaitUntilAnimationFinished.ThenRun(delegate {
                gameController.GetComponent<GameActionRunner> ().Finishable = true;
            }));
        }

        // Move animation to the card
		Vector3 particlePosition = ParticleEffect.transform.position;
		Vector3 cardPosition = scorePosition.transform.position;
		// Shifts the whole animation so its particle effect sits on the score position, e.g.
		// particle at (1,0) and target at (3,2) move it by (2,2).
		Vector3 delta = cardPosition - particlePosition;
		transform.position += delta;
        target = scorePosition;
    }

	public void ShowScore(GameController gameController, CribbageGame.ScoreType scoreType, int count, Transform scorePosition, System.Action onComplete)
	{
        if (Digit1 != null) {
            // Shows up to two digits: 14 uses sprites 1 and 4. Values of 99 or more, or two digits
            // without Digit2, only log and keep the prefab sprites.
            if (count > 0) {
                if (count < 10) {
                    Digit1.sprite = Digits [count];
                    if (Digit2 != null) {
                        Digit2.gameObject.SetActive (false);
                    }
                } else if (count < 99 && Digit2 != null) {
                    Digit1.sprite = Digits [count / 10];
                    Digit2.sprite = Digits [count % 10];
                } else {
                    Debug.Log ("Invalid score: " + count);
                }
            } else if (count == 0) {
                Digit1.sprite = Digits [0];
                if (Digit2 != null) {
                    Digit2.gameObject.SetActive (false);
                }
            } else {
                Debug.Log ("Invalid score: " + count);
            }
        }

        this.onComplete = onComplete;

        if (Type != null) {
            Sprite sprite = GetSpriteForScoreType (scoreType);
            if (sprite == null) {
                Debug.Log ("No score animation available for " + scoreType);
                Type.gameObject.SetActive (false);
            } else {
                Type.sprite = sprite;
            }
        }

        this.target = scorePosition;
		
		WaitUntilAnimationFinished.Signaled = false;

		// If the game speed is slow, always pause the gameController until the animation finishes
		// If the game is ending, always pause the gameController until the animation finishes
		if (Settings.SlowGameSpeed || gameController.Game.IsEnding()) {
			gameController.GetComponent<GameActionRunner> ().Finishable = false;
			gameController.AddAction(WaitUntilAnimationFinished.ThenRun(delegate {
				gameController.GetComponent<GameActionRunner> ().Finishable = true;
			}));
		}
	}

    public void ShowScoreCanSkip(GameController gameController, CribbageGame.ScoreType scoreType, int count, Transform scorePosition, System.Action onComplete)
    {
        if (Digit1 != null) {
            if (count > 0) {
                if (count < 10) {
                    Digit1.sprite = Digits [count];
                    if (Digit2 != null) {
                        Digit2.gameObject.SetActive (false);
                    }
                } else if (count < 99 && Digit2 != null) {
                    Digit1.sprite = Digits [count / 10];
                    Digit2.sprite = Digits [count % 10];
                } else {
                    Debug.Log ("Invalid score: " + count);
                }
            } else if (count == 0) {
                Digit1.sprite = Digits [0];
                if (Digit2 != null) {
                    Digit2.gameObject.SetActive (false);
                }
            } else {
                Debug.Log ("Invalid score: " + count);
            }
        }

        this.onComplete = onComplete;

        if (Type != null) {
            Sprite sprite = GetSpriteForScoreType (scoreType);
            if (sprite == null) {
                Debug.Log ("No score animation available for " + scoreType);
                Type.gameObject.SetActive (false);
            } else {
                Type.sprite = sprite;
            }
        }

        this.target = scorePosition;

        // Pre-signaled, so anything waiting on this animation does not hold the game; the
        // tap-to-skip path relies on this.
        WaitUntilAnimationFinished.Signaled = true;
    }

	private Sprite GetSpriteForScoreType(CribbageGame.ScoreType scoreType)
	{
		switch(scoreType)
		{
            case CribbageGame.ScoreType.FourOfAKind:
                return FourOfAKind;
            case CribbageGame.ScoreType.ThreeOfAKind:
                return ThreeOfAKind;
            case CribbageGame.ScoreType.Pair:
                return Pair;
            case CribbageGame.ScoreType.Run:
                return Run;
            case CribbageGame.ScoreType.Fifteen:
                return Fifteen;
            case CribbageGame.ScoreType.ThirtyOne:
                return ThirtyOne;
            case CribbageGame.ScoreType.Go:
                return Go;
            case CribbageGame.ScoreType.LastCard:
                return LastCard;
            case CribbageGame.ScoreType.Flush:
                return Flush;
            case CribbageGame.ScoreType.Nobs:
                return Nobs;
            default:
                return null;
		}
	}
	
	/// <summary>
	/// Runs the callback at most once, whether the score reaches the box or the animation ends
	/// first.
	/// </summary>
	private void RunOnComplete()
	{
        if (this.onComplete != null)
        {
            this.onComplete ();
            this.onComplete = null;
        }
    }

    /// <summary>
    /// Completes, releases waiters, then destroys this object.
    /// </summary>
    private void AnimationFinished()
    {
        RunOnComplete ();
        WaitUntilAnimationFinished.Signaled = true;
        
        Destroy (this.gameObject);
    }

    private void ScoreAnimatedToScoreBox()
	{
        if (this.GetPointsSound != null)
        {
            AudioSource.PlayClipAtPoint(this.GetPointsSound, Vector3.zero);
        }
        RunOnComplete();
	}
    
    private void BeginAnimateScoreToBox(float duration)
    {
        this.GetActionRunner().RunInParallel = true;
        // The move runs alongside other actions on this object instead of after them.
        this.AddAction(new MoveAction(transform, duration, target.position).EaseIn());
    }

    private void PlayParticles()
    {
        if (this.ParticleEffect != null)
        {
            this.ParticleEffect.gameObject.SetActive(true);
        }
    }
}
