using System;
using System.Collections.Generic;
using UnityEngine;
using Renratix.Util;
using Renratix.Analytics;
using Renratix.Saving;

namespace Renratix.Sauron
{
    /// <summary>
    /// Class for platform-specific ad implementations. Subclass must override Type and call DidHide after
	/// a close.
    /// </summary>
	public abstract class AdAdapter
    {
        /// <summary>
        /// Posted with the adapter itself as sender; listeners tell adapters apart by that sender,
        /// not by a payload.
        /// </summary>
        public const string AdapterLoadedNotification = "AdapterLoadedNotification";
        public const string AdapterFailedToLoadNotification = "AdapterFailedToLoadNotification";
        public const string AdapterClickedNotification = "AdapterClickedNotification";
        public const string AdapterExpiredNotification = "AdapterExpiredNotification";
        public const string IncentivizedActionCompletedNotification = "IncentivizedActionCompletedNotification";
        /// <summary>
        /// Key in the IncentivizedActionCompletedNotification payload; its value may be null when
        /// no extra reward was given.
        /// </summary>
        public const string IncentivizedActionExtraRewardKey = "reward";
        public const string AdapterWillShowModalNotification = "AdapterWillShowModalNotification";
        public const string AdapterDidShowModalNotification = "AdapterDidShowModalNotification";
        public const string AdapterWillHideModalNotification = "AdapterWillHideModalNotification";
        public const string AdapterDidHideModalNotification = "AdapterDidHideModalNotification";

        /// <summary>
        /// Keys in the failed-to-load payload. DontRetryKey is always present; FailureReasonKey
        /// only when the error was not null.
        /// </summary>
        public const string DontRetryKey = "DontRetry";
        public const string FailureReasonKey = "FailureReason";

        private float timeout;
        private float disconnectedTimeout;
        private object timeoutCallbackReceipt;

        public abstract string Type { get; }
        public abstract AnalyticsAdCategory CurrentAdCategory { get; }

        protected AdAdapter(Dictionary<string, object> configuration)
        {
            // Both values are in seconds. A configured timeout under one second is replaced by the
            // default, so 0.5 becomes 40; the disconnected timeout has no such floor.
            timeout = configuration.Get("timeout", DefaultTimeout);
            disconnectedTimeout = configuration.Get("disconnectedTimeout", DefaultDisconnectedTimeout);
            if (timeout < 1.0f) {
                timeout = DefaultTimeout;
            }
        }

		internal bool AdLoading { get; private set; }
        public bool AdReady { get; protected set; }

        /// <summary>
        /// Sets the default timeout value.
        /// </summary>
        /// <value>The default timeout.</value>
        protected virtual float DefaultTimeout { get { return 40.0f; } }

        /// <summary>
        /// Sets the default disconnected timeout value.
        /// </summary>
        /// <value>The default disconnected timeout.</value>
        protected virtual float DefaultDisconnectedTimeout { get { return 3.0f; } }

        /// <summary>
        /// Timeouts the load.
        /// </summary>
        protected void TimeoutLoad()
        {
        }

        /// <summary>
        /// Timeouts the adapter load.
        /// </summary>
        private void TimeoutAdapterLoad()
        {
            // Runs only if the scheduled timer was not cancelled first by LoadedAd or
            // FailedToLoadAd.
            Sauron.Instance.LogVerbose("CSAdAdapter: timeoutTimer fired for " + Type);
            if (!AdReady) {
                //This one is slow, move onto another ad network
                Sauron.Instance.LogVerbose("CSAdAdapter: " + Type + " couldn't load an ad within " + timeout + " seconds. Giving the next adapter a turn.");
                TimeoutLoad();
                // dontRetry is false, so a slow network is treated as a transient miss rather than
                // a permanent one.
                FailedToLoadAd("Failed to load an ad in a timely manner.", false, AdLoadFailureType.AdditionalFail);
            }
        }

