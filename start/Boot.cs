using System;
using System.IO;
using System.Text;
using Renratix;
using Renratix.Saving;
using Renratix.Sauron;
using Renratix.Ui;
using Renratix.Util;
using UnityEngine;

namespace Start
{
	// The first scene: the boot object whose components the initialization messages reach, the music
	// player, and what the code loads by name (scenes, the theme, the static config).
	public static class Boot
	{
		// Registers the scenes and resources, then builds and wakes the boot object, as the player does
		// on launch. The first frame runs its Start and loads the main menu.
		public static void Run()
		{
			Host.AddResourceFolder(Path.Combine(AppContext.BaseDirectory, "Resources"));
			Host.RegisterScene("MainScene", MainScene.Build);
			Host.RegisterScene("GameScene", GameScene.Build);
			Host.RegisterResource("classic_theme", ThemeAssets.Make);

			GameObject boot = Build.Root("Initialization");
			// Awake before InitializationScript's: the analytics backends it installs log to it at once.
			Build.Add<GoogleAnalyticsV4>(boot);
			Build.Add<InitializationScript>(boot);
			Build.Add<CribbageInit>(boot);
			DialogInitialization dialogs = Build.Add<DialogInitialization>(boot);
			dialogs.DialogPrefabs = new GameObject[] { Dialog(0), Dialog(1), Dialog(2) };
			dialogs.TutorialDialogPrefab = TutorialDialog();
			Build.Add<ShaderController>(boot);
			Build.Add<CheatCodes>(boot);
			Build.Add<CribbageLocalNotifications>(boot);
			SauronBehaviour sauron = Build.Add<SauronBehaviour>(boot);
			sauron.defaultAndroidAppConfigFile = DefaultAppConfig();
			sauron.encryptionKey = null;
			// The inspector values of a released Android build, placeholders: the app's name on the maker's
			// server, its build type and the push sender's project number.
			sauron.AppID = "cribbage";
			sauron.BuildType = "release";
			sauron.GooglePushRegistrationID = "000000000000";
			TexturePreloader preloader = Build.Add<TexturePreloader>(boot);
			preloader.NativePreloaderClass = "com.valdarel.unityjavabridge.TexturePreloader";
			preloader.NativePreloadMethod = "getTextureHash";
			preloader.SuccessVariableName = "TexturePreloadSuccess";
			RecoveryManager recovery = Build.Add<RecoveryManager>(boot);
			recovery.MessageDisplayer = Build.Add<AlertDisplayer>(Build.Obj("RecoveryAlerts", boot.transform));
			Build.Add<LoadMainScreen>(boot);
			Build.Add<DetermineInitialScene>(boot);

			GameObject music = Build.Root("Music");
			MusicPlayer player = Build.Add<MusicPlayer>(music);
			player.MusicObject = Build.Add<AudioSource>(music);

			Build.Activate(boot, music);
		}

		// The app config the build ships until the server sends one: a skipped byte, the length, then the
		// config, here a binary property list of an empty dictionary, not encrypted (no key is set).
		static TextAsset DefaultAppConfig()
		{
			byte[] plist = new byte[42];
			Encoding.ASCII.GetBytes("bplist00").CopyTo(plist, 0);
			plist[8] = 0xD0;
			plist[9] = 8;
			plist[16] = 1;
			plist[17] = 1;
			plist[25] = 1;
			plist[41] = 9;
			byte[] file = new byte[5 + plist.Length];
			file[4] = (byte)plist.Length;
			plist.CopyTo(file, 5);
			return new TextAsset(file);
		}

		// The alert prefab with as many buttons as the index: they answer Yes (the first) and No.
		static GameObject Dialog(int buttons)
		{
			return Host.MakeAsset(() => {
				GameObject go = Build.Container("Dialog", null);
				global::Dialog dialog = Build.Add<global::Dialog>(go);
				dialog.DarkLayer = DarkLayer(go.transform);
				GameObject box = Build.Container("DialogBox", go.transform);
				dialog.DialogBox = box.transform;
				dialog.Title = Build.Text("Title", box.transform, "", 0f, 3f);
				dialog.text = Build.Text("Message", box.transform, "", 0f, 1.5f, 7f, 2f);
				dialog.Buttons = new NinePointButton[buttons];
				string[] names = { "Yes", "No" };
				for (int i = 0; i < buttons; i++)
				{
					dialog.Buttons[i] = Build.Button(names[i], box.transform, names[i], dialog, names[i], (buttons == 1 ? 0f : i * 3.5f - 1.75f), -1f, "Dialogs");
				}
				return go;
			});
		}

		static GameObject TutorialDialog()
		{
			return Host.MakeAsset(() => {
				GameObject go = Build.Obj("TutorialDialog", null);
				global::TutorialDialog dialog = Build.Add<global::TutorialDialog>(go);
				dialog.DarkLayer = DarkLayer(go.transform);
				dialog.messageText = Build.Text("TutorialMessage", go.transform, "", 0f, 0f, 8f, 3f);
				return go;
			});
		}

		// The dimming layer behind a dialog.
		public static NinePoint DarkLayer(Transform parent)
		{
			GameObject go = Build.Obj("DarkLayer", parent);
			Build.Add<MeshRenderer>(go).sortingLayerName = "Dialogs";
			Build.Add<MeshFilter>(go);
			NinePoint dark = Build.Add<NinePoint>(go);
			Build.Set(dark, "color", new Color(0f, 0f, 0f, 0.6f));
			return dark;
		}
	}
}
