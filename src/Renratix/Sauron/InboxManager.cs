/*
 * Keeps the inbox message list by giving ContentListDownloader the request address, the "messages"
 * tag, a local JSON file and a per-item factory. The constructor saves the list when the app
 * pauses, starts a fresh check when it resumes, and loads the saved list. CheckForMailNow runs at
 * most one download at a time through a flag. A cancel or a downloaded completion clears that
 * flag. A downloaded completion also posts a notification whose info says whether any message must
 * show.
 */
using System.Collections.Generic;
using Renratix.Util;
using System.Linq;
using System.IO;
using System;

namespace Renratix.Sauron
{
	public class InboxManager : ContentListDownloader<InboxMessage>
	{
		public const string InboxMessagesLoadedNotification = "InboxManagerMessagesReloaded";
		public const string MustShowKey = "forceShow";
		
		/// <summary>
		/// Created eagerly with the class, so the constructor's event hooks and disk load run
		/// before the first use of Instance.
		/// </summary>
		private static InboxManager instance = new InboxManager();
		
		private bool checkingForMail = false;
		
		private readonly string InboxRequestURL = "https://" + Sauron.HostName + "/inbox";

		private InboxManager() {
			Aragog.Instance.OnPause += SaveContentList;
			Aragog.Instance.OnResume += CheckForMailNow;
			LoadContentListFromDisk();
		}

		public static InboxManager Instance {
			get {
				return instance;
			}
		}
		
		protected override InboxMessage GenerateContent(JSONObject obj, out string error) {
			return InboxMessage.GenerateMessage(obj, out error);
		}

		protected override string GetContentRequestURL() {
			return InboxRequestURL;
		}

		protected override string GetContentTag() {
			return "messages";
		}

		protected override string GetContentPath() {
			return Path.Combine(ApplicationUtils.PersistentDataPath, "inbox.json");
		}

		public void CheckForMailNow() {
			if(checkingForMail) {
				return;
			}
			checkingForMail = true;
			ThreadingUtil.Instance.RunLater(DoDownload(15f), 0f);
		}

		protected override void DownloadCanceled(string error) {
			checkingForMail = false;
		}

		protected override void ContentLoadComplete (JSONObject sourceObject, bool downloaded, bool retry)
		{
			if(downloaded) {
				checkingForMail = false;
				NotificationCenter.DefaultCenter.PostNotification(
					InboxMessagesLoadedNotification,
					this,
					new Dictionary<string, object>() {{InboxManager.MustShowKey, MustShow()}}
				);
			}
			else {
				// A load that was not a download expires each message's bundle token; messages
				// without a token are skipped.
				foreach(InboxMessage message in ContentList) {
					if(message.BundleToken != null) {
						message.BundleToken.ExpireToken();
					}
				}
			}
		}

		public bool MustShow() {
			return ContentList.Any(delegate(InboxMessage e) {
				return e.MustShow;
			});
		}

		public List<InboxMessage> GetAvailableMessages() {
			List<InboxMessage> availableMessages = new List<InboxMessage>(ContentList.Count);
			foreach(InboxMessage message in ContentList) {
				if(message.IsAvailable) {
					availableMessages.Add(message);
				}
			}
			return availableMessages;
		}

		public int CountUnreadMessages() {
			int unreadContent = 0;
			foreach(InboxMessage message in ContentList) {
				// Example: an available unread message, an available read one and an unavailable
				// unread one give a count of 1.
				if(message.IsAvailable && !message.IsRead) {
					unreadContent++;
				}
			}
			return unreadContent;
		}
	}
}
