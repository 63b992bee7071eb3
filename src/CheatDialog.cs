/*
 * Shows an in-game window, drawn with Unity's immediate-mode GUI, where a cheat code can be typed
 * or picked from a history list and then run. ShowCheatDialog spawns a dialog only when cheats are
 * enabled and none is open. Start loads or seeds the shared history, and OnGUI draws the window on
 * every GUI pass. ActivateCheat runs the code, saves the history if the code succeeds and destroys
 * the object.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using Renratix.Util;

class CheatDialog : MonoBehaviour {
	/// <summary>
	/// Blocks a second dialog while one is open; ActivateCheat clears it so a new one can open.
	/// </summary>
	static CheatDialog activeCheatDialog;
	/// <summary>
	/// Static so the history survives between dialogs; it is loaded from storage only while still
	/// null.
	/// </summary>
	static List<string> previousCodes;

	Rect windowRect = new Rect(Screen.width / 4, Screen.height / 12, Screen.width / 2, Screen.height * 5 / 6);
	string currentCheat = string.Empty;
	
	Vector2 scrollPos = new Vector2(0, 0);

	bool finished = false;
	
	public static void ShowCheatDialog () {
		if (CheatCodes.CheatsEnabled && activeCheatDialog == null) {
			var obj = new GameObject("Cheat Dialog", typeof(CheatDialog));
			activeCheatDialog = obj.GetComponent<CheatDialog>();
		}
	}

	void Start() {
		if (previousCodes == null && PersistentData.DataExists("previousCheats")) {
			previousCodes = PersistentData.Deserialize<List<string>>("previousCheats", false);
		}
		if (previousCodes == null) {
			previousCodes = new List<string>();
			previousCodes.Add("resetGame");
			previousCodes.Add("resetSettings");

			const int hour = 60 * 60;
			// Default entry used when no history is saved; it reads timePlayed=3600.
			previousCodes.Add("timePlayed=" + hour);
		}
	}
	
	public void OnGUI() {
		if (finished) {
			return;
		}
		windowRect = GUILayout.Window(1, windowRect, ShowCheatWindow, "Enter Cheat");

		// Keeps the dragged window fully on screen.
		windowRect.x = Mathf.Clamp(windowRect.x, 0, Screen.width - windowRect.width);
		windowRect.y = Mathf.Clamp(windowRect.y, 0, Screen.height - windowRect.height);
	}

	void ShowCheatWindow (int windowID) {
		currentCheat = GUILayout.TextField(currentCheat);

		scrollPos = GUILayout.BeginScrollView(scrollPos);
		foreach (var code in previousCodes) {
			if (GUILayout.Button(code)) {
				// The first click on a history entry copies it into the field, and a second click
				// on the same entry runs it.
				if (currentCheat.Equals(code)) {
					ActivateCheat();
					return;
				} else {
					currentCheat = code;
				}
			}
		}
		GUILayout.EndScrollView();

		if (GUILayout.Button("Done")) {
			ActivateCheat();
		}
		
		GUI.DragWindow();
	}

	void ActivateCheat() {
		// Set first so OnGUI stops drawing the window during the frame before the deferred Destroy
		// takes effect.
		finished = true;
		
		if (CheatCodes.DoCheat(currentCheat)) {
			// Removing and then inserting moves a reused code to the front without duplicating it.
			previousCodes.Remove(currentCheat);
			previousCodes.Insert(0, currentCheat);

			//Only store the top several codes in the past
			if (previousCodes.Count > 50) {
				// Example: 52 entries after the insert means the two oldest, at indices 50 and 51,
				// are dropped.
				previousCodes.RemoveRange(50, previousCodes.Count - 50);
			}

			PersistentData.Serialize(previousCodes, "previousCheats", false);
		}

		activeCheatDialog = null;
		Destroy(gameObject);
	}
}
