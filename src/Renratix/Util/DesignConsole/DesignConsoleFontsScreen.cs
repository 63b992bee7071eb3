/*
 * Lists every distinct font used by the scene's TextMesh and UI Text objects as buttons, each
 * opening a screen that groups the characters in that font's glyph cache by size. The inner screen
 * listens to Font.textureRebuilt, so a rebuild of its font flags regrouping on the next OnGUI. It
 * unsubscribes when popped, hidden or disappearing, and it resubscribes when pushed, shown or
 * appearing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Renratix.Util.DesignConsole {
	public class DesignConsoleFontsScreen : DesignConsoleScreen {
		public DesignConsoleFontsScreen() : base() {
			TextMesh[] textMeshes = GameObject.FindObjectsOfType<TextMesh>();
			// A set, so a font shared by many objects gets only one button.
			HashSet<Font> fonts = new HashSet<Font>();
			foreach(TextMesh tm in textMeshes) {
				fonts.Add(tm.font);
			}
			var uiTexts = GameObject.FindObjectsOfType<Text>();
			foreach(var t in uiTexts) {
				fonts.Add(t.font);
			}

			foreach(var font in fonts) {
				AddButton("Font: " + font.name, GotoFontScreen, font);
			}
		}

		public void GotoFontScreen(DesignConsoleButtonControl.ButtonClickParameters args) {
			args.Displayer.PushScreen(new DesignConsoleFontScreen((Font)args.Context));
		}

		class DesignConsoleFontScreen : DesignConsoleScreen {
			private Font myFont;

			public DesignConsoleFontScreen(Font font) : base() {
				myFont = font;
				Font.textureRebuilt += FontRebuilt;
				needRebuild = true;
			}

			private void FontRebuilt(Font font) {
				if(font == myFont) {
					needRebuild = true;
				}
			}

			public override void OnPop() {
				Font.textureRebuilt -= FontRebuilt;
			}
			public override void OnDisappear() {
				Font.textureRebuilt -= FontRebuilt;
			}
			public override void OnHide() {
				Font.textureRebuilt -= FontRebuilt;
			}
			public override void OnAppear() {
				// Removing first keeps the add from stacking: removing an absent handler does
				// nothing, so the handler is never attached twice, even after the constructor's
				// own subscription.
				Font.textureRebuilt -= FontRebuilt;
				Font.textureRebuilt += FontRebuilt;
			}
			public override void OnShow() {
				Font.textureRebuilt -= FontRebuilt;
				Font.textureRebuilt += FontRebuilt;
			}
			public override void OnPush() {
				Font.textureRebuilt -= FontRebuilt;
				Font.textureRebuilt += FontRebuilt;
			}

			private bool needRebuild;
			private Dictionary<int, string> sizeToStringMap;
			private int[] sortedKeys;

			public override void OnGUI(DesignConsoleDisplayer displayer) {
				if(needRebuild) {
					var cache = myFont.characterInfo;
					sizeToStringMap = new Dictionary<int, string>();
					foreach(var ch in cache) {
						// Example: glyphs a and b at size 14 and a at size 20 give {14: "ab", 20:
						// "a"}, shown in key order 14 then 20.
						char text = (char)ch.index;
						string str = sizeToStringMap.Get(ch.size, string.Empty);
						sizeToStringMap[ch.size] = str + text;
					}

					sortedKeys = new int[sizeToStringMap.Count];
					sizeToStringMap.Keys.CopyTo(sortedKeys, 0);
					Array.Sort(sortedKeys);
				}

				foreach(var key in sortedKeys) {
					var str = sizeToStringMap[key];
					DesignConsoleTextControl.DisplayOnce(
						"<b>size " + key + ":</b> " + str,
						false
					);
				}
			}
		}
	}
}
