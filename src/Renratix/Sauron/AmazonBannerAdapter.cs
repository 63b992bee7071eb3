using System;
using System.Reflection;
using System.Collections.Generic;
using Renratix.Util;

namespace Renratix.Sauron
{
    /// <summary>
    /// Amazon banner ad adapter.
    /// </summary>
	public class AmazonBannerAdapter : BannerAdAdapter
    {
        /// <summary>
        /// This type references the AmazonAdManager class (to allow for easy including without include referencing
        /// the Amazon code).
        /// </summary>
        private System.Type amazonManagerClassReference;

        /// <summary>
        /// Creates the adapter and configures it if the Amazon manager class is available.
        /// </summary>
        public AmazonBannerAdapter(Dictionary<string, object> config)
            : base(config)
		{
            //Grab the external Amazon class reference
            try {
                // The manager is looked up by name at runtime, so this code builds without the
                // Amazon plugin. A null result leaves the adapter unconfigured, and every load
                // fails with dontRetry set.
                amazonManagerClassReference = System.Type.GetType("AmazonAdManager, Assembly-CSharp, Version=0.0.0.0, Culture=neutral, PublicKeyToken=null");
            } catch (Exception) {
            }

            if (amazonManagerClassReference != null) {
                ConfigureAmazonBannerAdapter(config);
            }
		}

        /// <summary>
        /// Configures the amazon banner adapter.
        /// </summary>
        /// <param name="config">Configuration.</param>
        private void ConfigureAmazonBannerAdapter(Dictionary<string, object> config)
        {
            string appId = config.Get<string, string, object>("appID", null);

            // In sample-ad mode a fixed test app ID replaces whatever was configured.
            if (AdManager.Instance.ShouldLoadSampleAds()) {
                //This is the general test appID
                appId = "YOUR_AMAZON_TEST_APP_ID";
            }

            // With no app ID, no events are bound and ConfigureAmazonAd is never called, but
            // LoadAd still goes ahead because the class was found.
            if (appId == null || appId.Length == 0) {
                //Don't bother, abort
                return;
            }

            //Gather the binding
            EventInfo viewCollapseEvent = amazonManagerClassReference.GetEvent("AdViewDidCollapseEvent");
            // Each handler is bound to a private method by name; renaming one breaks the binding
            // at runtime rather than at compile time.
            Delegate viewCollapseDelegate = Delegate.CreateDelegate(viewCollapseEvent.EventHandlerType, this, "HandleAdViewDidCollapseEvent");
            // The events are static on the manager, so the target passed is null. A second
            // instance would add a second set of handlers.
            viewCollapseEvent.AddEventHandler(null, viewCollapseDelegate);

            EventInfo failedToLoadEvent = amazonManagerClassReference.GetEvent("AdViewDidFailToLoadEvent");
            Delegate failedToLoadDelegate = Delegate.CreateDelegate(failedToLoadEvent.EventHandlerType, this, "HandleAdViewDidFailToLoadEvent");
            failedToLoadEvent.AddEventHandler(null, failedToLoadDelegate);

            EventInfo adDidLoadEvent = amazonManagerClassReference.GetEvent("AdViewDidLoadEvent");
            Delegate adDidLoadDelegate = Delegate.CreateDelegate(adDidLoadEvent.EventHandlerType, this, "HandleAdViewDidLoadEvent");
            adDidLoadEvent.AddEventHandler(null, adDidLoadDelegate);

            EventInfo adWillExpandEvent = amazonManagerClassReference.GetEvent("AdViewWillExpandEvent");
            Delegate adWillExpandDelegate = Delegate.CreateDelegate(adWillExpandEvent.EventHandlerType, this, "HandleAdViewWillExpandEvent");
            adWillExpandEvent.AddEventHandler(null, adWillExpandDelegate);

            //Get the config method
            MethodInfo configMethodInfo = amazonManagerClassReference.GetMethod("ConfigureAmazonAd");
            // The app ID is passed as the only argument.
            configMethodInfo.Invoke(null, new string[] { appId } );

            //Update internal config to fetch test ads
            if (AdManager.Instance.ShouldLoadSampleAds()) {
                MethodInfo configAdReload = amazonManagerClassReference.GetMethod("SetShouldLoadSampleAds");
                configAdReload.Invoke(null, new object[] { true } );
            }

        }

