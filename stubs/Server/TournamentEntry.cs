// Stand-in for the maker's server: one player's place in one tournament, with the scores sent by score key.
using System.Collections.Generic;

namespace ServerStandIn
{
	internal class TournamentEntry
	{
		public long TournamentID;
		public ulong PlayerID;
		public ulong ClanID;
		public Dictionary<ulong, long> Scores = new Dictionary<ulong, long>();
		public string ScoreData;

		[System.Text.Json.Serialization.JsonIgnore]
		public long Points
		{
			get
			{
				long sum = 0;
				foreach (long score in Scores.Values)
					sum += score;
				return sum;
			}
		}
	}
}
