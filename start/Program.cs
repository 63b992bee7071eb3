using System;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Start
{
	// The host's part: sets the data folder, runs the frame loop and reads the typed commands of the README.
	public static class Program
	{
		public const float FrameStep = 1f / 30f;

		public static int Main(string[] args)
		{
			string dataFolder = Path.GetFullPath(args.Length > 0 ? args[0] : "data");
			Host.Reset(dataFolder);
			Host.Step(FrameStep);
			string line;
			while (!Host.QuitRequested && (line = Console.ReadLine()) != null)
			{
				string[] words = line.Trim().Split(new[] { ' ' }, 2);
				string argument = words.Length > 1 ? words[1].Trim() : "";
				switch (words[0])
				{
					case "wait":
						Host.Run(float.Parse(argument, CultureInfo.InvariantCulture), FrameStep);
						break;
					case "key":
						if (argument == "escape")
						{
							Host.PressKey(KeyCode.Escape);
						}
						Host.Step(FrameStep);
						break;
					case "quit":
						Host.Quit();
						break;
					case "":
						break;
					default:
						Console.WriteLine("Unknown command: " + line);
						break;
				}
			}
			return 0;
		}
	}
}
