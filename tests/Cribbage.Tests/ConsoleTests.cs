using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Renratix.Sauron;
using Renratix.Ui;
using Renratix.Util;
using Renratix.Util.DesignConsole;
using UnityEngine;
using Xunit;

namespace Cribbage.Tests
{
	// The design console, the GUI dialogs and the cheat prompt, driven as the start does: the GUI stand-in
	// presses labels and types text, and the frame loop draws the console.
	[Collection("Engine")]
	public class ConsoleTests
	{
		// A fresh engine on the data folder the framework's path cache already holds, if any.
		static string NewData()
		{
			// The first reset only gives the engine a folder, so that PersistentDataPath can be
			// read against a live engine; the second reset then moves the engine onto whatever
			// path that reports.
			Host.Reset(Path.Combine(Path.GetTempPath(), "cribbage-console-tests"));
			string data = ApplicationUtils.PersistentDataPath;
			Host.Reset(data);
			// The folder is created here so a test can write files into it before the console
			// runs; CreateDirectory does nothing when the folder already exists.
			Directory.CreateDirectory(data);
			return data;
		}

		static void Frame()
		{
			// One step is a thirtieth of a second, so each Frame is one pass of the player loop
			// and of OnGUI.
			Host.Step(1f / 30f);
		}

		static void Press(string label)
		{
			// A label that is not on screen fails here, naming the label, before any press is
			// tried.
			Assert.Contains(label, Host.GuiLabels);
			Host.PressGuiButton(label);
			// The click pushes or pops at the end of its pass; the next pass draws the new screen.
			Frame();
			Frame();
		}

		// Opens the console on a root screen of the given type, as CribbageInit and TapEnable do.
		static void Open<T>() where T : DesignConsoleScreen, new()
		{
			DesignConsoleToggler.Initialize();
			DesignConsoleDisplayer.SetMainScreenType<T>();
			DesignConsoleToggler.DesignConsoleEnabled = true;
			// This frame lets the console draw its root screen, so its buttons are in
			// Host.GuiLabels before the first Press.
			Frame();
		}

