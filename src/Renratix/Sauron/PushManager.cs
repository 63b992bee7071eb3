/*
 * Manages Android push registration through a native bridge and tells the session controller
 * whether to register or unregister the device token. Two flags carry that request. Registration,
 * the token poll, Unregister and SetPushesEnabled set them. AddSNSTokenParameters reads them into
 * the outgoing request, and SessionControlFinished clears them when the server answers. The token
 * and app version that the server last accepted are kept in PlayerPrefs.
 */
using UnityEngine;
using Renratix.Util;
using Renratix.Analytics;
using System;
using System.Collections.Generic;

namespace Renratix.Sauron {
	public class PushManager
	{
		public static PushManager Instance { get; private set; }
		
		/// <summary>
		/// Instance is assigned by the constructor itself, so the new object needs no further
		/// handling here.
		/// </summary>
		internal static void Initialize(string googleRegistrationID) {
			new PushManager(googleRegistrationID);
		}

		private const string LastReportedTokenForAppVersion = "LastReportedTokenForAppVersion";
		private const string LastReportedToken = "LastReportedToken";
		
		private PushManager(string googleRegistrationID) {
			Instance = this;
			this.googleRegistrationID = googleRegistrationID;
			NotificationCenter.DefaultCenter.AddObserver(SessionControlFinished, Sauron.SessionControlResponseNotification);
			if (!string.IsNullOrEmpty(googleRegistrationID)) {
				RegisterForPushNotifications(googleRegistrationID);
			}
		}

		private void RegisterForPushNotifications(string googleRegistrationID) {
			// The flags follow the stored preference: enabled asks the next request to register,
			// and disabled asks it to unregister. The same value tells the bridge whether to
			// register.
			needsToRegisterFromSessionController = ArePushesEnabled();
			needsToUnregisterFromSessionController = !ArePushesEnabled();
				
			AndroidJavaClass gcmBridgeClass = new AndroidJavaClass("com.valdarel.unityjavabridge.GcmBridge");
			AndroidJavaObject gcmBridge = gcmBridgeClass.CallStatic<AndroidJavaObject>("getInstance");
			gcmBridge.Call("register", needsToRegisterFromSessionController, googleRegistrationID);
			ThreadingUtil.Instance.RunOnUnityMainThread(CheckForAndroidToken());
		}
		
		private System.Collections.IEnumerator CheckForAndroidToken() {
			float delay = 0.1f;
			
			AndroidJavaClass gcmBridgeClass = new AndroidJavaClass("com.valdarel.unityjavabridge.GcmBridge");
			AndroidJavaObject gcmBridge = gcmBridgeClass.CallStatic<AndroidJavaObject>("getInstance");

			// Polls until the bridge returns a token. The delay doubles before each wait, giving
			// waits of 0.2, 0.4, 0.8 … 51.2 seconds, then 60 seconds for every later wait.
			while (true) {
				token = gcmBridge.Call<string>("getRegistrationID");
				if (!string.IsNullOrEmpty(token)) {
					// A token that differs from the last one the server accepted, or with none
					// stored yet, forces a register request.
					if (!token.Equals(PlayerPrefs.GetString(LastReportedToken, string.Empty))) {
						needsToRegisterFromSessionController = true;
					}
					yield break;
				} else {
					// Backoff until a max of 60 seconds between requests
					yield return new WaitForSeconds(Mathf.Clamp(delay *= 2, 0f, 60f));
				}
			}
		}
		
		private bool NeedsAndroidRegistration() {
			string lastReportedAppVersion = PlayerPrefs.GetString(LastReportedTokenForAppVersion, string.Empty);
			if (!Application.version.Equals(lastReportedAppVersion)) {
				return true;
			}
			
			return false;
		}
		
		private void SessionControlFinished(Notification note) {
			string result = note.UserInfo.Get(Sauron.SNSResultKey, (string)null);
			if(!string.IsNullOrEmpty(result)) {
				// Only a success records the token and the version; the PlayerPrefs writes run on
				// the main thread.
				if (result.Equals("success")) {
					needsToRegisterFromSessionController = false;
					needsToUnregisterFromSessionController = false;
					ThreadingUtil.Instance.RunOnUnityMainThread(() => {
						PlayerPrefs.SetString (LastReportedTokenForAppVersion, Application.version);
						PlayerPrefs.SetString(LastReportedToken, token);
					});

				} else {
					Sauron.Instance.LogError("Error while registering SNS Token: " + result);
				}
			} else {
				// No SNS result means an unregister request succeeded silently
				needsToUnregisterFromSessionController = false;
			}
		}

