/*
 * Builds the main menu scene under a "UI" root and its camera, wiring each button to a method name
 * on MainMenuController. The settings and help screens and the inbox prefab are built as assets
 * through Host.MakeAsset and handed to the controller rather than parented under the root.
 * Settings builds its own info screen with TextScreen, uses Scroller for both a vertical main
 * scroller and a horizontal paging avatar strip, and uses Slider for each option. Activate runs
 * last, once the whole tree is in place.
 */
using System.Collections.Generic;
using Renratix.Ui;
using UnityEngine;

namespace Start
{
	// The scene "MainScene": the main menu with its buttons, and the settings, help, info and inbox
	// screens it opens. The UI camera shows 9 x 16 units; a screen below is 16 units down.
	public static class MainScene
	{
		public static void Build()
		{
			GameObject ui = Start.Build.Root("UI");
			Start.Build.Box(ui, 9f, 16f);
			Camera camera = Start.Build.UiCamera(8f, ui);

			GameObject menuObject = Start.Build.Obj("MainMenu", ui.transform);
			Start.Build.Box(menuObject, 9f, 16f);
			MainMenuController menu = Start.Build.Add<MainMenuController>(menuObject);
			Transform content = Start.Build.Container("Content", menuObject.transform).transform;
			menu.contentRoot = content;

			// The logo is built with no target or method, so its click goes through
			// SendMessageOnClick instead, which sends "LogoClick" to a TapEnable added on the same
			// object.
			NinePointButton logo = Start.Build.Button("Logo", content, "Cribbage", null, null, 0f, 6f);
			SendMessageOnClick logoClick = Start.Build.Add<SendMessageOnClick>(logo.gameObject);
			logoClick.Target = Start.Build.Add<TapEnable>(logo.gameObject);
			logoClick.MethodName = "LogoClick";

			// Play sits at height 3, the same as the New Game / Resume pair, and the controller
			// keeps references to both the Play button and the pair's container.
			menu.PlayButton = Start.Build.Button("Play", content, "Play", menu, "Play", 0f, 3f).gameObject;
			GameObject newResume = Start.Build.Container("NewResume", content);
			Start.Build.Button("NewGame", newResume.transform, "New Game", menu, "NewGame", -2.2f, 3f);
			Start.Build.Button("Resume", newResume.transform, "Resume", menu, "Resume", 2.2f, 3f);
			menu.NewResumeButtons = newResume;
			Start.Build.Button("Settings", content, "Settings", menu, "GotoSettings", -2.2f, 1f);
			Start.Build.Button("Help", content, "Help", menu, "Help", 2.2f, 1f);
			// Two buttons share the name "Sound" and the position (-2.2, -1); both call
			// ToggleSound, and the controller holds each one's object separately.
			menu.SoundOnButton = Start.Build.Button("Sound", content, "Sound: on", menu, "ToggleSound", -2.2f, -1f).gameObject;
			menu.SoundOffButton = Start.Build.Button("Sound", content, "Sound: off", menu, "ToggleSound", -2.2f, -1f).gameObject;
			menu.RemoveAdsButton = Start.Build.Button("RemoveAds", content, "Remove Ads", menu, "RemoveAds", 2.2f, -1f).gameObject;
			Start.Build.Button("GameServices", content, "Play Games", menu, "GameService", -2.2f, -3f);
			Start.Build.Button("Inbox", content, "Inbox", menu, "Inbox", 2.2f, -3f);
			Start.Build.Button("Facebook", content, "Facebook", menu, "Facebook", -2.2f, -4.5f);
			Start.Build.Button("Twitter", content, "Twitter", menu, "Twitter", 2.2f, -4.5f);
			Start.Build.Button("MoreGames", content, "More Games", menu, "MoreGames", 0f, -6f);
			GameObject picker = Start.Build.Container("GameServicesPicker", content);
			Start.Build.Button("Achievements", picker.transform, "Achievements", menu, "Achievements", -2.2f, -7.3f);
			Start.Build.Button("Leaderboards", picker.transform, "Leaderboards", menu, "Leaderboards", 2.2f, -7.3f);
			// The Achievements / Leaderboards picker is built and then deactivated, so the menu
			// starts without it and the controller keeps the only reference to it.
			picker.SetActive(false);
			menu.AchievementsLeaderboardsSelection = picker;
			menu.rightDecorAnimator = Start.Build.Animator(Start.Build.Obj("RightDecor", content, 4f, 7f), Start.Build.Clips("idle", "FadeOut"));
			menu.leftDecorAnimator = Start.Build.Animator(Start.Build.Obj("LeftDecor", content, -4f, 7f), Start.Build.Clips("idle", "FadeOut"));

			// These screens are not children of the UI root; the controller receives them as
			// separate objects.
			menu.SettingsScreen = Settings();
			menu.HelpScreen = TextScreen("HelpScreen", -1, "Cribbage: discard two cards to the crib, cut, play to 31, count hand and crib. First to 121 wins.");
			menu.InboxPrefab = Inbox.Make();

			Start.Build.Activate(camera.gameObject, ui);
		}

