namespace Renratix.Sauron
{
	/// <summary>
	/// A user category sent to the server by its lower-case name; None sends nothing.
	/// </summary>
	public enum UserSizeCategory
	{
		None
	}
}
