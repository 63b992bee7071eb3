using System;
using System.IO;

namespace Start
{
	// The host's part: sets the data folder and reads the typed commands of the README.
	public static class Program
	{
		public static int Main(string[] args)
		{
			string dataFolder = Path.GetFullPath(args.Length > 0 ? args[0] : "data");
			Directory.CreateDirectory(dataFolder);
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				if (line.Trim() == "quit")
				{
					break;
				}
			}
			return 0;
		}
	}
}
