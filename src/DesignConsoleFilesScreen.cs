/*
 * Builds a debug-console screen that shows the app's storage paths and lets the user browse the
 * persistent data folder as a chain of screens. Each button carries its target in the click
 * context: a directory path string for BrowseData, and a FileInfo for ShowFile, ViewFile and
 * ConfirmDeleteFile. Every handler builds a new screen and pushes it onto the click's displayer,
 * so going back is a pop. Deleting a file pops three screens and then pushes a fresh listing of
 * the file's directory.
 */
using System.Collections.Generic;
using System.IO;
using Renratix.Util;
using Renratix.Util.DesignConsole;
using UnityEngine;

public class DesignConsoleFilesScreen : DesignConsoleScreen {
	public DesignConsoleFilesScreen() : base("Files") {
		AddText("<b>Data Path:</b>\n" + Application.dataPath, false);
		AddText("<b>Persistent Data Path:</b>\n" + ApplicationUtils.PersistentDataPath, false);
		AddText("<b>(Device Reported):</b>\n" + Application.persistentDataPath, false);
		AddText("<b>Streaming Assets Path:</b>\n" + Application.streamingAssetsPath, false);
		AddText("<b>Temporary Cache Path:</b>\n" + ApplicationUtils.TemporaryCachePath, false);
		AddText("<b>(Device Reported):</b>\n" + Application.temporaryCachePath, false);
		// The start path travels as the button context and is read back as a string in BrowseData.
		AddButton("Browse Persistent Data", BrowseData, ApplicationUtils.PersistentDataPath);
	}

	/// <summary>
	/// Drops as many leading characters as Application.persistentDataPath has, so a full name of
	/// that path plus "/saves/a.txt" gives "/saves/a.txt"; the name must start with that path.
	/// </summary>
	private static string RelativeName(FileSystemInfo info) {
		return info.FullName.Substring(Application.persistentDataPath.Length);
	}

	private void BrowseData(DesignConsoleButtonControl.ButtonClickParameters parameters) {
		var directory = new DirectoryInfo((string)parameters.Context);
		var screen = new DesignConsoleScreen(RelativeName(directory));
		foreach(var entry in CreateAllEntries(directory)) {
			screen.AddControl(entry);
		}
		parameters.Displayer.PushScreen(screen);
	}

	/// <summary>
	/// Lists subdirectories before files. Directory buttons reuse BrowseData with the full path as
	/// context, while file buttons pass the FileInfo itself and show its length in bytes.
	/// </summary>
	private DesignConsoleControl[] CreateAllEntries(DirectoryInfo dir) {
		var entries = new List<DesignConsoleControl>();
		foreach(var subDirectory in dir.GetDirectories()) {
			entries.Add(new DesignConsoleButtonControl(subDirectory.Name, BrowseData, subDirectory.FullName));
		}
		foreach(var file in dir.GetFiles()) {
			entries.Add(new DesignConsoleButtonControl(
				"     <b>" + file.Name + "</b> - " + file.Length + "b",
				ShowFile,
				file
			));
		}
		return entries.ToArray();
	}

	private void ShowFile(DesignConsoleButtonControl.ButtonClickParameters parameters) {
		var file = (FileInfo)parameters.Context;
		var screen = new DesignConsoleScreen(RelativeName(file));
		screen.AddText("<b>Size</b>: " + file.Length, false);
		screen.AddText("<b>Attributes</b>: " + file.Attributes, false);
		screen.AddText("<b>Creation Time</b>: " + file.CreationTime, false);
		screen.AddText("<b>Last Write Time</b>: " + file.LastWriteTime, false);
		screen.AddButton("View File", ViewFile, file);
		screen.AddButton("Delete File", ConfirmDeleteFile, file);
		parameters.Displayer.PushScreen(screen);
	}

	private void ViewFile(DesignConsoleButtonControl.ButtonClickParameters parameters) {
		var file = (FileInfo)parameters.Context;
		var screen = new DesignConsoleScreen(RelativeName(file));
		// The whole file is read as text into a single text control, and the reader is closed
		// before the screen is pushed.
		using(var reader = file.OpenText()) {
			screen.AddText(reader.ReadToEnd(), false);
		}
		parameters.Displayer.PushScreen(screen);
	}

	private void ConfirmDeleteFile(DesignConsoleButtonControl.ButtonClickParameters parameters) {
		var file = (FileInfo)parameters.Context;
		var screen = new DesignConsoleScreen("Confirm Delete");
		screen.AddText("Are you sure you want to delete", false);
		screen.AddText(file.FullName, false);
		screen.AddButton("Delete", subparams => {
			file.Delete();
			// leave the confirmation, the file details and the stale directory listing
			for(int i = 0; i < 3; i++) {
				subparams.Displayer.PopScreen();
			}
			// The outer click parameters are reused, so the same displayer receives the directory
			// path string that BrowseData casts its context to.
			parameters.Context = file.DirectoryName;
			BrowseData(parameters);
		}, null);
		screen.AddButton("Cancel", subparams => {
			subparams.Displayer.PopScreen();
		}, null);
		parameters.Displayer.PushScreen(screen);
	}
}
