using UnityEngine;
using System.Collections.Generic;
using Renratix.Analytics;
using Renratix.Util;

namespace Renratix.Sauron
{
    /// <summary>
    /// Abstract Adapter for banner ad types. Subclasses need to override LoadAd, InstallAd and LoadFreshBannerAd.
    /// </summary>
	public abstract class BannerAdAdapter : AdAdapter
    {
        /// <summary>
        /// Keeps track of the number of the refreshes
        /// </summary>
		private int adRefreshes;

        /// <summary>
        /// implemented by subclasses to receive the requesting of a new ad.
        /// </summary>
        /// <param name="maxBannerWidth">Max banner width in pixels.</param>
        /// <param name="maxBannerHeight">Max banner height in pixels.</param>
        internal abstract void LoadAd(int maxBannerWidth, int maxBannerHeight);

        /// <summary>
        /// Unloads the ad.
        /// </summary>
        protected abstract void UnloadAd();

        /// <summary>
        /// Loads a fresh banner ad while protecting against multiple concurrent calls
        /// </summary>
		protected abstract void LoadFreshBannerAd(int maxBannerWidth, int maxBannerHeight);

		protected BannerAdAdapter(Dictionary<string, object> config)
            : base(config)
        {
        }

        /// <summary>
        /// Increment the number of ad refreshes we've seen from the ad service before a new one request
        /// </summary>
		protected override void LoadedAd()
        {
            // Counts every load the network reports, including automatic refreshes that happen
            // without a request from this side.
            adRefreshes++;
            base.LoadedAd();
		}

		public void DoLoadFreshBannerAd(int maxBannerWidth, int maxBannerHeight)
        {
			//In some instances, our service can cause the adapters to Reload more than once when
			//ad is refreshed. This could incur extra charges on some ad providers, so this just protects
			//agains additional requests
			if (adRefreshes > 1) {
				Sauron.Instance.LogVerbose("Skipping reload of ad (" + this + ") because it has already refreshed itself since the last refresh request");
				adRefreshes = 0;
				// LoadedAd raises the count back to 1, so the next call to DoLoadFreshBannerAd
				// will go through.
				LoadedAd();
				return;
			}

			// A real request resets the count, so only loads after it are counted.
			adRefreshes = 0;

			LoadFreshBannerAd(maxBannerWidth, maxBannerHeight);
		}

        /// <summary>
        /// Tells adapter to unload banner, does nothing if not running.
        /// </summary>
		public void DoUnloadAd()
        {
            // Clearing both flags means the next EnsureAdLoading call starts a full load again.
            AdReady = false;
			adRefreshes = 0;

            UnloadAd();
		}

        /// <summary>
        /// Installs the ad to screen.
        /// </summary>
        /// <param name="adAlignment">One of the ad alignments between 0 and 2.</param>
        /// <param name="maxBannerWidth">Max banner width, in pixels.</param>
        /// <param name="maxBannerHeight">Max banner height, in pixels.</param>
        public abstract void InstallAdToScreen(int adAlignment, int maxBannerWidth, int maxBannerHeight);

		/// <summary>
		/// Updates the visibility of the banner modal only when on screen
		/// </summary>
		/// <param name="viewOnScreen">Whether the view is visibile or not</param>
		public abstract void UpdateViewOnScreen(bool viewOnScreen);

		/// <summary>
		/// Gets the current ad category for this adapter.
		/// </summary>
		public override AnalyticsAdCategory CurrentAdCategory {
			get
			{
				return AnalyticsAdCategory.Banner;
			}
		}
    }
}
