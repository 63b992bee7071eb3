/*
 * Caches leaderboards keyed by schedule, tournament and clan, keeping up to 10 non-retained lists.
 * A fetch first obtains the tournament schedule through the schedule factory, then requests
 * rankings using the schedule's LastUpdate. The leaderboard type depends on the score type T and
 * on whether a clan ID is set, and the first list in the reply is returned.
 */
using System;

namespace Renratix.Sauron.TeamPlay
{
    /// <summary>
    /// Cache key with value equality over all three fields, so two identifiers built from the same
    /// numbers find the same entry.
    /// </summary>
    struct ScoreListIdentifier
    {
        public readonly long ScheduleID;
        public readonly long TournamentID;
        public readonly ulong ClanID;

        public ScoreListIdentifier(long scheduleID, long tournamentID, ulong clanID)
        {
            ScheduleID = scheduleID;
            TournamentID = tournamentID;
            ClanID = clanID;
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false; 
            if (!(obj is ScoreListIdentifier)) return false; 
            ScoreListIdentifier sli = (ScoreListIdentifier)obj;
            return ScheduleID == sli.ScheduleID &&  TournamentID == sli.TournamentID && ClanID == sli.ClanID;
        }

        public bool Equals(ScoreListIdentifier other)
        {
			return ScheduleID == other.ScheduleID && TournamentID == other.TournamentID && ClanID == other.ClanID;
        }

        public static bool operator ==(ScoreListIdentifier a, ScoreListIdentifier b)
        {
            return a.ScheduleID == b.ScheduleID &&  a.TournamentID == b.TournamentID && a.ClanID == b.ClanID;
        }

        public static bool operator !=(ScoreListIdentifier a, ScoreListIdentifier b)
        {
            return !(a == b);
        }

        public override int GetHashCode()
        {
            // unchecked lets the products wrap modulo 2^64; the 64-bit result is then folded to 32
            // bits by XOR of its low and high halves. Example: schedule 0, tournament 0 and clan 5
            // give hash 5 and a result of 5.
            unchecked
            {
                ulong hash = (ulong)ScheduleID * 2738901047 + (ulong)TournamentID * 3105397248 + (ulong) ClanID;

                return (int) hash ^ (int) (hash >> 32);
            }
        }
    }

	internal class ScoreListFactory<T> : CachingObjectFactory<ScoreListIdentifier, ScoreList<T>, object> where T : Score
	{
		public ScoreListFactory(TeamPlaySession session) : base(session, 10)
		{
		}

		protected override ScoreList<T> CreateNew(ScoreListIdentifier objectID)
		{
			// The identifier is not stored on the new list.
			return new ScoreList<T>(Session);
		}

		protected override void Fetch(ScoreListIdentifier objectID, DateTime timeRequirement, object fetchHint, TeamPlayCallback<ScoreList<T>> callback)
		{
            // The schedule lookup uses the caller's timeRequirement, so it may be served from the
            // schedule cache. A missing schedule ends the fetch with that response's headers, time
            // and error.
            Session.TournamentScheduleFactory.Get(objectID.ScheduleID, timeRequirement, null, delegate(Response<TournamentSchedule> response, TournamentSchedule schedule)
            {
                if (schedule == null)
                {
	                if (callback != null)
	                {
		                Response<ScoreList<T>> responseList = new Response<ScoreList<T>>(null, response.Headers, response.ResponseTime, response.Error);
		                callback(responseList, null);
	                }
                    return;
                }

                // Only the first returned list is used; if it is absent or not a ScoreList<T>, the
                // callback gets null along with the rankings response details.
                TeamPlayCallback<ScoreList[]> fetchCallback = delegate(Response<ScoreList[]> arrayResponse, ScoreList[] scoreLists)
                {
                    if (callback != null)
                    {
                        ScoreList<T> scoreList = null;

                        if (scoreLists != null && scoreLists.Length > 0)
                            scoreList = scoreLists[0] as ScoreList<T>;

                        Response<ScoreList<T>> responseList = new Response<ScoreList<T>>(scoreList, arrayResponse.Headers, arrayResponse.ResponseTime, arrayResponse.Error);
                        callback(responseList, scoreList);
                    }
                };

				if (typeof(T) == typeof(PlayerScore))
				{
					// Clan ID 0 selects the overall player leaderboard; any other value selects
					// that clan's player leaderboard.
					Session.GetRankings(string.Empty, objectID.ClanID, objectID.ScheduleID, schedule.LastUpdate, objectID.TournamentID, 1, objectID.ClanID == 0 ? LeaderboardType.OverallPlayerInTournamentRankings : LeaderboardType.ClanPlayerInTournamentRankings, fetchCallback);
				}
				else if(typeof(T) == typeof(ClanScore))
				{
					// Clan leaderboards ignore the identifier's clan ID and always pass 0.
					Session.GetRankings(string.Empty, 0, objectID.ScheduleID, schedule.LastUpdate, objectID.TournamentID, 1, LeaderboardType.ClanRankings, fetchCallback);
				}
				else
				{
					// For any other T this only logs; no rankings request is made, so callback is
					// not invoked.
					UnityEngine.Debug.LogError("Unsupported score type: " + typeof (T));
				}
			});
		}
	}
}
