namespace Renratix.Ui
{
	/// <summary>
	/// What a ScrollController does past its first and last page: stop there, stretch and snap back, or wrap around.
	/// </summary>
	public enum ScrollControllerEdgeBehavior
	{
		None,
		Rubberband,
		Wrap
	}
}
