using UnityEngine;
using System;
using System.IO;
using Renratix.Util;

namespace Renratix.Sauron
{
	/// <summary>
	/// Concrete ad lets you load messages to a point in your app. The actions within can open various pages within your 
	/// app. This lets you advertise against the player's experience.
	/// </summary>
	public class ConcreteAd
		: ContentListDownloader<ConcreteAdContent>
	{
		#region Constants

		/// <summary>
		/// Built once per instance from the host name at construction; changing the host afterwards
		/// does not affect an existing ad point.
		/// </summary>
		private readonly String ConcreteAdURL = ("https://" + Sauron.HostName + "/concreteAd");

		#endregion

		#region Private Data

		/// <summary>
		/// ID of the ad last shown at this point; saved with the content list and sent as
		/// "lastAdID" on the next list request, 0 until an ad is shown.
		/// </summary>
		int lastAd;

		/// <summary>
		/// Guards against overlapping list downloads; cleared when the download completes or is
		/// canceled.
		/// </summary>
		bool refreshingList;

		/// <summary>
		/// True from RequestAd until a load succeeds or fails; makes a finished list download go on
		/// to pick and download an ad.
		/// </summary>
		bool loadingAd;

		private bool shouldRefreshAutomatically;

		ConcreteAdContent loadingAdContent;

		ConcreteAdContent currentAdContent;

		AssetBundle loadedAdBundle;

		GameObject activeAdObject;

		/// <summary>
		/// One-shot flag consumed by the next FindAndDownloadAd, which expires every bundle token
		/// and then clears it.
		/// </summary>
		bool refreshAllTokens;

		/// <summary>
		/// Created lazily and reused for every ad download, so callbacks always route back to this
		/// instance.
		/// </summary>
		ConcreteAdDownloadDelegate downloadDelegate;

		#endregion

		#region Constructors

		public ConcreteAd(string adPoint, bool refreshAutomatically)
		{
			AdPointName = adPoint;
			shouldRefreshAutomatically = refreshAutomatically;
			// No timeout by default; ConcreteAdPoint has its own RequestTimeout field that is not
			// passed in here.
			RequestTimeout = Mathf.Infinity;
			
			// The cached list on disk is loaded first so an ad can still be picked offline; a
			// download only starts if nothing was cached or auto refresh is on.
			LoadContentListFromDisk();
			if (ContentList == null || shouldRefreshAutomatically)
			{
				RefreshContentList();
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// Event handler for Ad Load Succeeded event.
		/// </summary>
		public event EventHandler<AdLoadEventArgs> AdLoadSucceeded;

		/// <summary>
		/// Event handler for Ad Load Failed event.
		/// </summary>
		public event EventHandler<AdLoadEventArgs> AdLoadFailed;

		/// <summary>
		/// Event handler for help ad Will Show event.
		/// </summary>
		public event EventHandler<EventArgs> WillShow;

		/// <summary>
		/// Event handler for ad Did Show event.
		/// </summary>
		public event EventHandler<EventArgs> DidShow;

		/// <summary>
		/// Event handler for the ad Will Close event.
		/// </summary>
		public event EventHandler<EventArgs> WillClose;

		/// <summary>
		/// Event handler for the ad Did Close event.
		/// </summary>
		public event EventHandler<EventArgs> DidClose;

		/// <summary>
		/// Event handler for the ad Action event where specific buttons are clicked.
		/// </summary>
		public event EventHandler<AdClickedEventArgs> AdClicked;

		#endregion

		#region Properties

		/// <summary>
		/// Gets the name of the ad point (as set in this class's constructor).
		/// </summary>
		public string AdPointName
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets the name of the current Ad.
		/// </summary>
		public string CurrentAd
		{
			get {
				if (currentAdContent != null) {
					// RCI comes from ContentListItem and is assumed non-null for any loaded
					// content.
					return currentAdContent.RCI.ContentName;
				}
				else {
					return null;
				}
			}
		}

		/// <summary>
		/// Gets the ID of the current Ad.
		/// </summary>
		public int CurrentAdID
		{
			get {
				if (currentAdContent != null) {
					return currentAdContent.ID;
				}
				else {
					// 0 means no ad is loaded; it is also the value sent as lastAdID before any ad
					// has been shown.
					return 0;
				}
			}
		}

		/// <summary>
		/// Gets or sets the request timeout.
		/// </summary>
		public float RequestTimeout
		{
			get;
			set;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Forces all the tokens of all the ads to refresh (which re-downloads the ads) the next time the ad content is loaded.
		/// </summary>
		public void RefreshContentTokens()
		{
			refreshAllTokens = true;
		}
		
		/// <summary>
		/// Re-downloads the content list, if it isn't already in the process of being downloaded.
		/// </summary>
		public void RefreshContentList()
		{
			if (refreshingList) {
				return;
			}
			
			refreshingList = true;
			// The flag is set before scheduling, so a second call made before the coroutine runs
			// is ignored.
			ThreadingUtil.Instance.RunLater(DoDownload(RequestTimeout));	
		}

		/// <summary>
		/// Called when a download is canceled.
		/// </summary>
		/// <param name="error">Error message from the canceled download.</param>
		protected override void DownloadCanceled(string error)
		{
			refreshingList = false;
			
			// If we were loading an ad, find another and download that. Otherwise, call the failure handler.
			if (loadingAd) {
				// Offline fallback: only ads whose content is already downloaded are considered.
				bool adAvailable = ContentList != null && FindAndDownloadAd(false);
				if (!adAvailable) {
					// Reached only when no cached ad exists either; loadSuccessful is false, so
					// ConcreteAdPoint logs it as an error.
					OnAdLoadFailed(error, false);
				}
			}
		}

		/// <summary>
		/// Writes the custom JSON data.
		/// </summary>
		/// <param name="sourceObject">Source object.</param>
		protected override void WriteCustomJSONData(JSONObject sourceObject)
		{
			// Stored as a long because JSON numbers are written that way; read back as an int in
			// ContentLoadComplete.
			sourceObject ["lastAd"] = new JSONValue((long)lastAd);
		}

		/// <summary>
		/// Loads the content list from JSON.
		/// </summary>
		/// <param name="sourceObject">Source object.</param>
		/// <param name="downloaded">If set to <c>true</c> downloaded.</param>
		/// <param name="retry">If set to <c>true</c> retry.</param>
		protected override void ContentLoadComplete (JSONObject sourceObject, bool downloaded, bool retry)
		{
			refreshingList = false;
			// A list that came from disk rather than the network is treated as stale, so its
			// bundles are forced to re-download.
			if (shouldRefreshAutomatically && !downloaded) {
				RefreshContentTokens();
			}

			if (loadingAd) {
				// Runs before lastAd is restored from sourceObject below, so this pick does not
				// see the loaded lastAd value.
				FindAndDownloadAd(true);
			}

			if (sourceObject.ContainsKey("lastAd")) {
				lastAd = (int)sourceObject.GetNumber("lastAd");
			}
		}

		/// <summary>
		/// Request a new ad from Sauron.
		/// </summary>
		public void RequestAd()
		{
			// We're already loading an ad, just chill.
			if (loadingAd) {
				return;
			}

			// Set before the refreshingList check so that the pending list download will load an
			// ad when it finishes.
			loadingAd = true;

			// If we're currently getting a list of ads, we'll load one once the list is updated.
			if (refreshingList) {
				return;
			}

			// Otherwise, we need a list. If we don't have a list or we're supposed to refresh anyway...
			if (ContentList == null || shouldRefreshAutomatically)
			{
				RefreshContentList();
			} 
			// We've already got an ad downloaded, wahoo!
			else {
				FindAndDownloadAd(true);
			}	
		}

		/// <summary>
		/// Unloads the ad owned by this object.
		/// It is generally not required for outside users to call this; it is used automatically by the object.
		/// </summary>
		public void UnloadAd()
		{
			if (activeAdObject != null) {
				UnityEngine.Object.Destroy(activeAdObject);
				activeAdObject = null;
			}

			if (currentAdContent != null) {
				// The second argument is passed through to RemoteBundleManager; what it controls
				// is defined there.
				RemoteBundleManager.Instance.Unload(currentAdContent.BundleToken, true);
				currentAdContent = null;
			}
		}

		private bool FindAndDownloadAd(bool isOnline)
		{
			if (downloadDelegate == null) {
				downloadDelegate = new ConcreteAdDownloadDelegate(this);
			}

			// If we've been told to refresh all tokens...
			if (refreshAllTokens) {
				// Throws if ContentList is still null; callers reach this only after a list has
				// been loaded or downloaded.
				foreach (ConcreteAdContent content in ContentList) {
					if (content.BundleToken != null) {
						content.BundleToken.ExpireToken();
					}
				}
				refreshAllTokens = false;
			}

			// Grab the first valid ad.
			foreach (ConcreteAdContent content in ContentList) {
				// Picks the first match in list order, so the order of the server's list decides
				// which ad wins.
				if (content.HasContent && content.CanShow) {
					// If we're live and trying to download, OR we're not live and just want something that's already downloaded...
					if (isOnline || content.IsContentDownloaded) {
						loadingAdContent = content;
						// Returns as soon as the download is scheduled; the result arrives later
						// through downloadDelegate.
						ThreadingUtil.Instance.RunLater(content.DownloadContent(downloadDelegate, RequestTimeout));
						return true;
					}
				}
			}

			if (isOnline) {
				// loadSuccessful is true here: the list itself loaded but held nothing showable,
				// so ConcreteAdPoint shows the static ad without logging an error.
				OnAdLoadFailed("No available ad inventory", true);
			}

			return false;
		}

		private void OnAdLoadSucceeded()
		{
			// A reload of the same bundle keeps the shown object; a different bundle tears down
			// the old object and bundle first.
			if (currentAdContent == null || !currentAdContent.BundleToken.Equals(loadingAdContent.BundleToken)) {
				// If we already have an ad and we're not just trying to get a new refresh on the same one, we should unload that ad.
				UnloadAd();
			}
			currentAdContent = loadingAdContent;
			loadingAdContent = null;
			loadingAd = false;

			if (AdLoadSucceeded != null) {
				AdLoadSucceeded(this, new AdLoadEventArgs(null, true));
			}
		}

		private void OnAdLoadFailed(string error, bool loadSuccessful)
		{
			loadingAd = false;
			if (AdLoadFailed != null) {
				AdLoadFailed(this, new AdLoadEventArgs(error, loadSuccessful));
			}
		}

		/// <summary>
		/// Shows the ad this point holds, as an object under the ConcreteAdPoint and in the specified sorting layer.
		/// Causes WillShow and DidShow events to trigger.
		/// </summary>
		/// <param name="position">Position to add the ad to. The ad will be instantiated as a child of ConcreteAdPoint's transform.</param>
		/// <param name="baseLayerOrder">Starting layer order for the ad root. Descendents of the ad root will have this order adjusted further.</param>
		/// <param name="sortingLayer">The sorting layer to put the ad in (should be the sorting layer of the ConcreteAdPoint being used). Optional; pass in null to use the default.</param>
		/// <param name="layer">Layer for the ad root's game object. Descendents of the ad root will have this order adjusted further. Optional; pass in a negative value to use the default.</param>
		/// <param name="parent">The transform of the parent of the ad. Optional; pass in null to use the starting prefab's parent.</param>
		public void Show(Vector2 position, int baseLayerOrder, string sortingLayer, int layer, Transform parent)
		{
			if (WillShow != null) {
				WillShow(this, new EventArgs ());
			}

			// Apparently Unity likes to keep the ad object around after a level reset (in a kind of ghostly way, where some aspects of it still exist but it's not really there).
			// If the ad is being shown again, we may have to reuse the object. If it's been destroyed, we'll just have to find the ad again.
			if (activeAdObject != null) {
				activeAdObject.SetActive(true);
				// Order 0 because the reused object's renderers were already shifted by
				// baseLayerOrder when it was first shown; applying it again would shift them
				// twice.
				SetupAd(position, 0, sortingLayer, layer, parent);
			}
			else {
				// Store off our loaded ad information.
				lastAd = currentAdContent.ID;
				// Persists lastAd right away so the next list request reports this ad even if the
				// app quits.
				SaveContentList();

				activeAdObject = UnityEngine.Object.Instantiate(loadedAdBundle.mainAsset) as GameObject;
				ConcreteAdDisplayer displayer = activeAdObject.GetComponent<ConcreteAdDisplayer>();
				if (displayer != null) {
					displayer.SetConcreteAd(this);
				}

				// Do this after the ad is created. That way, particles and other such systems will properly adjust their sorting
				// layer to the new order. If we do this before they exist to adjust, they can get kicked off wherever they are
				// in the prefab and seem to end up on a completely different layer entirely.
				SetupAd(position, baseLayerOrder, sortingLayer, layer, parent);
			}
						
		}

		private void SetupAd(Vector2 positionInWorldSpace, int baseLayerOrder, string sortingLayer, int layer, Transform parent)
		{
			// Parent is set before position so the world-space position is kept under the new
			// parent.
			activeAdObject.transform.parent = parent;
			activeAdObject.transform.position = positionInWorldSpace;
			
			if (sortingLayer != null) {
				activeAdObject.SetSortingLayerRecursively(sortingLayer);
			}
			if (layer >= 0) {
				activeAdObject.SetLayerRecursively(layer);
			}
			// Adjusts orders relative to the prefab's own values rather than setting them to
			// baseLayerOrder.
			activeAdObject.AdjustSortingOrderRecursively(baseLayerOrder);
			
			if (DidShow != null) {
				DidShow(this, new EventArgs());
			}
		}

		/// <summary>
		/// Hides the currently active ad object.
		/// Further Show calls will bring the hidden ad object back.
		/// </summary>
		public void Hide()
		{
			if (activeAdObject != null) {
				activeAdObject.SetActive(false);
			}
		}

		/// <summary>
		/// Closes the ad, removing it from the screen (this should be called when an ad is ready to close).
		/// Causes WillClose and DidClose events to trigger.
		/// </summary>
		public void CloseAd()
		{
			if (WillClose != null) {
				WillClose(this, new EventArgs ());
			}

			// UnloadAd destroys the object and releases the bundle, so a later Show needs a new
			// RequestAd first.
			UnloadAd();

			if (DidClose != null) {
				DidClose(this, new EventArgs());
			}
		}

		/// <summary>
		/// Performs a custom action (this should be called when objects in the ad are tapped).
		/// </summary>
		/// <param name="action">Action to perform. Must be one of:
		/// 		OpenURL:http://www.google.com (any URL will work)
		/// 		OpenStore:myAppId (uses the current store account to open a product page for the gameId myAppId).
		/// 			- If this is generated by the Sauron website for you, it will always come in a special format that handles cross-platform links.
		/// 		Rate:The Rate The App message will be shown to the player.
		/// 		Purchase:The product IAP would be purchased.
		/// 		PurchaseNonconsumable:The nonconsumable IAP would be purchased.
		/// 		ShowInterstitial:myAdPoint will be shown.
		/// </param>
		public void OnAdClicked(String action)
		{
			if (AdClicked != null) {
				AdClicked(this, new AdClickedEventArgs(action));
			}
		}

		#endregion

		#region Subpackets

		/// <summary>
		/// Event args for Ad Load events, with an Error field.
		/// </summary>
		public class AdLoadEventArgs
			: EventArgs
		{
			/// <summary>
			/// The error string holding the reason this Ad Load event was trigger.
			/// </summary>
			public readonly String Error;

			/// <summary>
			/// Indicates whether the load itself was successful.
			/// </summary>
			public bool LoadSuccessful;

			internal AdLoadEventArgs(String error, bool loadSuccessful) {
				Error = error;
				LoadSuccessful = loadSuccessful;
			}

		}

		/// <summary>
		/// Ad clicked event arguments, containing the event string that was clicked in the ad.
		/// </summary>
		public class AdClickedEventArgs
			: EventArgs
		{
			/// <summary>
			/// Holds the action string that was input when the event was fired.
			/// </summary>
			public readonly String ButtonAction;

			public AdClickedEventArgs(String action) {
				ButtonAction = action;
			}
		}

		#region Implementation classes
		
		/// <summary>
		/// Bridges bundle download callbacks back to the owning ConcreteAd; progress is ignored and
		/// downloads are never cancelled.
		/// </summary>
		private class ConcreteAdDownloadDelegate
			: IGetContentDelegate
		{
			private ConcreteAd Parent;
			
			public ConcreteAdDownloadDelegate(ConcreteAd parent) {
				Parent = parent;
			}
			
			public void ContentRetrieved(AssetBundle bundle, RemoteContentToken cacheToken)
			{
				Parent.loadedAdBundle = bundle;
				
				Parent.OnAdLoadSucceeded();
			}
			
			public void ContentNotRetrieved(String error)
			{
				Parent.OnAdLoadFailed(error, false);
			}
			
			public void Progress(float percent, int totalSizeInBytes)
			{
			}
			
			public bool ShouldContinue(float timeSinceLastUpdate)
			{
				return true;
			}
		}

		#endregion

		#endregion

		#region ContentListDownloader Implementation

		/// <summary>
		/// Writes the data fields that differ from request to request.
		/// </summary>
		/// <param name="stream">Stream to write to.</param>
		protected override void WriteCustomRequestParameters(ExtendedDataOutputStream stream)
		{
			// Written as key/value string pairs; lastAd is sent as text.
			stream.WriteUTF("adPoint"); stream.WriteUTF(AdPointName);
			stream.WriteUTF("lastAdID"); stream.WriteUTF(lastAd.ToString());
		}
		
		/// <summary>
		/// Generates a content item.
		/// </summary>
		/// <param name="obj">JSON object.</param>
		/// <param name="error">Error string, if any.</param>
		/// <returns>Content item, or null if the content was invalid.</returns>
		protected override ConcreteAdContent GenerateContent(JSONObject obj, out String error)
		{
			return ConcreteAdContent.GenerateConcreteAd(obj, out error);
		}

		/// <summary>
		/// Gets the content request URL.
		/// </summary>
		/// <returns>The content request URL.</returns>
		protected override String GetContentRequestURL()
		{
			return ConcreteAdURL;
		}

		/// <summary>
		/// Gets the content tag.
		/// </summary>
		/// <returns>The content tag.</returns>
		protected override String GetContentTag()
		{
			return "ads";
		}

		/// <summary>
		/// Gets the content path.
		/// </summary>
		/// <returns>The content path.</returns>
		protected override String GetContentPath ()
		{
			// One cache file per ad point, e.g. "<persistent>/ConcreteAds/menu.json" for ad point
			// "menu".
			return Path.Combine(Path.Combine(ApplicationUtils.PersistentDataPath, "ConcreteAds"), AdPointName + ".json");
		}

		#endregion
	}
}
