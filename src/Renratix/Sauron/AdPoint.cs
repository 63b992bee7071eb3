using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using Renratix.Analytics;
using Renratix.Networking;
using Renratix.Saving;
using Renratix.Util;

#if UNITY_ANDROID
#endif

namespace Renratix.Sauron {
	public abstract class AdPoint {

        protected AdAdapter currentAdapter;
        protected AdAdapter loadingAdapter;

		private string adPointName;
        protected List<Dictionary<string, object>> configurations;
		private bool weightsAreOrder;
        protected List<Dictionary<string, object>> validConfigurations;

        private readonly Timer rolloverAdsTimer = new Timer();
		private bool waitingForRollover;
        private float lastRolloverDelay;

		private System.Random random;
        private bool finishedLoading;

        private readonly bool DefaultWeightsAreOrder;

		protected AdPoint( string adPointName, bool defaultWeightsAreOrder = false )
		{
			this.adPointName = adPointName;
			random = new System.Random ();
            finishedLoading = false;
            RetryAdsAutomatically = true;
            DefaultWeightsAreOrder = defaultWeightsAreOrder;
            if (Sauron.Instance != null && Sauron.Instance.GetConfig() != null)
            {
                FinishLoading();
            }
		}

	    public string AdPointName {
            get { return adPointName; }
	    }

        public string AdContentName {
            get {
                if (currentAdapter is ConcreteBannerAdapter) {
                    return ((ConcreteBannerAdapter)currentAdapter).Ad.CurrentAd;
                } else if (currentAdapter is ConcreteInterstitialAdapter) {
                    return ((ConcreteInterstitialAdapter)currentAdapter).Ad.CurrentAd;
                } else {
                    return null;
                }
            }
        }
		
		public int AdContentID {
            get {
                if (currentAdapter is ConcreteBannerAdapter) {
                    return ((ConcreteBannerAdapter)currentAdapter).Ad.CurrentAdID;
                } else if (currentAdapter is ConcreteInterstitialAdapter) {
                    return ((ConcreteInterstitialAdapter)currentAdapter).Ad.CurrentAdID;
                } else {
                    return 0;
                }
            }
        }

        public bool RetryAdsAutomatically { get; set; }

        private void FinishLoading()
        {
            Dictionary<string, object> sauronConfig = Sauron.Instance.GetConfig();
            if (sauronConfig == null)
            {
                return;
            }

            finishedLoading = true;

            Dictionary<string, object> adPointsConfig = sauronConfig.Get("adPoints", (Dictionary<string, object>)null);
            if (adPointsConfig != null)
            {
                Dictionary<string, object> adPointConfig = adPointsConfig.Get(adPointName, (Dictionary<string, object>)null);
                if (adPointConfig != null)
                {
                    FinishInitWithData(adPointConfig);
                    return;
                }
            }
            Sauron.Instance.LogVerbose("No configuration found for " + this.adPointName);
        }

        internal void AppConfigRefreshed()
        {
            if (!finishedLoading)
                FinishLoading();
        }

        protected virtual void FinishInitWithData(Dictionary<string, object> adPointInfo)
        {
            if (adPointInfo == null) {
                adPointInfo = new Dictionary<string, object>();
            }
            Dictionary<string, object> configs = adPointInfo.Get("configs", (Dictionary<string, object>)null);
            this.configurations = ConvertDictionaryToArray(configs);
            this.weightsAreOrder = adPointInfo.GetChildDictionary("settings").Get("weightsAreOrder", DefaultWeightsAreOrder);

            if (currentAdapter == null && loadingAdapter == null && RetryAdsAutomatically)
            {
                Sauron.Instance.LogVerbose("Rolling over ads because a new configuration was loaded.");
                CancelWaitingForRollover();
                ResetValidConfigurations();
                RolloverAds();
            } else if(loadingAdapter != null) {
                Sauron.Instance.LogVerbose("Not rolling over ads because unsafe to do so while an adapter is still loading an ad");
            }
        }

        protected void ResetValidConfigurations()
        {
            if (validConfigurations == null) {
                validConfigurations = new List<Dictionary<string, object>>();
            } else {
                validConfigurations.Clear();
            }
            if (configurations == null || configurations.Count == 0)
                return;
            validConfigurations.AddRange(configurations.Where(dict => dict.Get("frequency", 100) > 0));
        }

