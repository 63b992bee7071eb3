/*
 * Animates the deal when the game reports that cards were dealt. A single queued action sends each
 * card from the dealer's pile to its owner's hand, with one animation group per card and a dealing
 * sound queued for each card.
 */
using UnityEngine;
using Renratix.Ui;
using Renratix.Util;

public class DealingController : MonoBehaviour {
	public GameController GameController;
	public CardController CardController;

	public float dealingTime = 1f;
	public float dealingWaitPerCard = 0.25f;

	public CardLocation DealFromComputer;
	public  CardLocation DealFromHuman;

	public CardLocation HumanHand;
	public CardLocation ComputerHand;

	public AudioClip dealingAudioClip;
	const int CARDS_DEALT = 6; //this could be a user defined thing for some games

	void Start()
	{
		NotificationCenter.DefaultCenter.AddObserver(CardsDealt, "DealPhaseCardsDealt");
	}
	
	void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}

	void CardsDealt(Notification note){
		GameController.AddAction(new RunnableAction.DoAction(()=>{
			CribbageGame game = (CribbageGame)note.Sender;
			CardLocation dealFrom = (game.dealerIndex == 0) ? DealFromHuman : DealFromComputer;
			// Cards go round-robin, starting with the player after the dealer. With two players
			// and dealer 0, i = 0 gives player 1 card 0, i = 1 gives player 0 card 0, i = 2 gives
			// player 1 card 1, and so on up to i = 11, for 12 cards.
			for(int i = 0; i < (game.players.Length * CARDS_DEALT); i++){
				
				CardLocation.BeginAnimationGroup();
				int playerIndex = (game.dealerIndex + 1 + i) % game.players.Length;
				Player player = game.players[playerIndex];
				int cardAtPlayerIndex = i / game.players.Length;
				Card card = player.Hand[cardAtPlayerIndex];
				
				CardView view = CardController.GetCardView(card, dealFrom, playerIndex == 0);
				view.SetLocationWithoutAnimating(null); //Seems to help when playing victory pose and dealing (when Unity has it's timesclock on a weird framerate.)
				// Player index 0 is the human and gets HumanHand; every other index goes to
				// ComputerHand.
				view.Location = playerIndex == 0 ? HumanHand : ComputerHand;
				CardLocation.EndAnimationGroup();
				
				GameController.AddAction(new RunnableAction.DoAction(()=>{
					AudioSource.PlayClipAtPoint(dealingAudioClip, Vector3.zero);
				}));
			}
		}));
	}
}
