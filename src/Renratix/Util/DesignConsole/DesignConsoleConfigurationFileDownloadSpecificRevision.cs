/*
 * Nested screen that lets the user pick a configuration revision and choose between the test and
 * default URL, then starts the download through the owning screen's loader. It starts from the
 * loaded revision. The displayed URL is recomputed whenever the revision field or the toggle
 * changes, so it matches what the Download button will use.
 */
using System;
using Renratix.Config;

#pragma warning disable 219, 414

using Object = UnityEngine.Object;

namespace Renratix.Util.DesignConsole
{
	public partial class DesignConsoleConfigurationFileScreen<T>
	{
		private class DesignConsoleConfigurationFileDownloadSpecificRevision : DesignConsoleScreen {
			private int revisionToDownload;
			private DesignConsoleTextControl newURLText;
			private DesignConsoleConfigurationFileScreen<T> ConfigFileScreen;
			private bool test = true;

			public DesignConsoleConfigurationFileDownloadSpecificRevision(DesignConsoleConfigurationFileScreen<T> configFileScreen)
				: base("Download new " + ConfigFileName) {
				ConfigFileScreen = configFileScreen;
                revisionToDownload = ConfigurationFile.Instance.Revision;
				newURLText = new DesignConsoleTextControl(string.Empty);
				AddControl(newURLText);
				UpdateURLText();
				AddIntTextField("Revision", () => revisionToDownload, UpdateRevisionToDownload, 0, int.MaxValue);
				AddToggle("Use Test URL", test,
					(b) => {
						test = b;
						UpdateURLText();
					});
				AddButton(
					"Download",
					() => { configFileScreen.Loader.DownloadTestData(revisionToDownload, test); });
			}

			private void UpdateRevisionToDownload(int newValue) {
				revisionToDownload = newValue;
				UpdateURLText();
			}

			private void UpdateURLText() {
				newURLText.Text = URL;
			}

			/// <summary>
			/// The chosen loader URL is used as a format string with the revision as argument 0.
			/// </summary>
			private string URL { get { return string.Format(test ? ConfigFileScreen.Loader.TestURL : ConfigFileScreen.Loader.DefaultURL, revisionToDownload); } }
		}
	}
}
