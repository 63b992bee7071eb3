/*
 * Turns touches on a location's cards into either tap-to-play or drag-to-play, as chosen by
 * Settings.TapStyleIsDrag. In tap style, focus follows the finger and releasing plays the focused
 * card. In drag style, a touched card follows the finger until it has moved far enough to count as
 * a drag. The DragDelegate is then told that the drag began, chooses the card's location on each
 * move, and is told when the drag ends or is canceled, so a delegate must be set before a drag
 * starts.
 */
using Renratix.Ui;
using UnityEngine;

public class DragCardInputHandler : CardLocationInputHandler
{
    public AudioClip dragStartAudioClip;
    public AudioClip dragEndAudioClip;
    
    /// <summary>
    /// Implemented by the location that owns the dragged cards; GetDraggedCardLocation is asked on
    /// every move and may return a different location.
    /// </summary>
    public interface DragDelegate
    {
        void DragBegan(CardView card);
        CardLocation GetDraggedCardLocation(CardView card);
        void DragCanceled(CardView card);
        void DragEnded(CardView card);
    }
    
    /// <summary>
    /// Position when the card gained focus; drag distance is measured from here.
    /// </summary>
    private Vector3 focusedCardOriginalLocation;
    private CardView draggedCard;
    private CardView focusedCard;
    private DragDelegate dragDelegate;
    
    /// <summary>
    /// A drag starts once travel exceeds these values: 0 in the middle of a hand, 0.2 when pulling
    /// the first card left or the last card right.
    /// </summary>
    private const float StopSelectingFromAllCardsThreshold = 0f;
    private const float StopSelectingFromAllCardsOnEdgeThreshold = 0.2f;
    
    /// <summary>
    /// Only cards whose location uses this handler can be focused; any other card clears focus. The
    /// previous card is unfocused first.
    /// </summary>
    protected CardView FocusedCard
    {
        get
        {
            return focusedCard;
        }
        set
        {
            if (focusedCard != value)
            {
                if (focusedCard != null)
                {
                    focusedCard.Focused = false;
                }
                
                if (value != null && value.Location.InputHandler == this)
                {
                    focusedCard = value;
                }
                else
                {
                    focusedCard = null;
                }
                
                if (focusedCard != null)
                {
                    focusedCard.Focused = true;
                    focusedCardOriginalLocation = focusedCard.transform.position;
                }
            }
        }
    }
    
    public DragDelegate Delegate
    {
        get
        {
            return dragDelegate;
        }

        set
        {
            dragDelegate = value;
        }
    }

    public override void TouchBegan(CardController controller, Renratix.Ui.ConcreteTouch touch, CardView view)
    {
        FocusedCard = view;
        if (Settings.TapStyleIsDrag)
        {
            if (dragStartAudioClip)
                AudioSource.PlayClipAtPoint(dragStartAudioClip, Vector3.zero);
        }
    }

    public override void TouchMoved(CardController controller, Renratix.Ui.ConcreteTouch touch)
    {
        // Tap style: focus follows whatever card is under the finger.
        if (!Settings.TapStyleIsDrag)
        {
            FocusedCard = controller.HitTest(touch);
        }
        else
        {
            float deltaX = touch.Position.x - touch.PreviousPosition.x;
            float deltaY = touch.Position.y - touch.PreviousPosition.y;
            // Before a drag starts, the focused card moves with the finger. e.g. the first of
            // several cards pulled left by 0.1 stays under 0.2 and keeps following, while a card
            // alone in its location starts dragging on the first move, because any distance
            // exceeds -1.
            if (draggedCard == null && FocusedCard != null)
            {
                Vector3 cardPosition = FocusedCard.transform.position;
                Vector3 newCardPosition = cardPosition + new Vector3(deltaX, deltaY, 0);
                float distanceTraveled = (focusedCardOriginalLocation - newCardPosition).magnitude;
                int selectedCardIndex = FocusedCard.Location.Cards.IndexOf(FocusedCard);
                int totalCardCount = FocusedCard.Location.Cards.Count;
                
                float decisionDistance;
                if (totalCardCount == 1)
                {
                    decisionDistance = -1;
                }
                else
                {
                    bool movingLeftAndFirst = deltaX < 0 && selectedCardIndex == 0;
                    bool movingRightAndLast = deltaX > 0 && selectedCardIndex == totalCardCount - 1;
                    
                    if (movingLeftAndFirst || movingRightAndLast)
                    {
                        decisionDistance = StopSelectingFromAllCardsOnEdgeThreshold;
                    }
                    else
                    {
                        decisionDistance = StopSelectingFromAllCardsThreshold;
                    }
                }
                
                if (distanceTraveled > decisionDistance)
                {
                    draggedCard = FocusedCard;
                    FocusedCard = null;
    
                    // The card is put back to its pre-move position because the drag branch below
                    // adds this move's delta, so the card moves once, not twice.
                    draggedCard.transform.position = cardPosition;
                    dragDelegate.DragBegan(draggedCard);                
                }
                else
                {
                    FocusedCard.transform.position = newCardPosition;
                }
            }
            
            if (draggedCard != null)
            {
                draggedCard.transform.position += new Vector3(deltaX, deltaY, 0);
                // The location change is wrapped in a composite animation group, so the relayouts
                // it causes run as one action.
                CardLocation.BeginAnimationGroup();
                draggedCard.Location = dragDelegate.GetDraggedCardLocation(draggedCard);
                CardLocation.EndAnimationGroup(true);
            }
            
        }
    }

    public override void TouchCanceled(CardController controller, Renratix.Ui.ConcreteTouch touch)
    {
        // Cancel drops focus and, in drag style, lets the delegate return the card.
        FocusedCard = null;
        if (Settings.TapStyleIsDrag && draggedCard != null)
        {
            dragDelegate.DragCanceled(draggedCard);
            draggedCard = null;
        }
    }

    public override void TouchEnded(CardController controller, Renratix.Ui.ConcreteTouch touch)
    {
        // In tap style, focus is cleared before trying to play the card; otherwise any drag is
        // handed to the delegate and the end sound plays.
        if (!Settings.TapStyleIsDrag && FocusedCard != null)
        {
            var cardView = FocusedCard;
            FocusedCard = null;
            cardView.Location.GameController.Human.UserTriesToPlayCard(cardView.Card);
            AudioSource.PlayClipAtPoint(dragStartAudioClip, Vector3.zero);
        }
        else
        {
            FocusedCard = null;
            if (draggedCard != null)
            {
                dragDelegate.DragEnded(draggedCard);
                draggedCard = null;
            }
            
            if (dragEndAudioClip)
                AudioSource.PlayClipAtPoint(dragEndAudioClip, Vector3.zero);
        }
    }
}
