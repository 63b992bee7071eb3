using System;
using System.Collections.Generic;
using Renratix.Util;

namespace Renratix.Sauron
{
    /// <summary>
    /// InMobi interstitial ad adapter.
    /// </summary>
	public class InMobiInterstitialAdapter : InterstitialAdAdapter
	{
        /// <summary>
        /// The In Mobi application identifier.
        /// </summary>
        private string appID;

        /// <summary>
        /// Inits the adapter with the configuration and attaches to InMobi's library
        /// </summary>
        /// <param name="config">InMobi adapter JSON configuration</param>
		public InMobiInterstitialAdapter(Dictionary<string, object> config)
            : base(config)
		{
			ConfigureInMobiInterstitialAdapter(config);
		}

        /// <summary>
        /// Gets the ad network type name.
        /// </summary>
        public override string Type { get { return "InMobi"; } }

        /// <summary>
        /// Configures the In Mobi ad adapter.
        /// </summary>
        /// <param name="config">Config.</param>
        private void ConfigureInMobiInterstitialAdapter(Dictionary<string, object> config) {
        }

		/// <summary>
		/// Loads the ad without showing it.
		/// </summary>
        internal override void LoadAd()
		{
            // Loads always fail with dontRetry set, so the callbacks below are reached only if
            // something else invokes them.
            FailedToLoadAd("InMobi is not included", true, AdLoadFailureType.AdditionalFail);
		}

        /// <summary>
        /// Tell the component to show the loaded ad
        /// </summary>
		protected override void ShowInterstitial()
        {
            // Only the will-show notification is posted here; the did-show notification waits for
            // onShowInterstitialScreenEvent.
            WillShowModalView();
        }

        /// <summary>
        /// The interstitial ad was dismissed.
        /// </summary>
        public void onDismissInterstitialScreenEvent()
        {
            WillHideModalView();
            DidHideModalView();
        }

        /// <summary>
        /// The interstitial ad was dismissed and an error was encountered.
        /// </summary>
        public void onDismissInterstitialScreenEventWithError(string error)
        {
            // A dismissal with an error still reports a close, so the pending continuation runs.
            WillHideModalView();
            DidHideModalView();
        }

        /// <summary>
        /// The interstitial ad failed to load.
        /// </summary>
        /// <param name="error">Error message.</param>
        public void onInterstitialFailedEvent(string error)
        {
            //There's no other way to do this
            if (error.ToLower().IndexOf("fill") > -1) {
                FailedToLoadAd(error, false, AdLoadFailureType.NotFilled);
            } else {
                FailedToLoadAd(error, false, AdLoadFailureType.MiscFail);
            }
        }

        /// <summary>
        /// The interstitial ad was clicked.
        /// </summary>
        /// <param name="data">Event data.</param>
        public void onInterstitialInteractionEvent(Dictionary<string, object> data)
        {
            AdClicked();
        }

        /// <summary>
        /// The interstitial ad was successfully loaded.
        /// </summary>
        public void onInterstitialLoadedEvent()
        {
            LoadedAd();
        }

        /// <summary>
        /// The interstitial ad was shown.
        /// </summary>
        public void onShowInterstitialScreenEvent()
        {
            DidShowModalView();
        }
	}
}
