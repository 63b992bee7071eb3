/*
 * Caches tournament schedules by ID. With capacity 2147483646, eviction starts only past that many
 * non-retained schedules. Fetch asks the session for the schedule, passing the cached copy's
 * LastUpdate, and returns only the schedule from the reply.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Renratix.Sauron.TeamPlay
{
    public class TournamentScheduleFactory : CachingObjectFactory<long, TournamentSchedule, object>, ITournamentScheduleFactory
    {
        public TournamentScheduleFactory(TeamPlaySession session)
            : base(session, 2147483646)
        {
        }

        protected override TournamentSchedule CreateNew(long objectID)
        {
            return new TournamentSchedule(Session, objectID);
        }

        protected override void Fetch(long objectID, DateTime timeRequirement, object fetchHint, TeamPlayCallback<TournamentSchedule> callback)
        {
            TournamentSchedule cachedSchedule = GetCached(objectID);
            // With no cached copy, DateTime.MinValue is passed; timeRequirement is not used here.
            DateTime comparison = cachedSchedule == null ? DateTime.MinValue : cachedSchedule.LastUpdate;
            Session.GetTournaments(objectID, 0, comparison, string.Empty, delegate (Response<TournamentSchedule, Tournament[]> result, TournamentSchedule schedule, Tournament[] tournaments)
            {
                if (callback != null)
                {
                    Response<TournamentSchedule> scheduleResult = new Response<TournamentSchedule>(schedule, result.Headers, result.ResponseTime, result.Error);
                    callback(scheduleResult, schedule);
                }
            });
        }

        public IEnumerable<TournamentSchedule> AllTournamentSchedules
        {
            get
            {
                // Lazy view over every cached schedule, retained ones included, read from the live
                // dictionary.
                return cache.Values.Select((cacheEntry) => { return cacheEntry.Value; } );
            }
        }
    }
}
