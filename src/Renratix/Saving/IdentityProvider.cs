using System;
using UnityEngine;
using Renratix.Util;

namespace Renratix.Saving
{
    public abstract class IdentityProvider
    {
        // This notification is posted when an identity provider becomes authenticated or stops beign authenticated
        public const string AuthenticationChangedNotification = "IdentityProviderAuthenticationChangedNotification";
        public const string AuthenticationStateChangedNotification = "IdentityProviderLoginStateChangedNotification";

        private string providerName;
        private string localizedProviderName;

        public delegate void ResultListener(IdentityProvider provider, IdentityProviderError? error);

        private ResultListener currentResultListener;

        public enum State {
            NotAuthenticated,
            PreviouslyAuthenticated,
            Authenticated,
            RestoringSession,
            SigningIn,
            SigningOut
        }

        private IdentityProvider.State authenticationState;
        
        protected IdentityProvider(string theProviderName, string humanReadableProviderName, string providerKey)
        {
            // The provider registers itself before its fields are set, so RecoveryManager must not
            // read them during AddIdentityProvider.
            RecoveryManager.AddIdentityProvider(this);

            this.providerName = theProviderName;
            this.localizedProviderName = humanReadableProviderName;
            this.ProviderKey = providerKey;

            // If we are authenticated before, we'll start in the PreviouslyAuthenticated state
            if (PlayerPrefs.GetInt(WasAuthenticatedKey) != 0) {
                this.authenticationState = State.PreviouslyAuthenticated;
            }
            else {
                this.authenticationState = State.NotAuthenticated;
            }
        }

		/// <summary>
		/// Gets the error from error code.
		/// </summary>
		/// <returns>The error from error code, or null for no error.</returns>
		protected static IdentityProviderError? GetErrorFromErrorCode(int code)
        {
			if (code == 0) {
                // Not an error
				return null;
			}
			else if (code >= 1 && code <= 7)
				return (IdentityProviderError)code;
			else {
				Debug.Log("Uknown error code " + code + "; using InternalError");
				return IdentityProviderError.InternalError;
			}
		}

        #region Subclass Implementation

        protected abstract void Login();
        protected abstract void RestorePreviousSession();
        protected abstract void Logout();

        public abstract string Identity { get; }
        public abstract string HumanReadableIdentity { get; }

        internal abstract string Token { get; }

        #endregion


        #region Dispatchers

        public void RestorePreviousSession(ResultListener resultListener)
        {
            // A session can be restored only from PreviouslyAuthenticated. The subclass call runs
            // after the state has already become RestoringSession.
            if (this.ChangeStateIfValid(State.RestoringSession, s => {
                return s == State.PreviouslyAuthenticated;
            }, resultListener)) {
                this.RestorePreviousSession();
            }
        }

        public void Login(ResultListener resultListener)
        {
            if (this.ChangeStateIfValid(State.SigningIn, s => {
                return (s == State.NotAuthenticated) || (s == State.PreviouslyAuthenticated);
            }, resultListener)) {
                this.Login();
            }
        }

        public void Logout(ResultListener resultListener)
        {
            if (this.ChangeStateIfValid(State.SigningOut, s => {
                return s == State.Authenticated;
            }, resultListener)) {
                this.Logout();
            }
        }

        #endregion

        // This is a convenience method; subclasses don't have to override it, but may when handling starting up. It assumes that
        // ValidateToken() doesn't call a network service, or if it does, that the network service does its own calling
        // into postprocessing methods, and are not guaranteed to be called themselves.
        public virtual void ValidateToken()
        {
            // Noop
        }

        // This method requests that the state change to NotAuthenticated. If the state is something else, the error will be reported.
        protected void LogOutDueToError()
        {
            // There is no listener here, so an invalid state is silently ignored.
            this.ChangeStateIfValid(State.NotAuthenticated, s => {
                return s == State.Authenticated;
            }, null);
        }