        /// <summary>
        /// Sets this adapters flags up for ad loaded
        /// </summary>
		protected virtual void LoadedAd()
        {
            // The timer must be cancelled first, or it could still fire later and report a failure
            // for an ad that already loaded.
            UnscheduleTimeout();
            AdReady = true;
            // AdLoading is cleared so a later EnsureAdLoading can start a new request once this ad
            // is used.
            AdLoading = false;
			NotificationCenter.DefaultCenter.PostNotificationOnMainThread(AdapterLoadedNotification, this, null);
			RenratixAnalyticsEvents.AdFilled(Type);
		}

        /// <summary>
        /// Tells the generic adapter that it failed to load an ad successfully. dontRetry is for when it's just not worthwhile to try loading the ad again.
        /// </summary>
        /// <param name="error">Error.</param>
        /// <param name="dontRetry">If <c>true</c>, don't retry.</param>
        /// <param name="type">Type.</param>
        protected void FailedToLoadAd(object error, bool dontRetry, AdLoadFailureType type)
        {
            // Clears both flags, so the next EnsureAdLoading call will request again.
            UnscheduleTimeout();
            AdLoading = false;
            AdReady = false;

            Dictionary<string, object> data = new Dictionary<string, object>();
            data[DontRetryKey] = dontRetry;

            if (error != null) {
                data[FailureReasonKey] = error;
            }

            // Posted on the calling thread, unlike the other notifications, which go to the main
            // thread.
            NotificationCenter.DefaultCenter.PostNotification(AdapterFailedToLoadNotification, this, data);

            if (ShouldLogAdNotFilled()) {
                switch (type) {
                    case AdLoadFailureType.AdditionalFail:
				        RenratixAnalyticsEvents.AdRequestError(Type, StringUtil.SafeToString(error));
                        break;
                    case AdLoadFailureType.MiscFail:
                        RenratixAnalyticsEvents.AdRequestFailed(Type, StringUtil.SafeToString(error));
                        break;
                    case AdLoadFailureType.NotFilled:
                        RenratixAnalyticsEvents.AdNotFilled(Type, StringUtil.SafeToString(error));
                        break;
                }
            }
        }

        /// <summary>
        /// Tells interested parties that the ad was clicked.
        /// </summary>
        protected void AdClicked()
        {
			NotificationCenter.DefaultCenter.PostNotificationOnMainThread(AdapterClickedNotification, this, null);
		}

        /// <summary>
        /// Tells the generic adapter that the ad has expired. Used for timed expiry of unused ads.
        /// </summary>
		protected void AdExpired()
        {
            // Only AdReady is cleared; AdLoading is left alone and no timer is touched.
            AdReady = false;
            NotificationCenter.DefaultCenter.PostNotificationOnMainThread(AdapterExpiredNotification, this, null);
        }

        /// <summary>
        /// Tells the generic adapter that the user successfully finished watching an incentivized ad.
        /// </summary>
        /// <param name="extraReward">Award data.</param>
        protected void IncentivizedActionCompleted(AwardData extraReward = null)
        {
			NotificationCenter.DefaultCenter.PostNotificationOnMainThread(IncentivizedActionCompletedNotification, this, new Dictionary<string,object>(){ { IncentivizedActionExtraRewardKey, extraReward } }); 
		}

        /// <summary>
        /// Tels the generic adapter that the ad is showing, and handles pausing the game
        /// </summary>
        protected virtual void WillShowModalView()
        {
			NotificationCenter.DefaultCenter.PostNotificationOnMainThread(AdapterWillShowModalNotification, this, null);
		}

        /// <summary>
        /// Tells the generic adapter that the modal displayed currently isn't the game.
        /// </summary>
        protected virtual void DidShowModalView()
        {
			NotificationCenter.DefaultCenter.PostNotificationOnMainThread(AdapterDidShowModalNotification, this, null);
		}

