namespace Renratix.Sauron.TeamPlay
{
	/// <summary>
	/// A trophy won in a tournament: the server's non-zero trophy code, sent as a byte (0 ends the list).
	/// </summary>
	public enum TrophyType : byte
	{
	}
}
