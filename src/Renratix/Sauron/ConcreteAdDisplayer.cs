using UnityEngine;
using System;

namespace Renratix.Sauron
{
	/// <summary>
	/// Concrete ad displayer.
	/// </summary>
	public class ConcreteAdDisplayer
		: MonoBehaviour
	{
		/// <summary>
		/// Gets the concrete ad this is a displayer for.
		/// </summary>
		/// <value>The concrete ad.</value>
		public ConcreteAd Ad { get; private set; }

		/// <summary>
		/// Sets the concrete ad this displayer will handle.
		/// </summary>
		/// <param name="ad">Ad.</param>
		public virtual void SetConcreteAd(ConcreteAd ad)
		{
			Ad = ad;
		}

		/// <summary>
		/// Performs a custom action. This should be the sole place where CloseAd is called (prefab button objects should call this method).
		/// </summary>
		/// <param name="action">Action to perform. Must be one of:
		/// 		OpenURL:http://www.google.com (any URL will work)
		/// 		OpenStore:myAppId (uses the current store account to open a product page for the gameId myAppId)
		/// 		Rate:nothing
		/// </param>
		public virtual void PerformCustomAction(String action)
		{
			// WHOO EXTENSIBILITY!
			if (Ad != null) {
				// The ad's own listeners run before the global action handling below.
				Ad.OnAdClicked(action);
			}
			// Runs even when Ad is null, so the action still fires from a prefab that was never
			// given an ad.
			AdvertisingEvents.Instance.ActivateAdvertisingAction(Ad, action);
		}

		/// <summary>
		/// Closes the ad this is a displayer for.
		/// </summary>
		public virtual void Close()
		{
			// Throws if SetConcreteAd was never called.
			Ad.CloseAd();
		}
	}
}
