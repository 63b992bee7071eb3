using UnityEngine;
using System.Collections.Generic;
using Renratix.Util;
using Renratix.Analytics;

namespace Renratix.Sauron
{
    /// <summary>
    /// ConcreteAd interstitial adapter.
    /// </summary>
	public class ConcreteInterstitialAdapter : InterstitialAdAdapter
	{
        private ConcreteAd ad;

		/// <summary>
		/// The sorting layer name.
		/// </summary>
		public static string SortingLayerName;

		/// <summary>
		/// The game object layer.
		/// </summary>
		public static LayerMask GameObjectLayer;

		/// <summary>
		/// The parent transform.
		/// </summary>
		public static Transform AdParent;

        /// <summary>
        /// The ad type that determines what size the ad will be.
        /// Intializing with the adPoint
        /// </summary>
        /// <param name="config">Configuration.</param>
        /// <param name="adPoint">Ad point.</param>
        public ConcreteInterstitialAdapter(Dictionary<string, object> config, AdPoint adPoint)
            : base(config)
		{
			//Ad points are unique identifiers for the ad server
			string ourAdPoint = config.Get<string, string, object>("adPoint", string.Empty);
			// A per-config "adPoint" overrides the name from the AdPoint argument.
			if (string.IsNullOrEmpty(ourAdPoint)) {
				ourAdPoint = adPoint.AdPointName;
			}

            ad = new ConcreteAd(ourAdPoint, true);
            ad.AdLoadSucceeded += HandleAdLoadSucceeded;
            ad.AdLoadFailed += HandleAdLoadFailed;
            // The show and close events map one-to-one onto the base modal notifications, so the
            // continuation runs on DidClose.
            ad.WillShow += HandleWillShow;
            ad.DidShow += HandleDidShow;
            ad.WillClose += HandleWillClose;
            ad.DidClose += HandleDidClose;
            ad.AdClicked += HandleAdClicked;
		}

		/// <summary>
		/// Setups the ad point.
		/// </summary>
		/// <param name="sortingLayerName">Sorting layer name.</param>
		/// <param name="gameObjectLayer">Game object layer.</param>
		/// <param name="parent">Parent.</param>
		public static void SetupAdPoint(string sortingLayerName, LayerMask gameObjectLayer, Transform parent)
		{
			// Static, so these settings are shared by every instance and must be set before
			// ShowInterstitial.
			SortingLayerName = sortingLayerName;
			GameObjectLayer = gameObjectLayer;
			AdParent = parent;
		}

		/// <summary>
		/// Loads the ad.
		/// </summary>
        internal override void LoadAd()
		{
			ad.RequestAd();
		}

		/// <summary>
		/// Gets the name of the ad type.
		/// </summary>
		/// <value>The type.</value>
        public override string Type {
			get { return "ConcreteAdInterstitial"; }
		}

		/// <summary>
		/// Gets the current ad category. Interstitials are either promotional or informational.
		/// </summary>
		public override AnalyticsAdCategory CurrentAdCategory {
			get
			{
				// Overrides the base Interstitial category for this network.
				return AnalyticsAdCategory.Promotional;
			}
		}

		/// <summary>
		/// Gets a handle on the Ad
		/// </summary>
        public ConcreteAd Ad {
            get { return ad; }
        }

        /// <summary>
        /// The ad is loaded and ready to be presented
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Arguments.</param>
        private void HandleAdLoadSucceeded(object sender, ConcreteAd.AdLoadEventArgs e) {
            LoadedAd();
        }

        /// <summary>
        /// The ad failed to load
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments with the error.</param>
        private void HandleAdLoadFailed(object sender, ConcreteAd.AdLoadEventArgs e) {
            // Only this exact error string counts as no fill.
            if (e.Error == "No available ad inventory") {
                FailedToLoadAd(e.Error, false, AdLoadFailureType.NotFilled);
            } else {
                FailedToLoadAd(e.Error, false, AdLoadFailureType.MiscFail);
            }
        }

        /// <summary>
        /// Handles the event of the ad will show.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void HandleWillShow(object sender, System.EventArgs e)
        {
            WillShowModalView();
        }

        /// <summary>
        /// Handles the event of the ad did show.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void HandleDidShow(object sender, System.EventArgs e)
        {
            DidShowModalView();
        }

        /// <summary>
        /// Handles the event of the ad will close.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void HandleWillClose(object sender, System.EventArgs e)
        {
            WillHideModalView();
        }

        /// <summary>
        /// Handles the event of the ad did close.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void HandleDidClose(object sender, System.EventArgs e)
        {
            DidHideModalView();
        }

        /// <summary>
        /// Handles the event of the ad clicked.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">Event arguments.</param>
        private void HandleAdClicked(object sender, ConcreteAd.AdClickedEventArgs e)
        {
            AdClicked();
        }

        /// <summary>
        /// Shows the interstitial ad.
        /// </summary>
        protected override void ShowInterstitial()
        {
			// Unlike the banner, this passes AdParent as the parent transform.
			ad.Show(Vector2.zero, 0, SortingLayerName, (int) GameObjectLayer, AdParent);
        }
    }
}
