/*
 * Keeps an ordered list of card views for one place on the table and moves them into that place's
 * layout, either at once or as queued animation actions. Adding or removing a card records where
 * it came from in a reusable AnimationContext. The location then either snaps every card into
 * place or builds per-card actions from overridable getters for parent, position, scale, rotation,
 * layer, order and facing. Static Begin/EndAnimationGroup calls nest: while any group is open, a
 * location that needs animating is queued once, and when the outermost group closes all their
 * actions are joined into one action for an ActionRunner. Focus and selection notifications, which
 * are observed only after InputHandler is first read, lift cards that belong to this location.
 */
using System.Collections.Generic;
using Renratix.Ui;
using Renratix.Util;
using UnityEngine;

public class CardLocation : MonoBehaviour
{
    public GameController GameController;

    public CardController CardController;

    /// <summary>
    /// Set the first time InputHandler is read; OnDestroy uses it to decide whether an observer
    /// must be removed.
    /// </summary>
    private bool observingInputNotifications;

    public float DefaultAnimationTime = 0.5f;
    
    public CardView.CardLayer CardLayer;

    /// <summary>
    /// Base sort order for this location; each card's order is this value plus its index in Cards.
    /// </summary>
    public int CardsOrderInLayer;
    
    /// <summary>
    /// Fraction of a card's move duration after which its parent, layer and order switch, e.g. 0.5
    /// with a 0.5 s move gives 0.25 s.
    /// </summary>
    public float OrderChangeTime;

    /// <summary>
    /// Applied to the x and y scale of each card; z stays 1.
    /// </summary>
    public float CardScale = 1;
    
    /// <summary>
    /// True while this location is in the pending group list, so it is added at most once per
    /// group.
    /// </summary>
    private bool moveCardsIntoPlaceQueued;

    /// <summary>
    /// Reading this property also starts listening for card focus and selection notifications, once
    /// per instance; it yields null when no CardLocationInputHandler component is attached.
    /// </summary>
    public CardLocationInputHandler InputHandler
    {
        get
        {
            if (!observingInputNotifications)
            {
                observingInputNotifications = true;
                StartObservingInputNotifications();
            }
            
            return GetComponent<CardLocationInputHandler>();
        }
    }

    private void OnDestroy()
    {
        if (observingInputNotifications)
        {
            NotificationCenter.DefaultCenter.RemoveObserver(this);
        }
    }

    /// <summary>
    /// Shared by all locations: the current nesting depth of animation groups and the locations
    /// waiting for the outermost group to close.
    /// </summary>
    private static int animationGroupLevel = 0;
    private static List<CardLocation> cardLocationsToAnimate = new List<CardLocation>();

    /// <summary>
    /// Clears leftover group state whenever a game is initialized, so an unbalanced Begin/End from
    /// an earlier game cannot keep animations queued.
    /// </summary>
    static CardLocation()
    {
        NotificationCenter.DefaultCenter.AddObserver(ResetAnimationGroups, "GameControllerGameInitialized");
    }

    private static void ResetAnimationGroups(Notification note)
    {
        animationGroupLevel = 0;
        cardLocationsToAnimate.Clear();
    }
    
    public static void BeginAnimationGroup()
    {
        animationGroupLevel++;
    }
    
    /// <summary>
    /// Only closing the outermost group builds each queued location's actions and joins them with
    /// And into one action; e.g. two nested Begin calls need two End calls before anything runs.
    /// Calling End more often than Begin throws.
    /// </summary>
    public static void EndAnimationGroup(bool composite = false, ActionRunner actionRunner = null)
    {
        animationGroupLevel--;
        
        if (animationGroupLevel == 0)
        {
            // The pending list is detached before use, so the static list is empty again for any
            // new group.
            var cardLocationsToAnimateNow = cardLocationsToAnimate;
            cardLocationsToAnimate = new List<CardLocation>();
            
            foreach (var cardLocation in cardLocationsToAnimateNow)
            {
                // Flags are cleared before actions are built, so every location can be queued
                // again by a later group.
                cardLocation.moveCardsIntoPlaceQueued = false;
            }

            IAction action = null;
            foreach (var cardLocation in cardLocationsToAnimateNow)
            {
                var newAction = cardLocation.AnimateCardsIntoPlaceImmediate();
                if (newAction != null)
                {
                    if (action == null)
                    {
                        action = newAction;
                    }
                    else
                    {
                        action = action.And(newAction);
                    }
                }
            }
            
            if (action != null)
            {
                // The list has at least one entry here, because a non-null action came from one of
                // its locations; that location's GameController supplies the runner when none is
                // passed, and composite is handed to AddAction unchanged.
                if (actionRunner == null)
                {
                    actionRunner = cardLocationsToAnimateNow[0].GameController.GetActionRunner();
                }
                actionRunner.AddAction(action, composite);
            }
            
        }
        else if (animationGroupLevel < 0)
        {
            throw new System.InvalidOperationException("Animation group underflow");
        }
    }