		// A menu screen with one text; the back key returns from it.
		static GameObject TextScreen(string name, int screenX, string text)
		{
			// ScreenX comes from the caller: the help screen gets -1, settings 1 and the info
			// screen 2.
			return Host.MakeAsset(() => {
				GameObject go = Start.Build.Obj(name, null);
				Start.Build.Box(go, 9f, 16f);
				MenuController screen = Start.Build.Add<MenuController>(go);
				screen.ScreenX = screenX;
				// Wrapping is turned on and the box is 8 x 10, so long texts such as the help
				// paragraph break inside the 9-unit-wide screen.
				Start.Build.Text(name + "Text", go.transform, text, 0f, 0f, 8f, 10f).Wrap = true;
				return go;
			});
		}

		static GameObject Settings()
		{
			return Host.MakeAsset(() => {
				GameObject go = Start.Build.Obj("SettingsScreen", null);
				Start.Build.Box(go, 9f, 16f);
				SettingsMenuController settings = Start.Build.Add<SettingsMenuController>(go);
				settings.ScreenX = 1;
				// The info screen is built inside the settings asset's builder, and its text
				// carries Application.version.
				settings.InfoScreen = TextScreen("InfoScreen", 2, "Cribbage, version " + Application.version);

				GameObject scrollerObject = Start.Build.Obj("MainScroller", go.transform);
				settings.MainScroller = Scroller(scrollerObject, 9f, 16f, false);
				Transform content = Start.Build.Container("SettingsContent", scrollerObject.transform).transform;
				settings.ContentPosition = content;

				// The option sliders stack down the content in 2-unit steps: y = 5, 3, 1, -1.
				settings.Counting = Slider("Counting", content, 5f, "CountBasic", "CountExpert", "CountAuto");
				settings.Difficulty = Slider("Difficulty", content, 3f, "Easy", "Medium", "Hard", "Master");
				settings.GameSpeed = Slider("GameSpeed", content, 1f, "Slow", "Normal", "Fast");
				settings.TapStyle = Slider("TapStyle", content, -1f, "Drag", "Tap");
				settings.NameField = Start.Build.Text("Name", content, "", -1.5f, -3f);
				Start.Build.Button("EditName", content, "Edit name", settings, "EditName", 2.5f, -3f);
				settings.ThemeButtons = new List<ToggleButton>();
				settings.ThemeButtons.Add(Start.Build.Button<ToggleButton>("ClassicTheme", content, "Classic", settings, "ChooseTheme", 0, -2.5f, -4.5f));
				Start.Build.Button("Info", content, "Info", settings, "Info", 2.5f, -4.5f);
				settings.ResetTutorialButton = Start.Build.Button("ResetTutorial", content, "Reset tutorial", settings, "ResetTutorial", 0f, -6f).gameObject;
				settings.RestorePurchasesButton = Start.Build.Button("RestorePurchases", content, "Restore purchases", settings, "RestorePurchases", 0f, -7.5f).gameObject;

				GameObject avatars = Start.Build.Obj("AvatarScroller", content, 0f, 6.5f);
				// A strip 9 wide and 2 high near the top of the settings content. Its `true`
				// argument makes it page sideways, while the main scroller scrolls vertically.
				settings.AvatarScroller = Scroller(avatars, 9f, 2f, true);
				GameObject bar = Start.Build.Obj("bar", avatars.transform);
				Start.Build.Animator(Start.Build.Obj("avatar", bar.transform, 0f, 0f), Start.Build.Clips("idle"));
				Start.Build.Obj("next", bar.transform, 2f, 0f);
				// The avatar collection is a component on the settings root itself, not on the
				// avatar scroller.
				settings.AvatarCollection = Avatars(go);
				return go;
			});
		}

