using System.Collections.Generic;
using UnityEngine;
using Renratix.Ui;

/// <summary>
/// The count calculator's basic face: the player counts by parts, picking a part's cards in the count
/// hand and pressing that part's button, which adds its points. AutoCount ticks through the parts of
/// the hand on the point ticker, then submits the total.
/// </summary>
public class BasicCountDialog : CountDialog
{
	public float AutoCountStepTime = 0.5f;

	private GameObject pointTicker;

	public override void SetupForPlayer(Player player, CountPhaseController countHandler, GameController gameController, CardController cardController, CardList cards, Card starter, bool isCrib, GameObject pointTicker, CountDialog otherDialog)
	{
		base.SetupForPlayer(player, countHandler, gameController, cardController, cards, starter, isCrib, pointTicker, otherDialog);
		this.pointTicker = pointTicker;
		ResetCount();
	}

	/// <summary>
	/// Reached from the part buttons, whose IntArgument is the part's points.
	/// </summary>
	public void AddPoints(int points)
	{
		previousCount = currentCount;
		currentCount += points;
		UpdateCountText();
		// The picked cards made this part; they are put down for the next one.
		foreach (CardView view in new List<CardView>(cardController.SelectedCards))
		{
			view.Selected = false;
		}
	}

	public override void AutoCount()
	{
		CribbageCounter counter = new CribbageCounter(cards, starterCard, isCrib);
		List<int> parts = new List<int>();
		foreach (CardList fifteen in counter.GetFifteens())
		{
			parts.Add(2);
		}
		foreach (CardList pair in counter.GetPairs())
		{
			parts.Add(2);
		}
		foreach (CardList triple in counter.GetTriples())
		{
			parts.Add(6);
		}
		foreach (CardList quadruple in counter.GetQuadruples())
		{
			parts.Add(12);
		}
		foreach (CardList run in counter.GetRuns())
		{
			parts.Add(run.Count);
		}
		CardList flush = counter.GetFlush();
		if (flush != null)
		{
			parts.Add(flush.Count);
		}
		if (counter.GetNobs() != null)
		{
			parts.Add(1);
		}

		ResetCount();
		pointTicker.SetActive(true);
		TextBox ticker = pointTicker.GetComponentInChildren<TextBox>();
		ticker.Text = "0";
		// Queued behind the counting player's turn; a tap skips the ticking.
		foreach (int part in parts)
		{
			int points = part;
			gameController.AddWait(AutoCountStepTime * Settings.AnimationSpeedModifier);
			gameController.AddAction(() => {
				currentCount += points;
				UpdateCountText();
				ticker.Text = currentCount.ToString();
			});
		}
		gameController.AddAction(SubmitCountAuto);
	}

	public override void SetVisible(bool isVisible)
	{
		foreach (Transform child in transform)
		{
			child.gameObject.SetActive(isVisible);
		}
	}

	/// <summary>
	/// Reached from the expert tab: the count so far goes over to the expert face.
	/// </summary>
	public void ChangeCountDialogType()
	{
		((ExpertCountDialog)otherDialog).TakeCount(currentCount);
		countHandler.ChangeCountDialogType();
	}

	public void TakeCount(int count)
	{
		currentCount = previousCount = count;
		UpdateCountText();
	}

	/// <summary>
	/// The calculator goes when the count's score has been shown; the ticker goes with it.
	/// </summary>
	private void OnDestroy()
	{
		if (pointTicker != null)
		{
			pointTicker.SetActive(false);
		}
	}
}