    private void StartObservingInputNotifications()
    {
        NotificationCenter.DefaultCenter.AddObserver(FocusChanged, "CardFocusChanged");
        NotificationCenter.DefaultCenter.AddObserver(SelectedChanged, "CardSelectedChanged");
    }
    
    /// <summary>
    /// Card notifications arrive for every card in the game; only those sent by cards in this
    /// location are handled.
    /// </summary>
    private void FocusChanged(Notification note)
    {
        if (Cards.Contains(note.Sender as CardView))
        {
            OnFocusChanged(note.Sender as CardView);
        }
    }

    private void SelectedChanged(Notification note)
    {
        if (Cards.Contains(note.Sender as CardView))
        {
            OnSelectedChanged(note.Sender as CardView);
        }
    }
    
    private List<CardView> cards;
    
    /// <summary>
    /// Created on first access; a card's position in this list is the index passed to every layout
    /// getter.
    /// </summary>
    public List<CardView> Cards
    {
        get
        {
            if (cards == null)
            {
                cards = new List<CardView>();
            }
            
            return cards;
        }
    }

    public void AddCard(CardView cardView, CardLocation priorLocation, bool animate = true)
    {
        Cards.Add(cardView);
        OnCardAdded(cardView, priorLocation, animate);
    }
    
    public void RemoveCard(CardView cardView, bool animate = true)
    {
        Cards.Remove(cardView);
        OnCardRemoved(cardView, animate);
    }
    
    /// <summary>
    /// The prior location is stored so that layout code can tell newly arrived cards, whose old
    /// location differs, from cards already here.
    /// </summary>
    protected virtual void   OnCardAdded(CardView cardView, CardLocation priorLocation, bool animate)
    {
        GetAnimationContext().OldLocation[cardView] = priorLocation;
        
        if (!animate)
        {
            MoveCardsIntoPlace();
        }
        else
        {
            AnimateCardsIntoPlace();
        }

        var collider = cardView.GetComponent<Collider>();
        if (collider)
        {
            // Colliders of added cards are enabled only when this location has an input handler;
            // reading InputHandler here also starts notification observation.
            collider.enabled = InputHandler != null;
        }
    }

    /// <summary>
    /// Removal relays out the cards that remain, whose indices can shift down by one.
    /// </summary>
    protected virtual void OnCardRemoved(CardView cardView, bool animate)
    {
        if (!animate)
        {
            MoveCardsIntoPlace();
        }
        else
        {
            AnimateCardsIntoPlace();
        }
    }
    
    protected virtual void OnFocusChanged(CardView cardView)
    {
        MoveCardUp(cardView);
    }

    protected virtual void OnSelectedChanged(CardView cardView)
    {
        MoveCardUp(cardView);
    }
    
    /// <summary>
    /// Lift distances for focused or selected cards, along the card's own up axis.
    /// </summary>
    private const float MoveUpWhenFocusedDistance = 0.5f;
    private const float MoveUpWhenSelectedDistance = 1f;

    /// <summary>
    /// Focus takes precedence over selection: selected and focused lifts 0.5, selected only lifts
    /// 1, focused only lifts 0.5, and neither lifts 0.
    /// </summary>
    private void MoveCardUp(CardView cardView)
    {
        if (cardView.Selected)
        {
            if (cardView.Focused)
            {
                MoveCardUp(cardView, MoveUpWhenFocusedDistance);
            }
            else
            {
                MoveCardUp(cardView, MoveUpWhenSelectedDistance);
            }
        }
        else if (cardView.Focused)
        {
            MoveCardUp(cardView, MoveUpWhenFocusedDistance);
        }
        else
        {
            MoveCardUp(cardView, 0f);
        }
    }

    /// <summary>
    /// Places the card at its layout position, computed with a null context, plus the lift, setting
    /// the transform directly without animation. The box collider's center moves down by the same
    /// distance, opposite to the lift, and returns to zero when the card is lowered.
    /// </summary>
    private void MoveCardUp(CardView cardView, float distance)
    {
        int index = Cards.IndexOf(cardView);
        
        var move = GetPositionForCard(cardView, index, null);
        var rotation = GetRotationForCard(cardView, index, null);

        if (distance != 0f)
        {
            move += rotation * Vector3.up * distance;
        }

        cardView.transform.position = move;
        ((BoxCollider)cardView.GetComponent<Collider>()).center = distance != 0f ? Vector3.down * distance : Vector3.zero;
    }

