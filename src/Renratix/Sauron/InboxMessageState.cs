namespace Renratix.Sauron
{
	/// <summary>
	/// The state of an inbox message, kept by name in the cached inbox.
	/// </summary>
	public enum InboxMessageState
	{
		Unread,
		Read,
		Deleted,
		Unavailable
	}
}
