using UnityEngine;
using System.Collections.Generic;
using Renratix.Util;

namespace Renratix.Sauron
{
    /// <summary>
    /// ConcreteAd adapter for banner ads.
    /// </summary>
	public class ConcreteBannerAdapter : BannerAdAdapter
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
        /// The ad type that determines what size the ad will be.
        /// Intializing with the adPoint
        /// </summary>
        /// <param name="config">Configuration.</param>
        /// <param name="adPoint">Ad point.</param>
        public ConcreteBannerAdapter(Dictionary<string, object> config, AdPoint adPoint)
            : base(config)
		{
			//Ad points are unique identifiers for the ad server
			string ourAdPoint = config.Get<string, string, object>("adPoint", string.Empty);
			// A per-config "adPoint" overrides the name from the AdPoint argument; an empty value
			// falls back to it.
			if (string.IsNullOrEmpty(ourAdPoint)) {
				ourAdPoint = adPoint.AdPointName;
			}

            ad = new ConcreteAd(ourAdPoint, true);
            // Only the load events are bound here; banner show and hide are driven through
            // InstallAdToScreen and UpdateViewOnScreen.
            ad.AdLoadSucceeded += HandleAdLoadSucceeded;
            ad.AdLoadFailed += HandleAdLoadFailed;
		}

		/// <summary>
		/// Calls internal load ad endpoint.
		/// </summary>
		/// <param name="maxBannerWidth">Max banner width, in pixels.</param>
		/// <param name="maxBannerHeight">Max banner height, in pixels.</param>
		internal override void LoadAd(int maxBannerWidth, int maxBannerHeight) {
			ad.RequestAd();
		}
        
        private void HandleAdLoadSucceeded(object sender, ConcreteAd.AdLoadEventArgs e) {
            LoadedAd();
        }

        private void HandleAdLoadFailed(object sender, ConcreteAd.AdLoadEventArgs e) {
			// Only this exact error string counts as no fill; any other text is reported as a
			// general failure.
			if (e.Error == "No available ad inventory") {
				FailedToLoadAd(e.Error, false, AdLoadFailureType.NotFilled);
			} else {
				FailedToLoadAd(e.Error, false, AdLoadFailureType.MiscFail);
			}
        }

		public override string Type { get { return "ConcreteAd"; } }

        public ConcreteAd Ad {
            get { return ad; }
        }

		/// <summary>
		/// Unloads the ad.
		/// </summary>
		protected override void UnloadAd()
		{
            ad.UnloadAd();
		}

		/// <summary>
		/// Loads a fresh banner ad while protecting against multiple concurrent calls
		/// </summary>
		/// <param name="maxBannerWidth">Max banner width, in pixels.</param>
		/// <param name="maxBannerHeight">Max banner height, in pixels.</param>
		protected override void LoadFreshBannerAd(int maxBannerWidth, int maxBannerHeight)
		{
            ad.RequestAd();
		}

        /// <summary>
        /// Installs the ad to screen.
        /// </summary>
        /// <param name="adAlignment">One of the ad alignments between 0 and 2.</param>
        /// <param name="maxBannerWidth">Max banner width, in pixels.</param>
        /// <param name="maxBannerHeight">Max banner height, in pixels.</param>
        public override void InstallAdToScreen(int adAlignment, int maxBannerWidth, int maxBannerHeight)
        {
            // Uses the static layer settings, so they must be assigned before the banner is
            // installed.
            ad.Show(Vector2.zero, 0, SortingLayerName, (int) GameObjectLayer, null);
        }

		/// <summary>
		/// Updates the visibility of the banner modal only when on screen
		/// </summary>
		/// <param name="viewOnScreen">Whether the view is visibile or not</param>
		public override void UpdateViewOnScreen(bool viewOnScreen)
		{
			if (viewOnScreen) {
				ad.Show(Vector2.zero, 0, SortingLayerName, (int) GameObjectLayer, null);
			} else {
				ad.Hide();
			}
		}
	}
}
