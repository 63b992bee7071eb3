using System.Collections.Generic;
using System;

namespace Renratix.Sauron
{
    /// <summary>
    /// Amazon interstitial ad adapter.
    /// </summary>
	public class AmazonInterstitialAdapter : InterstitialAdAdapter
	{
        /// <summary>
        /// Inits the adapter with the configuration and registers the event callbacks upstream
        /// </summary>
        /// <param name="config">Amazon adapter JSON configuration</param>
		public AmazonInterstitialAdapter(Dictionary<string, object> config)
            : base(config)
		{
            ConfigureAmazonInterstitialAdapter(config);
		}

        /// <summary>
        /// Gets the type of ad network.
        /// </summary>
        public override string Type { get { return "Amazon"; } }

        /// <summary>
        /// Configures the amazon and register event callbacks for interstitial events
        /// </summary>
        /// <param name="config">Amazon adapter JSON configuration</param>
        private void ConfigureAmazonInterstitialAdapter(Dictionary<string, object> config) {
        }

		/// <summary>
		/// Loads the ad without showing it.
		/// </summary>
        internal override void LoadAd()
		{
			// Loads always fail with dontRetry set, so this network is not requested again.
			FailedToLoadAd("Amazon Ads is not included", true, AdLoadFailureType.AdditionalFail);
		}

        /// <summary>
        /// Hand off the show command
        /// </summary>
		protected override void ShowInterstitial()
        {
        }

        /// <summary>
        /// An ad was successfully loaded
        /// </summary>
        /// <param name="message">Message.</param>
		public void InterstitialAdLoaded(string message)
		{
			LoadedAd();
		}

        /// <summary>
        /// The interstitial failed to load.
        /// </summary>
        /// <param name="message">Message.</param>
		public void InterstitialFailedToLoadAd(string message)
		{
            // Any message containing "fill", in any case, is counted as no fill.
            if (message.ToLower().Contains("fill")) {
                FailedToLoadAd(message, false, AdLoadFailureType.NotFilled);
            } else {
                FailedToLoadAd(message, false, AdLoadFailureType.MiscFail);
            }
		}

        /// <summary>
        /// The interstitial was clicked.
        /// </summary>
        /// <param name="message">Message.</param>
		public void InterstitialAdExpanded(string message)
		{
            AdClicked();
		}

        /// <summary>
        /// The interstitial was dismissed.
        /// </summary>
        /// <param name="message">Message.</param>
		public void InterstitialAdDismissed(string message)
		{
            WillHideModalView();
   			// Both hide steps are needed: DidHideModalView is what runs the pending continuation.
   			DidHideModalView();
		}
	}
}
