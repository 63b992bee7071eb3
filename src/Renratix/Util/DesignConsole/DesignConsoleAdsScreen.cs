using Renratix.Sauron;

namespace Renratix.Util.DesignConsole
{
	/// <summary>
	/// Shows whether the ad manager would show an interstitial now, and shows one for a given ad
	/// point regardless of the timer.
	/// </summary>
	public class DesignConsoleAdsScreen : DesignConsoleScreen
	{
		string adPointName = "betweenGamesInterstitial";

		public DesignConsoleAdsScreen() : base("Ads")
		{
			AddText(delegate {
				if (AdManager.Instance == null)
				{
					return "<color=red>Ad manager not available</color>";
				}
				return "Interstitial due on timer: " + AdManager.Instance.ShouldShowInterstitialOnTimer();
			});
			AddTextField("Ad point", delegate { return adPointName; }, delegate(string value) { adPointName = value; });
			AddButton("Show Interstitial", ShowInterstitial);
		}

		void ShowInterstitial()
		{
			if (AdManager.Instance != null)
			{
				AdManager.Instance.ShowInterstitial(adPointName, null, true, true);
			}
		}
	}
}
