using Renratix.Util;

namespace Renratix.Saving
{
    /// <summary>
    /// An identity provider that represents no sign-in at all--that is, no objects will be "signed in".
    /// </summary>
    public class IdentityProviderNone : IdentityProvider
    {
        /// <summary>
        /// The instance is created at type initialization, so constructing it registers it with
        /// RecoveryManager and reads PlayerPrefs at that moment.
        /// </summary>
        private static IdentityProviderNone instance = new IdentityProviderNone();

        /// <summary>
        /// Gets a singleton instance of this class.
        /// </summary>
        public static IdentityProviderNone Instance {
            get {
                return instance;
            }
        }

        private IdentityProviderNone() : base("none", "No Login", string.Empty) {}
        
        /// <summary>
        /// Logs the user into this identity provider interactively (possibly, but not necessarily, asking for permission). 
        /// This method returns immediately and always calls <see cref="IdentityProvider.LoginFinished"/> with 
        /// <see cref="IdentityProviderError.AuthenticationError"/>
        /// </summary>
        protected override void Login()
        {
            // Call this back immediately to say that we've failed the login
            base.LoginFinished(IdentityProviderError.AuthenticationError);
        }
        
        protected override void RestorePreviousSession()
        {
            // A restore always fails with a non-network error, so the state ends as
            // NotAuthenticated.
            base.RestorePreviousSessionFinished(IdentityProviderError.AuthenticationError);
        }

        /// <summary>
        /// Indicates to the identity provider that the user has chosen to log out.
        /// This method always calls <see cref="IdentityProvider.LogoutFinished"/> with 
        /// <see cref="IdentityProviderError.InvalidStateError"/>.
        /// </summary>
        protected override void Logout()
        {
            // Call this back immediately to say that we've failed the logout
            base.LogoutFinished(IdentityProviderError.InvalidStateError);
        }
        
        /// <summary>
        /// Returns a human-readable version of the identity for the authenticated session with
        /// this provider. It is currently "Nobody".
        /// </summary>
        public override string HumanReadableIdentity {
            get {
                return "Nobody";
            }
        }

        /// <summary>
        /// Returns the unique identity for the current session with this provider. Not
        /// guaranteed to be accurate iff <see cref="IdentityProvider.Authenticated"/> is true.
        /// A null or empty identity implies that the user is not logged in.
        /// The identity of this is always the empty string.
        /// </summary>
        /// <value>The identity.</value>
        public override string Identity {
            get {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns the unique token for the current session with this provider. This token can generally
        /// be used by the server to identify the owner of the token. The details of the token generation are
        /// provider-dependent. This is always empty.
        /// </summary>
        internal override string Token {
            get {
                return string.Empty;
            }
        }

    }
}
