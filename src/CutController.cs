/*
 * Drives the card animations for cutting the deck, both when cutting to choose the dealer and when
 * cutting for the starter card. Awake subscribes handlers to game notifications. Each handler
 * moves card views between CardLocations, mostly inside animation groups, and queues follow-up
 * work on the GameController so that sounds, tutorials and cleanup run after earlier queued
 * actions. Settings.FastGameSpeed switches most moves to placement without animation. The starter
 * card's object waits in lastCutCard until GetCutCard hands it off, and
 * CutAnimationFinishedNotification marks the end of the starter cut.
 */
using UnityEngine;
using System.Collections.Generic;
using Renratix.Util;
using Renratix.Ui;

public class CutController : MonoBehaviour, GrabberController.ICardSource
{
	/// <summary>
	/// Posted when the starter cut is done: by StarterCardDetermined after its queued animations,
	/// or at once by StarterCardLoaded.
	/// </summary>
	public const string CutAnimationFinishedNotification = "CutControllerAnimationFinished";
	/// <summary>
	/// Key in that notification's user info: false after the animated cut, true when the starter
	/// card came from a resumed game.
	/// </summary>
	public const string ImmediateKey = "immediate";
	
	public GameController GameController;
	public CardController CardController;
	
	public CardLocation DeckFanLocation;
	public CardLocation FanOutOffScreen;
	public CardLocation CardChosenComputerPosition, CardChosenHumanPosition;
	
	public CardLocation DealerDeckComputer, DealerDeckHuman;
	public CardLocation CutCardPosition;
	public CardLocation CutMoveToPosition;
	public CardLocation CutCardMovingLocation;
	
	public TextBox CutTutorial;
	
	public AudioClip ShuffleSound;
	public AudioClip SelectSound;
	
	
	/// <summary>
	/// View object of the current starter card, set by StarterCardDetermined or StarterCardLoaded
	/// and cleared by GetCutCard.
	/// </summary>
	private GameObject lastCutCard;


	// Use this for initialization
	void Awake ()
	{
		NotificationCenter.DefaultCenter.AddObserver(FanCards, "ChooseDealerPhaseBegin");
		NotificationCenter.DefaultCenter.AddObserver(DealerCardChosen, "ChooseDealerPhasePlayerCutDeck");
		NotificationCenter.DefaultCenter.AddObserver(DealerChosen, "ChooseDealerPhaseDeterminedDealer");
		NotificationCenter.DefaultCenter.AddObserver(CutTied, "ChooseDealerPhaseTie");
		
		NotificationCenter.DefaultCenter.AddObserver(CutFanCards, "CutPhaseBeginNotification");
		NotificationCenter.DefaultCenter.AddObserver(StarterCardDetermined, "CribbageGameStarterCardDetermined");
		NotificationCenter.DefaultCenter.AddObserver(StarterCardLoaded, "ResumeGameStarterCardLoaded");
	}

