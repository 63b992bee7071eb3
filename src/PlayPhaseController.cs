/*
 * Drives the on-screen side of a cribbage play phase by reacting to notifications from
 * NotificationCenter. Start subscribes handlers for the phase starting and ending, each card
 * played, each new play and the human's turn to choose, and OnDestroy removes them. The handlers
 * keep the count widget in step with the current play and move played cards to the in-play
 * location. They dim or undim cards by whether they are played or can still be played, and show
 * one-time tutorials tracked in Stats. At phase end, both hands move back to their count locations
 * in one animation group.
 */
using Renratix.Ui;
using Renratix.Util;
using UnityEngine;

public class PlayPhaseController : MonoBehaviour
{
    public GameController GameController;
    public CardController CardController;

    public CardLocation InPlay;
    public CardLocation HumanCountHand;
    public CardLocation ComputerCountHand;

    public TextBox PlayCountText;
    public Animator PlayCountWidget;

    public GameObject PulsingPlayPrompt;
    public AnimateToPlayController AnimateToPlay;
    public GameObject TapStyleReminder;

    /// <summary>
    /// Text written into the reminder's TextBox when the tap style is not drag.
    /// </summary>
    private string tapStyleReminder = "Tap to play card";


    // ---------------------------------------------------------
    // MonoBehaviour
    // ---------------------------------------------------------
    private void Start()
    {
        NotificationCenter.DefaultCenter.AddObserver(
            new NotificationCenter.NotificationHandler(CardPlayed),
            "PlayCard",
            null,
            false
        );

        NotificationCenter.DefaultCenter.AddObserver(
            new NotificationCenter.NotificationHandler(PlayPhaseStarted),
            "StartPlayPhase",
            null,
            false
        );

        NotificationCenter.DefaultCenter.AddObserver(
            new NotificationCenter.NotificationHandler(PlayPhaseEnded),
            "EndPlayPhase",
            null,
            false
        );

        NotificationCenter.DefaultCenter.AddObserver(
            new NotificationCenter.NotificationHandler(NewPlayStarted),
            "NewPlayStarted",
            null,
            false
        );

        NotificationCenter.DefaultCenter.AddObserver(
          new NotificationCenter.NotificationHandler(PlayersTurn),
          "HumanPlayerChooseCard",
          null,
          false
        );

        // Hide the play count widget at the start
        PlayCountWidget.gameObject.SetActive(false);
    }


    // ---------------------------------------------------------
    // Memory Management
    // ---------------------------------------------------------
    private void OnDestroy()
    {
        // Removes every registration made in Start, so no handler runs against this destroyed
        // object.
        NotificationCenter.DefaultCenter.RemoveObserver(this);
    }


    // ---------------------------------------------------------
    // Handle notification
    // ---------------------------------------------------------
    private void PlayersTurn(Notification note)
    {
        // This tutorial shows at once, not through the action queue, and its flag is set straight
        // after so it appears only on the first turn ever.
        if (!Stats.Instance.GetHasSeenTutorial("ScoringFade"))
        {
            TutorialDialog.ShowMessage(GameController.DialogParent, "Score points by playing card combos that add up to 15 Points, and by playing Pairs, Straights, and Flushes.");
            Stats.Instance.SetHasSeenTutorial("ScoringFade", true);
        }

        // The prompt is queued on the game's ActionQueue so it appears in order after the actions
        // already waiting, not ahead of them.
        GameController.Game.ActionQueue.AddAction(new RunnableAction.DoAction(() =>
        {
            PulsingPlayPrompt.SetActive(true);

            if (!Stats.Instance.GetHasSeenTutorial("MoveToPlayMessage"))
            {
                Stats.Instance.SetHasSeenTutorial("MoveToPlayMessage", true);

                // Drag style gets an animated hint via coroutine; any other style gets the text
                // reminder instead, each only once per MoveToPlayMessage flag.
                if (Settings.TapStyleIsDrag)
                {
                    StartCoroutine(AnimateToPlay.BeginAnimating(0.5f));
                }
                else
                {
                    TapStyleReminder.SetActive(true);
                    TapStyleReminder.GetComponentInChildren<TextBox>().Text = tapStyleReminder;
                }
            }
        }));
    }

    private void PlayPhaseStarted(Notification note)
    {
        CribbageGame game = GameController.Game;
        // The count is seeded from the game's current play rather than forced to zero.
        PlayCountText.Text = game.GetCurrentPlay().GetTotalValue().ToString();
        // The widget was deactivated in Start, so it must be active before its Animator flag can
        // take effect.
        PlayCountWidget.gameObject.SetActive(true);
        PlayCountWidget.SetBool("IsVisible", true);
    }