		/// <summary>
		/// Sets the scroller's fields by name from one flag. With paging, it scrolls horizontally
		/// and pages with pageCountY 1. Without paging, it scrolls vertically, does not page, and
		/// uses pageCountY 16.
		/// </summary>
		static ScrollController Scroller(GameObject go, float width, float height, bool paging)
		{
			Start.Build.Box(go, width, height);
			ScrollController scroller = Start.Build.Add<ScrollController>(go);
			Start.Build.Add<ControlLayer>(go).layerName = "Default";
			Start.Build.Set(scroller, "horizontalScrolling", paging);
			Start.Build.Set(scroller, "verticalScrolling", !paging);
			Start.Build.Set(scroller, "pagingEnabled", paging);
			Start.Build.Set(scroller, "pageCountY", paging ? 1 : 16);
			return scroller;
		}

		// A slider whose notches carry the names of its choices; its handle is dragged onto one.
		static ValueSlider Slider(string name, Transform parent, float y, params string[] choices)
		{
			GameObject go = Start.Build.Container(name, parent, 0f, y);
			Start.Build.Text(name + "Title", go.transform, name, 0f, 0.8f);
			ValueSlider slider = Start.Build.Add<ValueSlider>(go);
			slider.HandleLeftX = -3f;
			slider.HandleRightX = 3f;
			// One slider position per choice; every call here passes two to four choices.
			slider.SliderPositions = choices.Length;
			for (int i = 0; i < choices.Length; i++)
			{
				// Notches are spread evenly from -3 to 3 with x = -3 + 6i/(n-1). For four choices
				// that gives -3, -1, 1 and 3. Each notch label is named after its choice, which
				// Show.Notch reports back by finding the label nearest the handle.
				Start.Build.Text(choices[i], go.transform, choices[i], -3f + 6f * i / (choices.Length - 1), -0.6f, 1.8f, 0.6f);
			}
			// The handle starts at x = -3, on the first notch.
			GameObject handle = Start.Build.Obj(name + "Handle", go.transform, -3f, 0f);
			Start.Build.Box(handle, 0.8f, 0.8f);
			Start.Build.Add<MeshRenderer>(handle).sortingLayerName = "UI";
			slider.SliderHandle = handle;
			return slider;
		}

		// The avatars' animations, one for each of the computer's ten players.
		public static AvatarCollection Avatars(GameObject go)
		{
			AvatarCollection avatars = Start.Build.Add<AvatarCollection>(go);
			// Each controller is named after its avatar name and carries only an "idle" clip.
			foreach (string name in ComputerPlayer.AvatarNames)
			{
				RuntimeAnimatorController controller = new RuntimeAnimatorController();
				controller.name = name;
				controller.animationClips = Start.Build.Clips("idle");
				avatars.AvatarAnimations.Add(controller);
			}
			return avatars;
		}
	}
}
