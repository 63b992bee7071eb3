using UnityEngine;
using Renratix.Ui;
using Renratix.Util;

/// <summary>
/// The discard phase's views: each card the human picks goes into a discard tray (taken back, it
/// returns to the hand), the discard button shows once two cards are picked, a ghost card shows the
/// way to the crib until the first pick, and the discarded cards of both players go face down to
/// the dealer's crib.
/// </summary>
public class DiscardPhaseController : MonoBehaviour
{
	public GameController GameController;
	public CardController CardController;

	/// <summary>
	/// One tray for each card the human discards.
	/// </summary>
	public DiscardController[] DiscardTrays;

	public CardLocation HumanCribLocation;
	public CardLocation ComputerCribLocation;

	public AnimateToCribController AnimateToCrib;
	public float HintDelay = 3f;

	/// <summary>
	/// Carries DiscardToCrib, which hands the picked cards to the game.
	/// </summary>
	public GameObject DiscardButton;

	private int picked;

	private void Start()
	{
		NotificationCenter.DefaultCenter.AddObserver(DiscardPhaseBegins, CribbageGame.DiscardPhaseWillBeginNotification);
		NotificationCenter.DefaultCenter.AddObserver(CardDiscarded, HumanPlayer.CardDiscardedNotification);
		NotificationCenter.DefaultCenter.AddObserver(CardUndiscarded, HumanPlayer.CardUndiscardedNotification);
		NotificationCenter.DefaultCenter.AddObserver(CardsDiscarded, CribbageGame.CardsDiscardNotification);
		NotificationCenter.DefaultCenter.AddObserver(DiscardPhaseEnding, CribbageGame.DiscardPhaseEnding);
	}

	private void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}

	private void DiscardPhaseBegins(Notification note)
	{
		CribbageGame game = (CribbageGame)note.Sender;
		picked = 0;
		DiscardButton.SetActive(false);
		foreach (DiscardController tray in DiscardTrays)
		{
			tray.Show();
		}
		StartCoroutine(AnimateToCrib.BeginAnimating(game.dealerIndex == 0, HintDelay));
	}

	private void CardDiscarded(Notification note)
	{
		AnimateToCrib.StopAnimating();
		GameObject card = CardController.GetCardView((Card)note.UserInfo[CribbageGame.CardKey]).gameObject;
		foreach (DiscardController tray in DiscardTrays)
		{
			if (tray.HeldCard == null)
			{
				tray.CaptureCard(card);
				break;
			}
		}
		picked++;
		DiscardButton.SetActive(picked == DiscardTrays.Length);
	}

	private void CardUndiscarded(Notification note)
	{
		GameObject card = CardController.GetCardView((Card)note.UserInfo[CribbageGame.CardKey]).gameObject;
		foreach (DiscardController tray in DiscardTrays)
		{
			if (tray.HeldCard == card)
			{
				tray.ReleaseCard();
				break;
			}
		}
		picked--;
		DiscardButton.SetActive(false);
	}

	private void CardsDiscarded(Notification note)
	{
		CribbageGame game = (CribbageGame)note.Sender;
		CardLocation crib = game.dealerIndex == 0 ? HumanCribLocation : ComputerCribLocation;
		CardList cards = (CardList)note.UserInfo[CribbageGame.CardsKey];
		if (note.UserInfo[CribbageGame.PlayerKey] == (object)GameController.Human)
		{
			DiscardButton.SetActive(false);
			// Queued behind the trays' captures: a tray must not go away while it is still closing.
			GameController.AddAction(() => {
				foreach (DiscardController tray in DiscardTrays)
				{
					GameController.AddAction(tray.RemoveCardAndGoAway());
				}
				MoveToCrib(cards, crib);
			});
		}
		else
		{
			MoveToCrib(cards, crib);
		}
	}

	private void MoveToCrib(CardList cards, CardLocation crib)
	{
		CardLocation.BeginAnimationGroup();
		foreach (Card card in cards)
		{
			CardController.GetCardView(card).Location = crib;
		}
		CardLocation.EndAnimationGroup();
	}

	private void DiscardPhaseEnding(Notification note)
	{
		AnimateToCrib.StopAnimating();
		DiscardButton.SetActive(false);
	}
}