        private void RolloverAds() 
        {
            bool hadLoadingAdapter = (loadingAdapter != null);
            if (hadLoadingAdapter) 
            {
                UnsubscribeFromLoadingNotifications(loadingAdapter);
                loadingAdapter = null;
            }

            if (configurations == null || configurations.Count == 0) 
			{
				Sauron.Instance.LogVerbose("Not refreshing ad because no configuration is loaded for "+adPointName);
                if (RetryAdsAutomatically)
                {
                    // Do nothing
                }
                else
                {
                    AdManager.Instance.AdFailedToLoadAd(this);
                }
				return;
			}

            Dictionary<string, object> config = NextConfig();
            if (config == null) 
            {
                Sauron.Instance.LogVerbose("Exhausted all available ad networks");
                if (RetryAdsAutomatically)
                {
                    RetryRolloverAdsAfterDelay();
                }
                else
                {
                    AdManager.Instance.AdFailedToLoadAd(this);
                }
                return;
            }

			string adapterType = (string)config["type"];
            Sauron.Instance.LogVerbose("Rollover ads for ad point " + adPointName + ". Trying adapter of type: " + adapterType);

			loadingAdapter = AdManager.Instance.GetAdapter (this, adapterType, config);
            if (loadingAdapter == null)
            {
                Sauron.Instance.LogVerbose("Failed to get adapter for type " + adapterType + ". Skipping.");
                // Remove this iteration
                configurations.Remove(config);
                RolloverAds();
                return;
            }

            if (!loadingAdapter.AdReady) {
                SubscribeToLoadingNotifications(loadingAdapter);
                if (ApplicationUtils.InternetReachability == NetworkReachability.NotReachable)
                {
                    TellAdapterToLoad(loadingAdapter);
                } else {
                    ReachabilityChecker.Instance.CheckNow(connected => {
                        if (loadingAdapter != null)
                        {
                            TellAdapterToLoad(loadingAdapter);
                        }
                    });
                }
            } else {
                if (loadingAdapter is BannerAdAdapter) {
                    SubscribeToLoadingNotifications(loadingAdapter);
                    AskAdapaterToLoadFreshAd ();
                } else {
                    AdReady(loadingAdapter);
                }
            }
        }

        private Dictionary<string, object> NextConfig()
        {
            if (weightsAreOrder)
                return NextConfigIgnoringFrequency();
            else
                return NextRandomConfigBasedOnFrequency();
        }

        private Dictionary<string, object> NextRandomConfigBasedOnFrequency()
        {
            if (validConfigurations == null || validConfigurations.Count == 0)
                return null;

            int totalFrequency = 0;
            foreach (Dictionary<string,object> config in validConfigurations) {
                totalFrequency += config.Get("frequency", 100);
            }
            int randomValue = random.Next(0, totalFrequency);
            int soFar = 0;

            Dictionary<string,object> configForValue = null;
            foreach (Dictionary<string,object> config in validConfigurations) {
                soFar += config.Get("frequency", 100);
                if (soFar > randomValue) {
                    configForValue = config;
                    break;
                }
            }
            validConfigurations.Remove(configForValue);
            return configForValue;
        }
		
        private Dictionary<string, object> NextConfigIgnoringFrequency()
        {
            if (validConfigurations == null || validConfigurations.Count == 0)
                return null;
            Dictionary<string,object> nextConfig = validConfigurations[0];
            validConfigurations.RemoveAt(0);
            return nextConfig;
        }

		protected virtual void AdReady(AdAdapter adapter)
		{
            if (adapter != loadingAdapter)
            {
                return;
            }

            lastRolloverDelay = 0;

			UnsubscribeFromAllNotifications (currentAdapter);
		    UnsubscribeFromLoadingNotifications(loadingAdapter);

			currentAdapter = adapter;
		    SubscribeToUseNotifications (currentAdapter);

		    this.loadingAdapter = null;

			Sauron.Instance.LogVerbose("Ad ready for ad point " + adPointName + ". Current adapter type: " + currentAdapter.Type);
            AdManager.Instance.AdDidReceiveAd(this);
		}