    private void PlayPhaseEnded(Notification note)
    {
        // Only the Animator flag is cleared here; the object stays active.
        PlayCountWidget.SetBool("IsVisible", false);
        // Clears all dimming from the play so no card stays dimmed during counting.
        foreach (CardView cardView in CardController.CardViews)
        {
            CardController.UnDimCardView(cardView);
        }

        // Needs both earlier tutorials, and runs before the CountingFade check, so on the phase
        // end that first shows CountingFade this message waits for a later phase end.
        if (Stats.Instance.GetHasSeenTutorial("ScoringFade")
            && Stats.Instance.GetHasSeenTutorial("CountingFade")
            && !Stats.Instance.GetHasSeenTutorial("MoreHelpDialog"))
        {
            TutorialDialog.ShowMessage(GameController.DialogParent, "If you need more help, click the \"?\" Button.");
            Stats.Instance.SetHasSeenTutorial("MoreHelpDialog", true);
			AnalyticsEvents.CribbageTutorialFlowCompleted();
        }

        if (!Stats.Instance.GetHasSeenTutorial("CountingFade"))
        {
            TutorialDialog.ShowMessage(GameController.DialogParent, "After a round, cards are returned and scored. The Dealer also gets points from the Crib.");
            Stats.Instance.SetHasSeenTutorial("CountingFade", true);
        }

        // Grouping makes both hands' moves animate together.
        CardLocation.BeginAnimationGroup();
        SetCardLocations(true, HumanCountHand);
        SetCardLocations(false, ComputerCountHand);
        CardLocation.EndAnimationGroup();
    }


    // ---------------------------------------------------------
    // Helpers
    // ---------------------------------------------------------
    private void SetCardLocations(bool isHuman, CardLocation cardLocation)
    {
        CardList cardList;
        if (isHuman)
            cardList = GameController.Human.Hand;
        else
            cardList = GameController.Computer.Hand;

        foreach (Card card in cardList)
        {
            CardView cardView = CardController.GetCardView(card);
            cardView.Location = cardLocation;
        }
    }


    private void CardPlayed(Notification note)
    {
        // Assumes the sender is a CribbageGame and UserInfo holds "card" and "current play".
        CribbageGame game = (CribbageGame)note.Sender;
        Card card = (Card)note.UserInfo["card"];

        // The played card's move is wrapped in its own animation group; EndAnimationGroup(true)
        // runs the move together with the last queued action.
        CardLocation.BeginAnimationGroup();
        CardView cardView = CardController.GetCardView(card);
        cardView.Location = InPlay;
        CardLocation.EndAnimationGroup(true);

        // Stop pulsing play prompt
        PulsingPlayPrompt.SetActive(false);
        AnimateToPlay.StopAnimating();
        TapStyleReminder.SetActive(false);

        // Update the play count widget to show the person we just played the card
        CardList currentPlay = (CardList)note.UserInfo["current play"];
        PlayCountText.Text = currentPlay.GetTotalValue().ToString();

        // Dim any cards that can't be played
        foreach (Card inHandCard in game.players[0].Hand)
        {
            // A card is dimmed when it would push the count past 31: count 25 with a 7 gives 32,
            // dimmed; a 6 gives 31, still playable. Nothing is undimmed here; that happens in
            // NewPlayStarted and PlayPhaseEnded.
            if (currentPlay.GetTotalValue() + inHandCard.Value > 31)
            {
                CardController.DimCardView(CardController.GetCardView(inHandCard));
            }
        }
    }


    private void NewPlayStarted(Notification note)
    {
        CribbageGame game = (CribbageGame)note.Sender;
        // Expects an array of at least two lists, as HasCardBeenPlayed reads indexes 0 and 1.
        CardList[] cardsPlayedForEachPlayer = (CardList[])note.UserInfo["each players cards"];

        // Reset the play count widget for a new play
        PlayCountText.Text = "0";

        // Dim cards for any cards in the cardsPlayedForEachPlayer
        foreach (CardView cardView in CardController.CardViews)
        {
            Card card = cardView.Card;
            if (HasCardBeenPlayed(card, cardsPlayedForEachPlayer))
            {
                CardController.DimCardView(cardView);
            }
        }

        // Unset dim for cards that used to have it
        foreach (Card card in game.players[0].Hand)
        {
            CardView cardView = CardController.GetCardView(card);
            CardController.UnDimCardView(cardView);
        }
    }


    private bool HasCardBeenPlayed(Card card, CardList[] cardsPlayedForEachPlayer)
    {
        // Only the first two lists are checked; a shorter array throws IndexOutOfRangeException.
        return cardsPlayedForEachPlayer[0].Contains(card) || cardsPlayedForEachPlayer[1].Contains(card);
    }
}