        /// <summary>
        /// Loads the ad.
        /// </summary>
        /// <param name="maxBannerWidth">Max banner width, in pixels.</param>
        /// <param name="maxBannerHeight">Max banner height, in pixels.</param>
        internal override void LoadAd(int maxBannerWidth, int maxBannerHeight)
        {
            if (amazonManagerClassReference == null) {
                // dontRetry is true, because the missing class cannot appear later in the same
                // run.
                FailedToLoadAd("Amazon class was not found.", true, AdLoadFailureType.AdditionalFail);
                return;
            }

            CallAmazonLoadAd(maxBannerWidth, maxBannerHeight);
        }

        public override string Type { get { return "Amazon"; } }

        private void CallAmazonLoadAd(int maxBannerWidth, int maxBannerHeight)
        {
            //Get the public method
            MethodInfo configMethodInfo = amazonManagerClassReference.GetMethod("LoadAd");
            // The height is always 50; maxBannerHeight is ignored.
            configMethodInfo.Invoke(null, new object[] { maxBannerWidth, 50 } );
        }

		/// <summary>
		/// Unloads the ad.
		/// </summary>
		protected override void UnloadAd()
		{
            //This is all it takes!
            MethodInfo unloadMethod = amazonManagerClassReference.GetMethod("UnloadAd");
            unloadMethod.Invoke(null, null);
        }

		/// <summary>
		/// Loads a fresh banner ad while protecting against multiple concurrent calls
		/// </summary>
		protected override void LoadFreshBannerAd(int maxBannerWidth, int maxBannerHeight)
		{
			CallAmazonLoadAd(maxBannerWidth, maxBannerHeight);
		}

        /// <summary>
        /// Installs the ad to screen.
        /// </summary>
        /// <param name="adAlignment">One of the ad alignments between 0 and 2.</param>
        /// <param name="maxBannerWidth">Max banner width, in pixels.</param>
        /// <param name="maxBannerHeight">Max banner height, in pixels.</param>
        public override void InstallAdToScreen(int adAlignment, int maxBannerWidth, int maxBannerHeight)
        {
            //This is all it takes!
            MethodInfo showAdInfo = amazonManagerClassReference.GetMethod("ShowAd");
            showAdInfo.Invoke(null, null);
        }

		/// <summary>
		/// Updates the visibility of the banner modal only when on screen
		/// </summary>
		/// <param name="viewOnScreen">Whether the view is visibile or not</param>
		public override void UpdateViewOnScreen(bool viewOnScreen)
		{
			MethodInfo viewOnScreenInfo = amazonManagerClassReference.GetMethod("SetViewOnScreen");
			viewOnScreenInfo.Invoke(null, new object[]{ viewOnScreen } );
		}

        private void HandleAdViewDidCollapseEvent()
        {
            WillHideModalView();
            DidHideModalView();
        }

        private void HandleAdViewDidFailToLoadEvent(string errorMessage)
        {
            //There's no way to be sure, but the best we can do is look for the fill in the
            //string
            if (errorMessage.ToLower().IndexOf("fill") > -1) {
                FailedToLoadAd(errorMessage, false, AdLoadFailureType.NotFilled);
            } else {
                FailedToLoadAd(errorMessage, false, AdLoadFailureType.MiscFail);
            }
        }

        private void HandleAdViewDidLoadEvent()
        {
            LoadedAd();
        }

        private void HandleAdViewWillExpandEvent()
        {
			// The expand event is treated as a click, followed by the show notifications.
			AdClicked();
            WillShowModalView();
            DidShowModalView();
        }
    }
}
