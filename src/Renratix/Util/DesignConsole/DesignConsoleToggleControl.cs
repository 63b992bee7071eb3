/*
 * Draws a labelled check box on each GUI pass and calls the change handler when the user flips it;
 * with a getter, the box shows the getter's value on every pass, so a flip the handler does not
 * store snaps back.
 */
using UnityEngine;

namespace Renratix.Util.DesignConsole
{
	/// <summary>
	/// A labelled check box. The value is either kept by the control or read from a getter on every
	/// pass.
	/// </summary>
	public class DesignConsoleToggleControl : DesignConsoleControl
	{
		public delegate void OnChanged(bool value);

		public delegate bool GetValue();

		private string label;
		private bool value;
		private GetValue getValue;
		private OnChanged changed;

		public DesignConsoleToggleControl(string label, bool value, OnChanged changed)
		{
			this.label = label;
			this.value = value;
			this.changed = changed;
		}

		public DesignConsoleToggleControl(string label, GetValue getValue, OnChanged changed)
		{
			this.label = label;
			this.getValue = getValue;
			this.changed = changed;
		}

		public override void OnGUI(DesignConsoleDisplayer displayer, DesignConsoleScreen screen)
		{
			if (getValue != null)
			{
				value = getValue();
			}
			bool newValue = DisplayOnce(label, value);
			// The handler runs only when the drawn result differs from the value going in, so
			// passes without a click call nothing.
			if (newValue != value)
			{
				value = newValue;
				changed(newValue);
			}
		}

		public static bool DisplayOnce(string label, bool value)
		{
			InitializeStyles();
			return GUILayout.Toggle(value, label, ToggleStyle);
		}
	}
}
