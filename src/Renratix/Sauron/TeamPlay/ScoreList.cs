/*
 * Data holders for a tournament leaderboard: the base keeps the tournament and clan ID, and
 * ScoreList<T> adds a score array and one separate PlayerScore entry.
 */
namespace Renratix.Sauron.TeamPlay 
{
	public class ScoreList : SessionObject
	{
		public ScoreList (TeamPlaySession session) : base (session)
		{
		}

		public Tournament Tournament {
			get;
			internal set;
		}

		public ulong ClanID {
			get;
			internal set;
		}
	}

	public class ScoreList<T> : ScoreList where T : Score
	{
		public ScoreList (TeamPlaySession session) : base (session)
		{
		}

		public T PlayerScore {
			get;
			internal set;
		}

		public T[] Scores {
			get;
			internal set;
		}


    }
}
