/*
 * Offers one button that deletes every PlayerPrefs key, saves that empty state to storage, then
 * closes this screen by popping it.
 */
using UnityEngine;

namespace Renratix.Util.DesignConsole
{
	public class DesignConsolePlayerSettingsScreen : DesignConsoleScreen
	{
		public DesignConsolePlayerSettingsScreen() : base("Player Settings")
		{
			AddButton("Clear Settings", ClearSettings);
		}

		void ClearSettings(DesignConsoleButtonControl.ButtonClickParameters parameters)
		{
			PlayerPrefs.DeleteAll();
			PlayerPrefs.Save();

			parameters.Displayer.PopScreen();
		}
	}
}
