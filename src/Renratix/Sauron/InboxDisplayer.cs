/*
 * Shows inbox messages in a vertical scrolling list. RefreshMessageList dismisses the current
 * entries, resets the scroller and container, then starts ShowMessageList. That coroutine places a
 * placeholder or already-downloaded content for every message, then downloads the missing content
 * one message at a time, in list order, replacing the placeholders. Displayer components register
 * back through MessageDisplayed and MessageHidden into the displayers array, whose indexes match
 * the messages list. Each entry's position comes from the heights of the entries above it, and the
 * container and page count grow to fit.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Renratix.Util;
using Renratix.Ui;

namespace Renratix.Sauron
{
	public class InboxDisplayer : MonoBehaviour
	{
		/// <summary>
		/// Falls back to this object in Awake when not assigned.
		/// </summary>
		public GameObject MessageContainer;
        /// <summary>
        /// Messages are put on this renderer's sorting layer, one order above it, so they draw over
        /// it.
        /// </summary>
        public Renderer MessageLayerBase;
		public ScrollController MainScroller;
		
		//Prefabs
		public GameObject LoadingNoActionPrefab;
		public GameObject LoadingActionPrefab;
		public GameObject NoActionPrefab;
		public GameObject ActionPrefab;
		/// <summary>
		/// Used for the first half-height offset and as the height of any earlier entry whose size
		/// is not yet known.
		/// </summary>
		public int DefaultMessageHeight;
		
		public Button PushNotifications;

        public GameObject SocialLayoutAndroid;
        public GameObject SocialLayoutIOS;
		
		List<InboxMessage> messages;
		/// <summary>
		/// Entries stay null until a displayer reports itself through MessageDisplayed.
		/// </summary>
		InboxMessageDisplayer[] displayers;
		
		public const string ContactPressedNotification = "InboxDisplayerContactPressed";
        /// <summary>
        /// Together these coalesce refresh requests: while a load runs, further requests only set
        /// reloadMessageList, and the running load restarts once at its end.
        /// </summary>
        bool loadingMessageList = false;
        bool reloadMessageList = false;
		
		private void Awake()
		{
			if (MessageContainer == null)
			{
				MessageContainer = gameObject;
			}

            if (MessageLayerBase == null)
            {
                MessageLayerBase = MessageContainer.GetComponent<Renderer>();
                if (MessageLayerBase == null)
                {
                    Debug.LogWarning("No inbox display layer specified. Messages may be layered incorrectly.");
                }
            }
		}

		private void Start()
		{
            if (SocialLayoutAndroid)
            {
                SocialLayoutAndroid.SetActive(true);
            }

            RefreshMessageList();
			// Rebuilds the list whenever the InboxManager reports that its messages were reloaded;
			// the observer is removed in OnDestroy.
			NotificationCenter.DefaultCenter.AddObserver(delegate(Notification note)
			{
				RefreshMessageList();
			}, "InboxManagerMessagesReloaded", InboxManager.Instance, false);
			
			PushNotifications.Selected = !PushManager.Instance.ArePushesEnabled();
			// After this second assignment Selected equals ArePushesEnabled, while still having
			// gone through a change of value.
			PushNotifications.Selected = !PushNotifications.Selected; //have to toggle it to make sure display is updated.
		}
		
		private void OnDestroy()
		{
			NotificationCenter.DefaultCenter.RemoveObserver(this);
		}
		
		private void TogglePushNotifications()
		{
			PushManager.Instance.SetPushesEnabled(PushNotifications.Selected);
		}
		
		private void OpenFacebook()
		{
			Application.OpenURL("https://www.facebook.com/ExampleStudio");
		}
		
		private void OpenTwitter()
		{
			Application.OpenURL("https://www.twitter.com/ExampleStudio");
		}
		
		private void OpenGooglePlus()
		{
			Application.OpenURL("https://plus.google.com/+ExampleStudio");
		}


        private void OpenInstagram()
        {
            Application.OpenURL("https://www.instagram.com/examplestudio/");
        }

        /// <summary>
        /// Posts the contact notification before opening the feedback view.
        /// </summary>
        private void Contact()
        {
            NotificationCenter.DefaultCenter.PostNotification(InboxDisplayer.ContactPressedNotification, this);
            CrashHandler.Instance.ShowFeedback();
        }
		

        /// <summary>
        /// This function reloads the inbox and updates the UI post download.
        /// Multiple calls will lead to defferal of download to the previous task completion.
        /// This is most useful for downloading new messages and updating UI elements accordingly.
        /// </summary>
		private void RefreshMessageList()
		{
            // Any number of calls made during a load collapse into one pending restart.
            if (loadingMessageList)
            { 
                //defer to the prior operation
                reloadMessageList = true;
                return;
            }
            else
            {
                reloadMessageList = false;
                loadingMessageList = true;
            }


			if (displayers != null) 
			{ 
				for (int i = 0; i < displayers.Length; i++)
				{
					if (displayers[i] != null)
					{
						displayers[i].DismissMessage();
					}
				}
			}
			
			//Reset our main scroller and container for a fresh redraw
			MainScroller.PageCountY = 0;
			SizeBehavior containerSize = MessageContainer.GetComponent<SizeBehavior>();
			containerSize.Size = new Vector2(containerSize.Size.x, 0);
			
			// The displayers array matches the new message count, with every entry null.
			messages = InboxManager.Instance.GetAvailableMessages();
			displayers = new InboxMessageDisplayer[messages.Count];

            StartCoroutine(ShowMessageList());
		}
		
		IEnumerator ShowMessageList()
		{
            int messageIndex = 0;
            bool[] needToDownload = new bool[messages.Count];

            foreach (InboxMessage message in messages)
            {
                //Determine downloads needed
                needToDownload[messageIndex] = (message.HasContent && !message.IsContentDownloaded);

                // No content gives a final placeholder; content not yet downloaded gives a loading
                // placeholder that the second pass replaces.
                if (!message.HasContent || needToDownload[messageIndex])
                {
                    ShowPlaceholder(message, messageIndex, (message.HasContent));
                }
                else
                {
                    //Display any available content
                    GetContentSimpleDelegate downloadDelegate = new GetContentSimpleDelegate();
                    // This content is already local, so the enumerator is drained in place without
                    // yielding and the message appears in the same frame.
                    var download = message.DownloadContent(downloadDelegate, float.PositiveInfinity);
                    while (download.MoveNext()) { }

                    SetupDownloadedMessage(message, downloadDelegate, messageIndex);
                }
                messageIndex++;
            }

            messageIndex = 0;
            foreach (InboxMessage message in messages)
            {
                // A pending refresh stops further downloads; the restart at the end dismisses
                // whatever placeholders remain.
                if (reloadMessageList) { break; }

                //Issue downloads to acquire content in order of message (to ensure correct ordering) and present as downloads occur
				if (needToDownload[messageIndex])
				{
                    //Setup and kickoff download
                    GetContentSimpleDelegate downloadDelegate = new GetContentSimpleDelegate();
					// Waits for each download before starting the next, so content fills in from
					// the top down.
					yield return StartCoroutine(message.DownloadContent(downloadDelegate, float.PositiveInfinity));

                    SetupDownloadedMessage(message, downloadDelegate, messageIndex);
				}

                messageIndex++;
            }
			
			//Fix scroller issue due to page count change after any initial message fade
			if (MainScroller.TargetPageY > MainScroller.PageCountY)
			{
				MainScroller.TargetPageY = MainScroller.PageCountY;
			}
            loadingMessageList = false;

            // The restart happens only after loadingMessageList is cleared, so it is not deferred
            // again.
            if (reloadMessageList)
            {
                RefreshMessageList(); //start fresh again
            }
		}


        /// <summary>
        /// On an error the placeholder is dismissed; on a bundle its main asset is instantiated and
        /// shown. If no displayer has registered for this index afterwards, a non-loading
        /// placeholder is shown instead.
        /// </summary>
        void SetupDownloadedMessage(InboxMessage message, GetContentSimpleDelegate downloadDelegate, int messageIndex)
        {
            if (downloadDelegate.Error != null)
            {
                Debug.LogError(downloadDelegate.Error);
                // Dismiss placeholder if load fails.
                // This is cleaner than trying to move numerous messages, some of which may have loaded correctly.
                if (displayers[messageIndex] != null)
                {
                    displayers[messageIndex].DismissMessage();
                }
            }
            else if (downloadDelegate.DownloadedBundle != null)
            {
                UnityEngine.Object messageObject = UnityEngine.Object.Instantiate(downloadDelegate.DownloadedBundle.mainAsset);
                ShowMessage(message, messageObject, messageIndex);
            }

            //Revert to placeholder if download failed to produce a message
            if (displayers[messageIndex] == null)
            {
                ShowPlaceholder(message, messageIndex, false);
            }
        }
		
        /// <summary>
        /// Four prefabs cover loading or not, crossed with whether the message has an app action.
        /// </summary>
        void ShowPlaceholder(InboxMessage message, int messageIndex, bool loading)
        {
            bool hasAction = !String.IsNullOrEmpty(message.AppAction);
			GameObject resourcePrefab;
			if (loading)
			{
				resourcePrefab = hasAction? LoadingActionPrefab : LoadingNoActionPrefab;
			}
			else
			{
				resourcePrefab = hasAction? ActionPrefab : NoActionPrefab;
			}
			

			GameObject prefabObject = Instantiate(resourcePrefab);
			
			ShowMessage(message, prefabObject, messageIndex);
        }

		/// <summary>
		/// Objects that are not GameObjects are destroyed and skipped; otherwise the object is
		/// parented to the container and placed at its index position.
		/// </summary>
		void ShowMessage(InboxMessage message, UnityEngine.Object messageDisplayerObject, int index)
		{
			//First cast the downloaded object to a GameObject and move into the inbox container
			if (!(messageDisplayerObject is GameObject))
			{
                if (messageDisplayerObject != null)
                {
                    UnityEngine.Object.Destroy(messageDisplayerObject);
                }
				return;
			}
			
			GameObject displayRoot = (GameObject)messageDisplayerObject;
            displayRoot.transform.parent = MessageContainer.transform;
			displayRoot.transform.localPosition = GetDisplayPositionForIndex(index);

            if (MessageLayerBase != null)
            {
                displayRoot.SetLayerRecursively(MessageContainer.layer);
                displayRoot.SetSortingLayerRecursively(MessageLayerBase.sortingLayerName);
                displayRoot.AdjustSortingOrderRecursively(MessageLayerBase.sortingOrder + 1); //layer on top of content under test
            }

            // Update displayer with inbox message if possible
			InboxMessageDisplayer displayer = displayRoot.GetComponent<InboxMessageDisplayer>();
			if (displayer != null)
			{
				displayer.SetInboxMessage(message);
				displayer.DisplayInInbox(this);
			}
			else
			{
				Debug.Log("Inbox message " + message.Title + "(" + message.ID + ") does not contain displayer!");
			}
			
			//Update page count and size as our container grows if the message height is below our container height
			SizeBehavior containerSize = MessageContainer.GetComponent<SizeBehavior>();
			SizeBehavior displaySize = displayRoot.GetComponent<SizeBehavior>();
			float currentHeight = containerSize.Size.y;
			// For an entry at y -50 with height 100, the bottom is 150; with a 120-high page the
			// page count becomes ceil(150 - 120) = 30 and the container grows to 150.
			float requiredBottomOffset = Mathf.Abs(displayRoot.transform.localPosition.y) + displaySize.Size.y;
			if (currentHeight < requiredBottomOffset)
			{
				float pageHeight = MainScroller.GetComponent<SizeBehavior>().Size.y;
				float newPageCount = Mathf.Max(0, requiredBottomOffset - pageHeight);
				MainScroller.PageCountY = Mathf.CeilToInt(newPageCount);
				containerSize.Size = new Vector2(containerSize.Size.x, requiredBottomOffset);
			}
		}

		/// <summary>
		/// Positions are offset by half the default height, then each earlier entry's height is
		/// subtracted. With a default of 100, message 0 at 80 and message 1 with no size known,
		/// index 2 lands at -50 - 80 - 100 = -230.
		/// </summary>
		public Vector2 GetDisplayPositionForIndex(int index)
		{
			Vector2 offset = Vector2.zero;
			offset.y -= DefaultMessageHeight / 2f;
			for (int i = 0; i < index; i++)
			{
				float height;
				// A stored MessageHeight above 0.1 counts as set and takes precedence over the
				// displayer's measured size.
				if (messages[i].MessageHeight > 0.1f)
				{
					height = messages[i].MessageHeight;
				}
				else if (displayers[i] != null)
				{
					height = displayers[i].GetComponent<SizeBehavior>().Size.y;
				}
				else
				{
					height = DefaultMessageHeight;
				}
				offset.y -= height;
			}
			return offset;
		}

		public void Close()
		{
			Destroy(gameObject);
		}
		
		#region debug
		private void Update()
		{
			// Escape is also what Unity reports for the Android back button, so back closes the
			// inbox.
			if (Input.GetKeyUp(KeyCode.Escape))
			{
				Close();
			}
		}
		#endregion
		
		/// <summary>
		/// Dismisses any displayer already in this message's slot before storing the new one, so
		/// each slot keeps one displayer, and marks the message read.
		/// </summary>
		public void MessageDisplayed(InboxMessageDisplayer displayer)
		{
			int index = this.messages.IndexOf(displayer.Message);
			if (displayers[index] != null)
			{
				displayers[index].DismissMessage();
			}
			displayers[index] = displayer;
			displayer.Message.IsRead = true;
		}
		
		public void MessageHidden(InboxMessageDisplayer displayer)
		{
			int index = this.messages.IndexOf(displayer.Message);
			// Clears the slot only if it still holds this displayer, so hiding a replaced
			// placeholder does not remove its successor.
			if (displayers[index] == displayer)
			{
				displayers[index] = null;
			}
		}
	}
}
