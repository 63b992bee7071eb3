/*
 * Abstract base for a design-console screen that manages one kind of configuration file. The
 * constructor adds text showing the loaded revision and the revision the app config expects. It
 * also adds buttons to reload, redownload, download a chosen revision and revert to the built-in
 * file, plus buttons that push browsers for variables and item databases. The revision text is
 * refreshed at construction and on each config-loaded notification, and the observers are removed
 * when the screen is hidden or popped. Subclasses supply Loader and Reinitialize, and may override
 * which browse buttons appear.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using Renratix.Config;
using Renratix.Sauron;
using PelranorJSON;

using Object = UnityEngine.Object;

#pragma warning disable 219, 414

namespace Renratix.Util.DesignConsole {
	public abstract partial class DesignConsoleConfigurationFileScreen<T> : DesignConsoleScreen where T : ConfigurationFile {

		private DesignConsoleTextControl loadedRevisionText;
		private DesignConsoleTextControl currentRevisionText;
		/// <summary>
		/// Key in Sauron's app dictionary whose entry holds the expected revision and URL.
		/// </summary>
		private string ConfigDictionaryKey;

		protected abstract void Reinitialize();
		protected abstract ConfigurationFileLoader<T> Loader { get; }

		public DesignConsoleConfigurationFileScreen()
			: this(ConfigFileName, "configuration") {
		}

		public DesignConsoleConfigurationFileScreen(string windowTitle, string configDictionaryKey = "configuration")
			: base(windowTitle) {
			loadedRevisionText = new DesignConsoleTextControl(string.Empty);
			currentRevisionText = new DesignConsoleTextControl(string.Empty);
			ConfigDictionaryKey = configDictionaryKey;
			AddControl(loadedRevisionText);
			AddControl(currentRevisionText);
			UpdateRevisionDisplay();

			NotificationCenter.DefaultCenter.AddObserver(ConfigFileChanged, "ConfigFileLoaded");
			NotificationCenter.DefaultCenter.AddObserver(ConfigFileChanged, "ConfigurationLoadedNotification");

			AddButton("Reload " + ConfigFileName, Reinitialize);
			// Loader is read inside the base constructor, so a subclass's override must work
			// before the subclass constructor body has run.
			AddButton("Redownload current revision", Loader.DownloadCurrentRevisionAgain);
			AddButton("Download specific revision",
				GotoDownloadConfigurationFileScreen);
			AddButton("Revert to built in file", Loader.ReloadBuiltinConfig);
			AddText(string.Empty);
			AddBrowseValuesButton();
			AddBrowseDatabaseButtons();
		}

		protected virtual void AddBrowseValuesButton() {
			AddButton("Browse Values", BrowseVariables);
		}

		protected virtual void AddBrowseDatabaseButtons() {
			// Each call adds one button, and subclasses can override this to change the set.
			AddBrowseDatabaseButton(ConfigurationFile.Instance.Inventory);
			AddBrowseDatabaseButton(ConfigurationFile.Instance.Store);
			AddBrowseDatabaseButton(ConfigurationFile.Instance.InAppPurchases);
			AddBrowseDatabaseButton(ConfigurationFile.Instance.Expirables);
			AddBrowseDatabaseButton(ConfigurationFile.Instance.UniversalCodes);
		}

		protected void AddBrowseDatabaseButton<TItem>(ItemDatabase<TItem> database) where TItem : Item {
			// The title is the humanized item type name with a plain "s" appended.
			AddBrowseDatabaseButton("Browse " + TypeNameToHumanName(
				typeof(TItem).Name) + "s", database);
		}

		protected void AddBrowseDatabaseButton<TItem>(string buttonTitle, ItemDatabase<TItem> database) where TItem : Item {
			AddButton(
				buttonTitle,
				(parameters) => BrowseDatabase(parameters.Displayer, database));
		}

		/// <summary>
		/// Inserts a space before each ASCII uppercase letter that follows a non-uppercase
		/// character. For example, "InAppPurchase" becomes "In App Purchase", while a run like
		/// "URLCode" stays as is.
		/// </summary>
		private static string TypeNameToHumanName(string name) {
			var sb = new StringBuilder();
			bool lastWasUppercase = true;
			foreach (var ch in name.ToCharArray()) {
				bool isUppercase = ch >= 'A' && ch <= 'Z';
				if (!lastWasUppercase && isUppercase) {
					sb.Append(" ");
				}
				sb.Append(ch);
				lastWasUppercase = isUppercase;
			}
			return sb.ToString();
		}

		/// <summary>
		/// For example, a T named "GameConfig" gives "Game Config".
		/// </summary>
		public static string ConfigFileName { get { return TypeNameToHumanName(typeof(T).Name); } }

		private void ConfigFileChanged(Notification note) {
			UpdateRevisionDisplay();
		}

		private void UpdateRevisionDisplay() {
			// With no loaded configuration, both lines show placeholders and Sauron is not
			// queried.
			if (ConfigurationFile.Instance == null) {
				loadedRevisionText.Text = "<color=red>No loaded " + ConfigFileName + "!</color>";
                currentRevisionText.Text = "-";
                return;
			} 
			
			loadedRevisionText.Text = "Loaded Revision: " + ConfigurationFile.Instance.Revision;
            var sauron = global::Renratix.Sauron.Sauron.Instance;
            string currentText;

            if (sauron == null) {
                currentText = "<color=red>Sauron unavailable</color>";
            } else {
				var configData = sauron.GetAppDictionary().Get<Dictionary<string, object>, string, object>(ConfigDictionaryKey, null);
                // A missing dictionary entry and a missing revision both display -1.
                currentText = "Current (from app config): " + (configData != null ? configData.Get("revision", -1) : -1);
				string url;
				if (configData != null && configData.TryGetValue<string, string, object>("url", out url)) {
					currentText += "(" + url + ")";
				}
            }
            currentRevisionText.Text = currentText;
		}

		private void BrowseVariables(DesignConsoleButtonControl.ButtonClickParameters parameters) {
			parameters.Displayer.PushScreen(new DesignConsoleConfigurationFileListVariablesScreen());
		}

		private void GotoDownloadConfigurationFileScreen(DesignConsoleButtonControl.ButtonClickParameters parameters) {
			parameters.Displayer.PushScreen(new DesignConsoleConfigurationFileDownloadSpecificRevision(this));
		}

		protected void BrowseDatabase<TItem>(DesignConsoleDisplayer displayer, ItemDatabase<TItem> database) where TItem : Item {
			displayer.PushScreen(new DesignConsoleConfigurationFileBrowserScreen<TItem>(database, ConfigFileName));
		}

		public override void OnHide() {
            NotificationCenter.DefaultCenter.RemoveObserver(this);
		}

		public override void OnPop() {
            NotificationCenter.DefaultCenter.RemoveObserver(this);
		}
	}
}