		protected void RequestFreshAd()
		{
            if (loadingAdapter == null) {
                Sauron.Instance.LogVerbose("Scheduling rollover because fresh ad was requested");
                ResetValidConfigurations();
                ThreadingUtil.Instance.RunOnUnityMainThread(RolloverAds, 0);
            } else {
                Sauron.Instance.LogVerbose("Already refreshing ad! Currently loading adapter = " + loadingAdapter);
            }
		}

	    private void RetryRolloverAdsAfterDelay()
		{
            float seconds = lastRolloverDelay = Math.Min(Math.Max(10.0f, lastRolloverDelay * 2.0f), 900.0f);
            
            if (waitingForRollover)
                CancelWaitingForRollover();

		    rolloverAdsTimer.Interval = seconds * 1000.0f;
            rolloverAdsTimer.AutoReset = false;
            rolloverAdsTimer.Elapsed += new ElapsedEventHandler(OnRolloverAdsTimerElapsed);
            rolloverAdsTimer.Start();
			waitingForRollover = true;
			Sauron.Instance.LogVerbose("Waiting "+seconds+" seconds before retrying ads.");
		}

	    private void OnRolloverAdsTimerElapsed(object sender, ElapsedEventArgs e)
	    {
	        this.RolloverAdsDelayTimer();
	    }

		private void RolloverAdsDelayTimer() {
            rolloverAdsTimer.Elapsed -= new ElapsedEventHandler(OnRolloverAdsTimerElapsed);
			Sauron.Instance.LogVerbose("Rollover delay timer fired");
            ResetValidConfigurations();
			waitingForRollover = false;

			ThreadingUtil.Instance.RunOnUnityMainThread(RolloverAds, 0);
		}

		private void CancelWaitingForRollover()
		{
            rolloverAdsTimer.Enabled = false;
            rolloverAdsTimer.Elapsed -= new ElapsedEventHandler(OnRolloverAdsTimerElapsed);
			waitingForRollover = false;
		}

        internal virtual void HandleOnApplicationPauseEvent(bool paused)
		{
	        if (waitingForRollover) {
                if (paused) {
                    Sauron.Instance.LogVerbose("Cancelling roll over waiting timer");
                    CancelWaitingForRollover();
                    waitingForRollover = true;
                } else {
                    lastRolloverDelay = 5;
                    RetryRolloverAdsAfterDelay();
                }
			}
	    }

	    private void UnsubscribeFromLoadingNotifications(AdAdapter adapter)
	    {
            NotificationCenter.DefaultCenter.RemoveObserver (this, "AdapterLoadedNotification", adapter);
            NotificationCenter.DefaultCenter.RemoveObserver (this, "AdapterFailedToLoadNotification", adapter);
	    }

	    private void SubscribeToLoadingNotifications(AdAdapter adapter)
	    {
			NotificationCenter.DefaultCenter.AddObserver (AdapterLoadedAd, "AdapterLoadedNotification", adapter, false);
			NotificationCenter.DefaultCenter.AddObserver (AdapterFailedToLoadAd, "AdapterFailedToLoadNotification", adapter, false);
	    }

	    private void UnsubscribeFromAllNotifications(AdAdapter adapter)
	    {
            UnsubscribeFromLoadingNotifications(adapter);

            NotificationCenter.DefaultCenter.RemoveObserver (this, "AdapterClickedNotification", adapter);
            NotificationCenter.DefaultCenter.RemoveObserver (this, "AdapterExpiredNotification", adapter);
            NotificationCenter.DefaultCenter.RemoveObserver (this, "IncentivizedActionCompletedNotification", adapter);
			NotificationCenter.DefaultCenter.RemoveObserver (this, "AdapterWillShowModalNotification", adapter);
            NotificationCenter.DefaultCenter.RemoveObserver (this, "AdapterDidShowModalNotification", adapter);
			NotificationCenter.DefaultCenter.RemoveObserver (this, "AdapterWillHideModalNotification", adapter);
            NotificationCenter.DefaultCenter.RemoveObserver (this, "AdapterDidHideModalNotification", adapter);
	    }

