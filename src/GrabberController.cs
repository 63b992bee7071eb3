using UnityEngine;
using Renratix.Ui;
using Renratix.Util;

/// <summary>
/// The score HUD: both players' scores, indexed by peg type, set as each score animation lands, and
/// the holder of the starter card, which it takes from its card source once the cut has been shown.
/// </summary>
public class GrabberController : MonoBehaviour
{
	/// <summary>
	/// Hands out the starter card's view (once a cut) and takes it back.
	/// </summary>
	public interface ICardSource
	{
		GameObject GetCutCard();
		void GiveBackCutCard(GameObject obj);
	}

	public TextBox[] playerScores;
	public Transform CutCardHolder;

	private ICardSource cardSource;
	private GameObject cutCard;
	private CribbageGame testGame;

	private void Start()
	{
		NotificationCenter.DefaultCenter.AddObserver(GameInitialized, GameController.GameInitializedNotification);
		NotificationCenter.DefaultCenter.AddObserver(PegTypeChanged, Player.PegTypeChangedNotification);
		NotificationCenter.DefaultCenter.AddObserver(ScoreAnimated, GameAnimations.PlayerScoreAnimationCompleteNotification);
		NotificationCenter.DefaultCenter.AddObserver(CutCardShown, CutController.CutAnimationFinishedNotification);
	}

	private void OnDestroy()
	{
		NotificationCenter.DefaultCenter.RemoveObserver(this);
	}

	/// <summary>
	/// For a scene without the game's controllers: the starter card of the given game is taken from
	/// the given source as soon as the game has cut it.
	/// </summary>
	public void SetupForTesting(CribbageGame game, ICardSource cardSource)
	{
		this.cardSource = cardSource;
		testGame = game;
		NotificationCenter.DefaultCenter.RemoveObserver(this, "CribbageGameStarterCardDetermined");
		NotificationCenter.DefaultCenter.AddObserver(StarterCardDetermined, "CribbageGameStarterCardDetermined", game);
	}

	private void StarterCardDetermined(Notification note)
	{
		// Queued, so the source has seen the same notification first.
		testGame.ActionQueue.AddAction(new RunnableAction.DoAction(TakeCutCard));
	}

	private void GameInitialized(Notification note)
	{
		GameController gameController = (GameController)note.Sender;
		playerScores[gameController.Human.PegType].Text = gameController.Human.Score.ToString();
		playerScores[gameController.Computer.PegType].Text = gameController.Computer.Score.ToString();
	}

	private void PegTypeChanged(Notification note)
	{
		Player player = (Player)note.Sender;
		playerScores[player.PegType].Text = player.Score.ToString();
	}

	private void ScoreAnimated(Notification note)
	{
		Player player = (Player)note.UserInfo[CribbageGame.PlayerKey];
		playerScores[player.PegType].Text = note.UserInfo[GameAnimations.TotalScoreKey].ToString();
	}

	private void CutCardShown(Notification note)
	{
		cardSource = (ICardSource)note.Sender;
		TakeCutCard();
	}

	private void TakeCutCard()
	{
		// The card held before goes back, unless it went with the round's cards already.
		if (cutCard != null)
		{
			cardSource.GiveBackCutCard(cutCard);
		}

		cutCard = cardSource.GetCutCard();
		if (cutCard != null)
		{
			cutCard.transform.parent = CutCardHolder;
			cutCard.transform.localPosition = Vector3.zero;
		}
	}
}
