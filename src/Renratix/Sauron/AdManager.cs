/*
 * Tracks named banner and interstitial ad points and decides when interstitials may be shown.
 * Initialize builds the single instance, which publishes itself to Instance and subscribes to
 * pause, resume and config-refresh events; it forwards each event to every ad point it has
 * created. Ad points are created lazily by name and kept for the manager's lifetime, while
 * adapters are cached per type and shared or split per ad point according to a creation rule.
 * Interstitial display is gated by a timeout read from merged config and measured from the last
 * show or from startup. Incentivized requests are held one per ad point name until the ad point's
 * events (received, completed, hidden, failed) settle them with exactly one deferred callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Renratix.Util;
using Renratix.Analytics;

namespace Renratix.Sauron {
	/// <summary>
	/// Results handed to incentivized-ad callbacks; within this class Canceled comes from a
	/// superseded or cancelled request, ContentUnavailable from a load failure, and Completed or
	/// Declined from the ad being hidden.
	/// </summary>
	public enum IncentivizedAdResult {
		Success,
		Failed,
		Declined,
		Completed,
		Canceled,
		ContentUnavailable
	}

	/// <summary>
	/// The constructor is private, so Initialize is the only way to build one.
	/// </summary>
	public class AdManager {
		/// <summary>
		/// Set by the constructor, so it stays null until Initialize has run, and a second
		/// Initialize replaces it.
		/// </summary>
		public static AdManager Instance {
			get;
			private set;
		}

		private bool rated;
		public const string RatedChangedNotification = "AdManagerRatedChangedNotification";

		/// <summary>
		/// Keyed by ad point name; an entry's Incentivized flag is fixed when it is created and
		/// later use with the other flag throws.
		/// </summary>
		private Dictionary<string, InterstitialAdPoint> interstitialPoints;
		private Dictionary<string, BannerAdPoint> bannerPoints;

		// we use a level of indirection here so that one instance of an adapter
		// can be used by more than one AdPoint.
		enum CreationRule {
			OnlyOne,
			OnePerAdPoint
		}
		/// <summary>
		/// Types listed here get a separate adapter per ad point; any other type falls back to
		/// OnlyOne and shares one adapter stored under the empty-string key.
		/// </summary>
		private Dictionary<string, CreationRule> creationRules = new Dictionary<string, CreationRule>() {
			{"AdMobInterstitial", CreationRule.OnePerAdPoint},
			{"TapjoyInterstitial", CreationRule.OnePerAdPoint},
		};
		/// <summary>
		/// Adapter type, then ad point name (or the empty string for OnlyOne types), then the
		/// cached adapter.
		/// </summary>
		private Dictionary<string, Dictionary<string, AdAdapter>> loadedAdapters;
		
		private const string LastRatedVersionKey = "lastRatedVersion";

		float zerothInterstitialDisplayedTime = 0; // used to base the gating off of if there hasn't been any interstitials shown yet this session
		/// <summary>
		/// Stays 0 until a timed interstitial is shown; GetInterstitialAdTimeout reads 0 as no ad
		/// yet this session.
		/// </summary>
		float lastInterstitialDisplayedTime = 0;
		
		private const string hasReceivedAdBeforeKey = "hasReceivedAdBefore";

		/// <summary>
		/// One pending incentivized request per ad point name; Displayed blocks cancellation and a
		/// second show, Completed picks Completed over Declined when the ad is hidden.
		/// </summary>
		class IncentivizedAdInfo {
			public string AdPointName;
			public Action<IncentivizedAdResult, Renratix.Saving.AwardData> Callback;
			public bool Displayed;
			public bool Completed;
			public Renratix.Saving.AwardData ExtraReward;
		}
		private Dictionary<string, IncentivizedAdInfo> incentivizedAdCallbacks = new Dictionary<string,IncentivizedAdInfo>();

		private AdManager() {
			Instance = this;
			loadedAdapters = new Dictionary<string, Dictionary<string, AdAdapter>>();
			interstitialPoints = new Dictionary<string, InterstitialAdPoint>();
			bannerPoints = new Dictionary<string, BannerAdPoint>();

			// Starting the clock here makes the first interstitial wait a full timeout measured
			// from startup.
			zerothInterstitialDisplayedTime = Time.unscaledTime;

			Aragog.Instance.OnResume += () => HandleOnApplicationPauseEvent(false);
			Aragog.Instance.OnPause += () => HandleOnApplicationPauseEvent(true);

			NotificationCenter.DefaultCenter.AddObserver(AppConfigRefreshed, "ConfigurationLoadedNotification");

			var config = Sauron.Instance.GetConfig();
			if(config != null) {
				try	{
				} catch(Exception) {
				}
			}
		}

		internal static void Initialize() {
			new AdManager();
		}

		/// <summary>
		/// Walks every ad point in config and creates the adapter from the first adapter config
		/// whose type matches, then stops.
		/// </summary>
		void ForceLoadAdapter(string type) {
			var config = Sauron.Instance.GetConfig();
			var emptyDict = new Dictionary<string, object>();
			var adPoints = config.Get("adPoints", emptyDict);
			foreach(var key in adPoints.Keys) {
				var adPointInfo = adPoints.Get(key, emptyDict);
				if(ForceLoadAdapter(type, adPointInfo, emptyDict)) {
					break;
				}
			}
		}

		bool ForceLoadAdapter(string type, Dictionary<string, object> adPointInfo, Dictionary<string, object> emptyDict) {
			var configs = adPointInfo.Get("configs", emptyDict);
			foreach(var key in configs.Keys) {
				var adapterConfig = configs.Get(key, emptyDict);
				var configType = adapterConfig.Get("type", string.Empty);
				if(configType.Equals(type)) {
					// No ad point is passed, so this works for OnlyOne types, whose slot does not
					// need an ad point name.
					GetAdapter(null, type, adapterConfig);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Types absent from creationRules default to OnlyOne.
		/// </summary>
		CreationRule GetCreationRule(string type) {
			CreationRule creationRule;
			if(creationRules.TryGetValue(type, out creationRule)) {
				return creationRule;
			}
			return CreationRule.OnlyOne;
		}

		/// <summary>
		/// Looks up a cached adapter in the slot the creation rule picks and builds one only on a
		/// miss; a type with no matching branch yields null and nothing is cached. For example, two
		/// ad points both asking for AmazonInterstitial get the same instance, since that type
		/// defaults to OnlyOne.
		/// </summary>
		internal AdAdapter GetAdapter(AdPoint adPoint, string type, Dictionary<string, object> config) {
			var creationRule = GetCreationRule(type);

			Dictionary<string, AdAdapter> adPointInfo;
			if(!loadedAdapters.TryGetValue(type, out adPointInfo)) {
				adPointInfo = new Dictionary<string, AdAdapter>();
			};

			AdAdapter adapter = null;
			switch(creationRule) {
			case CreationRule.OnlyOne:
				adPointInfo.TryGetValue(string.Empty, out adapter);
				break;
			case CreationRule.OnePerAdPoint:
				adPointInfo.TryGetValue(adPoint.AdPointName, out adapter);
				break;
			}
			if(adapter == null) {
				if(type.Equals("AmazonInterstitial")) {
					adapter = new AmazonInterstitialAdapter(config);
				} else if(type.Equals("InMobiInterstitial") || type.Equals("iAd")) {
				} else if(type.Equals("ConcreteAdInterstitial")) {
					adapter = new ConcreteInterstitialAdapter(config, adPoint);
				} else if(type.Equals("ConcreteAd")) {
					adapter = new ConcreteBannerAdapter(config, adPoint);
				}
				if(adapter != null) {
					switch(creationRule) {
					case CreationRule.OnlyOne:
						adPointInfo[string.Empty] = adapter;
						break;
					case CreationRule.OnePerAdPoint:
						adPointInfo[adPoint.AdPointName] = adapter;
						break;
					}
					// The inner dictionary is stored only once an adapter exists, so unknown types
					// leave loadedAdapters unchanged.
					loadedAdapters[type] = adPointInfo;
				}
			}

			return adapter;
		}

		/// <summary>
		/// Banner ad points are refreshed before interstitial ones.
		/// </summary>
		void AppConfigRefreshed(Notification note) {
			foreach(var adPoint in bannerPoints.Values) {
				adPoint.AppConfigRefreshed();
			}
			foreach(var adPoint in interstitialPoints.Values) {
				adPoint.AppConfigRefreshed();
			}
		}

		void HandleOnApplicationPauseEvent(bool paused) {
			foreach(var adPoint in bannerPoints.Values) {
				adPoint.HandleOnApplicationPauseEvent(paused);
			}
			foreach(var adPoint in interstitialPoints.Values) {
				adPoint.HandleOnApplicationPauseEvent(paused);
			}
		}

		/* banner ads */
		
		public BannerAdPoint GetBannerAdPoint(string adPointName, int maxBannerWidth, int maxBannerHeight) {
			// The size limits only matter the first time a name is seen; later calls return the
			// existing point unchanged.
			var adPoint = bannerPoints.Get(adPointName);
			if(adPoint == null) {
				adPoint = new BannerAdPoint(adPointName, maxBannerWidth, maxBannerHeight);
				bannerPoints[adPointName] = adPoint;
			}
			return adPoint;
		}
		

		/* interstitial ads */
		
		public void EnsureInterstitialLoading(string adPointName) {
			// Creates the point, or asks an existing one to request an ad; throws if the name is
			// already incentivized.
			const bool incentivized = false;
			GetOrCreateInterstitialAdPoint(adPointName, incentivized);
		}

		public bool IsInterstitialReady(string adPointName) {
			var adPoint = interstitialPoints.Get(adPointName);
			if(adPoint != null) {
				return adPoint.IsInterstitialAdReady();
			} else {
				return false;
			}
		}

		/// <summary>
		/// Applies the global timeout with an empty ad point config, so only app.adInfo settings
		/// count.
		/// </summary>
		public bool ShouldShowInterstitialOnTimer() {
			int interstitialTimeOut = GetInterstitialAdTimeout(new Dictionary<string, object>()); // don't source from the adPoint we're showing, since we don't have any idea which one that would be
			float now = Time.unscaledTime;
			// Before any timed show lastInterstitialDisplayedTime is 0 and the startup time wins;
			// after one the zeroth time is 0. Example: startup 5, now 70, timeout 60 gives 65 >
			// 60, so true.
			var lastInterestitialDisplayed = Math.Max(lastInterstitialDisplayedTime, zerothInterstitialDisplayedTime);

			float timeSinceLastDisplayed = now - lastInterestitialDisplayed;
			return (timeSinceLastDisplayed > interstitialTimeOut);
		}

		/// <summary>
		/// Lets shows made elsewhere restart the gate and set the persistent flag that turns off
		/// firstTimeInterval.
		/// </summary>
		public void MarkInterstitialShown() {
			zerothInterstitialDisplayedTime = 0;
			lastInterstitialDisplayedTime = Time.unscaledTime;
			PlayerPrefs.SetInt(hasReceivedAdBeforeKey, 1);
		}

		/// <summary>
		/// When the timer has not run out, runWhenDone runs at once and no ad is shown; skipTimer
		/// shows leave the gating clock untouched.
		/// </summary>
		public void ShowInterstitial(string adPointName, Action runWhenDone, bool forceDisplay, bool skipTimer = false) {
			var adPoint = GetOrCreateInterstitialAdPoint(adPointName, false);
			var configForAdPoint = AdManager.GetConfigForAdPoint(adPointName);
			int interstitialTimeOut = GetInterstitialAdTimeout(configForAdPoint);
			float now = Time.unscaledTime;
			var lastInterestitialDisplayed = Math.Max(lastInterstitialDisplayedTime, zerothInterstitialDisplayedTime);

			float timeSinceLastDisplayed = now - lastInterestitialDisplayed;
			if(skipTimer || timeSinceLastDisplayed > interstitialTimeOut) {
				if(adPoint.ShowInterstitialAd(runWhenDone)) {
					if(!skipTimer) {
						zerothInterstitialDisplayedTime = 0;
						lastInterstitialDisplayedTime = now;
					}
					PlayerPrefs.SetInt(hasReceivedAdBeforeKey, 1);


					// request a new ad ~60 seconds before the current ad expires

					int thisInterstitialTimeOut = GetInterstitialAdTimeout(configForAdPoint);
					// Example: a timeout of 300 schedules the request after 240, while a timeout
					// of 60 gives max(0, 10) = 10.
					ThreadingUtil.Instance.RunLater(adPoint.RequestInterstitialAd, Math.Max(thisInterstitialTimeOut - 60, 10));
				}
			} else {
				if(runWhenDone != null) {
					runWhenDone();
				}
			}
		}
		
		
		/* incentivized ads */

		public void EnsureIncentivizedInterstitialLoading(string adPointName) {
			// if we're requesting an incentivized interstitial to load,
			// mark it as incentivized from the get go, so that it'll keep
			// auto-reloading if it's ready.

			const bool incentivized = true;
			GetOrCreateInterstitialAdPoint(adPointName, incentivized);
		}

		public InterstitialAdPointStatus GetAdPointStatus(string adPointName) {
			var adPoint = interstitialPoints.Get(adPointName);
			if(adPoint != null) {
				return adPoint.GetStatus();
			} else {
				return null;
			}
		}

		/// <summary>
		/// An existing point is asked to request a new ad on every call, so callers that merely
		/// ensure loading also trigger requests.
		/// </summary>
		private InterstitialAdPoint GetOrCreateInterstitialAdPoint(string adPointName, bool incentivized) {
			var adPoint = interstitialPoints.Get(adPointName);
			if(adPoint == null) {
				adPoint = new InterstitialAdPoint(adPointName, incentivized);
				interstitialPoints[adPointName] = adPoint;
			} else {
				if(adPoint.Incentivized != incentivized) {
					throw new InvalidOperationException($"Ad point {adPointName} earlier initialized as {(!incentivized ? "an " : "a non-")}incentivized ad point is being used as {(incentivized ? "an " : "a non-")}incentivized ad point. This is not supported or allowed.");
				}
				adPoint.RequestInterstitialAd();
			}
			return adPoint;
		}
		
		private int GetLastBuildNumber() {
			return 0;
		}

		/// <summary>
		/// Reads adPoints, then the ad point name, then app; null when there is no config at all.
		/// </summary>
		public static Dictionary<string, object> GetConfigForAdPoint(string adPointName) {
			var config = Sauron.Instance.GetConfig();
			if(config != null) {
				return config.GetChildDictionary("adPoints", adPointName, "app");
			}
			return null;
		}
		
		/// <summary>
		/// Merges app.adInfo with the ad point config, then picks firstTimeInterval (no ad this
		/// session and never before), else startAppTimeInterval (no ad this session), else
		/// timeInterval. Example: no ad ever, firstTimeInterval absent, startAppTimeInterval 30
		/// gives 30; any result below 1 becomes 60.
		/// </summary>
		int GetInterstitialAdTimeout(Dictionary<string, object> configForAdPoint) {
			int minInterval = -1;


			var config = Sauron.Instance.GetConfig();
			if(config != null) {
				config = config.GetChildDictionary("app", "adInfo");
			}

			if(config == null) {
				config = configForAdPoint;
			} else {
				config = config.MergeDictionary(configForAdPoint);
			}

			if(config != null) {
				// Shows made with skipTimer never set this, so they still count as none this
				// session here.
				if(lastInterstitialDisplayedTime == 0) {
					// The player hasn't seen an ad this session...
					if(PlayerPrefs.GetInt(hasReceivedAdBeforeKey) == 0) {
						// and perhaps not ever, so show it up the first time we're asked
						// about it
						minInterval = config.Get("firstTimeInterval", -1);
					}

					// and not for a few seconds after load time
					if(minInterval == -1) {
						minInterval = config.Get("startAppTimeInterval", -1);
					}
				}

				if(minInterval == -1) {
					minInterval = config.Get("timeInterval", -1);
				}
			}

			// sensitive failsafe
			if(minInterval < 1) {
				minInterval = 60;
			}

			return minInterval;
		}

		public bool ShouldLoadSampleAds() {
			return false;
		}

		public bool IsAnyNetworkHandlingTouches() {
			return false;
		}
		
		/// <summary>
		/// A null callback returns before the analytics event. A pending request for the same name
		/// is cancelled synchronously, even if already displayed, before the new one is registered.
		/// A ready ad is shown at once; otherwise AdDidReceiveAd shows it on arrival.
		/// </summary>
		public void LoadAndShowIncentivizedInterstitial(CurrencyType currency, string adPoint, Action<IncentivizedAdResult, Renratix.Saving.AwardData> callback) {
			if(callback == null) {
				return;
			}
			
			RenratixAnalyticsEvents.StartIncentivizedAd(currency, adPoint);
			
			IncentivizedAdInfo oldInfo;
			if(incentivizedAdCallbacks.TryGetValue(adPoint, out oldInfo)) {
				// looks weird, but this makes sure the callback gets executed exactly once,
				// and at a defined moment in time...
				oldInfo.Callback(IncentivizedAdResult.Canceled, null);
			}
			
			IncentivizedAdInfo info = new IncentivizedAdInfo();
			info.AdPointName = adPoint;
			info.Callback = callback;
			info.Displayed = false;
			incentivizedAdCallbacks[adPoint] = info;
				
			var interstitialAdPoint = GetOrCreateInterstitialAdPoint(adPoint, true);
			// did we have a preloaded ad around, and should we show it?
			if(interstitialAdPoint.IsInterstitialAdReady()) {
				info.Displayed = true;
				interstitialAdPoint.ShowInterstitialAd(null);
			}
		}

		/// <summary>
		/// Once the ad is displayed the request is left to finish through the hide or failure
		/// events.
		/// </summary>
		public void CancelLoadAndShowIncentivizedInterstitial(string adPoint) {
			IncentivizedAdInfo info;
			if(incentivizedAdCallbacks.TryGetValue(adPoint, out info)) {
				if(!info.Displayed) {
					incentivizedAdCallbacks.Remove(adPoint);
					// looks weird, but this makes sure the callback gets executed exactly once,
					// and at a defined moment in time...
					info.Callback(IncentivizedAdResult.Canceled, null);
				}
			}
		}
		
		
		/* common */
		
		internal void AdDidReceiveAd(AdPoint adPoint) {
			IncentivizedAdInfo info;
			if(incentivizedAdCallbacks.TryGetValue(adPoint.AdPointName, out info)) {
				if(!info.Displayed) {
					info.Displayed = true;
					GetOrCreateInterstitialAdPoint(adPoint.AdPointName, true).ShowInterstitialAd(null);
				}
			}
		}
		
		/// <summary>
		/// The analytics event fires only when a pending incentivized request existed for this ad
		/// point.
		/// </summary>
		internal void AdFailedToLoadAd(AdPoint adPoint) {
			if(DoIncentivizedAdCallback(adPoint.AdPointName, null, IncentivizedAdResult.ContentUnavailable)) {
				RenratixAnalyticsEvents.AdNotDisplayed(adPoint, AnalyticsAdCategory.Incentivized);
			}
		}

		/// <summary>
		/// Completed is reported only if AdDidCompleteIncentivizedAction ran before the hide;
		/// otherwise the user declined.
		/// </summary>
		internal void AdDidHideModal(AdPoint adPoint) {
			IncentivizedAdInfo info;
			if(incentivizedAdCallbacks.TryGetValue(adPoint.AdPointName, out info)) {
				DoIncentivizedAdCallback(adPoint.AdPointName, null, info.Completed ? IncentivizedAdResult.Completed : IncentivizedAdResult.Declined);
			}
		}

		internal void AdDidCompleteIncentivizedAction(AdPoint adPoint, Renratix.Saving.AwardData extraReward = null) {
			// there should only be one displayed at a time, barring bugs.
			// we don't know whether the click came from this specific
			// ad, or the previous one, so we'll need to do this and
			// hope...
			IncentivizedAdInfo info;
			if(incentivizedAdCallbacks.TryGetValue(adPoint.AdPointName, out info)) {
				info.Completed = true;
				info.ExtraReward = extraReward;
			}
		}
		
		/// <summary>
		/// Removes the entry before scheduling, so a callback that starts a new request for the
		/// same name finds it empty. Returns whether a request was pending; ExtraReward is null
		/// unless a completion supplied one.
		/// </summary>
		bool DoIncentivizedAdCallback(string adPoint, string adType, IncentivizedAdResult result) {
			IncentivizedAdInfo info;
			if(incentivizedAdCallbacks.TryGetValue(adPoint, out info)) {
				incentivizedAdCallbacks.Remove(adPoint);
				// putting this in a callback/at the end of the frame allows
				// potential callers to call our functions without recursing
				// from inside their own callback.
				ThreadingUtil.Instance.RunLater(() => {
					info.Callback(result, info.ExtraReward);
				}, 0f);
				return true;
			}
			return false;
		}
	}
}