    /// <summary>
    /// Scratch state passed to every layout getter during one layout pass: the animation time and
    /// each card's previous location.
    /// </summary>
    protected class AnimationContext
    {
        public float AnimationTime;
        
        public readonly Dictionary<CardView, CardLocation> OldLocation = new Dictionary<CardView, CardLocation>();
        
        public AnimationContext(CardLocation location)
        {
            ResetToDefaults(location);
        }
        
        /// <summary>
        /// After a pass, the time returns to DefaultAnimationTime and every current card is
        /// recorded as already being here, so only cards added afterwards show a different old
        /// location.
        /// </summary>
        public virtual void ResetToDefaults(CardLocation location)
        {
            AnimationTime = location.DefaultAnimationTime;
            OldLocation.Clear();
            foreach (var view in location.Cards)
            {
                OldLocation[view] = location;
            }
        }
    }
    
    private AnimationContext reusableAnimationContext;

    /// <summary>
    /// One context is reused for the location's lifetime; subclasses can supply a derived type
    /// through CreateAnimationContext.
    /// </summary>
    protected AnimationContext GetAnimationContext()
    {
        if (reusableAnimationContext == null)
        {
            reusableAnimationContext = CreateAnimationContext();
        }
        
        return reusableAnimationContext;
    }
    
    protected virtual AnimationContext CreateAnimationContext()
    {
        return new AnimationContext(this);
    }

    /// <summary>
    /// Outside a group the actions are queued at once; inside a group the location is queued just
    /// once and animated when the outermost group closes.
    /// </summary>
    protected void AnimateCardsIntoPlace()
    {
        if (animationGroupLevel == 0)
        {
            GameController.AddAction(AnimateCardsIntoPlaceImmediate());
        }
        else if (!moveCardsIntoPlaceQueued)
        {
            cardLocationsToAnimate.Add(this);
            moveCardsIntoPlaceQueued = true;
        }
    }
    
    /// <summary>
    /// Snaps every card straight to its layout values with the animation time set to 0, then resets
    /// the context.
    /// </summary>
    public virtual void MoveCardsIntoPlace()
    {
        var context = GetAnimationContext();
        context.AnimationTime = 0;
        
        int i = 0;
        foreach (var view in Cards)
        {
            var viewTransform = view.transform;

            viewTransform.parent = GetTransformParent(view, i, context);
            viewTransform.position = GetPositionForCard(view, i, context);
            viewTransform.localScale = GetScaleForCard(view, i, context);
            viewTransform.rotation = GetRotationForCard(view, i, context);
            view.Layer = GetLayerForCard(view, i, context);
            view.OrderInLayer = GetOrderInLayerForCard(view, i, context);
            // Facing is shown by activating exactly one of the face and back objects.
            if (GetFrontFacing(view, i, context)) 
            {
                view.FaceActive = true;
                view.BackActive = false;
            }
            else
            {
                view.FaceActive = false;
                view.BackActive = true;
            }
            
            i++;
        }
        
        context.ResetToDefaults(this);
    }

    /// <summary>
    /// Builds one action for each card whose layout differs from its current state and joins them
    /// with And; returns null when no card needs to change. A joined DurationAction is eased once
    /// as a whole.
    /// </summary>
    protected virtual IAction AnimateCardsIntoPlaceImmediate()
    {
        var context = GetAnimationContext();
        IAction moveActions = null;

        int i = 0;
        foreach (var view in Cards)
        {
            var moveToPosition = CreateActionForCardIfNecessary(view, i, context);
            if (moveToPosition != null)
            {
                if (moveActions == null)
                {
                    moveActions = moveToPosition;
                }
                else
                {
                    moveActions = moveActions.And(moveToPosition);
                }
            }

            i++;
        }

        if (moveActions is DurationAction)
        {
            moveActions = EaseMoveActions((DurationAction)moveActions);
        }
        
        context.ResetToDefaults(this);
        
        return moveActions;
    }

    /// <summary>
    /// Default easing is a degree-4 polynomial; subclasses return the actions unchanged to keep
    /// their own easing.
    /// </summary>
    protected virtual IAction EaseMoveActions(DurationAction moveActions)
    {
        return moveActions.Ease(DistortTimeAction.PolynomialEaseFunction(4));
    }