	    private void SubscribeToUseNotifications(AdAdapter adapter)
	    {
            NotificationCenter.DefaultCenter.AddObserver (AdapterAdClicked, "AdapterClickedNotification", adapter, false);
            NotificationCenter.DefaultCenter.AddObserver (AdapterAdExpired, "AdapterExpiredNotification", adapter, false);
            NotificationCenter.DefaultCenter.AddObserver (AdapterAdIncentivizedActionCompleted, "IncentivizedActionCompletedNotification", adapter, false);
			NotificationCenter.DefaultCenter.AddObserver (AdapterWillShowModal, "AdapterWillShowModalNotification", adapter, false);
            NotificationCenter.DefaultCenter.AddObserver (AdapterDidShowModal, "AdapterDidShowModalNotification", adapter, false);
			NotificationCenter.DefaultCenter.AddObserver (AdapterWillHideModal, "AdapterWillHideModalNotification", adapter, false);
            NotificationCenter.DefaultCenter.AddObserver (AdapterDidHideModal, "AdapterDidHideModalNotification", adapter, false);	    
        }

	    private void AdapterLoadedAd(Notification note)
	    {
			AdAdapter adapter = (AdAdapter)note.Sender;
			AdReady (adapter);
		}

		private void AdapterFailedToLoadAd(Notification note)
		{
            AdAdapter genericAdapter = (AdAdapter)note.Sender;
            Sauron.Instance.LogVerbose("Scheduling rollover because " + genericAdapter + " failed to load an ad. (Reason: " + note.UserInfo.Get("FailureReason", (object)"Not specified") + ")");

            IDictionary<string, object> userInfo = note.UserInfo;
            Dictionary<string, object> configToDeactivate;
            if (genericAdapter == loadingAdapter && userInfo != null && ((bool)userInfo["DontRetry"]))
            {
                configToDeactivate = ConfigForAdapter(genericAdapter);
            }
            else
            {
                configToDeactivate = null;
            }
            if (configToDeactivate != null)
            {
                configurations.Remove(configToDeactivate);
                validConfigurations.Remove(configToDeactivate);
            }

            RolloverAds();
		}

        protected virtual AnalyticsAdCategory CurrentAdCategory {
            get { return currentAdapter.CurrentAdCategory; }
        }

        protected virtual void AdapterAdClicked(Notification note)
		{
            RenratixAnalyticsEvents.AdClicked(this, currentAdapter.Type, CurrentAdCategory);
		}

		private void AdapterAdExpired(Notification note)
		{
		}

		protected virtual void AdapterAdIncentivizedActionCompleted(Notification note)
		{
			var reward = note.UserInfo.Get("reward", (AwardData)null);
            AdManager.Instance.AdDidCompleteIncentivizedAction(this, reward);
		}

		protected virtual void AdapterWillShowModal(Notification note)
		{
		}

		protected virtual void AdapterDidShowModal(Notification note)
		{
		}

		protected virtual void AdapterWillHideModal(Notification note)
		{
		}

		protected virtual void AdapterDidHideModal(Notification note)
		{
			AdManager.Instance.AdDidHideModal (this);
		}

        protected abstract void TellAdapterToLoad(AdAdapter adapter);
		protected virtual void AskAdapaterToLoadFreshAd() {}

	    private List<Dictionary<string, object>> ConvertDictionaryToArray(Dictionary<string, object> dictionary)
	    {
            List<Dictionary<string, object>> config = new List<Dictionary<string,object>>();
            if (dictionary != null)
            {
                foreach (var kv in dictionary)
                {
                    var singleConfig = (Dictionary<string, object>)kv.Value;
                    singleConfig["CSDatabaseID"] = kv.Key;
                    config.Add(singleConfig);
                }
            }
            // Sort by frequency in case we're doing order-based selection instead of weight-based.
            config.Sort((x,y) => y.Get("frequency", 100) - x.Get("frequency", 100));
            return config;
	    }

	    private Dictionary<string, object> ConfigForAdapter(AdAdapter adapter)
	    {
            foreach (var config in configurations)
            {
                if (config["type"].Equals(adapter.Type))
                {
                    return config;
                }
            }
            return null;
	    }

        public Dictionary<string, object> GetConfigDict() {
            Dictionary<string, object> saurronConfig = Sauron.Instance.GetConfig();
            if (saurronConfig != null) {
                return saurronConfig.GetChildDictionary("adPoints", adPointName);
            } else {
                return null;
            }
		}
	}

	public class BannerAdPoint : AdPoint {

