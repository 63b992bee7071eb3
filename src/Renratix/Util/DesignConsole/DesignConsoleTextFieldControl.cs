using System;
using UnityEngine;

namespace Renratix.Util.DesignConsole
{
	/// <summary>
	/// An editable line of text after an optional label. With a getter the text is reread on every
	/// pass, so input the change handler does not accept snaps back to the getter's value.
	/// </summary>
	public class DesignConsoleTextFieldControl : DesignConsoleControl
	{
		private string label;
		private Func<string> getValue;
		private Action<string> changed;

		public DesignConsoleTextFieldControl(string labelOrNull, string text, Action<string> changed = null)
		{
			label = labelOrNull;
			Text = text;
			this.changed = changed;
		}

		public DesignConsoleTextFieldControl(string labelOrNull, Func<string> getValue, Action<string> changed)
		{
			label = labelOrNull;
			this.getValue = getValue;
			this.changed = changed;
		}

		public string Text { get; set; }

		public override void OnGUI(DesignConsoleDisplayer displayer, DesignConsoleScreen screen)
		{
			if (getValue != null)
			{
				Text = getValue();
			}
			string newText = DisplayOnce(label, Text);
			if (newText != Text)
			{
				Text = newText;
				if (changed != null)
				{
					changed(newText);
				}
			}
		}

		/// <summary>
		/// Draws the label and the field on one line and returns the field's text.
		/// </summary>
		public static string DisplayOnce(string label, string text)
		{
			InitializeStyles();
			GUILayout.BeginHorizontal();
			if (label != null)
			{
				GUILayout.Label(label, LabelStyle);
			}
			string newText = GUILayout.TextField(text ?? string.Empty, TextFieldStyle);
			GUILayout.EndHorizontal();
			return newText;
		}
	}
}
