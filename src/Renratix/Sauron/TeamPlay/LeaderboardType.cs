using System;

namespace Renratix.Sauron.TeamPlay
{
	/// <summary>
	/// The rankings asked for in one request, sent as an int mask. The player-in-tournament rankings
	/// are answered by the MVP lists.
	/// </summary>
	[Flags]
	public enum LeaderboardType
	{
		ClanRankings = 1,
		OverallMVPs = 2,
		ClanMVPs = 4,
		OverallPlayerInTournamentRankings = OverallMVPs,
		ClanPlayerInTournamentRankings = ClanMVPs
	}
}
