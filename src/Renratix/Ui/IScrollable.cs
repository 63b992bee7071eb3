namespace Renratix.Ui
{
	/// <summary>
	/// Content moved by a ScrollController; x and y are the current page positions.
	/// </summary>
	public interface IScrollable
	{
		void SetScrollLocation(ScrollController scrollController, float x, float y);
	}
}
