/*
 * Toggles a card's selection with a tap: focus follows the finger across cards, and releasing over
 * a focused card flips its Selected flag. Canceling or releasing clears focus, and only one card
 * is focused at a time because the setter unfocuses the previous one.
 */
using UnityEngine;

public class SelectCardInputHandler : CardLocationInputHandler
{
    private CardView focusedCard;
    
    protected CardView FocusedCard
    {
        get
        {
            return focusedCard;
        }
        set
        {
            if (value != focusedCard)
            {
                if (focusedCard != null)
                {
                    focusedCard.Focused = false;
                }
                
                focusedCard = value;
                
                if (focusedCard != null)
                {
                    focusedCard.Focused = true;
                }
            }
        }
    }

    public override void TouchBegan(CardController controller, Renratix.Ui.ConcreteTouch touch, CardView view)
    {
        FocusedCard = view;
    }

    public override void TouchMoved(CardController controller, Renratix.Ui.ConcreteTouch touch)
    {
        FocusedCard = controller.HitTest(touch);
    }

    public override void TouchCanceled(CardController controller, Renratix.Ui.ConcreteTouch touch)
    {
        FocusedCard = null;
    }

    public override void TouchEnded(CardController controller, Renratix.Ui.ConcreteTouch touch)
    {
        // Releasing with no focused card changes nothing.
        if (FocusedCard != null)
        {
            var cardView = FocusedCard;
            // Focus is cleared before the toggle, so the card is already unfocused when its
            // selection flips.
            FocusedCard = null;
            cardView.Selected = !cardView.Selected;
        }
    }
}
