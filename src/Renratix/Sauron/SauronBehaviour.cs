using System;
using Renratix.Analytics;
using Renratix.Util;
using UnityEngine;
using Renratix.Sauron.Util;

namespace Renratix.Sauron {
	public class SauronBehaviour : MonoBehaviour {
		public string encryptionKey;
		public bool EnableAndroidAnalytics = true, EnableIosAnalytics = true;
		public TextAsset defaultAndroidAppConfigFile, defaultIOSAppConfigFile;
		
		
		// New initialize params
		public string AppID; // This should come from the Sauron console
		public string BuildType; // This should come from the Sauron console

		// For push notifications. AppleID is required.
		public string AppleID; // This should come from the Sauron console
		public int AppVariationIDIOS = 0; // This should come from the Sauron console.
		public int AppVariationIDAndroid = 0; // This should come from the Sauron console.
		public string GooglePushRegistrationID; // This is a ProjectID for Android, AKA Manifest-Xml/project_number

		[HideInInspector]
		public string ConcreteAdSortingLayer;
		[HideInInspector]
		public int ConcreteAdLayer;
		public AdjustToken[] AdjustEventTokens;
		
		private void DoInitialization ()
		{
			DeviceUID.CacheDeviceUIDNow();
			
			// cookies must be restored before initialize sauron, as the client will run immediately
			SauronRequest.LoadCookies();
			
			AppStore store = AppStore.Google;
			int appVariationID = 0;
			TextAsset defaultAppConfigFile = null;
#if !UNITY_EDITOR && UNITY_ANDROID
			if ("google".ToLower().Equals("amazon")) {
				store = AppStore.Amazon;
			}

			appVariationID = AppVariationIDAndroid;
			defaultAppConfigFile = defaultAndroidAppConfigFile;
			
			if (!string.IsNullOrEmpty(AppID) && !string.IsNullOrEmpty(BuildType)) {
				bool shouldLogAnalytics = false;
				shouldLogAnalytics = EnableAndroidAnalytics;
				
				if (shouldLogAnalytics) {
					AnalyticsManager.AnalyticsInstance = new CompoundAnalytics(
																AdjustEventTokens
					                                        );
				}
				SubmitReferrerIfNeeded();
			}
				
				
#endif // UNITY_EDITOR && UNITY_ANDROID
#if !UNITY_EDITOR && UNITY_IOS
			store = AppStore.Itunes;
			appVariationID = AppVariationIDIOS;
			defaultAppConfigFile = defaultIOSAppConfigFile;
			if (!string.IsNullOrEmpty(AppID) && !string.IsNullOrEmpty(BuildType)) {
				bool shouldLogAnalytics = false;
				shouldLogAnalytics = EnableIosAnalytics;
				
				if (shouldLogAnalytics) {
					AnalyticsManager.AnalyticsInstance = new CompoundAnalytics(
					                                           AdjustEventTokens
					                                        );
				}
			}
#endif // UNITY_EDITOR && UNITY_IOS
			if (defaultAppConfigFile != null) {
				Sauron.Initialize(encryptionKey, defaultAppConfigFile, AppleID, GooglePushRegistrationID,
				                  AppID, BuildType, store, (short) appVariationID);
			} else {
				Debug.Log("No config provided. Not initializing Sauron.");
			}
			
			ConcreteBannerAdapter.SortingLayerName = ConcreteAdSortingLayer;
			ConcreteBannerAdapter.GameObjectLayer = (LayerMask)ConcreteAdLayer;
		}

		// Attempt to get install source from android install broadcast receiver
		private static void SubmitReferrerIfNeeded() {
#if !UNITY_EDITOR && UNITY_ANDROID
			LogReferrerDebug("In submit if needed");
			
			AndroidJavaClass brClass = new AndroidJavaClass("com.valdarel.unityjavabridge.InstallSourceBroadcastReceiver");
			string referrer = brClass.CallStatic<string>("consumeAndReturnReferrer");
			if (referrer != null) {
				LogReferrerDebug("We do have a referrer from java=" + referrer);
				string formattedReferrerString;
				if (referrer.Length == 0) {
					formattedReferrerString = "(direct) / (none)";
				} else {
					formattedReferrerString = GetFormattedReferrerString(referrer);
				}

				RenratixAnalyticsEvents.SetReferrer(formattedReferrerString, referrer);
			}
#endif // UNITY_EDITOR && UNITY_ANDROID
		}
		
		public static void SubmitReferrerIfRecentlyReceived() {
			if (ThreadingUtil.Instance.IsMainThread) {
				SubmitReferrerIfNeeded();
			} else {
				ThreadingUtil.Instance.RunOnUnityMainThread(() => {
					SubmitReferrerIfNeeded();
				});
			}
		}

		private static string GetFormattedReferrerString(string referrer) {
			LogReferrerDebug("Get formatted=" + referrer);
			
			if (string.IsNullOrEmpty(referrer)) {
				return string.Empty;
			}

			string source = null;
			string medium = null;
			
			string[] parts = referrer.Split('&');
			for(int i = 0; i < parts.Length; i++) {
				string[] components = parts[i].Split('=');
				string key = components[0];
				string value = null;
				if (components.Length < 2) {
					value = string.Empty;
				} else {
					value = components[1];
				}
				if (key.Equals("utm_source")) {
					source = value;
				} else if (key.Equals("utm_medium")) {
					medium = value;
				}
				
			}
			
			if (source == null) {
				source = "(no source)";
			}
			if (medium == null) {
				medium = "(no medium)";
			}
			
			return source + " / " + medium;

		}

		public static void LogReferrerDebug(string message) {
#if !UNITY_EDITOR && UNITY_ANDROID
		DeviceUID deviceID = DeviceUID.GetCachedDeviceUID();
		if (deviceID != null && deviceID.ID != null && (deviceID.ID.Equals("androidAdID:00000000-0000-4000-8000-000000000001") || deviceID.ID.Equals("androidAdID:00000000-0000-4000-8000-000000000002") || deviceID.ID.Equals("androidAdID:00000000-0000-4000-8000-000000000003"))) {
			Debug.Log("REF DEBUG(UNITY): " + message);
		}
#endif
		}
	}
}
