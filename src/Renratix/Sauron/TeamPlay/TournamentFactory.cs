/*
 * Caches tournaments by ID, keeping up to 50 non-retained. A fetch asks the session for
 * tournaments with that ID as of the current date and picks the matching one from the reply.
 * CachedTournaments exposes every cached value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Renratix.Sauron.TeamPlay
{
    public class TournamentFactory : CachingObjectFactory<long, Tournament, object>, ITournamentFactory
    {
        public TournamentFactory(TeamPlaySession session) : base(session, 50)
        {
        }

        protected override Tournament CreateNew(long objectID)
        {
            return new Tournament(Session, objectID);
        }

        protected override void Fetch(long objectID, DateTime timeRequirement, object fetchHint, TeamPlayCallback<Tournament> callback)
        {
            // Passes schedule ID 0 with the tournament ID; the timeRequirement and hint arguments
            // are not forwarded.
            Session.GetTournaments(0, objectID, Renratix.Util.TimeUtil.CurrentDate, string.Empty,
                delegate(Response<TournamentSchedule, Tournament[]> response, TournamentSchedule tournamentSchedule, Tournament[] tournaments)
                {
                    if (callback != null)
                    {
                        Tournament tournament = null;
                        // With no match, tournament stays null and the callback still gets the
                        // response's headers, time and error.
                        if (tournaments != null)
                        {
                            foreach (Tournament t in tournaments)
                            {
                                if (t.TournamentID == objectID)
                                {
                                    tournament = t;
                                    break;
                                }
                            }
                        }
                        Response<Tournament> responseTournament = new Response<Tournament>(tournament, response.Headers, response.ResponseTime, response.Error);
                        callback(responseTournament, tournament);
                    }
                });
        }

        public IEnumerable<Tournament> CachedTournaments
        {
            get
            {
                // Lazy query over the live dictionary, retained entries included; enumerating it
                // while the cache changes throws, so copy it first if fetches may complete during
                // enumeration.
                return cache.Values.Select((cacheEntry) => { return cacheEntry.Value; } );
            }
        }
    }
}
