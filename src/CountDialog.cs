/*
 * Base behaviour for a dialog in which the player enters a point count. SetupForPlayer stores the
 * game context, and subclasses change currentCount and previousCount. Submits go to
 * CountPhaseController, and a rejected count is reset to zero. AutoCount and SetVisible are empty
 * hooks for subclasses.
 */
using Renratix.Ui;
using Renratix.Util;
using UnityEngine;

public class CountDialog : MonoBehaviour
{
    public enum CountingMode {
        NotSelected,
        Basic,
        Expert,
        Auto
    }

    public TextBox countText;
    public Button selectedTabButton;
    public GameObject submitButton;

    /// <summary>
    /// Makes manual submission a one-time action for each dialog instance; nothing in this class
    /// clears it.
    /// </summary>
    private bool countSubmitted = false;

    protected CountPhaseController countHandler;
    protected GameController gameController;
    protected CardController cardController;
    /// <summary>
    /// previousCount is the single value that Undo restores; ResetCount zeroes both.
    /// </summary>
    protected int currentCount = 0, previousCount = 0;
    protected CardList cards;
    protected Card starterCard;
    protected bool isCrib = false;
    protected Player player;
    protected CountDialog otherDialog;

    /// <summary>
    /// Must be called before any submit, because the submit methods use countHandler. It only
    /// stores references and marks the tab button selected.
    /// </summary>
    public virtual void SetupForPlayer(Player player, CountPhaseController countHandler, GameController gameController, CardController cardController, CardList cards, Card starter, bool isCrib, GameObject pointTicker, CountDialog otherDialog) {
        this.player = player;
        this.countHandler = countHandler;
        this.gameController = gameController;
        this.cardController = cardController;
        if (selectedTabButton != null)
            selectedTabButton.Selected = true;
        this.cards = cards;
        this.starterCard = starter;
        this.isCrib = isCrib;
        this.otherDialog = otherDialog;
    }

    public virtual void SubmitCount() {
        if (!countSubmitted) {
            // The false argument marks a manual submit. A false return means the count was
            // rejected, so the entry goes back to zero for a recount.
            if (!countHandler.SubmitCount(currentCount, false)) {
                ResetCount();
            }
        }
        // Set even after a rejected count, so later SubmitCount calls on this instance do nothing.
        countSubmitted = true;
    }

    /// <summary>
    /// Has no once-only guard and passes true to mark the count as automatic.
    /// </summary>
    public virtual void SubmitCountAuto() {
        if (!countHandler.SubmitCount(currentCount, true)) {
            ResetCount();
        }
    }

    public virtual void ResetCount() {
        currentCount = previousCount = 0;
        UpdateCountText();
    }
    
    public virtual void Undo() {
        // Undo goes back only one step: a second Undo leaves the count unchanged because
        // previousCount is not moved.
        currentCount = previousCount;
        UpdateCountText();
    }
    
    public virtual void AutoCount() {
    }

    public virtual void SetVisible(bool isVisible) {
    }

    protected void UpdateCountText() {
        countText.Text = currentCount.ToString();
    }
}
