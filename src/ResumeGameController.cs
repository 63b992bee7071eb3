/*
 * Rebuilds the card table from a saved game. It stays only when a save exists, then waits for the
 * GameController: a load notification places every card, while an initialize notification removes
 * this component. Placement runs before dimming, and dimming moves played cards to the play area
 * and dims the cards that can no longer be played.
 */
using UnityEngine;
using Renratix.Util;
using System.Collections.Generic;

public class ResumeGameController : MonoBehaviour {

		public const string StarterCardLoadedNotification = "ResumeGameStarterCardLoaded";

		public GameController GameController;
		public CardController CardController;

		public CardLocation HumanCutLocation;
		public CardLocation ComputerCutLocation;
		public CardLocation HumanHandLocation;
		public CardLocation ComputerHandLocation;
		public CardLocation HumanCountLocation;
		public CardLocation ComputerCountLocation;
		public CardLocation HumanCribLocation;
		public CardLocation ComputerCribLocation;
		public CardLocation StarterCardLocation;
		public CardLocation InPlayLocation;

	void Awake () {
			if (PersistentData.HasSaveGame ()) {
					NotificationCenter.DefaultCenter.AddObserver (GameLoaded, "GameControllerGameLoaded");
					NotificationCenter.DefaultCenter.AddObserver (GameInitialized, "GameControllerGameInitialized");
			} else {
					// With no save to restore it removes itself at once, and OnDestroy drops any
					// observers.
					Destroy (this);
			}
	}

	void OnDestroy () {
			NotificationCenter.DefaultCenter.RemoveObserver (this);
	}

	void GameInitialized (Notification note) {
			Destroy (this);
	}

	void GameLoaded (Notification note) {
			PlaceCards ();
			DimCards ();
	}

	void PlaceCards () {
			Card humanCut = GameController.Game.GetCutCardChosenByPlayer (GameController.Human);
			Card computerCut = GameController.Game.GetCutCardChosenByPlayer (GameController.Computer);
			CardView humanCutView = CardController.GetCardView (humanCut, HumanCutLocation, false);
			CardView computerCutView = CardController.GetCardView (computerCut, ComputerCutLocation, false);

			bool isGameInCountingPhase = GameController.Game.IsCounting ();

			// During counting both hands go to the count locations; otherwise they go to the hand
			// locations.
			CardLocation humanLocation = isGameInCountingPhase ? HumanCountLocation : HumanHandLocation;
			CardLocation computerLocation = isGameInCountingPhase ? ComputerCountLocation : ComputerHandLocation;

			foreach (Card card in GameController.Human.Hand) {
					// The third argument is true only for the human's hand outside counting; the
					// computer's cards always get false.
					CardController.GetCardView (card, humanLocation, !isGameInCountingPhase);
			}

			foreach (Card card in GameController.Computer.Hand) {
					CardController.GetCardView (card, computerLocation, false);
			}

			if (GameController.Game.starterCard != null) {
					CardView starterCard = CardController.GetCardView (GameController.Game.starterCard, StarterCardLocation, false);
					// Listeners receive the restored starter card under the "card" key.
					NotificationCenter.DefaultCenter.PostNotification (StarterCardLoadedNotification, this, new Dictionary<string, object> () {
							{"card", GameController.Game.starterCard}
					});
			}

			CardList crib = GameController.Game.crib;
			if (crib != null) {
					// The crib goes beside whichever player is the dealer.
					CardLocation location = GameController.Game.players [GameController.Game.dealerIndex] == GameController.Human ? HumanCribLocation : ComputerCribLocation;

					foreach (Card card in GameController.Game.crib) {
							CardView cardView = CardController.GetCardView (card, location, false);
					}
			}
	}

		void DimCards () {
				if (GameController.Game.IsPlaying ()) {
						CardList playedCards = GameController.Game.GetAllPlayedCards ();
						CardList currentPlay = GameController.Game.GetCurrentPlay ();

						// Every card played so far goes to InPlayLocation, and only those outside
						// the current play are dimmed.
						foreach (Card card in playedCards) {
								CardView cardView = CardController.GetCardView (card, InPlayLocation, false);
								if (!currentPlay.Contains (card)) {
										CardController.DimCardView (cardView);
								}
						}

						int currentPlayValue = currentPlay.GetTotalValue ();
						foreach (Card card in GameController.Human.Hand) {
								// Cards that would push the running total past 31 are dimmed: at
								// 25, a 7 (32) is dimmed and a 6 (31) is not.
								if (card.Value + currentPlayValue > 31) {
										CardController.DimCardView (CardController.GetCardView (card, null, false));
								}
						}
				}
		}
}
