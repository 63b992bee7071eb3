/*
 * Lets a sprite button sit inside a scrolling area. Each touch event drives the button's own press
 * handling from the first touch's phase, is then passed to the assigned ScrollController, and is
 * always reported as handled.
 */
using UnityEngine;
using Renratix.Ui;

public class ScrollableSpriteButton : SpriteButton
{
    public ScrollController Scroller;

    public override bool TouchEvent(Renratix.Ui.TouchEvent touchEvent, ConcreteTouch[] touches)
    {
        switch (touches[0].Phase)
        {
            case TouchPhase.Began:
				base.TouchBegan(touches[0]);
                break;
            case TouchPhase.Moved:
				base.TouchMoved(touches[0]);
                break;
            case TouchPhase.Ended:
				base.TouchEnded(touches[0]);
                break;
            case TouchPhase.Canceled:
                base.TouchCanceled(touches[0]);
                break;
        }

        //send the touch events to the scroller (we don't care about stationary).
        if (Scroller != null)
        {
            Scroller.TouchEvent(touchEvent, touches);
        }

        return true;
    }
}
