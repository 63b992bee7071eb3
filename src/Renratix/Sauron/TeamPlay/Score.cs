using System;
using System.Collections.Generic;

namespace Renratix.Sauron.TeamPlay
{
	/// <summary>
	/// Base class of both player and clan score.
	/// </summary>
    public abstract class Score : SessionObject
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Renratix.Sauron.TeamPlay.Score"/> class.
		/// </summary>
        public Score(TeamPlaySession session) : base(session)
		{
		}

		/// <summary>
		/// The score value achieved.
		/// </summary>
		public long Value { get; internal set; }

		/// <summary>
		/// The name of the player or clan associated with the score record.
		/// </summary>
		public string Name { get; internal set; }

		/// <summary>
		/// The tournament that this score is associated with.
		/// </summary>
		public Tournament Tournament { get; internal set; }

		/// <summary>
		/// Whether this score is the current local player or, if the tournament is a clan tournament,
		/// a clan the local player belongs to.
		/// </summary>
		public abstract bool IsLocalPlayerScore { get; }
	}

	/// <summary>
	/// Score records associated with a single player.
	/// </summary>
	public class PlayerScore : Score
	{
        /// <summary>
        /// Social network IDs copied onto the score record. They are separate from the Player
        /// object's own map.
        /// </summary>
        internal Dictionary<SocialNetwork, string> SocialNetworkIDs;

		/// <summary>
		/// Initializes a new instance of the <see cref="Renratix.Sauron.TeamPlay.PlayerScore"/> class.
		/// </summary>
        public PlayerScore(TeamPlaySession session) : base(session)
		{
		}

		/// <summary>
		/// For future use. 
		/// </summary>
		public ulong PlayerID { get; internal set; }

		/// <summary>
		/// The ID of the clan that this player is a member of for the tournament that this score is associated
		/// with. May be 0.
		/// </summary>
		public ulong ClanID { get; internal set; }

		/// <summary>
		/// The rank of this player/clan compared to others on leaderboards where ranking is compared within
		/// the same clan.
		/// </summary>
		public int ClanRank { get; internal set; }

		/// <summary>
		/// The change in the clan rank of this player/clan. 
		/// </summary>
		public int ClanRankChange { get; internal set; }

		/// <summary>
		/// The rank of this player/clan compared to others regardless of clans.
		/// </summary>
		public int OverallRank { get; internal set; }
	
		/// <summary>
		/// The change in the overall rank of this player/clan.
		/// </summary>
		public int OverallRankChange { get; internal set; }

		/// <summary>
		/// The player's preference for whether to display a social image if available.
		/// </summary>
		public bool DisplaySocialImage { get; internal set; }

		/// <summary>
		/// The player's preferred social network.
		/// </summary>
        public SocialNetwork? MainSocialNetwork { get; internal set; }

		/// <summary>
		/// Whether this player has the specified social network associated with their account.
		/// </summary>
		/// <returns><c>true</c> if this player is associated with a particular social network; otherwise, <c>false</c>.</returns>
		/// <param name="network">The social network to test existence of.</param>
        public bool HasSocialNetwork(SocialNetwork network)
        {
            return SocialNetworkIDs != null && SocialNetworkIDs.ContainsKey(network);
        }

		/// <summary>
		/// Gets the networks and social network IDs that this user is associated with on this device. 
		/// </summary>
		/// <returns>A set of network/id pairs associated with this player.</returns>
        public ICollection<KeyValuePair<SocialNetwork, string>> GetSocialNetworkIDs()
        {
            if (SocialNetworkIDs == null)
                return new List<KeyValuePair<SocialNetwork, string>>();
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
                if (MainSocialNetwork == null)
                {
                    MainSocialNetwork = network;
                }
            }
            SocialNetworkIDs[network] = id;
        }

        /// <summary>
        /// The time when this player was last in contact with the server.
        /// </summary>
        public DateTime LastOnlineDate { get; internal set; }

        internal string ScoreData { get; set; }

		/// <summary>
		/// Gets the player object associated with this score.
		/// </summary>
		/// <param name="callback">The method to invoke once the request has completed.</param>
        public void GetPlayer(TeamPlayCallback<Player> callback)
        {
            // Throws NullReferenceException if Tournament or its schedule is unset. The context
            // carries them so the server can resolve the profile for that tournament.
            Session.PlayerFactory.Get(PlayerID, TeamPlaySession.NoTimeRequirement, new PlayerFetchContext(Tournament.TournamentSchedule.TournamentScheduleID, Tournament.TournamentID), callback);
        }

		/// <summary>
		/// Gets the clan object associated with this score.
		/// </summary>
		/// <param name="callback">The method to invoke once the request has completed.</param>
		public void GetClan(TeamPlayCallback<Clan> callback)
        {
            // A ClanID of 0, meaning the player has no clan, is still sent as a clan request.
            Session.ClanFactory.Get(ClanID, TeamPlaySession.NoTimeRequirement, null, callback);
        }

		/// <summary>
		/// Returns true if this player is the same as LocalPlayer.PlayerID. 
		/// </summary>
		public override bool IsLocalPlayerScore
        {
            get
            {
                // Requires Session.LocalPlayer to be non-null.
                return PlayerID == Session.LocalPlayer.PlayerID;
            }
        }
	}

	/// <summary>
	/// Score records associated with a single clan. This will cause server-side changes to clan lifetime
	/// statistics if the tournament is configured appropriately.
	/// </summary>
	public class ClanScore : Score
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="Renratix.Sauron.TeamPlay.ClanScore"/> class.
		/// </summary>
		public ClanScore(TeamPlaySession session) : base(session)
		{
		}

		/// <summary>
		/// The unique ID of this clan.
		/// </summary>
		public ulong ClanID { get; internal set; }

		/// <summary>
		/// Where this clan stands compared to other clans in the same tournament.
		/// </summary>
		public int Rank { get; internal set; }

		/// <summary>
		/// How this clan has changed in tournament rank compared to the last available leaderboard.
		/// </summary>
		public int RankChange { get; internal set; }
		
		/// <summary>
		/// Returns true if this player's clan is the same as ClanID.
		/// </summary>
		public override bool IsLocalPlayerScore
        {
            get
            {
                // Compares against the tournament's record of the local player's clan. It is true
                // if both IDs are equal, including both 0.
                return ClanID == Tournament.PlayerClanID;
            }
        }
	}
}
