// Stand-in for UnityEngine.GUI (immediate-mode GUI): draws nothing. It records every text it is given
// during an OnGUI pass (Host.GuiLabels), answers a button the host pressed (Host.PressGuiButton) and hands
// the host's typed text (Host.TypeGuiText) to the next text field: the first one drawn after the text the host
// last pressed if no button took that press (a slider's or field's label), else the first one.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UnityEngine
{
	public static class GUI
	{
		public delegate void WindowFunction(int id);

		static List<string> s_Drawn = new List<string>();
		static IList<string> s_LastPass = new ReadOnlyCollection<string>(new List<string>());
		static HashSet<int> s_On = new HashSet<int>();
		static HashSet<int> s_LastOn = new HashSet<int>();
		static string s_PendingPress;
		static string s_Press;
		static string s_Typed;
		static string s_PassPress;
		static string s_TypeAfter;
		static bool s_TypeAfterSeen;
		static bool s_TypedWaited;

		public static GUISkin skin = new GUISkin();

		public static void Box(Rect position, string text)
		{
			Record(text);
		}

		public static void DragWindow()
		{
		}

		public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords)
		{
		}

		internal static IList<string> LastPass
		{
			get { return s_LastPass; }
		}

		internal static bool LastPassOn(int index)
		{
			return s_LastOn.Contains(index);
		}

		// Marks the text last drawn as this one as on: a toggle that is on, the chosen option of a grid.
		internal static void MarkOn(string text)
		{
			int index = s_Drawn.LastIndexOf(text);
			if (index >= 0)
				s_On.Add(index);
		}

		internal static void Press(string label)
		{
			s_PendingPress = label;
		}

		internal static void Type(string text)
		{
			s_Typed = text;
			s_TypedWaited = false;
		}

		// Starts an OnGUI pass: the press the host gave since the last pass counts in this one only.
		internal static void BeginPass()
		{
			s_Drawn = new List<string>();
			s_On = new HashSet<int>();
			s_Press = s_PassPress = s_PendingPress;
			s_PendingPress = null;
			s_TypeAfterSeen = false;
		}

		internal static void EndPass()
		{
			s_LastPass = new ReadOnlyCollection<string>(s_Drawn);
			s_LastOn = s_On;
			if (s_PassPress != null)
				s_TypeAfter = s_Press != null ? s_PassPress.Trim() : null;
			s_Press = null;
			// No field after the pressed text took the typed text: later passes give it to the first field.
			s_TypedWaited = s_Typed != null;
		}

		internal static void ResetGui()
		{
			s_Drawn = new List<string>();
			s_LastPass = new ReadOnlyCollection<string>(new List<string>());
			s_On = new HashSet<int>();
			s_LastOn = new HashSet<int>();
			s_PendingPress = null;
			s_Press = null;
			s_Typed = null;
			s_TypeAfter = null;
			s_TypedWaited = false;
			skin = new GUISkin();
		}

		internal static void Record(string text)
		{
			if (!string.IsNullOrEmpty(text))
				s_Drawn.Add(text);
			if (s_TypeAfter != null && text != null && text.Trim().StartsWith(s_TypeAfter))
				s_TypeAfterSeen = true;
		}

		// True once for the label the host pressed (compared without the spaces around it).
		internal static bool Pressed(string label)
		{
			Record(label);
			if (label == null || s_Press == null || label.Trim() != s_Press.Trim())
				return false;
			s_Press = null;
			return true;
		}

		// The host's typed text, once, in place of what the field held.
		internal static string Field(string text, int maxLength)
		{
			if (s_Typed != null && (s_TypeAfter == null || s_TypeAfterSeen || s_TypedWaited))
			{
				text = s_Typed;
				s_Typed = null;
				if (maxLength >= 0 && text.Length > maxLength)
					text = text.Substring(0, maxLength);
			}
			Record(text);
			return text;
		}
	}
}
