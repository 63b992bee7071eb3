/*
 * Loads a recovery save fetched from a server when the app is opened with a URL that starts with
 * the configured recovery prefix. DoInitialization copies the inspector fields into static fields
 * so the static handler can keep working after this component is gone. It keeps the alert
 * displayer across scene loads, subscribes to URL events, and replays the last URL if one arrived
 * earlier. The text after the prefix is the key sent to GameDataTransfer. The returned bytes are
 * decoded and passed to the save manager, with an alert for each failure. If a registered identity
 * provider is still signing in, handling waits until its login state changes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;

using Renratix.Util;
using Renratix.Sauron;

namespace Renratix.Saving {
    public class RecoveryManager : MonoBehaviour {

        public string RecoveryURLFormat = "valdarel://recovery?";
        #pragma warning disable 649
        [TranslationDesc("Called when the user must sign in to restore data.")]
        public string HowToLogInMessage = string.Empty;
        #pragma warning restore 649

        public AlertDisplayer MessageDisplayer;

        static string SavedURLFormat;
        static string SavedMessage;
        static AlertDisplayer SavedMessageDisplayer;

        /// <summary>
        /// This must run before any URL is handled, because HandleURL reads only these static
        /// copies and never the instance fields.
        /// </summary>
        void DoInitialization() {
            SavedURLFormat = RecoveryURLFormat;
            SavedMessage = HowToLogInMessage;
            SavedMessageDisplayer = MessageDisplayer;
            DontDestroyOnLoad(SavedMessageDisplayer);
            Aragog.Instance.OnHandleURL += HandleURL;
            if(Aragog.Instance.LastHandledURL != null) {
                HandleURL(Aragog.Instance.LastHandledURL);
            }
        }

        static List<IdentityProvider> ActiveIdentityProviders = new List<IdentityProvider>();
        /// <summary>
        /// Runs once the provider's login state changes. It first unsubscribes from that provider
        /// so the retry happens once, then reprocesses the last handled URL from the start.
        /// </summary>
        private static void RetryHandlingURL(Notification note) {
            NotificationCenter.DefaultCenter.RemoveObserver(typeof(RecoveryManager), "IdentityProviderLoginStateChangedNotification", note.Sender);
            HandleURL(Aragog.Instance.LastHandledURL);
        }
        static void HandleURL(string url) {
            if (url.StartsWith(SavedURLFormat)) {
                string remainingText = url.Substring(SavedURLFormat.Length);
                // A URL that is exactly the prefix carries no key and is ignored.
                if (remainingText.Length > 0) {
                    // Providers are checked in the order they were added. The first one found
                    // restoring a session or signing in defers the whole request until its state
                    // changes. Each idle provider passed before that point has any earlier retry
                    // observer removed.
                    foreach(var provider in ActiveIdentityProviders) {
                        var state = provider.AuthenticationState;
                        if (state == IdentityProvider.State.RestoringSession || state == IdentityProvider.State.SigningIn) {
                            NotificationCenter.DefaultCenter.AddObserver(RetryHandlingURL, "IdentityProviderLoginStateChangedNotification", provider, false);
                            return;
                        }
                        NotificationCenter.DefaultCenter.RemoveObserver(typeof(RecoveryManager), "IdentityProviderLoginStateChangedNotification", provider);
                    }
                    // This alert stays up while the transfer runs. The callback dismisses it
                    // before doing anything else, so it is removed on every success and failure
                    // path.
                    object blockingMessage = SavedMessageDisplayer.DisplayAlert("Loading...", "Data Recovery", null, false);
                    GameDataTransfer.Instance.TransferFromServer(remainingText, delegate (byte[] data, GameDataTransfer.Error error) {
                        SavedMessageDisplayer.DismissAlert(blockingMessage);
                        if (data == null) {
                            switch (error.ErrorType) {
                                case GameDataTransfer.Error.Type.NetworkError:
                                    SavedMessageDisplayer.DisplayAlert("A network error has occurred. Please make sure you are connected to the internet and try opening the recovery link again.", "Network Error", null, true);
                                    break;
                                case GameDataTransfer.Error.Type.ServerError:
                                    SavedMessageDisplayer.DisplayAlert("The game data you are trying to load does not exist or is expired.", "No Data", null, true);
                                    break;
                                default:
                                    SavedMessageDisplayer.DisplayAlert("An unknown error has occurred. Please try again later or contact support for more assistance.", "Unknown Error", null, true);
                                    break;
                            }
                            return;
                        }

                        string dataAsString = null;
                        try {
                            dataAsString = Encoding.UTF8.GetString(data);
                        } catch (Exception) {
                            SavedMessageDisplayer.DisplayAlert("The data returned by the server could not be decoded. Please try again or contact support for more assistance.", "Decoding Error", null, true);
                            return;
                        }
                        // A NoError result shows nothing further. IncompatibleData offers to open
                        // the store. InvalidUser names the required account from UserInfo, falling
                        // back to "<invalid account>", and appends the configured sign-in message.
                        // Any other code is shown as its number.
                        var loadError = AbstractSaveManager.AbstractInstance.LoadRecoveryData(dataAsString, false);
                        if(loadError.Code == ErrorCode.IncompatibleData) {
                            SavedMessageDisplayer.DisplayAlert(
                                "You must upgrade to the latest version of the application before you can load this data",
                                "Upgrade Required.",
                                () => Sauron.Sauron.Instance.GetAppInstanceManager().AppVariation.Store.OpenStore(null),
                                true
                            );
                        } else if(loadError.Code == ErrorCode.InvalidUser) {
                            SavedMessageDisplayer.DisplayAlert(
                                "This data is associated with the account for " + loadError.UserInfo.Get("requiredUser", "<invalid account>") + ". You must sign into this account before you can load this recovery data. " + SavedMessage,
                                "Sign in to restore",
                                null,
                                true
                            );
                        } else if(loadError.Code != ErrorCode.NoError) {
                            SavedMessageDisplayer.DisplayAlert(
                                "The data returned by the server is corrupt. (" + (int)loadError.Code + ") Please try again or contact support for more assistance.",
                                "Decoding Error",
                                null,
                                true
                            );
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Adds the identity manager which prompted the display of the saving ui.
        /// </summary>
        /// <param name="identityProvider">Identity provider.</param>
        public static void AddIdentityProvider(IdentityProvider identityProvider) {
            // The only change made to this static list is this Add, so providers are never removed
            // and duplicates are kept. Every added provider is checked on each recovery URL.
            ActiveIdentityProviders.Add(identityProvider);
        }
    }
}