        // If newState is checker(currentState), the state will be changed and this returns true. Otherwise, the state will not be changed and
        // this returns false. In either case, resultListener will aftewards be called with an InvalidStateError, or receive the next messages.
        private bool ChangeStateIfValid(State newState, Func<State, bool> checker, ResultListener resultListener)
        {
			State oldState;
			bool ret;

			// Checking and setting the state happen under one lock, so two concurrent requests
			// cannot both pass the check.
			lock (stateLock) {
				oldState = authenticationState;
				ret = checker(oldState);
				if (ret) {
					// The state is valid. Change and return true
					QueueChangedState(oldState, newState);
					authenticationState = newState;
				}
			}

            // Only a rejected request with a listener receives InvalidStateError. An accepted
            // request replaces currentResultListener; a rejected one leaves the pending listener.
            if (!ret && resultListener != null) {
                // We aren't currently logged in, so give the error directly and return false
                resultListener(this, IdentityProviderError.InvalidStateError);
            } else if (ret) {
                currentResultListener = resultListener;
            }

            return ret;
        }

		private void QueueChangedState(State oldState, State newState)
		{
			if (oldState != newState) {
				// Only schedule this if we are changing states
				ThreadingUtil.Instance.RunOnUnityMainThread(() => {
						ChangedState(oldState, newState);
					}, 0);
			}
		}
		
        private string WasAuthenticatedKey
        {
            get
            {
                return "IdentityProvider" + this.providerName + "WasAuthenticated";
            }
        }

        private void ChangedState(State oldState, State newState)
        {
            if (newState == State.Authenticated) {
                // Register the fact that we have been authenticated
                PlayerPrefs.SetInt(WasAuthenticatedKey, 1);
            } else if (newState == State.NotAuthenticated) {
                PlayerPrefs.SetInt(WasAuthenticatedKey, 0);
            }
            NotificationCenter.DefaultCenter.PostNotificationOnMainThread(AuthenticationStateChangedNotification, this);
            if ((oldState == State.Authenticated) != (newState == State.Authenticated)) {
                NotificationCenter.DefaultCenter.PostNotificationOnMainThread(AuthenticationChangedNotification, this);
            }
        }


        protected void LoginFinished(IdentityProviderError? error)
        {
            this.FinishedOperation(error, State.Authenticated, State.NotAuthenticated);
        }

        protected void RestorePreviousSessionFinished(IdentityProviderError? error)
        {
            // A network failure while restoring keeps PreviouslyAuthenticated so a later restore
            // can retry. Any other error results in NotAuthenticated.
            this.FinishedOperation(error, State.Authenticated,
                                   (error == IdentityProviderError.NetworkError) ?
                                    State.PreviouslyAuthenticated :
                                    State.NotAuthenticated);
        }

        protected void LogoutFinished(IdentityProviderError? error)
        {
            this.FinishedOperation(error, State.NotAuthenticated, State.Authenticated);
        }

        private void FinishedOperation(IdentityProviderError? error, State successState, State failureState)
        {
            // Save and clear the listener; stuff still needs to happen after it is called
            var listener = currentResultListener;
            currentResultListener = null;


			// The old state is read before the lock is taken.
			State oldState = authenticationState;
			State newState = (error == null) ? successState : failureState;
			lock (stateLock) {
				authenticationState = newState;
				QueueChangedState(oldState, newState);
			}

			if (listener != null) {
                Action lcall = () => listener(this, error);
                // The listener is called synchronously on the main thread. Otherwise it is queued.
                if (ThreadingUtil.Instance.IsMainThread) {
                    lcall();
                } else {
                    ThreadingUtil.Instance.RunOnUnityMainThread(lcall, 0);
                }
            }
        }

        public bool Authenticated
        {
            get
            {
                return this.authenticationState == State.Authenticated;
            }
        }

        public IdentityProvider.State AuthenticationState
        {
            get
            {
                return this.authenticationState;
            }
        }

        public string ProviderName
        {
            get
            {
                return this.providerName;
            }
        }

        public string LocalizedProviderName
        {
            get
            {
                return this.localizedProviderName;
            }
        }

        // Not really related to providers, but very useful to keep track of
        public string ProviderKey {get; private set;}


		private object stateLock = new object();
    }
}
