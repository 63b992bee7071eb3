using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Renratix.Util;

[Serializable]
public class HumanPlayer : Player {
	// NotificationCenter notification posted when the human player selects a card to discard; the card is passed
	// in the UserInfo under the key "card".
	public const string CardDiscardedNotification = "HumanPlayerCardDiscarded";

	// NotificationCenter notification posted when the human player takes a selected discard back into
	// his hand; the card is passed in the UserInfo under the key "card".
	public const string CardUndiscardedNotification = "HumanPlayerCardUndiscarded";

	// NotificationCenter notification for when the human player is allowed to choose a card to play.
	public const string ChooseCardNotification = "HumanPlayerChooseCard";

	// NotificationCenter notification for when the human player is done choosing a card to play and it's sent to the game.
	public const string CardChosenNotification = "HumanPlayerCardChosen";

	PlayPhase currentPhase;

	/// <summary>
	/// The cards the human player is about to count.
	/// </summary>
	CardList cardsToCount;

	/// <summary>
	/// The cards to discard to the dealer's crib. Discarding a card is an interactive process, so we hold
	/// intermittent data in here.
	/// </summary>
	List<Card> cardsToDiscard;

	public HumanPlayer(CribbageGame game) : base(game) {
		cardsToDiscard = new List<Card>();
	}

	public override int Score {
		set {
			base.Score = value;
			// Fires only when a set lands the score on exactly 120.
			if (Score == 120) {
				AchievementsManager.UnlockAchievement("ACHIEVEMENT_ID_PLACEHOLDER");
			}
		}
	}

	public override string Name {
		get { return Settings.PlayerName; }
	}

	public override int AvatarIndex {
		get { return Settings.Avatar; }
	}

	/// <summary>
	/// Lets the human player continue the game by cutting the deck to determine the dealer.
	/// </summary>
	public override void CutDeckToDetermineDealer() {
		currentPhase = PlayPhase.DetermineDealer;
	}

	public override void DiscardToCrib() {
		// does nothing, instead we wait for the user to pick their favorite cards, then discard those.
		cardsToDiscard.Clear();
		currentPhase = PlayPhase.Discard;
	}

	protected override void DoCutDeckToDetermineStartCard() {
		currentPhase = PlayPhase.Cut;
	}

	// wait for the user to choose a card if any card can be played, otherwise call go
	public override void SelectCardToPlay(CardList CurrentPlayCards) {
		for (int i = 0; i < Hand.Count; i++) {
			// The play stays open only if some held card keeps the running total at or below 31;
			// otherwise the player calls go.
			if (CurrentPlayCards.GetTotalValue() + Hand[i].Value <= 31) {
				currentPhase = PlayPhase.Play;
				NotificationCenter.DefaultCenter.PostNotification(ChooseCardNotification, this);
				return;
			}
		}
		Game.PlayerCallsGo(this);
	}

	/// <summary>
	/// Triggers HumanPlayer to start counting the hand, by passing a card list of all the cards to be counted,
	/// including the starter, and a boolean indicating whether these cards are the players or the crib's.
	/// </summary>
	public override void CountCards(CardList cards, Card cutCard, bool isCrib) {
		currentPhase = PlayPhase.Count;
		cardsToCount = cards;
	}

	/// <summary>
	/// Called when a view element or gesture tries to play a card. While discarding, the card is selected
	/// for the crib; while playing, it is sent to the game.
	/// </summary>
	/// <param name="card">The card to play</param>
	/// <returns>True if the card was selected or played.</returns>
	public bool UserTriesToPlayCard(Card card) {
		switch (currentPhase) {
			case PlayPhase.Discard:
				// At most two distinct cards may be picked for the crib; extra or repeat picks
				// return false.
				if (cardsToDiscard.Count < 2 && !cardsToDiscard.Contains(card)) {
					cardsToDiscard.Add(card);
					NotificationCenter.DefaultCenter.PostNotification(
						CardDiscardedNotification, this, new Dictionary<string, object>() {{ "card", card }});
					return true;
				}
				break;
			case PlayPhase.Play:
				// The chosen notification is posted before the game accepts the card, so it is
				// sent even when the play is rejected.
				NotificationCenter.DefaultCenter.PostNotification(CardChosenNotification, this);
				return Game.PlayerPlayedCard(this, card);
		}

		return false;
	}
		
	/// <summary>
	/// Called from the UI to send the cards the player has chosen to discard to the cribbage game.
	/// </summary>
	public bool FinishDiscard() {
		// The phase resets only when exactly two cards are picked and the game accepts them, so a
		// rejected discard can be retried.
		if (cardsToDiscard.Count == 2 && Game.DiscardToCrib(this, cardsToDiscard)) {
			currentPhase = PlayPhase.None;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Called from the UI to allow the player to pick a discarded card back up and either drop it in the
	/// hand or discard another.
	/// </summary>
	public bool UserTriesToUnplayCard(Card card) {
		// Taking a card back works only during discarding and only for a card already picked.
		if (currentPhase == PlayPhase.Discard && cardsToDiscard.Contains(card)) {
			cardsToDiscard.Remove(card);
			NotificationCenter.DefaultCenter.PostNotification(
				CardUndiscardedNotification, this, new Dictionary<string, object>() {{ "card", card }});
			return true;
		}
		return false;
	}

	public bool UserTriesToCutCard(Card card) {
		switch (currentPhase) {
			case PlayPhase.DetermineDealer:
				// The phase resets only after the game accepts the cut, leaving the player free to
				// try another card.
				if (Game.FinishCutDeckToDetermineDealer(this, card)) {
					currentPhase = PlayPhase.None;
					return true;
				}
				break;
			case PlayPhase.Cut:
				if (Game.FinishCutDeckToDetermineStartCard(card)) {
					currentPhase = PlayPhase.None;
					return true;
				}
				break;
		}

		return false;
	}

	public bool UserTriesToCount(int count, bool isAuto) {
		// Counting is accepted only in the count phase; a rejected count keeps the phase so the
		// player can count again.
		if (currentPhase == PlayPhase.Count && Game.PlayerCounts(this, cardsToCount, count, isAuto)) {
			currentPhase = PlayPhase.None;
			return true;
		}
		return false;
	}

	enum PlayPhase { None, DetermineDealer, Discard, Cut, Play, Count }
}
