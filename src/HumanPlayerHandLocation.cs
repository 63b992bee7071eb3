/*
 * Makes the human's hand the drag delegate for its DragCardInputHandler. A dragged card moves to
 * FloatingLayer while it is held above a line just below where the drag began, and back to the
 * hand at or below it. On release it is played if it was lifted high enough and the play is
 * accepted; otherwise it animates back. Game notifications turn card colliders on or off, so cards
 * can be touched only while a choice is expected.
 */
using Renratix.Ui;
using Renratix.Util;
using UnityEngine;

public class HumanPlayerHandLocation : PlayerHandLocation, DragCardInputHandler.DragDelegate
{
    public CardLocation FloatingLayer;

    /// <summary>
    /// Card y when the drag began; both thresholds are measured from it.
    /// </summary>
    private float cardStartY;

    protected override void Start()
    {
        base.Start();
        base.GetComponent<DragCardInputHandler>().Delegate = this;

        // Observe notifications that affect whether or not player hand cards can be selected
        NotificationCenter.DefaultCenter.AddObserver(DisableSelection, "CutPhaseBeginNotification");
        NotificationCenter.DefaultCenter.AddObserver(EnableSelection, "CribbageGameStarterCardDetermined");
        NotificationCenter.DefaultCenter.AddObserver(DisableSelection, "CribbageGameOver");
        NotificationCenter.DefaultCenter.AddObserver(EnableSelection, "HumanPlayerChooseCard");
        NotificationCenter.DefaultCenter.AddObserver(DisableSelection, "HumanPlayerCardChosen");
    }

    private void DisableSelection(Notification note)
    {
        foreach (var cardView in Cards)
        {
            cardView.GetComponent<Collider>().enabled = false;
        }
    }

    private void EnableSelection(Notification note)
    {
        foreach (var cardView in Cards)
        {
            // Cards marked CantPlay stay untouchable even when selection is enabled.
            cardView.GetComponent<Collider>().enabled = !cardView.CantPlay;
        }
    }

    void DragCardInputHandler.DragDelegate.DragBegan(CardView card)
    {
        cardStartY = card.transform.position.y;
        
        draggingCard = card;
    }
    
    CardLocation DragCardInputHandler.DragDelegate.GetDraggedCardLocation(CardView card)
    {
        // e.g. start y 2 and cardYHit 1: above 1 the card floats, at or below 1 it returns to the
        // hand.
        if (card.transform.position.y > (cardStartY - CardController.cardYHit))
        {
            if (card.Location != FloatingLayer)
            {
                var index = Cards.IndexOf(card);
                // Before the card first enters the floating layer, that layer's base order is set
                // to the card's order in the hand.
                FloatingLayer.CardsOrderInLayer = GetOrderInLayerForCard(card, index, GetAnimationContext());
            }
            
            return FloatingLayer;
        }
        else
        {
            return this;
        }
    }
    
    void DragCardInputHandler.DragDelegate.DragCanceled(CardView card)
    {
        draggingCard = null;
        // The card's location is cleared and set back to this hand inside one animation group, so
        // the relayout runs as one action.
        CardLocation.BeginAnimationGroup();
        card.Location = null;
        card.Location = this;
        CardLocation.EndAnimationGroup();
    }
    
    void DragCardInputHandler.DragDelegate.DragEnded(CardView card)
    {
        draggingCard = null;
        var context = GetAnimationContext();
        
        GetPositionForCard(card, 0, context);
        // A play is tried only when the card ends more than a tenth of cardYHit above its start,
        // e.g. 0.1 with cardYHit 1; a rejected play falls through to the return animation.
        if (card.transform.position.y > (cardStartY + CardController.cardYHit / 10f) && GameController.Human.UserTriesToPlayCard(card.Card))
        {
            return;
        }

        var actionRunner = GameController.GetComponent<GameActionRunner>();
        // Touch interception by the animation skipper is off while the card animates back, and a
        // queued action turns it on again.
        actionRunner.AnimationSkipper.InterceptsTouches = false;

        CardLocation.BeginAnimationGroup();
        card.Location = null;
        card.Location = this;
        CardLocation.EndAnimationGroup(true);

        GameController.AddAction(
            new RunnableAction(
                () => actionRunner.AnimationSkipper.InterceptsTouches = true
            )
        );
    }
    
    private CardView draggingCard;

    protected override IAction CreateActionForCardIfNecessary(CardView cardView, int index, AnimationContext context)
    {
        // Do not animate the dragged card because it is already where we want it
        if (cardView == draggingCard)
        {
            return null;
        }
        
        return base.CreateActionForCardIfNecessary(cardView, index, context);
    }
}
