using System;
using System.Collections.Generic;
using Renratix.Analytics;
using Renratix.Util;

namespace Renratix.Sauron
{
    /// <summary>
    /// Abstract Adapter for Interstitial ad types. Subclasses need to override LoadAd and ShowInterstitial.
    /// </summary>
	public abstract class InterstitialAdAdapter : AdAdapter
    {
        /// <summary>
        /// The next method (continuation) to run.
        /// </summary>
        private Action runOnClose;

        /// <summary>
        /// Request an ad be loaded.
        /// </summary>
        internal abstract void LoadAd();

        /// <summary>
        /// Show the ad.
        /// </summary>
        protected abstract void ShowInterstitial();

		/// <summary>
		/// Every instance subscribes to OnResume and never unsubscribes, so the handler keeps the
		/// adapter alive.
		/// </summary>
		protected InterstitialAdAdapter(Dictionary<string, object> config)
            : base(config)
        {
            //Note: Some of the ad networks currently don't consistently call DidHideModalView on
            //some interstitial ad types, and those ad types don't need to or can't do some of the
            //actions hidden in it. However, it's important to be sure that the callbacks fire after
            //the interstitial is closed.
            Aragog.Instance.OnResume += () => {
                // A pending continuation on resume means the close was never reported; this forces
                // it so the game continues.
                if (runOnClose != null) {
                    //Make sure we got the close
                    DidHideModalView();
                }
            };
        }

		/// <summary>
		/// Gets the current ad category which should be promotional for interstitials.
		/// </summary>
		public override AnalyticsAdCategory CurrentAdCategory {
			get
			{
				return AnalyticsAdCategory.Interstitial;
			}
		}

        /// <summary>
        /// Tells the generic adapter that the interstitial is currently dissapearing, and the game is reappearing again.
        /// </summary>
        protected override void DidHideModalView()
        {
            // The continuation is taken once and then cleared, so a close reported both by the
            // network and by the resume handler runs it only once.
            if (runOnClose != null) {
                ThreadingUtil.Instance.RunOnUnityMainThread(runOnClose);
                runOnClose = null;
            }
            
            base.DidHideModalView();
        }

        /// <summary>
        /// Requests that the adapter show the cached interstitial ad.
        /// </summary>
        /// <param name="runWhenDone">Action to when ad is accepted (or dismissed).</param>
		internal void DoShowInterstitial(Action runWhenDone)
        {
            // AdReady is cleared before showing, so one cached ad is never shown twice.
            if (AdReady) {
                if (AdReady) {
                    AdReady = false;
                    runOnClose = runWhenDone;
                    ShowInterstitial();
                }  else {
                    if (runWhenDone != null) {
                        ThreadingUtil.Instance.RunOnUnityMainThread(runWhenDone);
                    }
                }
            } else {
                if (runWhenDone != null) {
                    // With no ad, the continuation runs right away on the calling thread, not
                    // through the main-thread queue.
                    runWhenDone();
                }
            }
		}
    }
}
