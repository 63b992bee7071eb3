using UnityEngine;
using Renratix.Ui;

public abstract class CardLocationInputHandler : MonoBehaviour
{
    public abstract void TouchBegan (CardController controller, ConcreteTouch touch, CardView view);
    public abstract void TouchMoved (CardController controller, ConcreteTouch touch);
    public abstract void TouchCanceled (CardController controller, ConcreteTouch touch);
    public abstract void TouchEnded (CardController controller, ConcreteTouch touch);
}

/// <summary>
/// On the discard pile, touching a card asks the human player to take it back; touches on no card
/// are ignored.
/// </summary>
public class DiscardCardInputHandler : CardLocationInputHandler
{
    public AudioClip touchEndedAudioClip;

    public override void TouchBegan (CardController controller, ConcreteTouch touch, CardView view)
    {
        if (view != null)
        {
            view.Location.GameController.Human.UserTriesToUnplayCard(view.Card);
        }
    }

    public override void TouchMoved(CardController controller, ConcreteTouch touch)
    {

    }

    public override void TouchCanceled(CardController controller, ConcreteTouch touch)
    {

    }

    public override void TouchEnded (CardController controller, ConcreteTouch touch)
    {
        if (touchEndedAudioClip)
        {
            AudioSource.PlayClipAtPoint(touchEndedAudioClip, Vector3.zero);
        }
    }
}
