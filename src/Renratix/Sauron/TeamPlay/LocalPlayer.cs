using System;
using System.Collections.Generic;

namespace Renratix.Sauron.TeamPlay
{
	/// <summary>
	/// The local player. That is, the player that is playing on this device. Access
	/// the instance of this class though TeamPlaySession.LocalPlayer.
	/// </summary>
    public class LocalPlayer : Player
    {
		private List<string> friendIDs;

		/// <summary>
		/// Initializes a new instance of the <see cref="Renratix.Sauron.TeamPlay.LocalPlayer"/> class. You should
		/// not have to use this constructor directly as TeamPlaySession.LocalPlayer is the correct way to
		/// access the local player.
		/// </summary>
        public LocalPlayer(TeamPlaySession session, ulong playerID) : base(session, playerID)
        {
            // This only sets a flag that has no other effect. The test-device check runs once, at
            // construction.
            if (TestDevice.IsTestDevice()) { TestPlayer = true; }
        }

		/// <summary>
		/// Get or set the player key for the local player. The player key is used to authorise certain
		/// actions from the server.
		/// </summary>
		public string PlayerKey { get; internal set; }

		/// <summary>
		/// The current registration status of the local player. A player can either be one of the following values.
		/// </summary>
		/// <description name='Registered'>The local player is registered with the server. The local player
		/// data has been sent to the server and no issues occurred. This status is set only for registered
		/// users who reinstall the app.</description>
		/// <description name='AnonymouslyRegistered'>The local player is registered with the server. The player
		/// data has not been sent though.</description>
		/// <description name='RegisterInProgress'>The local player is in the process of registering.</description>
		/// <description name='RegisterError'>An error occurred while registering earlier and registration still
		/// hasn't complete. It may be prudent to try to reregister again in this situation.</description>
		/// <description name='RegisterInvalidKey'>The server could not find the player data. This can occur after
		/// a player registers, reinstalls the app without sending data (results in an Anonymous user) and then 
		/// attempts to register. The login metadata transaction applied by the server here means a player key
		/// cannot be successfully associated with that user account. To resolve this issue the same player needs
		/// to reregister or a different player needs to register with an empty player key. This ensures that the
		/// login transaction is not applied.</description>
		/// <description name='RegisterSetKeyFailed'>The server-side logic necessary to represent that the server
		/// and local player key are paired failed. It may be prudent to try to reregister again in this situation.
		/// </description>
        public LocalPlayerRegistrationState RegistrationState { get; internal set; }

 		/// <summary>
		/// The local player's name. Changing this merely changes the value locally. To apply the locally changed
		/// value to the server as well use the UpdateProfile method.
		/// </summary>
       public new string Name
        {
            // The new modifier hides Player.Name and adds a public setter. Code that holds a
            // Player reference still sees the internal setter only.
            get { return base.Name; }
            set { base.Name = value; }
        }

		/// <summary>
		/// The local player's arbitrary profile data as a string. Changing this merely changes the value locally. To apply the
		/// locally changed value to the server as well use the UpdateProfile method.
		/// </summary>
        public string ProfileData
        {
            get { return RawProfileData; }
            set
            {
                // Assigning an equal value leaves ProfileDataDirty untouched, so setting the same
                // string again does not force a profile upload.
                if (RawProfileData != value)
                {
                    RawProfileData = value;
                    // Only this setter raises the flag. Writes through the internal RawProfileData
                    // setter do not mark the data dirty.
                    ProfileDataDirty = true;
                }
            }
        }

        /// <summary>
        /// Change the set of social network identifiers on the local player's data.
        /// In order to be registered on the server, the player will need to have an
        /// ID that is not null or empty, so you can use this method to ensure that the
        /// LocalPlayer object has an ID.
        /// </summary>
        /// <param name="network">The network for which the id might apply</param>
        /// <param name="id">The social network id to set</param>
        /// <param name="isMain">If the network id should become the player's main id</param>
        public void SetSocialNetworkID(SocialNetwork network, string id, bool isMain)
        {
            // Null and empty ids are rejected here, while the base method accepts them. The server
            // needs a non-empty ID before it will register the player.
            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentException("Social network ID must not be empty", "id");
            }
            base.SetSocialNetworkID(network, id, isMain);
        }

        /// <summary>
        /// Change the set of social network identifiers on the local player's data.
        /// The network specified, if it is associated with the local player, will be
        /// diassociated with the local player. Changes are not sent to the server 
        /// immediately. UpdateProfile must be called.
        /// </summary>
        /// <returns>True if the ID was associated with the local player.</returns>
        /// <param name="network">The network for which the id might apply</param>
        public bool RemoveSocialNetworkID(SocialNetwork network)
        {
            return base.RemoveSocialNetworkID(network);
        }

		/// <summary>
		/// No function. Currently retained due to brittle code-gen generation for plugin API.
		/// </summary>
        public bool TestPlayer { get; set; }

        /// <summary>
        /// Register clears this flag.
        /// </summary>
        internal bool ProfileDataDirty { get; set; }

		/// <summary>
		/// Sends the local player's data to the Team Play server. This will not register the player. 
		/// Local profile data changes to the server and vica versa.
		/// </summary>
		/// <param name="callback">The method to invoke once the request has completed.</param>
        public void UpdateProfile(TeamPlayCallback<LocalPlayer> callback)
        {
            Session.UpdateProfile(callback);
        }

		/// <summary>
		/// Register the local player with the server. The player need not have any unique data and they can
		/// remain anonymous. The server maintains a list of social networks this player might have and attempts
		/// to reassociate them with existing server data if a match is found. Versus UpdateProfile which simply
		/// sends the player's data and makes no alterations, Register should only take place once per player 
		/// until the player has been erased from the server or unregistered. Trying to register an already
		/// registered player will fail. The server will send back a RegistrationState status error code which
		/// is set on LocalPlayer.RegistrationState. This is described in detail on the LocalPlayerRegistrationState
		/// enum.
		/// </summary>
		/// <param name="playerKey">The player key provided to a computer installed version of Team Play Device Connect connectivity SDK.</param>
		/// <param name="callback">The method to invoke once the request has completed.</param>
        public void Register(string playerKey, TeamPlayCallback<LocalPlayer> callback)
        {
            // Both checks throw before any state changes, so a failed precondition leaves
            // ProfileDataDirty as it was.
            if (string.IsNullOrEmpty(Name)) { throw new InvalidOperationException("Name is empty"); }
            if (playerKey == null) { throw new ArgumentException("playerKey must not be null"); }
            // The flag is cleared before the request is sent, so if registration later fails, the
            // earlier local edits are no longer marked dirty.
            ProfileDataDirty = false;
            Session.Register(playerKey, callback);
        }
    }
}
