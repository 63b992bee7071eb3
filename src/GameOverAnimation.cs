using UnityEngine;

public class GameOverAnimation : MonoBehaviour
{
	/// <summary>
	/// Raised by AnimationFinished, which no code here calls.
	/// </summary>
	public event System.EventHandler GameOverAnimationFinished;

    private void AnimationFinished ()
    {
        if (this.GameOverAnimationFinished != null) {
            this.GameOverAnimationFinished (this, new System.EventArgs ());
        }
    }
}
