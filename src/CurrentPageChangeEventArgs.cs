/*
 * Carries the rounded page indices on both axes before and after a change. ScrollController raises
 * it from SetScrollLocation when either index moves.
 */
using System;

public class CurrentPageChangeEventArgs : EventArgs
{
	internal CurrentPageChangeEventArgs(int prevPageX, int prevPageY, int newPageX, int newPageY)
	{
		this.PreviousPageX = prevPageX;
		this.PreviousPageY = prevPageY;
		this.NewPageX = newPageX;
		this.NewPageY = newPageY;
	}

	public int PreviousPageX { get; private set; }
	public int PreviousPageY { get; private set; }
	public int NewPageX { get; private set; }
	public int NewPageY { get; private set; }
}
