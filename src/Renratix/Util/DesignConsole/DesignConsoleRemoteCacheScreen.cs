/*
 * Shows Unity's asset cache figures and two persistent data paths, and lets the user clear the
 * cache or test writing a file under three base paths. Each test button calls TestWriteAccess,
 * which puts its outcome in the single text control kept in TestResults, replacing the previous
 * result.
 */
using UnityEngine;
using System.IO;
using System;
using Renratix.Util.DesignConsole;
using PlayerPrefs = UnityEngine.PlayerPrefs;

namespace Renratix.Util.DesignConsole
{
	class DesignConsoleRemoteCacheScreen : DesignConsoleScreen
	{
		DesignConsoleTextControl TestResults;
		
		public DesignConsoleRemoteCacheScreen() : base("Remote Content Cache")
		{
			AddText("Maximum available disk space: " + Caching.maximumAvailableDiskSpace);
			AddText("Space free: " + Caching.spaceFree);
			AddText("Space occupied: " + Caching.spaceOccupied);
			// The text rows hold strings captured at construction, so after cleaning, this screen
			// is popped and a fresh one is pushed to show the new figures.
			AddButton("Clear Cache", delegate(DesignConsoleButtonControl.ButtonClickParameters parameters) { Caching.CleanCache(); parameters.Displayer.PopScreen(); parameters.Displayer.PushScreen(new DesignConsoleRemoteCacheScreen()); });
			
			AddText("Persistent Data Path: " + UnityEngine.Application.persistentDataPath);
			AddText("AppUtils persist path: " + ApplicationUtils.PersistentDataPath);
			
			AddButton("Test Write Access (persistentDataPath)", delegate { TestWriteAccess(UnityEngine.Application.persistentDataPath); });
			AddButton("Test Write Access (AppUtils)", delegate { TestWriteAccess(ApplicationUtils.PersistentDataPath); });
			AddButton("Test Write Access (/data/data)", delegate { TestWriteAccess("/data/data/" + UnityEngine.Application.identifier + "/files"); });
			
			TestResults = new DesignConsoleTextControl("No Test Results", false);
			AddControl(TestResults);
		}
		
		void TestWriteAccess(string basePath)
		{
			// The file named testFile goes directly under basePath, and basePath is created first
			// if it is absent.
			string path = Path.Combine(basePath, "testFile");
			try
			{
				string dir = Path.GetDirectoryName(path);
				if(!Directory.Exists(dir))
				{
					Directory.CreateDirectory(dir);
				}
				
				File.WriteAllText(path, "Hello, file!");
				TestResults.Text = "Success! Wrote to " + path;
			}
			catch(Exception e)
			{
				Debug.LogException(e);
				TestResults.Text = "Caught exception: " + e + "\nWhile writing to path: " + path;
			}
		}
	}
}
