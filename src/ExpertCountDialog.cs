using UnityEngine;

/// <summary>
/// The count calculator's expert face: the player keys in the total, digit by digit.
/// </summary>
public class ExpertCountDialog : CountDialog
{
	/// <summary>
	/// Reached from the digit keys, whose IntArgument is the digit. No hand scores more than 29, so
	/// a count takes two digits at most.
	/// </summary>
	public void EnterDigit(int digit)
	{
		if (currentCount >= 10)
		{
			return;
		}
		previousCount = currentCount;
		currentCount = currentCount * 10 + digit;
		UpdateCountText();
	}

	public override void SetVisible(bool isVisible)
	{
		foreach (Transform child in transform)
		{
			child.gameObject.SetActive(isVisible);
		}
	}

	/// <summary>
	/// Reached from the basic tab: the count so far goes over to the basic face.
	/// </summary>
	public void ChangeCountDialogType()
	{
		((BasicCountDialog)otherDialog).TakeCount(currentCount);
		countHandler.ChangeCountDialogType();
	}

	public void TakeCount(int count)
	{
		currentCount = previousCount = count;
		UpdateCountText();
	}
}