	void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}
	
	private const string CutForDealerMessage = "Tap to Cut Deck and Determine Dealer";
	
	private void FanCards(Notification note)
	{
		CribbageGame game = (CribbageGame)note.Sender;
		DoFanCardsAnimation(game.deck, FanOutOffScreen);
		
		// The flag is set right after the message is shown, so a player sees this prompt only once
		// while Stats keeps the flag.
		if(!Stats.Instance.GetHasSeenTutorial("CutDeckDealerMessage")){
			ShowMessage(game, CutForDealerMessage);
			Stats.Instance.SetHasSeenTutorial("CutDeckDealerMessage", true);
		}
	}
	
	private void CutFanCards(Notification note)
	{
		CribbageGame game = (CribbageGame)note.Sender;
		// Index 0 is the human, so the deck fans from the dealer's own pile. On fast speed the fan
		// is skipped only when the human deals. When the computer deals, the fan always runs and
		// the starter prompt may appear.
		CardLocation location = game.dealerIndex == 0 ? DealerDeckHuman : DealerDeckComputer;
		if(!Settings.FastGameSpeed || game.dealerIndex != 0){
			DoFanCardsAnimation(game.deck, location);
		}
		
		if(game.dealerIndex != 0){
			if(!Stats.Instance.GetHasSeenTutorial("CutDeckStarterMessage")){
				ShowMessage(game, CutForStarterMessage);
				Stats.Instance.SetHasSeenTutorial("CutDeckStarterMessage", true);
			}
		}
	}
	
	private const string CutForStarterMessage = "Tap to Cut Deck and Choose Starter Card";
	
	private void ShowMessage(CribbageGame game, string message)
	{
		// Queued on the game's action queue, so the prompt appears only after the actions already
		// queued there.
		game.ActionQueue.AddAction( new RunnableAction.DoAction(()=>{
			CutTutorial.transform.parent.gameObject.SetActive(true);
			CutTutorial.Text = message;
		}));
	}
	
	private void DoFanCardsAnimation(Deck deck, CardLocation startLocation)
	{
		for(int i = 0; i < deck.Count; i++){ //any cards that are floating around from the last round should start at the deck position
			Card card = deck[i];
			CardView view = CardController.GetCardView(card, startLocation, true);
			view.FaceActive = false; //force update of face active
		}
		
		// All moves to DeckFanLocation start together as one group. On fast speed the cards are
		// placed without animating, and the shuffle sound plays only when animating.
		CardLocation.BeginAnimationGroup();
		for(int i = 0; i < deck.Count; i++){
			Card card = deck[i];
			CardView view = CardController.GetCardView(card);
			
			if(Settings.FastGameSpeed){
				view.SetLocationWithoutAnimating(DeckFanLocation);
			}
			else{
				view.Location = DeckFanLocation;
			}
		}
		CardLocation.EndAnimationGroup();
		
		if(!Settings.FastGameSpeed){
			AudioSource.PlayClipAtPoint(ShuffleSound, Vector3.zero);
		}
	}
	
	private void DealerCardChosen(Notification note)
	{
		// "card" and "player" in the user info name the cut card and who cut it, and the card goes
		// to that player's side.
		Card card = (Card)note.UserInfo["card"];
		CardView view = CardController.GetCardView(card);
		Player player = (Player)note.UserInfo["player"];
		bool playerIsHuman = player is HumanPlayer;
		
		if(Settings.FastGameSpeed){
			view.SetLocationWithoutAnimating((playerIsHuman) ? CardChosenHumanPosition : CardChosenComputerPosition);
		}
		else{
			view.Location = (playerIsHuman) ? CardChosenHumanPosition : CardChosenComputerPosition;
		}
		
		// Only a computer cut adds a break point, a wait and the select sound. The wait is 0.5 s
		// on slow, 0.25 s on medium and 1 s on fast, and there is no wait if none of these speed
		// flags is set.
		if(! playerIsHuman){
			GameController.AddBreakPoint();
			if(Settings.SlowGameSpeed){
				GameController.AddWait(0.5f);
			}
			else if(Settings.MediumGameSpeed){
				GameController.AddWait(0.25f);
			}
			else if(Settings.FastGameSpeed){
				GameController.AddWait(1f);
			}
		
			
			AudioSource.PlayClipAtPoint(SelectSound, Vector3.zero);
		}
	}
	
	/// <summary>
	/// Hands the starter card's object to the caller once. The field is cleared, so a second call
	/// before the next cut returns null.
	/// </summary>
	public GameObject GetCutCard()
	{
		GameObject lastCard = lastCutCard;
		lastCutCard = null;
		return lastCard;
	}
		
	/// <summary>
	/// Takes back an object handed out by GetCutCard and destroys it.
	/// </summary>
	public void GiveBackCutCard(GameObject obj)
	{
		Destroy(obj);
	}
	
	private void DealerChosen(Notification note)
	{
		// Hides the prompt panel that ShowMessage opened.
		CutTutorial.transform.parent.gameObject.SetActive(false);
		
		Player player = (Player)note.UserInfo["player"];
		bool playerIsHuman = player is HumanPlayer;
		
		CardLocation location = (playerIsHuman) ? DealerDeckHuman : DealerDeckComputer;
		
		DoDealerChosenAnimation(location);
	}
	
	/// <summary>
	/// On normal speeds all card views gather at the dealer's pile, with the shuffle sound both
	/// queued and played at once. At every speed DestroyAllCards is queued to run after the actions
	/// already in the queue.
	/// </summary>
	private void DoDealerChosenAnimation(CardLocation endPoint)
	{
		if(!Settings.FastGameSpeed){
			CardLocation.BeginAnimationGroup();
			foreach(CardView view in CardController.CardViews){
				view.Location = endPoint;
			}
			CardLocation.EndAnimationGroup();
			GameController.AddAction(new PlaySoundAction(ShuffleSound, Vector3.zero, 0), true);
			AudioSource.PlayClipAtPoint(ShuffleSound, Vector3.zero);
		}
		
		GameController.AddAction(new RunnableAction.DoAction(CardController.DestroyAllCards)); //clean up cards left over for future hands
	}
	
	private void CutTied(Notification note)
	{
		// A tie sends every deck card back to the fan for another cut, and each card's location is
		// cleared before it is set again.
		CutTutorial.Text = "Tied";

		Deck deck = GameController.Game.deck;
		CardLocation.BeginAnimationGroup ();
		foreach (Card card in deck) {
			CardView view = CardController.GetCardView(card);
			
			if(Settings.FastGameSpeed){
				view.SetLocationWithoutAnimating(null);
				view.SetLocationWithoutAnimating(this.DeckFanLocation);
			}
			else{
				view.Location = null;
				view.Location = this.DeckFanLocation;
			}
		}
		CardLocation.EndAnimationGroup();
		
		if(!Settings.FastGameSpeed){
			GameController.AddAction(new PlaySoundAction(ShuffleSound, Vector3.zero, 0), true);
		}
	}
	
	private void StarterCardDetermined (Notification note)
	{
		CutTutorial.transform.parent.gameObject.SetActive(false);
	
		// The "as" cast gives null if the user info entry is not a Card.
		Card card = note.UserInfo["card"] as Card;
		
		CardView cardView = CardController.GetCardView(card, CutMoveToPosition);
		lastCutCard = cardView.gameObject;
		// The moving location is placed where the card is now, so the first animated move starts
		// from the card's own position before it heads to CutCardPosition. On fast speed neither
		// move happens.
		CutCardMovingLocation.transform.position = cardView.transform.position;

		if(!Settings.FastGameSpeed){
			cardView.Location = CutCardMovingLocation;
			cardView.Location = CutCardPosition;
		}
		
		AudioSource.PlayClipAtPoint(SelectSound, Vector3.zero);
		
		// Runs after the queued cut animation. Cleanup and the finished notification are queued
		// from inside this action, so they run after it and not when StarterCardDetermined
		// returns.
		GameController.AddAction(new RunnableAction.DoAction(()=>{

			// The His Heels explanation is shown only for a Jack, and only until its Stats flag is
			// set.
			if(card.Face == Card.CardFace.Jack && !Stats.Instance.GetHasSeenTutorial("HeelsFade")){
				TutorialDialog.ShowMessage(GameController.DialogParent, "When a Jack is the Starter Card it is called \"His Heels\" and is 2 Points for the dealer.");
				Stats.Instance.SetHasSeenTutorial("HeelsFade", true);
			}
			
			if(Settings.FastGameSpeed){
				cardView.SetLocationWithoutAnimating(CutMoveToPosition);
			}
			else{
				CardLocation.BeginAnimationGroup();
				// The rest of the deck gathers at the dealer's pile, chosen by the dealer's player
				// type, in the same group as the starter's move to CutMoveToPosition.
				Player dealer = GameController.Game.players[GameController.Game.dealerIndex];
				bool playerIsHuman = dealer is HumanPlayer;
			
				CardLocation location = (playerIsHuman) ? DealerDeckHuman : DealerDeckComputer;
				foreach(Card deckCard in GameController.Game.deck){
					CardView view = CardController.GetCardView(deckCard);
					view.Location = location;
				}
				
				cardView.Location = CutMoveToPosition;
				CardLocation.EndAnimationGroup();
			}
			
			GameController.AddAction(new RunnableAction.DoAction(()=>{
				CardController.DestroyCards(GameController.Game.deck);
			})); //clean up cards left over for future hands
			GameController.AddAction(new RunnableAction.DoAction(()=>{
				// ImmediateKey false marks a cut that was animated.
				NotificationCenter.DefaultCenter.PostNotification(CutAnimationFinishedNotification, this,
					new Dictionary<string, object>() {{ImmediateKey, false}});
			}));
			
			AudioSource.PlayClipAtPoint(ShuffleSound, Vector3.zero);
		}));
		
	}
	
	/// <summary>
	/// Resume path: the starter card is recorded for GetCutCard without any animation, and the
	/// finished notification is posted at once with ImmediateKey true.
	/// </summary>
	private void StarterCardLoaded(Notification note)
	{
		Card card = note.UserInfo["card"] as Card;
		
		CardView cardView = CardController.GetCardView(card);
		lastCutCard = cardView.gameObject;
		
		NotificationCenter.DefaultCenter.PostNotification(CutAnimationFinishedNotification, this,
			new Dictionary<string, object>() {{ImmediateKey, true}});
	}
}
