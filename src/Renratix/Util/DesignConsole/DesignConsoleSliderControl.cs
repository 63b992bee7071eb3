using System;
using UnityEngine;

namespace Renratix.Util.DesignConsole
{
	/// <summary>
	/// A labelled horizontal slider with the current value shown through a formatter. The value
	/// is either kept by the control or read from a getter on every pass.
	/// </summary>
	public class DesignConsoleSliderControl : DesignConsoleControl
	{
		public delegate void OnChanged(float value);

		public delegate float GetValue();

		public delegate void FloatReference(ref float val);

		/// <summary>
		/// Hands the callback a reference to the float to read or write.
		/// </summary>
		public delegate void FloatReferenceGetter(FloatReference callback);

		private string label;
		private float min;
		private float max;
		private float value;
		private GetValue getValue;
		private OnChanged changed;
		private Func<float, string> displayFormatter;

		public DesignConsoleSliderControl(string label, float min, float max, float value, OnChanged changed, Func<float, string> displayFormatter = null)
		{
			this.label = label;
			this.min = min;
			this.max = max;
			this.value = value;
			this.changed = changed;
			this.displayFormatter = displayFormatter;
		}

		public DesignConsoleSliderControl(string label, float min, float max, GetValue getValue, OnChanged changed, Func<float, string> displayFormatter = null)
			: this(label, min, max, 0f, changed, displayFormatter)
		{
			this.getValue = getValue;
		}

		/// <summary>
		/// Shows the value cut to a whole number, as the int sliders store it.
		/// </summary>
		public static string IntDisplayer(float value)
		{
			return ((int)value).ToString();
		}

		public static string FloatDisplayer(float value)
		{
			return value.ToString();
		}

		public override void OnGUI(DesignConsoleDisplayer displayer, DesignConsoleScreen screen)
		{
			if (getValue != null)
			{
				value = getValue();
			}
			float newValue = DisplayOnce(label, min, max, value, displayFormatter);
			if (newValue != value)
			{
				value = newValue;
				changed(newValue);
			}
		}

		/// <summary>
		/// Draws the label with the formatted value, then the slider, and returns the slider's value.
		/// </summary>
		public static float DisplayOnce(string label, float min, float max, float value, Func<float, string> displayFormatter)
		{
			InitializeStyles();
			GUILayout.Label(label + ": " + (displayFormatter ?? FloatDisplayer)(value), LabelStyle);
			return GUILayout.HorizontalSlider(value, min, max);
		}
	}
}