		public bool HasRemoteNotifications() {
			AndroidJavaClass gcmBridgeClass = new AndroidJavaClass("com.valdarel.unityjavabridge.GcmBridge");
			AndroidJavaObject gcmBridge = gcmBridgeClass.CallStatic<AndroidJavaObject>("getInstance");
			return gcmBridge.Call<bool>("hasRemoteNotifications");
		}
		
		public string ConsumeRemoteNotificationAndGetAction() {
			if (!HasRemoteNotifications()) {
				// Returns null when nothing is pending; otherwise the bridge consumes the
				// notifications and returns their action.
				return null;
			}
			
			AndroidJavaClass gcmBridgeClass = new AndroidJavaClass("com.valdarel.unityjavabridge.GcmBridge");
			AndroidJavaObject gcmBridge = gcmBridgeClass.CallStatic<AndroidJavaObject>("getInstance");
			return gcmBridge.Call<string>("consumeRemoteNotificationsAndGetAction");
		}
		
		public void Unregister () {
			// Android expects this to be called on the main thread, just like all other push calls
			ThreadingUtil.Instance.RunOnUnityMainThread(() => {
				AndroidJavaClass gcmBridgeClass = new AndroidJavaClass("com.valdarel.unityjavabridge.GcmBridge");
				AndroidJavaObject gcmBridge = gcmBridgeClass.CallStatic<AndroidJavaObject>("getInstance");
				gcmBridge.Call("unregister");
			});
			
			// The flag is set at once while the native call waits for the main thread, so a
			// request built in between already asks to unregister.
			needsToUnregisterFromSessionController = true;
		}
		#region Session Controller
		internal static void AddSNSTokenParameters(Dictionary<string, string> serverParameters) {
			if (Instance == null) {
				// not using push manager
				return;
			}
			
			// Register wins over unregister, but only when there is a token; with no token yet and
			// the unregister flag set, an unregister is sent. Dictionary.Add throws if either key
			// is already present.
			if (Instance.needsToRegisterFromSessionController && !string.IsNullOrEmpty(Instance.token)) {
				serverParameters.Add("registerSNSWithToken", Instance.token);
			} else if (Instance.needsToUnregisterFromSessionController) {
				serverParameters.Add("unregisterSNS", "true");
			}
		}

		private const double UpdateSessionControlTimeout = 60000; // 60 seconds
		private double MinTimeToUpdateSessionController = 0;
		/// <summary>
		/// Limits how often the session controller is sent to. Example: at time 1,000,000 with
		/// offsetTime true, it returns true and blocks until 1,060,000. A false call at 1,030,000
		/// then returns false, and false calls that pass never move the limit.
		/// </summary>
		public bool ShouldUpdateSessionController(bool offsetTime) {
			long currentTime = TimeUtil.CurrentTime;
			if (currentTime > MinTimeToUpdateSessionController) {
				if (offsetTime) {
					MinTimeToUpdateSessionController = currentTime + UpdateSessionControlTimeout;
				}
				return true;
			}
			return false;
		}
		
		private bool needsToRegisterFromSessionController = false;
		private bool needsToUnregisterFromSessionController = false;
		private string token;
		private string googleRegistrationID;
		
		public bool ArePushesEnabled () {
			// An unset preference reads as enabled.
			return PlayerPrefs.GetString("PushesEnabled", "true").Equals("true");
		}
		
		public void SetPushesEnabled(bool enabled) {
			PlayerPrefs.SetString("PushesEnabled", enabled ? "true" : "false");
			
			// Disabling starts the 60-second send window; enabling only checks it.
			if (!enabled) {
				Unregister();
				needsToRegisterFromSessionController = false;
				if (ShouldUpdateSessionController(true)) {
					Sauron.Instance.Send();
				}
			} else {
				needsToRegisterFromSessionController = true;
				needsToUnregisterFromSessionController = false;
				if (!string.IsNullOrEmpty(googleRegistrationID)) {
					RegisterForPushNotifications(googleRegistrationID);
				}
				if (ShouldUpdateSessionController(false)) {
					Sauron.Instance.Send();
				}
			}
		}
		#endregion // Session Controller
	}
}
