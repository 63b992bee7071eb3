/*
 * Shows an update prompt after configuration loads, if that configuration contains an "expired"
 * section. Initialize creates the instance and subscribes it to the configuration-loaded
 * notification; the handler unsubscribes, checks the section and then drops the instance.
 * FailVersionCheck builds localized title, message and button texts and posts them with a callback
 * in a VersionExpired notification, so an observer can show its own dialog. It falls back to a
 * native dialog if no observer has invoked that callback. A critical expiry offers only the update
 * button and quits the application after opening the link or store.
 */
using System.Collections.Generic;
using System;
using Renratix.Util;
using System.Globalization;
using UnityEngine;
using Renratix.Sauron.Util;

namespace Renratix.Sauron
{
	public class VersionManager
	{
		public const string VersionExpiredNotification = "VersionExpired";
		public const string CriticalExpirationKey = "critical";
		public const string DialogResultKey = "callback";
		public const string TitleKey = "title";
		public const string MessageKey = "message";
		public const string UpdateButtonKey = "update";
		public const string CancelButtonKey = "cancel";

		VersionManager()
		{
		}

		/// <summary>
		/// Set by Initialize and cleared once the configuration notification has been handled.
		/// </summary>
		static VersionManager Instance { get; set; }

		internal static void Initialize()
		{
			Instance = new VersionManager();
			NotificationCenter.DefaultCenter.AddObserver(Instance.ConfigurationLoaded, "ConfigurationLoadedNotification");
		}
		void ConfigurationLoaded(Notification note)
		{
			// Unsubscribing before any other work means the check runs at most once per
			// Initialize.
			NotificationCenter.DefaultCenter.RemoveObserver(this);
			Dictionary<string, object> config = Sauron.Instance.GetConfig(false);
			Dictionary<string, object> expiredConfig = config.Get("expired", null as Dictionary<string, object>);
			if (expiredConfig != null)
			{
				FailVersionCheck(expiredConfig);
			}
			Instance = null;
		}
		void FailVersionCheck(Dictionary<string, object> dict)
		{
			bool critical = dict.Get(CriticalExpirationKey, false);
			string message = GetLocalizedString(dict.Get(MessageKey, null as object), null);
			// A missing message, or a localized message with no matching culture, falls back to
			// generated text; GetAppName returns null here, so the text names "this application".
			if (message == null)
			{
				string appName = GetAppName();
				if (appName == null)
				{
					appName = "this application";
				}
				if (critical)
				{
					message = "There is an important update available for " + appName + ". You need to update now.";
				}
				else
				{
					message = "There is an update available for " + appName + ".";
				}
			}
			string titleKey = null;
			if (critical)
			{
				titleKey = "Update Required";
			}
			else
			{
				titleKey = "Update Available";
			}
			string title = GetLocalizedString(dict.Get(TitleKey, null as object), titleKey);
			string updateButtonTitle = GetLocalizedString(dict.Get("buttonTitle", null as object), "Install Update Now");
			// Critical prompts have no cancel button, so the cancel title is only read from the
			// configuration when the prompt is not critical.
			string cancelButtonTitle = "Continue";
			if (!critical)
			{
				cancelButtonTitle = GetLocalizedString(dict.Get("cancelTitle", null as object), "Continue");
			}

			string urlString = GetLocalizedString(dict.Get("url", null as object), null);

			// Captured by the callback and set to true after any invocation, so only the first
			// button press opens the link or store.
			bool callbackFinished = false;
			Action<int> dialogCallback = i => {
				// Index 1 is the cancel button of the two-button dialog and does nothing; any
				// other index acts as the update button.
				if (i == 1)
				{
				}
				else
				{
					if (!callbackFinished)
					{
						if (urlString != null)
						{
							ApplicationUtils.OpenURL(urlString);
						}
						else
						{
							Sauron.Instance.GetAppInstanceManager().AppVariation.Store.OpenStore(null);
						}
						if (critical)
						{
							// Quitting is queued through RunLater rather than called inline, after
							// the link or store has been opened.
							ThreadingUtil.Instance.RunLater( () => {
								Application.Quit();
							}, 0);
						}
					}
				}
				callbackFinished = true;
			};
			Dictionary<string, object> notePayload = new Dictionary<string, object> {
				{CriticalExpirationKey, critical},
				{DialogResultKey, dialogCallback},
				{TitleKey, title},
				{MessageKey, message},
				{UpdateButtonKey, updateButtonTitle},
			};
			if (!critical)
			{
				notePayload[CancelButtonKey] = cancelButtonTitle;
			}
			NotificationCenter.DefaultCenter.PostNotification(VersionExpiredNotification, this, notePayload);
			
			// An observer of the notification may invoke the callback during PostNotification; if
			// it did, callbackFinished is already true and the native dialog is skipped.
			if (!callbackFinished)
			{
				if (critical)
				{
					NativeDialog.Show(title, message, new string[] { updateButtonTitle }, dialogCallback);
				}
				else
				{
					NativeDialog.Show(title, message, new string[] { updateButtonTitle, cancelButtonTitle }, dialogCallback);
				}
			}
		}

		string GetAppName()
		{
			return null;
		}

		/// <summary>
		/// Accepts either a plain string or a dictionary keyed by lowercase culture names, tried in
		/// this order: full culture name, two-letter language, then "en". For culture fr-CA and a
		/// dictionary with "fr" and "en", "fr-ca" misses and "fr" is returned. Any other value,
		/// including null, yields defaultValue.
		/// </summary>
		string GetLocalizedString(object value, string defaultValue)
		{
			if (value is string)
			{
				return (string)value;
			}
			if (value is Dictionary<string, object>)
			{
				Dictionary<string, object> dict = (Dictionary<string, object>)value;
				CultureInfo culture = CultureInfo.CurrentCulture;
				// Look for current culture, e.g. "en-US"
				string name = culture.Name.ToLowerInvariant();
				string candidate = dict.Get(name, null as string);
				if (candidate != null)
				{
					return candidate;
				}
				// Look for language, e.g. "en"
				name = culture.TwoLetterISOLanguageName.ToLowerInvariant();
				candidate = dict.Get(name, null as string);
				if (candidate != null)
				{
					return candidate;
				}
				// If we have a dict but no localization, default to English
				candidate = dict.Get("en", null as string);
				if (candidate != null)
				{
					return candidate;
				}
			}
			return defaultValue;
		}
	}
}