        /// <summary>
        /// Tells the generic adapter that the modal display was just removed, and the game is reappearing again.
        /// </summary>
        protected virtual void WillHideModalView()
        {
			NotificationCenter.DefaultCenter.PostNotificationOnMainThread(AdapterWillHideModalNotification, this, null);
		}

        /// <summary>
        /// Tells the generic adapter that the modal display just disappeared, and the game is reappearing again. This implementation is for banners.
        /// </summary>
        protected virtual void DidHideModalView()
        {
			NotificationCenter.DefaultCenter.PostNotificationOnMainThread(AdapterDidHideModalNotification, this, null);
		}

        /// <summary>
        /// Ensures the ad is loading. If it's not, kicks off an ad load request.
        /// </summary>
        internal void EnsureAdLoading(int maxBannerWidth, int maxBannerHeight)
        {
            // A load starts only when nothing is in flight and nothing is cached, so repeated
            // calls do not stack requests.
            if (!AdLoading && !AdReady) {
                AdLoading = true;
                RenratixAnalyticsEvents.AdRequested(Type);
                try {
                    // The timer is armed before the network call, so a load that never calls back
                    // still ends in a failure.
                    ScheduleTimeout();
                    // Every adapter is assumed to be either an interstitial or a banner; any other
                    // subclass would throw an InvalidCastException here, which the catch reports
                    // as a load failure.
                    if (this is InterstitialAdAdapter) {
                        ((InterstitialAdAdapter)this).LoadAd();
                    } else {
                        ((BannerAdAdapter)this).LoadAd(maxBannerWidth, maxBannerHeight);
                    }
                } catch (Exception ex) {
                    Sauron.Instance.LogVerbose("Exception thrown while trying to load ad " + Type + ". " + ex);
                    // A synchronous exception is turned into an ordinary failure, which also
                    // clears AdLoading and cancels the timer.
                    FailedToLoadAd(ex, false, AdLoadFailureType.AdditionalFail);
                }
            }
        }

        /// <summary>
        /// Unschedules the timeout if it's running.
        /// </summary>
        private void UnscheduleTimeout()
        {
            if (timeoutCallbackReceipt != null) {
                ThreadingUtil.Instance.CancelRunLater(timeoutCallbackReceipt);
                timeoutCallbackReceipt = null;
            }
        }

        /// <summary>
        /// Schedules a timeout for tracking failed loads.
        /// </summary>
        private void ScheduleTimeout()
        {
            // The full timeout is used only when the device reports a network and the reachability
            // check says true; an unknown (null) result counts as offline. For example, offline
            // with the defaults, the timer fires after 3 s instead of 40 s.
            float timeoutValue = !ApplicationUtils.InternetReachability.Equals(NetworkReachability.NotReachable) && (ReachabilityChecker.Instance.IsReachable ?? false) ? timeout : disconnectedTimeout;
            // The receipt is kept so UnscheduleTimeout can cancel this exact callback.
            timeoutCallbackReceipt = ThreadingUtil.Instance.RunLater(TimeoutAdapterLoad, timeoutValue);
        }

        /// <summary>
        /// Determines whether this ad network requires a reachable network connection.
        /// </summary>
        /// <returns><c>true</c> if this instance requires network connection; otherwise, <c>false</c>.</returns>
        public virtual bool RequiresNetworkConnection()
        {
            return true;
        }

        /// <summary>
        /// Determines whether this ad network should log ad misses.
        /// </summary>
        /// <returns><c>true</c> if this instance should log ad not filled; otherwise, <c>false</c>.</returns>
        public virtual bool ShouldLogAdNotFilled()
        {
            return true;
        }

        protected string GetConfigValue(Dictionary<string, object> config, string key, string defaultValue = null)
        {
            // The key with "Android" appended wins over the plain key; for example, "appID" is
            // first looked up as "appIDAndroid".
            string platformSpecificKey = key + "Android";
            string value = config.Get<string, string, object>(platformSpecificKey, null);
            if (value == null) {
                value = config.Get<string, string, object>(key, defaultValue);
            }
            return value;
        }
    }
}