        private readonly Timer refreshTimer = new Timer();
		private bool visible;
		private bool allowViewOnScreen;
		private bool viewOnScreen;
		private int adAlignment;
		private float refreshInterval;
        private int maxBannerWidth;
        private int maxBannerHeight;
		private bool refreshScheduled;

        internal BannerAdPoint(string adPointName, int maxWidth, int maxHeight) : base(adPointName, false)
		{
		    this.allowViewOnScreen = true;

            maxBannerWidth = maxWidth;
            maxBannerHeight = maxHeight;

            NotificationCenter.DefaultCenter.AddObserver(this.AnyAdapterWillShowModal, "AdapterWillShowModalNotification", null, false);
            NotificationCenter.DefaultCenter.AddObserver(this.AnyAdapterDidHideModal, "AdapterDidHideModalNotification", null, false);
		}

	    protected override void FinishInitWithData(Dictionary<string, object> adPointInfo)
		{
			float interval = 60;

			if (adPointInfo != null) {
				var settings = adPointInfo.Get("settings", (Dictionary<string, object>)null);
				object time;
				if (settings != null && settings != null && settings.TryGetValue("refreshInterval", out time)) {
					interval = Convert.ToSingle(time);
				}
			} else {
				this.refreshInterval = 60;
			}
			this.refreshInterval = interval;

            base.FinishInitWithData(adPointInfo);
		}

		public void SetViewOnScreen( bool onScreen )
		{
			this.visible = onScreen;
			UpdateViewOnScreen();
        }

		public bool GetViewOnScreen()
		{
			return this.visible;
		}

	    private void RescheduleRefreshTimer()
		{
			if (this.refreshScheduled) {
                this.refreshTimer.Elapsed -= new ElapsedEventHandler(OnRefreshTimerElapsed);
			}

			if (this.refreshInterval > 0 && this.viewOnScreen && allowViewOnScreen) {
				Sauron.Instance.LogVerbose("Scheduling autorefresh in "+this.refreshInterval+" seconds");

				this.refreshScheduled = true;
                this.refreshTimer.Interval = this.refreshInterval * 1000;
                this.refreshTimer.AutoReset = false;
                this.refreshTimer.Elapsed += new ElapsedEventHandler(OnRefreshTimerElapsed);
                this.refreshTimer.Start();
			}
		}

	    private void UpdateViewOnScreen()
		{
			bool newViewOnScreen = this.visible && this.allowViewOnScreen;
			if (this.viewOnScreen != newViewOnScreen) {
				this.viewOnScreen = newViewOnScreen;
				if (currentAdapter != null) {
					((BannerAdAdapter)currentAdapter).UpdateViewOnScreen( this.viewOnScreen );
				}

				if (newViewOnScreen && currentAdapter != null) {
					RequestFreshAd();
				}

				RescheduleRefreshTimer();
			}
		}

	    private void SetViewAllowedOnScreen( bool allow )
		{
			this.allowViewOnScreen = allow;
			UpdateViewOnScreen();
        }

	    private void AnyAdapterWillShowModal(Notification note)
	    {
            SetViewAllowedOnScreen(false);
		}

		private void AnyAdapterDidHideModal(Notification note)
		{
			SetViewAllowedOnScreen(true);
		}

	    private void OnRefreshTimerElapsed(object sender, ElapsedEventArgs e)
	    {
	        RefreshTimerFired();
	    }

        private void RefreshTimerFired()
	    {
			Sauron.Instance.LogVerbose("Refresh timer fired");
			ThreadingUtil.Instance.RunOnUnityMainThread(() => RequestFreshAd(), 0);
	    }

        internal override void HandleOnApplicationPauseEvent( bool paused )
		{
            if(paused) {
                if(this.refreshScheduled) {
                    Sauron.Instance.LogVerbose("Canceling refresh timer.");
                    this.refreshScheduled = false;
                    this.refreshTimer.Elapsed -= new ElapsedEventHandler(OnRefreshTimerElapsed);
                }
            }
            else {
                RescheduleRefreshTimer();
            }
			
            base.HandleOnApplicationPauseEvent(paused);
		}

