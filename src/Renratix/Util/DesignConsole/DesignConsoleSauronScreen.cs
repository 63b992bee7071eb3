/*
 * Offers a test hostname toggle and a button that opens the ads screen.
 */
using UnityEngine;
using Renratix.Sauron;
using Renratix;
using PlayerPrefs = UnityEngine.PlayerPrefs;

namespace Renratix.Util.DesignConsole
{
	public class DesignConsoleSauronScreen : DesignConsoleScreen
	{
		public DesignConsoleSauronScreen() : base("Sauron")
		{
			// Stored as 1 or 0, and any stored value above zero reads as on; each change is
			// written before RequestParameters.Instance.ResetData runs.
			AddToggle("Use Test Hostname", PlayerPrefs.GetInt(RequestParameters.UseTestServerKey, 0) > 0, delegate(bool value) {
				PlayerPrefs.SetInt(RequestParameters.UseTestServerKey, value ? 1 : 0);
				RequestParameters.Instance.ResetData();
			});

			AddButton("Ads", GotoAdsScreen);
        }
        
        void GotoAdsScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
        {
			parameters.Displayer.PushScreen(new DesignConsoleAdsScreen());
		}
	}
}
