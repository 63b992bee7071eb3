using System;
using Renratix.Util.DesignConsole;
using Renratix.Sauron;

namespace Renratix.Util.DesignConsole
{
	public class DesignConsoleMainScreen : DesignConsoleScreen
	{
		DesignConsoleButtonControl	saveButton;
		
		public DesignConsoleMainScreen()
		{
			// Done here because these should be fixed when the game boots and not updated afterwards, so we call this once
			// and not in OnAppear since it will avoid having to regenerate the buttons
			
			#if AMAZON
			AddText("Store: Amazon", false);
			#elif FACEBOOK
			AddText("Store: Facebook", false);
			#else
			AddText("Store: Google Play", false);
			#endif
			
			#if ZYNGA
			AddText("Extra: Zynga", false);
			#else
			AddText("No Extra Modes", false);
			#endif
			
			saveButton = new DesignConsoleButtonControl(string.Empty, GotoSaveScreen, null);
			UpdateSaveButtonText();
			AddControl(saveButton);
			
			AddSlider("Time Scale", 0f, 1f, delegate { return UnityEngine.Time.timeScale; }, delegate(float v) { UnityEngine.Time.timeScale = v; });
			
			AddButton("Version Info (build " + BuildInfo.BuildNumber + ")", ShowVersion);
		}
		
		protected void AddPlayerSettings()
		{
			AddButton("Player Settings", GotoPlayerSettingsScreen);
		}

		protected void AddFiles()
		{
			AddButton("Files", GotoFilesScreen);
		}

		protected void AddLogging()
		{
			AddButton("Logging", GotoLoggingScreen);
		}

		protected void AddRemoteContentCache()
		{
			AddButton("Remote Content Cache", GotoCacheScreen);
		}

		protected void AddHockeyApp()
		{
			AddButton("HockeyApp", GotoHockeyAppScreen);
		}
		
		protected void AddFonts()
		{
			AddButton("Fonts", GotoFontsScreen);
		}

		protected void AddGraphics()
		{
			AddButton("Graphics", GotoGraphicsScreen);
		}

		protected void AddSauron()
		{
			AddButton("Sauron", GotoSauronScreen);
		}

		// All main screens should add their menu options via the individual methods
		// so that they can reuse just the ones that they want
		protected void AddSupplementaryScreens()
		{
			AddPlayerSettings();
			AddFiles();
			AddLogging();
			AddRemoteContentCache();
			AddHockeyApp();
			AddFonts();
			AddGraphics();
			AddSauron();
		}
		
		void ShowVersion(DesignConsoleButtonControl.ButtonClickParameters parameters)
		{
			parameters.Displayer.PushScreen(new DesignConsoleVersionScreen());
		}
		
		void GotoSaveScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
		{
			parameters.Displayer.PushScreen(new DesignConsoleSaveScreen());
		}
		
		void GotoFilesScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
		{
			parameters.Displayer.PushScreen(new DesignConsoleFilesScreen());
		}
		
		void GotoCacheScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
		{
			parameters.Displayer.PushScreen(new DesignConsoleRemoteCacheScreen());
		}

		void GotoPlayerSettingsScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
		{
			parameters.Displayer.PushScreen(new DesignConsolePlayerSettingsScreen());
		}

		public override void OnAppear()
		{
			UpdateSaveButtonText();
		}
		
		void UpdateSaveButtonText()
		{
			int saveSlot = UnityEngine.PlayerPrefs.GetInt(GameplayConfigurationConstantsManager.EnabledSaveSlotKey, -1);
			string text;
			if(saveSlot == -1)
			{
				text = "Save: Not Saving Changes";
			}
			else
			{
				text = "Save: Writing to slot " + saveSlot;
			}
			
			saveButton.Title = text;
		}

		void GotoLoggingScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
		{
			parameters.Displayer.PushScreen(new DesignConsoleLoggingScreen());
		}

		void GotoHockeyAppScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
		{
			parameters.Displayer.PushScreen(new DesignConsoleHockeyAppScreen());
		}
		
		void GotoFontsScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
		{
			parameters.Displayer.PushScreen(new DesignConsoleFontsScreen());
		}

		void GotoGraphicsScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
		{
			parameters.Displayer.PushScreen(new DesignConsoleGraphicsScreen(parameters.Displayer));
		}

		void GotoSauronScreen(DesignConsoleButtonControl.ButtonClickParameters parameters)
		{
			parameters.Displayer.PushScreen(new DesignConsoleSauronScreen());
		}
	}
}
