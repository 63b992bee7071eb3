// Stand-in for UnityEngine.GUI (immediate-mode GUI): draws nothing. It records every text it is given
// during an OnGUI pass (Host.GuiLabels), answers a button the host pressed (Host.PressGuiButton) and hands
// the host's typed text (Host.TypeGuiText) to the next text field.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace UnityEngine
{
	public static class GUI
	{
		public delegate void WindowFunction(int id);

		static List<string> s_Drawn = new List<string>();
		static IList<string> s_LastPass = new ReadOnlyCollection<string>(new List<string>());
		static string s_PendingPress;
		static string s_Press;
		static string s_Typed;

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

		internal static void Press(string label)
		{
			s_PendingPress = label;
		}

		internal static void Type(string text)
		{
			s_Typed = text;
		}

		// Starts an OnGUI pass: the press the host gave since the last pass counts in this one only.
		internal static void BeginPass()
		{
			s_Drawn = new List<string>();
			s_Press = s_PendingPress;
			s_PendingPress = null;
		}

		internal static void EndPass()
		{
			s_LastPass = new ReadOnlyCollection<string>(s_Drawn);
			s_Press = null;
		}

		internal static void ResetGui()
		{
			s_Drawn = new List<string>();
			s_LastPass = new ReadOnlyCollection<string>(new List<string>());
			s_PendingPress = null;
			s_Press = null;
			s_Typed = null;
			skin = new GUISkin();
		}

		internal static void Record(string text)
		{
			if (!string.IsNullOrEmpty(text))
				s_Drawn.Add(text);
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
			if (s_Typed != null)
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
