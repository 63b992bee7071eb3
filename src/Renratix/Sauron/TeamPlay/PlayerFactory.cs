/*
 * Caches up to 100 non-retained players and keeps the single LocalPlayer outside the cache.
 * Players looked up by social network ID are first searched among cached entries before the
 * session is asked.
 */
using System;
using UnityEngine;

namespace Renratix.Sauron.TeamPlay
{
    public class PlayerFactory
        : CachingObjectFactory<ulong, Player, PlayerFetchContext>
        , IPlayerFactory
    {
        /// <summary>
        /// Held outside the cache so it is never evicted; it is created on first request and
        /// cleared by ResetLocalPlayer.
        /// </summary>
        LocalPlayer localPlayer;

        public PlayerFactory(TeamPlaySession session) : base(session, 100)
        {
        }

        public LocalPlayer GetCachedOrCreateNewLocalPlayer(ulong localPlayerID)
        {
            // Later calls return the existing object even if a different localPlayerID is passed.
            if (localPlayer == null)
                localPlayer = new LocalPlayer(Session, localPlayerID);
            return localPlayer;
        }

        public void ResetLocalPlayer()
        {
            localPlayer = null;
        }

        protected override Player CreateNew(ulong objectID)
        {
            return new Player(Session, objectID);
        }

        protected override void Fetch(
            ulong objectID, DateTime timeRequirement, PlayerFetchContext context, TeamPlayCallback<Player> callback)
        {
            // timeRequirement is not forwarded; it only affects whether Get uses the cache.
            Session.GetPlayerProfile(objectID, null, null, context.TournamentScheduleID, context.TournamentID, "", callback);
        }

        public override Player GetCached(ulong objectID)
        {
            // Takes precedence over any cache entry with the same ID, so Get for that ID can be
            // answered with the local player.
            if (localPlayer != null && localPlayer.PlayerID == objectID)
                return localPlayer;
            return base.GetCached(objectID);
        }

        public void GetBySocialNetworkID(SocialNetwork network, string socialNetworkID, DateTime timeRequirement, PlayerFetchContext context, TeamPlayCallback<Player> callback)
        {
            if (string.IsNullOrEmpty(socialNetworkID))
            {
                if (callback != null)
                {
                    Response<Player> response = new Response<Player>(null, default(Headers), default(DateTime), new Error(ErrorType.BadRequest, "The player's id was not supplied"));
                    callback(response, null);
                }
                return;
            }
            else
            {
                // Linear scan of cached players; on a match, Get decides whether the cached copy
                // is fresh enough. The local player is not scanned unless it is also cached.
                foreach (var kvp in cache)
                {
                    if (kvp.Value.Value.GetSocialNetworkID(network) == socialNetworkID)
                    {
                        Get(kvp.Key, timeRequirement, context, callback);
                        return;
                    }
                }
            }
            // With no cached match, the request goes straight to the session with player ID 0,
            // outside Get's shared-fetch bookkeeping.
            Session.GetPlayerProfile(0, network, socialNetworkID, context.TournamentScheduleID, context.TournamentID, string.Empty, callback);
        }

        public void GetFromGameServices(string gameServicesID, TeamPlayCallback<Player> callback)
        {
            // Accepts a cached player updated within the hour before the best-guess current time.
            GetBySocialNetworkID(SocialNetwork.GooglePlus, gameServicesID, Renratix.Util.TimeUtil.BestGuessCurrentDateTime.AddHours(-1), default(PlayerFetchContext), callback);
        }
    }
}
