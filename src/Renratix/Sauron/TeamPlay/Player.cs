using System;
using System.Collections.Generic;
using UnityEngine;
using Renratix.Util;

namespace Renratix.Sauron.TeamPlay
{
    /// <summary>
	/// Represents data about a player.
	/// </summary>
    public class Player : SessionObject
	{
        string rawProfileData;
        Dictionary<string, object> parsedProfileData;

        internal Dictionary<SocialNetwork, string> SocialNetworkIDs;
        /// <summary>
        /// Maps a tournament ID to this player's clan in that tournament.
        /// </summary>
        Dictionary<long, ulong> tournamentToClanMap = new Dictionary<long, ulong>();

		/// <summary>
		/// Initializes a new instance of the <see cref="Renratix.Sauron.TeamPlay.Player"/> class.
		/// </summary>
        public Player(TeamPlaySession session, ulong playerID) : base(session)
        {
            PlayerID = playerID;
		}

		/// <summary>
		/// The unique player ID.
		/// </summary>
        public ulong PlayerID { get; internal set; }

		/// <summary>
		/// The raw profile data for the player in JSON format, if any.
		/// </summary>
        public string RawProfileData
        {
            get
            {
                return rawProfileData;
            }
            internal set
            {
                // The parsed dictionary is cleared so ProfileData reparses the new JSON on its
                // next read.
                parsedProfileData = null;
                rawProfileData = value;
            }
        }
        
		/// <summary>
		/// The profile data for the player, as a dictionary of keys to string or numerical objects. Secondary
		/// JSON objects are also parsed into dictionaries.
		/// </summary>
        public Dictionary<string, object> ProfileData
        {
            get
            {
                // Parsed lazily and cached. If parsing returns null, the result is not cached, so
                // each read tries to parse again and returns null.
                if (parsedProfileData == null)
                {
                    JSONObject parsed = JSONObject.Parse(RawProfileData);
                    if (parsed != null)
                    {
                        parsedProfileData = parsed.ToDictionary();
                    }
                }
                return parsedProfileData;
            }
        }
        
		/// <summary>
		/// The player's name.
		/// </summary>
        public string Name { get; internal set; }

		/// <summary>
		/// Whether the player would like to display their social image, if it is available. Set to true
		/// to indicate that the image should be displayed if possible.
		/// </summary>
        public bool DisplaySocialImage { get; set; }

		/// <summary>
		/// Whether this player has the specified social network associated with its account.
		/// </summary>
		/// <returns><c>true</c> if this player is associated with a particular social network; otherwise, <c>false</c>.</returns>
		/// <param name="network">The social network to test existence of.</param>
		public bool HasSocialNetwork(SocialNetwork network)
        {
            return SocialNetworkIDs != null && SocialNetworkIDs.ContainsKey(network);
        }

		/// <summary>
		/// The main social network for this player.
		/// </summary>
        public SocialNetwork? MainSocialNetwork { get; internal set; }

		/// <summary>
		/// Returns a count of the number of social network IDs associated with this player.
		/// </summary>
        public int SocialNetworkIDCount
        {
            get
            {
                return SocialNetworkIDs == null ? 0 : SocialNetworkIDs.Count;
            }
        }

		/// <summary>
		/// Gets the networks and social network IDs that this user is associated with on this device. 
		/// </summary>
		/// <returns>A set of network/id pairs associated with this player.</returns>
		public ICollection<KeyValuePair<SocialNetwork, string>> GetSocialNetworkIDs()
        {
            if (SocialNetworkIDs == null)
                return new List<KeyValuePair<SocialNetwork, string>>();
            // This returns the live dictionary, not a copy, so changes through it alter the
            // player.
            return SocialNetworkIDs;
        }

		/// <summary>
		/// Gets the specified social network ID associated with this player.
		/// </summary>
		/// <returns>String representing the social network ID for the newtwork passed. Null otherwise.</returns>
		/// <param name="network">The social network to return the id of.</param>
        public string GetSocialNetworkID(SocialNetwork network)
        {
            return HasSocialNetwork(network) ? SocialNetworkIDs[network] : null;
        }