    /// <summary>
    /// Compares every target value with the card's current state; if all of them match, no action
    /// is created.
    /// </summary>
    protected virtual IAction CreateActionForCardIfNecessary(CardView cardView, int index, AnimationContext context)
    {
        var parent = GetTransformParent(cardView, index, context);
        var position = GetPositionForCard(cardView, index, context);
        var scale = GetScaleForCard(cardView, index, context);
        var rotation = GetRotationForCard(cardView, index, context);
        var layer = GetLayerForCard(cardView, index, context);
        var orderInLayer = GetOrderInLayerForCard(cardView, index, context);
        var frontFacing = GetFrontFacing(cardView, index, context);

        var cardViewTransform = cardView.transform;
        bool somethingChanged =
            parent != cardViewTransform.parent ||
            position != cardViewTransform.position ||
            scale != cardViewTransform.localScale ||
            rotation != cardViewTransform.rotation ||
            layer != cardView.Layer ||
            orderInLayer != cardView.OrderInLayer ||
            frontFacing != (cardView.FaceActive && !cardView.BackActive);
            
        if (somethingChanged)
        {
            return CreateActionForCard(cardView, index, parent, position, scale, rotation, layer, orderInLayer, frontFacing, context);
        }
        
        return null;
    }

    /// <summary>
    /// When only the transform changes, the transform action is returned alone. Otherwise the
    /// target side is shown first, so both sides are briefly active. Parent, layer and order then
    /// switch after OrderChangeTime times the move duration, alongside the move, and the old side
    /// is hidden at the end.
    /// </summary>
    protected virtual IAction CreateActionForCard(CardView cardView, int index, Transform parent, Vector3 position, Vector3 scale, Quaternion rotation, CardView.CardLayer layer, int orderInLayer, bool frontFacing, AnimationContext context)
    {
        var move = CreateTransformActionForCard(cardView, index, position, scale, rotation, context);

        if (cardView.Layer != layer || cardView.OrderInLayer != orderInLayer || cardView.transform.parent != parent || frontFacing != (cardView.FaceActive && !cardView.BackActive))
        {
            return (
                new RunnableAction(() => {
                    if (frontFacing)
                    {
                        cardView.FaceActive = true;
                    }
                    else
                    {
                        cardView.BackActive = true;
                    }
                }, 0f)
                .Then(
                    new RunnableAction(() => {
                        cardView.transform.parent = parent;
                        cardView.Layer = layer;
                        cardView.OrderInLayer = orderInLayer;
                    }, OrderChangeTime * move.Duration).And(
                        move
                    )
                ).ThenRun(() => {
                    if (frontFacing)
                    {
                        cardView.BackActive = false;
                    }
                    else
                    {
                        cardView.FaceActive = false;
                    }
                })
            );
        }

        return move;
    }

    protected virtual IAction CreateTransformActionForCard(CardView cardView, int index, Vector3 position, Vector3 scale, Quaternion rotation, AnimationContext context)
    {
        // e.g. a context time of 0.5 with a speed modifier of 2 gives a 1 s move; a context time
        // of 0 gives 0 whatever the modifier.
        var time = context.AnimationTime * Settings.AnimationSpeedModifier;
        return new TransformAction(cardView.transform, time, position, scale, rotation);
    }

    /// <summary>
    /// Default layout: parented to this location, current position and rotation kept, face up, and
    /// order CardsOrderInLayer plus index, e.g. 10 + 2 = 12 for the third card.
    /// </summary>
    protected virtual Transform GetTransformParent(CardView view, int index, AnimationContext context)
    {
        return transform;
    }

    protected virtual Vector3 GetPositionForCard(CardView view, int index, AnimationContext context)
    {
        return view.transform.position;
    }

    protected virtual Quaternion GetRotationForCard(CardView view, int index, AnimationContext context)
    {
        return view.transform.rotation;
    }

    protected virtual Vector3 GetScaleForCard(CardView view, int index, AnimationContext context)
    {
        return new Vector3(CardScale, CardScale, 1f);
    }

    protected virtual CardView.CardLayer GetLayerForCard(CardView view, int index, AnimationContext context)
    {
        return CardLayer;
    }

    protected virtual int GetOrderInLayerForCard(CardView view, int index, AnimationContext context)
    {
        return CardsOrderInLayer + index;
    }

    protected virtual bool GetFrontFacing(CardView view, int index, AnimationContext context)
    {
        return true;
    }
}
