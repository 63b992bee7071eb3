/*
 * Decides when to show a native rating prompt and records the user's answer in PlayerPrefs. A
 * prompt needs the remote ratingsPromptEnabled flag, a version not yet blocked, and enough app
 * time and session time; force skips all three. Showing first records the current total session
 * time. The native code's one-shot callback then maps the answer to blocking this version,
 * blocking forever, or trying again later.
 */
using System;
using UnityEngine;
using Renratix.Util;
using System.Collections.Generic;

namespace Renratix.Sauron
{
	public class RatingsPromptManager {
		public static RatingsPromptManager Instance { get; private set; }

		private const string lastPromptedTimeKey = "RatingsPromptManager:lastPromptedTime",
							 lastRatedVersionKey = "RatingsPromptManager:lastRatedVersion",
							 choseLaterKey = "RatingsPromptManager:choseLater",
							 dontShowAgainKey = "RatingsPromptManager:dontShowAgain";

		private const long requiredFirstTimeMillis = 20 * 60 * 1000; // 20 minutes
		private const long millisBetweenShowing = 15 * 60 * 1000; // 15 minutes
		private const long requiredSessionMillisAfterLaunch = 2 * 60 * 1000; // 2 minutes since the app launched
		
		private long lastSessionMillis = 0;

		private bool popupCanBeShown;

		internal static void Initialize ()
		{
			new RatingsPromptManager();
		}

		private RatingsPromptManager() {
			Instance = this;
			// The last prompt time survives restarts, so the 15-minute gap counts across sessions.
			lastSessionMillis = PlayerPrefs.GetInt(lastPromptedTimeKey);
			popupCanBeShown = CanShowPopupForThisVersion();
		}
		
		public static void Show(bool force = false) {
			if (Instance == null) {
				return;
			}
			Instance.ShowRatingsPromptMessage(force);
		}
		
		public void ShowRatingsPromptMessage (bool force = false)
		{
			if (force || ShouldShowRatingsPrompt()) {
				ThreadingUtil.Instance.RunOnUnityMainThread(() => {
					DoShowRatingsPrompt();
				});
			}
		}

		private bool ShouldShowRatingsPrompt() {
			bool enabled = Sauron.Instance.GetAppDictionary().Get("ratingsPromptEnabled", "false").Equals("true");
			
			// The remote flag defaults to off, so without server config only forced prompts show.
			return enabled && popupCanBeShown && SufficientSessionTimeElapsed();
		}
		private bool ShouldShowFirstPrompt() {
			bool enabled = Sauron.Instance.GetAppDictionary().Get("ratingsPromptFirstMessageEnabled", "true").Equals("true");
			
			// Choosing later in this version hides the first-time message on the next prompt.
			return enabled && !AlreadyLikedThisVersion();
		}

		private void DoShowRatingsPrompt() {
			
			// Saved before the native dialog opens, so the gap restarts even if no answer ever
			// arrives.
			lastSessionMillis = TimeUtil.AppTotalSessionTime;
			PlayerPrefs.SetInt(lastPromptedTimeKey, (int)lastSessionMillis);
			
			bool firstTimeMessage = ShouldShowFirstPrompt();

			using (AndroidJavaClass jo = new AndroidJavaClass("com.valdarel.unityjavabridge.RatingsPrompt")) {
				jo.CallStatic("showRatingsPrompt", firstTimeMessage, Aragog.Instance.RegisterOneShotCallback(NativeCodeComplete));
			}
		}

		private void NativeCodeComplete(Dictionary<string, object> message) {
			string thoughts = message.Get("thoughts", string.Empty);
			string rate = message.Get("rate", string.Empty);
			
			if (thoughts == "Love it!" || thoughts == "Like it" || thoughts == "skipped") {
				if (rate == "No") {
					DisallowPopupForever();
				} else if (rate == "OK") {
					AppStoreExtensions.OpenStore(Sauron.Instance.GetAppInstanceManager().AppVariation.Store);
					DisallowPopupInThisVersion();
				} else { // "Not Now"
					// Not Now only records the version under choseLaterKey. popupCanBeShown stays
					// true, so the prompt can come back after another 15 minutes.
					ChoseLater();
				}
			} else if (thoughts == "Not crazy about it" || thoughts == "Hate it") {
				DisallowPopupForever();
			} else {
				// anything else falls through to close the popup
				DisallowPopupInThisVersion();
			}

		}
		
		private bool CanShowPopupForThisVersion() {
			if (PlayerPrefs.GetString(dontShowAgainKey).Equals("true")) {
				return false;
			}
			
			string lastVersionRated = PlayerPrefs.GetString(lastRatedVersionKey);
			if (lastVersionRated == null) {
				return true;
			}
			
			string currentVersion = Application.version;
			return !lastVersionRated.Equals(currentVersion);
		}

		private bool SufficientSessionTimeElapsed() {
			// unscaledTime is in seconds since launch, so it is scaled to milliseconds here.
			if (Time.unscaledTime * 1000 < requiredSessionMillisAfterLaunch) {
				return false;
			}
			
			long timeMillis = TimeUtil.AppTotalSessionTime;
			// Example: 150 s after launch passes the 2-minute check, and 25 minutes of total
			// session time passes the 20-minute one. A last prompt at 10 minutes leaves exactly
			// 15, which is not more than 15, so no prompt shows.
			return timeMillis > requiredFirstTimeMillis && timeMillis - lastSessionMillis > millisBetweenShowing;
		}

		private bool AlreadyLikedThisVersion() {
			return PlayerPrefs.GetString(choseLaterKey) == Application.version;
		}

		private void ChoseLater() {
			PlayerPrefs.SetString(choseLaterKey, Application.version);
		}

		private void DisallowPopupInThisVersion() {
			popupCanBeShown = false;
			PlayerPrefs.SetString(lastRatedVersionKey, Application.version);
		}

		private void DisallowPopupForever() {
			// Also clears the in-memory flag, so this run stops prompting without a restart.
			DisallowPopupInThisVersion();
			PlayerPrefs.SetString(dontShowAgainKey, "true");
		}
	}
}