        internal void SetSocialNetworkID(SocialNetwork network, string id, bool isMain)
        {
            if (SocialNetworkIDs == null)
            {
                SocialNetworkIDs = new Dictionary<SocialNetwork, string>();
            }
            if (isMain)
            {
                // isMain only sets the main network when none is set yet. It does not replace an
                // existing main network.
                if (MainSocialNetwork == null)
                {
                    MainSocialNetwork = network;
                }
            }
            SocialNetworkIDs[network] = id;
        }

        internal bool RemoveSocialNetworkID(SocialNetwork network)
        {
            if (HasSocialNetwork(network))
            {
                // Removing the main network leaves no main network. None of the remaining networks
                // is promoted.
                if (network == MainSocialNetwork)
                {
                    MainSocialNetwork = null;
                }
                return SocialNetworkIDs.Remove(network);
            }
            return false;
        }

		/// <summary>
		/// For future use.
		/// </summary>
		/// <value>The type of the cheater.</value>
        public long CheaterType { get; internal set; }

		/// <summary>
		/// The date of the player's last interaction with the server.
		/// </summary>
        public DateTime LastOnlineDate { get; internal set; }

		/// <summary>
		/// For future use.
		/// </summary>
		/// <value>The clan win trophies.</value>
        public int ClanWinTrophies { get; internal set; }

        public void IncrementClanWinTrophies()
        {
            ClanWinTrophies++;
        }

        /// <summary>
		/// For future use.
        /// </summary>
        /// <value>The overall MVP trophies.</value>
        public int OverallMVPTrophies { get; internal set; }

        public void IncrementOverallMVPTrophies()
        {
            OverallMVPTrophies++;
        }

		/// <summary>
		/// For future use.
		/// </summary>
		/// <value>The clan MVP trophies.</value>
        public int ClanMVPTrophies { get; internal set; }

        public void IncrementClanMVPTrophies()
        {
            ClanMVPTrophies++;
        }

		/// <summary>
		/// For future use.
		/// </summary>
		/// <value>The tournaments participated.</value>
        public int TournamentsParticipated { get; internal set; }

        internal void SetClanID(long tournament, ulong clanID)
        {
            tournamentToClanMap[tournament] = clanID;
        }

		/// <summary>
		/// For future use. Provides the current clan for the specified tournament. May return null.
		/// </summary>
		public void GetClan(long tournament, TeamPlayCallback<Player, Clan> callback)
        {
            ulong clanID ;
            if (!tournamentToClanMap.TryGetValue(tournament, out clanID))
            {
                // If the clan is not mapped yet, the profile for that tournament is fetched, and
                // the clan is looked up on the returned player.
                Session.GetPlayerProfile(PlayerID, null, null, 0, tournament, string.Empty,
                    delegate (Response<Player> response, Player player)
                    {
                        if (player == null || !player.tournamentToClanMap.TryGetValue(tournament, out clanID))
                        {
                            if (callback != null)
                            {
                                Response<Player, Clan> responseClan = new Response<Player, Clan>(null, null, response.Headers, response.ResponseTime, response.Error);
                                callback(responseClan, null, null);
                            }
                            return;
                        }
                        // FetchClan runs on the returned player, which may be a different
                        // instance, so the callback receives that player.
                        player.FetchClan(clanID, callback);
                    }
                );
                return;
            }
            FetchClan(clanID, callback);
        }

        void FetchClan(ulong clanID, TeamPlayCallback<Player, Clan> callback)
        {
            Session.ClanFactory.Get(clanID, TeamPlaySession.NoTimeRequirement, null, delegate (Response<Clan> response, Clan clan)
            {
                // The callback gets a response carrying the clan fetch's headers, time and error.
                if (callback != null)
                {
                    Response<Player, Clan> responseClan = new Response<Player, Clan>(this, clan, response.Headers, response.ResponseTime, response.Error);
                    callback(responseClan, this, clan);
                }
            });
        }
    }
}
