/*
 * Maps store values to the lowercase names sent to the server, and opens the store page for this
 * app or a given identifier. Only the Google, Amazon and Apple stores have a page URL.
 */
using UnityEngine;
using Renratix.Util;

namespace Renratix.Sauron
{
	public static class AppStoreExtensions
	{
		public static string GetStoreName(this AppStore store)
		{
			switch (store)
			{
				case AppStore.Google: { return "google"; }
				case AppStore.Amazon: { return "amazon"; }
				case AppStore.Generic: { return "generic"; }
				case AppStore.Fuhu: { return "fuhu"; }
				case AppStore.Apple: { return "apple"; }
			}
			// Enum values without a case get null.
			return null;
		}
		
		public static void OpenStore(this AppStore store, string identifier = null)
		{
			string url = null;
			// An empty identifier is turned into null so the ?? fallbacks below use this app's own
			// identifier.
			if (string.IsNullOrEmpty(identifier))	identifier = null;
			
			switch (store)
			{
				case AppStore.Google:
				{
					url = "market://details?id=" + (identifier ?? Application.identifier);
					break;
				}
				case AppStore.Amazon:
				{
					url = "http://www.amazon.com/gp/mas/dl/android?p=" + (identifier ?? Application.identifier);
					break;
				}
				case AppStore.Apple:
				{
					url = "http://itunes.apple.com/us/app/id" + (identifier ?? Sauron.Instance.AppleID) + "?mt=8";
					break;
				}
			}
			
			// For stores with no URL case nothing is opened.
			if (url != null)	ApplicationUtils.OpenURL(url);
		}
	}
}
