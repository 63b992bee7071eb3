using UnityEngine;
using System;
using System.Collections.Generic;

namespace Renratix.Sauron
{
	/// <summary>
	/// Concrete ad point. Add this to a scene, then specify the advertising point and source to get a concrete ad there.
	/// </summary>
	public class ConcreteAdPoint
		: MonoBehaviour
	{
		/// <summary>
		/// Specifies the name of the concrete ad point you get to use in this scene.
		/// </summary>
		public String AdPointName;

		/// <summary>
		/// Game Object to show while the ad is loading (optional).
		/// </summary>
		public GameObject LoadingIndicator;

		/// <summary>
		/// Static Ad to show while loading and if the ad is not retrieved (optional)
		/// </summary>
		public GameObject StaticAd;

		/// <summary>
		/// The Ad Layer Base where the Ad is positioned (optional)
		/// </summary>
		public GameObject AdLayerBase;

		/// <summary>
		/// A flag that specifies the ad point should only try to load a new ad once per play session.
		/// </summary>
		public bool OnlyLoadOnce;

		/// <summary>
		/// Tracks ad points that have already been loaded once this play session. Used as part of the OnlyLoadOnce flag.
		/// </summary>
		private static HashSet<String> AdsToNotRefresh = new HashSet<String>();

		/// <summary>
		/// Holds the internal concrete ad object for this point.
		/// </summary>
		private ConcreteAd ad;

		#region Unity Messages
		
		/// <summary>
		/// Awake this instance.
		/// </summary>
		private void Awake()
		{
			if (AdLayerBase == null) {
				// With no base set, the point's own object supplies position, layer and sorting
				// information.
				AdLayerBase = gameObject;
			}
		}

		/// <summary>
		/// Initializes the ad point, and requests the ad.
		/// </summary>
		private void Start()
		{
			if (StaticAd != null) {
				StaticAd.SetActive(false);
			}
			
			if (LoadingIndicator != null) {
				LoadingIndicator.SetActive(true);
			}

			bool shouldAutoRefresh;
			if (OnlyLoadOnce) {
				// HashSet.Add returns true only the first time a name is seen, so only the first
				// point per name per session auto-refreshes; later ones rely on the disk cache.
				shouldAutoRefresh = AdsToNotRefresh.Add(AdPointName);
			}
			else {
				shouldAutoRefresh = true;
			}
			// The static ad stays hidden from here until a load fails.
			ad = new ConcreteAd(AdPointName, shouldAutoRefresh);
			ad.AdLoadFailed += HandleAdLoadFailed;
			ad.AdLoadSucceeded += HandleAdLoadSucceeded;
			
			RequestAd(); 
		}

		#endregion
		/// <summary>
		/// Timeout interval (in seconds) for an HTTP request to load an ad.
		/// Set to infinity for unlimited time out / blocking
		/// </summary>
		public float RequestTimeout = Mathf.Infinity;

		#region Public Methods

		/// <summary>
		/// Gets the ad.
		/// </summary>
		/// <value>The ad.</value>
		public ConcreteAd Ad {
			get { return ad; }
		}

		/// <summary>
		/// Forces all the tokens of all the ads to refresh (which re-downloads the ads) the next time the ad content is loaded.
		/// Also reloads the content list.
		/// </summary>
		public void RefreshAds()
		{
			ad.RefreshContentTokens();
			ad.RefreshContentList();
		}

		/// <summary>
		/// Request a new ad from Sauron.
		/// </summary>
		public void RequestAd()
		{
			ad.RequestAd();
		}
		
		#endregion

		#region Private Methods
		
		/// <summary>
		/// Handles the ad load succeeded.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event args.</param>
		void HandleAdLoadSucceeded (object sender, ConcreteAd.AdLoadEventArgs e)
		{
			if (LoadingIndicator != null) {
				LoadingIndicator.SetActive(false);
			}

			string sortingLayer;
			int layerOrder;

			// A Renderer takes priority over a ControlLayer; with neither, the default sorting
			// layer and order 0 are used.
			var renderer = AdLayerBase.GetComponent<Renderer>();
			if (renderer != null) {
				sortingLayer = renderer.sortingLayerName;
				layerOrder = renderer.sortingOrder;
			}
			else {
				var controlLayer = AdLayerBase.GetComponent<Ui.ControlLayer>();
				if (controlLayer != null) {
					sortingLayer = controlLayer.layerName;
					layerOrder = controlLayer.orderInLayer;
				}
				else {
					sortingLayer = null;
					layerOrder = 0;
				}
			}

			// The ad is parented to this point's transform, not to AdLayerBase, though it is
			// placed at AdLayerBase's position.
			ad.Show(AdLayerBase.transform.position, layerOrder, sortingLayer, AdLayerBase.layer, this.transform);
		}
		
		/// <summary>
		/// Handles the ad load failed.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event args.</param>
		void HandleAdLoadFailed (object sender, ConcreteAd.AdLoadEventArgs e)
		{
			if (LoadingIndicator != null) {
				LoadingIndicator.SetActive(false);
			}
			
			// A load that succeeded with nothing to show is not logged, but still falls back to
			// the static ad.
			if (!e.LoadSuccessful) {
				Debug.LogError("Failed to load ad for " + AdPointName + ": " + e.Error);
			}
			
			if (StaticAd != null) {
				StaticAd.SetActive(true);
			}
		}
		
		#endregion
	}
}