	    protected override void AdReady(AdAdapter genericAdapter)
	    {
	        BannerAdAdapter adapter = (BannerAdAdapter)genericAdapter;
			Sauron.Instance.LogVerbose("Adapter reports banner ad ready: " + adapter);
			if (adapter != loadingAdapter) {
				Sauron.Instance.LogVerbose("Current ad refreshed itself while trying to load a different ad. Refreshed ad = "+adapter);
				return;
			}

            if (adapter != currentAdapter) {
                if (currentAdapter != null) {
                    ((BannerAdAdapter)currentAdapter).DoUnloadAd();
                }
                adapter.InstallAdToScreen(adAlignment, maxBannerWidth, maxBannerHeight);
			}

            base.AdReady(adapter);

            RenratixAnalyticsEvents.AdDisplayed (this, adapter.Type, CurrentAdCategory);

            RescheduleRefreshTimer();
		}

		protected override void TellAdapterToLoad(AdAdapter adapter)
		{
			adapter.EnsureAdLoading (maxBannerWidth, maxBannerHeight);
		}

		protected override void AskAdapaterToLoadFreshAd()
		{
			((BannerAdAdapter)loadingAdapter).DoLoadFreshBannerAd (maxBannerWidth, maxBannerHeight);
		}
	}

	class InterstitialAdPoint : AdPoint
	{
        private bool isShowingInterstitial;
		private bool loadNewInterstitialWhenDone;
		public readonly bool Incentivized;

		internal InterstitialAdPoint(string adPointName, bool incentivized) : base(adPointName, incentivized)
		{
			Incentivized = incentivized;

            // Incentivized ads must be requested manually so that we can confirm to the user that there will be
            // an ad.
		    RetryAdsAutomatically = !incentivized;
		}

		public InterstitialAdPointStatus GetStatus()
		{
			return new InterstitialAdPointStatus (AdPointName, Incentivized, currentAdapter != null && currentAdapter.AdReady,
				currentAdapter == null ? null : currentAdapter.Type, loadingAdapter == null ? null : loadingAdapter.Type,
			    configurations == null ? null : configurations.Select(e => e.Get("type", "<unknown>")),
                validConfigurations == null ? null : validConfigurations.Select(e => e.Get("type", "<unknown>")));
		}

		public void RequestInterstitialAd()
		{
			if (!isShowingInterstitial) {
				loadNewInterstitialWhenDone = false;
				if (!IsInterstitialAdReady()) {
					RequestFreshAd ();
				}
			} else {
                loadNewInterstitialWhenDone = true;
			}
		}

		public bool IsInterstitialAdReady()
		{
			if (currentAdapter != null) {
				return currentAdapter.AdReady;
			} else {
				return false;
			}
		}

		public bool ShowInterstitialAd( Action runWhenDone )
		{
			if (IsInterstitialAdReady()) {
				isShowingInterstitial = true;

	            RenratixAnalyticsEvents.AdDisplayed (this, currentAdapter.Type, CurrentAdCategory);
	            
	            Sauron.Instance.LogVerbose("Displaying interstitial ad of type "+currentAdapter.Type);
				((InterstitialAdAdapter)currentAdapter).DoShowInterstitial (runWhenDone);

				return true;
			} else {
                RenratixAnalyticsEvents.AdNotDisplayed(this, Incentivized ? AnalyticsAdCategory.Incentivized : AnalyticsAdCategory.Interstitial);

			    if(runWhenDone != null) {
    			    ThreadingUtil.Instance.RunOnUnityMainThread(runWhenDone, 0);
			    }

	            return false;
			}
		}

        protected override AnalyticsAdCategory CurrentAdCategory {
            get {
                if (Incentivized) {
                    return AnalyticsAdCategory.Incentivized;
                } else {
                    return base.CurrentAdCategory;
                }
            }
        }

        protected override void AdapterDidHideModal(Notification note)
        {
            base.AdapterDidHideModal(note);
            this.isShowingInterstitial = false;
            if (loadNewInterstitialWhenDone) {
                RequestInterstitialAd ();
                loadNewInterstitialWhenDone = false;
            }
        }

        protected override void AdapterAdClicked(Notification note)
        {
            if (this.isShowingInterstitial) {
                base.AdapterAdClicked(note);
            }
        }

        protected override void TellAdapterToLoad(AdAdapter adapter)
        {
            adapter.EnsureAdLoading (-1, -1);
        }
    }
}
