// Stand-in host hooks for the immediate-mode GUI: the start and the tests press its buttons, type into its
// text fields and read what it drew.
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class Host
	{
		// GUILayout.Button (or a toggle) with this label answers true once, in the next OnGUI pass.
		public static void PressGuiButton(string label)
		{
			GUI.Press(label);
		}

		// The next text field drawn returns this text: the first after the label last pressed if no button took
		// that press, else the first.
		public static void TypeGuiText(string text)
		{
			GUI.Type(text);
		}

		// Every text drawn in the last OnGUI pass: window titles, labels, buttons, toggles, text fields.
		public static IList<string> GuiLabels
		{
			get { return GUI.LastPass; }
		}

		// Whether the text at this index of GuiLabels is a toggle that is on or the chosen option of a grid.
		public static bool GuiLabelOn(int index)
		{
			return GUI.LastPassOn(index);
		}
	}
}