		static void OpenCribbageConsole()
		{
			Open<DesignConsoleCribbageScreen>();
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void TenthLogoTapOpensTheConsoleOnlyOnATestDevice(bool testDevice)
		{
			NewData();
			Host.IsTestDevice = testDevice;
			// The device's answer is kept for the run; a new device is asked again.
			typeof(TestDevice).GetField("hasCachedTestDevice", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
			DesignConsoleToggler.Initialize();
			DesignConsoleDisplayer.SetMainScreenType<DesignConsoleCribbageScreen>();
			TapEnable logo = new GameObject("Logo", typeof(TapEnable)).GetComponent<TapEnable>();
			// Nine clicks followed by a frame must leave the console closed, which pins the
			// threshold at exactly the tenth click.
			for (int i = 0; i < 9; i++)
			{
				logo.LogoClick();
			}
			Frame();
			Assert.False(DesignConsoleToggler.DesignConsoleEnabled);
			logo.LogoClick();
			Frame();
			Assert.Equal(testDevice, DesignConsoleToggler.DesignConsoleEnabled);
			Assert.Equal(testDevice, Host.GuiLabels.Contains("Reset tutorial"));
			// logo == null uses Unity's overloaded equality, which reads true for a destroyed
			// object. On a test device the TapEnable (or its object) is gone after it opens the
			// console; elsewhere it stays.
			Assert.Equal(testDevice, logo == null);
		}

		[Fact]
		public void ResetTutorialClearsTheSavedTutorialFlags()
		{
			NewData();
			Stats.Instance.SetHasCompletedTutorial(true);
			OpenCribbageConsole();
			Press("Reset tutorial");
			// DoesNotContain(true, ...) holds only when every flag is false; the next line checks
			// the same flags reloaded from disk, so the reset was saved and not only held in
			// memory.
			Assert.DoesNotContain(true, Stats.Instance.HasSeenTutorial);
			Assert.DoesNotContain(true, PersistentData.LoadStats().HasSeenTutorial);
		}

		[Fact]
		public void ClearSettingsDeletesThePrefsAndGoesBack()
		{
			NewData();
			// A value set before the console opens, so the -1 default read later can only mean the
			// key was deleted.
			PlayerPrefs.SetInt("CribbageSetting", 3);
			OpenCribbageConsole();
			Press("Player Settings");
			Press("Clear Settings");
			// One more pass after the press; the second assert then expects the root screen, where
			// "Reset tutorial" is drawn.
			Frame();
			Assert.Equal(-1, PlayerPrefs.GetInt("CribbageSetting", -1));
			Assert.Contains("Reset tutorial", Host.GuiLabels);
		}

		[Fact]
		public void FilesScreenListsShowsAndDeletesAFileOfTheDataFolder()
		{
			string data = NewData();
			string path = Path.Combine(data, "console-note.txt");
			File.WriteAllText(path, "hello");
			// An entry is five spaces, the bold file name, and " - " with the size in bytes:
			// "hello" is 5 bytes, so "5b".
			string entry = "     <b>console-note.txt</b> - 5b";
			OpenCribbageConsole();
			Press("Files");
			Assert.Contains("<b>Persistent Data Path:</b>\n" + data, Host.GuiLabels);
			Press("Browse Persistent Data");
			Press(entry);
			Press("View File");
			Assert.Contains("hello", Host.GuiLabels);
			Press("Back");
			// Two presses: "Delete File", then "Delete" on the screen it opens.
			Press("Delete File");
			Press("Delete");
			Assert.False(File.Exists(path));
			// Once the file is deleted, neither its entry nor the Files screen's browse button is
			// drawn.
			Assert.DoesNotContain(entry, Host.GuiLabels);
			Assert.DoesNotContain("Browse Persistent Data", Host.GuiLabels);
		}

		[Fact]
		public void VersionScreenShowsTheBuildAndTheServerIds()
		{
			NewData();
			OpenCribbageConsole();
			Press("Version Info (build " + BuildInfo.BuildNumber + ")");
			Assert.Contains("Built on " + BuildInfo.BuildDate + " by " + BuildInfo.BuildComputer, Host.GuiLabels);
			Sauron sauron = Sauron.Instance;
			Assert.Contains(sauron != null ? "App Config ID: " + sauron.AppConfigID : "<color=red>Sauron not available</color>", Host.GuiLabels);
			Assert.Contains(Host.GuiLabels, l => l.StartsWith("Analytics device ID"));
		}

		[Fact]
		public void SaveSlotSavesLoadsAndClearsTheGameplayConstants()
		{
			NewData();
			// The console saves and loads these constants, so they are set up before it opens.
			GameplayConfigurationConstants.Initialize();
			OpenCribbageConsole();
			Press("Save: Not Saving Changes");
			Press("Slot 2...");
			Assert.Contains("No data exists in this file.", Host.GuiLabels);
			Press("Save current configuration to slot");
			Assert.True(GameplayConfigurationConstantsManager.GetSaveFileExists(2));
			Assert.Contains(Host.GuiLabels, l => l.StartsWith("Saved. Data last saved in this slot on "));
			Press("Load configuration from slot");
			Assert.Contains(Host.GuiLabels, l => l.StartsWith("Loaded. "));
			Press("Clear this slot");
			Assert.False(GameplayConfigurationConstantsManager.GetSaveFileExists(2));
			Assert.Contains("Deleted. No data exists in this file.", Host.GuiLabels);
			Press("Use slot");
			Assert.Equal(2, PlayerPrefs.GetInt(GameplayConfigurationConstantsManager.EnabledSaveSlotKey));
			// "Use slot" writes the slot again right after "Clear this slot" emptied it, so
			// choosing a slot also saves the current configuration into it.
			Assert.True(GameplayConfigurationConstantsManager.GetSaveFileExists(2));
			Press("Back");
			// The root screen's save label now names slot 2, both for saving changes and for
			// loading at launch.
			Assert.Contains("Changes are being automatically saved to slot 2. On application launch, 2 will be automatically loaded.", Host.GuiLabels);
		}

		[Fact]
		public void GraphicsScreenShowsTheFrameRateAndSetsTheQualityLevel()
		{
			NewData();
			OpenCribbageConsole();
			Press("Graphics");
			Press("Show Frame Rate");
			// "Show Frame Rate" creates a FrameRateDisplayer in the scene; the frame after it lets
			// the displayer write its text.
			FrameRateDisplayer fps = UnityEngine.Object.FindObjectOfType<FrameRateDisplayer>();
			Assert.NotNull(fps);
			Frame();
			Assert.EndsWith(" fps", fps.textBox.text);
			// The button's label is the name of quality level 3, and pressing it sets that level
			// and keeps the Graphics screen open.
			Press(QualitySettings.names[3]);
			Assert.Equal(3, QualitySettings.GetQualityLevel());
			Assert.Contains("Graphics Settings", Host.GuiLabels);
			// A second press of the same button removes the displayer.
			Press("Show Frame Rate");
			Assert.Null(UnityEngine.Object.FindObjectOfType<FrameRateDisplayer>());
			// Its text went with it.
			Assert.Null(UnityEngine.Object.FindObjectOfType<UnityEngine.UI.Text>());
		}

		[Fact]
		public void SauronScreenSwitchesToTheTestHost()
		{
			NewData();
			OpenCribbageConsole();
			Press("Sauron");
			Press("Use Test Hostname");
			// The choice is stored in PlayerPrefs as 1, and Sauron.HostName follows it at once.
			Assert.Equal(1, PlayerPrefs.GetInt(Sauron.TestHostKey));
			Assert.StartsWith("test.", Sauron.HostName);
			Press("Ads");
			Assert.Contains("Show Interstitial", Host.GuiLabels);
		}

		// The hot corner of the cheat prompt: the top left of the screen.
		static void TouchTopLeft(TouchPhase phase)
		{
			// Unity measures touch positions from the bottom left, so a y of Screen.height - 2 is
			// two pixels below the top edge.
			Host.QueueTouch(new UnityEngine.Touch { fingerId = 0, phase = phase, position = new Vector2(2f, Screen.height - 2f), tapCount = 1 });
			Frame();
		}

		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void CheatPromptOpensFromItsCornerOnlyWhenEnabledRunsACodeAndRemembersIt(bool enabled)
		{
			NewData();
			// A marker pref outside the game's own keys: its -1 default later shows that
			// resetSettings deleted every pref.
			PlayerPrefs.SetInt("Kept", 1);
			GameObject camera = new GameObject("Camera");
			// Unity defers Awake on an inactive object, so the tag and all three components are in
			// place before any of them starts when the camera is activated.
			camera.SetActive(false);
			camera.tag = "MainCamera";
			camera.AddComponent<Camera>();
			// The dispatcher is given a root object to send the touches to.
			camera.AddComponent<TouchDispatcher>().rootObject = new GameObject("Root");
			camera.AddComponent<CheatCodes>();
			camera.SetActive(true);
			camera.SendMessage("DoInitialization");
			// Set after initialization, so the prompt's check reads the value the theory chose.
			CheatCodes.CheatsEnabled = enabled;
			TouchTopLeft(TouchPhase.Began);
			TouchTopLeft(TouchPhase.Ended);
			Assert.Equal(enabled, Host.GuiLabels.Contains("Enter Cheat"));
			if (enabled)
			{
				Press("resetSettings");
				Press("resetSettings");
				Assert.Equal(-1, PlayerPrefs.GetInt("Kept", -1));
				Assert.DoesNotContain("Enter Cheat", Host.GuiLabels);
				// The list is read back from persistent data, so the code that ran was saved and
				// not only kept in memory.
				Assert.Equal("resetSettings", PersistentData.Deserialize<List<string>>("previousCheats", false)[0]);
			}
			// CheatsEnabled is static and would otherwise stay on for later tests.
			CheatCodes.CheatsEnabled = false;
		}

		public class FloatListScreen : DesignConsoleListEditorScreen
		{
			public static List<float> Values;

			/// <summary>
			/// Assigning Values inside the base call keeps a static handle on the very list the
			/// screen edits, because Open creates the screen itself through new(). The null
			/// argument gives the field no range.
			/// </summary>
			public FloatListScreen() : base("Floats", Values = new List<float> { 1f }, typeof(float), null, typeof(List<float>))
			{
			}
		}

		[Fact]
		public void FloatFieldWithoutRangeTakesTheTypedValue()
		{
			NewData();
			Open<FloatListScreen>();
			// The typed text goes into the drawn float field; the frame after it lets the field
			// parse "2.5" into the list.
			Host.TypeGuiText("2.5");
			Frame();
			Assert.Equal(2.5f, FloatListScreen.Values[0]);
		}

		public class EnumGridScreen : DesignConsoleScreen
		{
			public static BlendWeights Chosen;

			public EnumGridScreen() : base("Blend")
			{
				// The grid starts on TwoBones and writes the pressed value through the callback
				// into the static Chosen, where the test reads it.
				AddEnumSelectionGrid<BlendWeights>("Blend Weights", BlendWeights.TwoBones, delegate(BlendWeights value) { Chosen = value; });
			}
		}

		[Theory]
		[InlineData("FourBones", BlendWeights.FourBones)]
		[InlineData("OneBone", BlendWeights.OneBone)]
		public void EnumGridWritesTheValueOfThePressedName(string name, BlendWeights expected)
		{
			NewData();
			Open<EnumGridScreen>();
			Press(name);
			Assert.Equal(expected, EnumGridScreen.Chosen);
		}

		[Theory]
		[InlineData(false, "OK", GUIDialog.Result.Yes)]
		[InlineData(false, "Cancel", GUIDialog.Result.No)]
		[InlineData(false, null, GUIDialog.Result.Escape)]
		[InlineData(true, "Dismiss", GUIDialog.Result.Yes)]
		public void GuiDialogAnswersItsCallbackAndCloses(bool alert, string press, GUIDialog.Result expected)
		{
			NewData();
			GameObject parent = new GameObject("Dialogs");
			// Nullable, so a callback that never runs leaves null and fails against every expected
			// result.
			GUIDialog.Result? result = null;
			GUIDialog dialog = alert
				? GUIDialog.ShowAlert(parent, "Saved.", "Alert", "Dismiss", delegate(GUIDialog.Result r) { result = r; })
				: GUIDialog.ShowTextPrompt(parent, "Your name?", "", -1, "Name", "OK", "Cancel", delegate(GUIDialog.Result r) { result = r; });
			// Text is typed for both kinds; the alert has no field, so its InputText stays null.
			Host.TypeGuiText("Ann");
			Frame();
			Assert.Contains(alert ? "Saved." : "Your name?", Host.GuiLabels);
			Assert.Equal(alert ? null : "Ann", dialog.InputText);
			if (press == null)
			{
				// Escape is given the same two frames as Press, one for the key to close the
				// dialog and one to draw the screen without it.
				Host.PressKey(KeyCode.Escape);
				Frame();
				Frame();
			}
			else
			{
				Press(press);
			}
			Assert.Equal(expected, result);
			// Answering removes the GUIDialog component from its parent, not just its drawing.
			Assert.Null(parent.GetComponent<GUIDialog>());
			Assert.DoesNotContain(alert ? "Saved." : "Your name?", Host.GuiLabels);
		}
			// The views tests' game scene, waiting for the human's discard, with a board from the theme whose
		// holes lie on a line.
		static BoardView GameWithBoard(out GameScene scene)
		{
			// GameScene is static, so a scene left by an earlier test is cleared before the engine
			// is reset.
			GameScene.Reset();
			NewData();
			// With no saved game, the scene starts a new one.
			PersistentData.DeleteSaveGame();
			Settings.GameSpeed = GameSpeed.Slow;
			// The tutorial and help dialog are marked as seen so neither stops the game before the
			// discard.
			Stats.Instance.SetHasCompletedTutorial(true);
			Stats.Instance.SeenHelpDialog(true);
			GameScene game = scene = new GameScene();
			// Two players are dealt six cards each, so a computer hand of 4 means the computer has
			// already discarded while the human has not.
			Assert.True(scene.RunUntil(() => game.Game.Game != null && game.Game.Game.IsDiscarding() && game.Game.Computer.Hand.Count == 4));
			GameObject peg = Host.MakeAsset(() => new GameObject("Peg"));
			List<Vector3> holes = new List<Vector3>();
			List<Quaternion> turns = new List<Quaternion>();
			// Hole n lies at x = n, so the peg for a score of 30 should stand at (30, 0, 0).
			for (int i = 1; i <= 120; i++)
			{
				holes.Add(new Vector3(i, 0f, 0f));
				turns.Add(Quaternion.identity);
			}
			scene.Game.Theme.Board = Host.MakeAsset(() => {
				BoardView view = new GameObject("Board").AddComponent<BoardView>();
				view.PegPrefabA = view.PegPrefabB = peg;
				view.PegLocationsA = view.PegLocationsB = holes;
				view.PegRotationsA = view.PegRotationsB = turns;
				// The two start positions, at x = -1 and x = 0, are where the pegs wait before the
				// first hole.
				view.PegLocationsStartA = view.PegLocationsStartB = new List<Vector3> { new Vector3(-1f, 0f, 0f), Vector3.zero };
				view.PegRotationsStartA = view.PegRotationsStartB = new List<Quaternion> { Quaternion.identity, Quaternion.identity };
				return view.gameObject;
			});
			scene.Game.Theme.Environment = Host.MakeAsset(() => new GameObject("Environment"));
			GameObject board = new GameObject("BoardController");
			// The controller needs its GameController before the message, since it builds the
			// board from that game's theme.
			board.AddComponent<BoardController>().GameController = scene.Game;
			board.SendMessage("ThemeInitialized", new Notification(GameController.ThemeInitializedNotification, scene.Game, null));
			// One frame lets the controller create the board from the theme's prefab.
			Frame();
			return board.GetComponent<BoardController>().BoardView;
		}

		[Theory]
		[InlineData("Human Player", 30, 45)]
		[InlineData("Opponent Player", 30, 12)]
		public void SetScoreNowWritesTheScoreThePegsAndTheScoreText(string player, int first, int second)
		{
			GameScene scene;
			BoardView board = GameWithBoard(out scene);
			Player chosen = player == "Human Player" ? (Player)scene.Game.Human : scene.Game.Computer;
			OpenCribbageConsole();
			Press("Game Scores");
			Press(player);
			foreach (int score in new[] { first, second })
			{
				Host.TypeGuiText(score.ToString());
				Frame();
				Press("Set Score Now");
				Assert.Equal(score, chosen.Score);
				// Peg index 1 must stand in the hole whose number equals the new score.
				Assert.Equal(score, board.GetCurrentPegHoleIndex(chosen.PegType, 1));
				// Vector3 == compares within a small tolerance, so the peg's position only has to
				// match GetPegPosition closely.
				Assert.Contains(board.GetComponentsInChildren<Transform>(), t => t.name.StartsWith("Peg") && t.localPosition == board.GetPegPosition(chosen.PegType, score));
				Assert.Equal(score.ToString(), scene.Grabber.playerScores[chosen.PegType].Text);
			}
			// The game scene is static, so it is cleared here and does not leak into later tests.
			GameScene.Reset();
		}
	}
}
