using System;
using UnityEngine;

namespace Renratix.Util.DesignConsole
{
	/// <summary>
	/// A line of rich text, optionally after a bold label. Selectable text is drawn in a text area
	/// so it can be copied.
	/// </summary>
	public class DesignConsoleTextControl : DesignConsoleControl
	{
		private string label;
		private Func<string> textGetter;
		private bool selectable;

		public DesignConsoleTextControl(string text, bool selectable = false) : this(null, text, selectable)
		{
		}

		public DesignConsoleTextControl(Func<string> text, bool selectable = false) : this(null, text, selectable)
		{
		}

		public DesignConsoleTextControl(string label, string text, bool selectable = false)
		{
			this.label = label;
			Text = text;
			this.selectable = selectable;
		}

		/// <summary>
		/// The text is read from the getter on every pass.
		/// </summary>
		public DesignConsoleTextControl(string label, Func<string> text, bool selectable = false)
		{
			this.label = label;
			textGetter = text;
			this.selectable = selectable;
		}

		public string Text { get; set; }

		public override void OnGUI(DesignConsoleDisplayer displayer, DesignConsoleScreen screen)
		{
			string text = textGetter != null ? textGetter() : Text;
			if (label == null)
			{
				DisplayOnce(text, selectable);
			}
			else
			{
				DisplayOnce(label, text, selectable);
			}
		}

		public static void DisplayOnce(string text, bool selectable = false)
		{
			InitializeStyles();
			if (selectable)
			{
				GUILayout.TextArea(text, TextFieldStyle);
			}
			else
			{
				GUILayout.Label(text, LabelStyle);
			}
		}

		public static void DisplayOnce(string label, string text, bool selectable)
		{
			DisplayOnce("<b>" + label + ":</b> " + text, selectable);
		}
	}
}
