namespace Renratix.Sauron.TeamPlay
{
	/// <summary>
	/// A trophy won in a tournament, sent as a byte; 0 ends the list.
	/// </summary>
	public enum TrophyType : byte
	{
		ClanWin = 1,
		OverallMVP = 2,
		ClanMVP = 3
	}
}
