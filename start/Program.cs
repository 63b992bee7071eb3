using System;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Start
{
	// The host's part: sets the data folder, starts the game, runs the frame loop and reads the typed
	// commands of the README, standing in for the screen and the finger.
	public static class Program
	{
		public const float FrameStep = 1f / 30f;

		static bool paused;

		public static int Main(string[] args)
		{
			string dataFolder = Path.GetFullPath(args.Length > 0 ? args[0] : "data");
			Directory.CreateDirectory(dataFolder);
			Host.Reset(dataFolder);
			Boot.Run();
			Host.Run(1f, FrameStep);
			string line;
			while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
			{
				Command(line.Trim());
			}
			if (!Host.QuitRequested)
			{
				Command("quit");
			}
			return 0;
		}

		public static void Command(string line)
		{
			string[] words = line.Split(new[] { ' ' }, 2);
			string argument = words.Length > 1 ? words[1].Trim() : "";
			switch (words[0])
			{
				case "tap":
					if (!Finger.Tap(argument, FrameStep))
					{
						Console.WriteLine("Nothing to tap named " + argument);
					}
					Host.Step(FrameStep);
					break;
				case "drag":
					string[] ends = argument.Split(' ');
					if (ends.Length != 2 || !Finger.Drag(ends[0], ends[1], FrameStep))
					{
						Console.WriteLine("Cannot drag " + argument);
					}
					Host.Step(FrameStep);
					break;
				case "touch":
					string[] xy = argument.Split(' ');
					float x, y;
					if (xy.Length != 2 || !float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
						|| !float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
					{
						Console.WriteLine("Cannot touch " + argument);
						break;
					}
					Finger.TouchAt(new Vector2(x, y), FrameStep);
					Host.Step(FrameStep);
					break;
				case "press":
					// An open native dialog's button first, as it is in front of the app.
					if (!Host.PressNativeDialogButton(argument))
					{
						Host.PressGuiButton(argument);
					}
					// The press counts in one GUI pass; a screen it opens is drawn in the next.
					Host.Step(FrameStep);
					Host.Step(FrameStep);
					break;
				case "type":
					if (!Host.SubmitKeyboard(argument))
					{
						Host.TypeGuiText(argument);
					}
					Host.Step(FrameStep);
					break;
				case "key":
					if (argument == "escape")
					{
						Host.PressKey(KeyCode.Escape);
					}
					Host.Step(FrameStep);
					break;
				case "wait":
					Host.Run(float.Parse(argument, CultureInfo.InvariantCulture), FrameStep);
					break;
				case "show":
					Show.Print(Console.Out);
					break;
				case "pause":
				case "resume":
					paused = words[0] == "pause";
					Host.Pause(paused);
					Host.Step(FrameStep);
					break;
				case "quit":
					// Android pauses an app before it destroys it.
					if (!paused)
					{
						Command("pause");
					}
					paused = false;
					Host.Quit();
					break;
				case "":
					break;
				default:
					Console.WriteLine("Unknown command: " + line);
					break;
			}
		}
	}
}
