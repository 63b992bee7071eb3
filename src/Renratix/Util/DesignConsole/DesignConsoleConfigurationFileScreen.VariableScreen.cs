/*
 * Nested screen for one configuration variable that shows its value. Once an override exists, the
 * screen edits it with a slider whose range the user can widen, narrow or extend to negatives.
 */
using System;
using Renratix.Config;
using UnityEngine;

#pragma warning disable 219, 414

using Object = UnityEngine.Object;

namespace Renratix.Util.DesignConsole
{
	public partial class DesignConsoleConfigurationFileScreen<T>
	{
		private class DesignConsoleConfigurationFileVariableScreen : DesignConsoleScreen
		{
			string key;

			float max;
			bool negatives;

			public DesignConsoleConfigurationFileVariableScreen(string keyToDisplay)
				: base(keyToDisplay)
			{
				key = keyToDisplay;
				SetupMax();
			}

			public override void OnGUI(DesignConsoleDisplayer displayer)
			{
				base.OnGUI(displayer);
				var varValue = ConfigurationFile.Instance.GetValue(key);
				DesignConsoleTextControl.DisplayOnce(key, varValue.ToString(), false);
				if (ConfigurationFile.HasDesignConsoleOverride(key))
				{
					// The slider spans 0, or -max when negatives are on, up to max. Its result is
					// written back as the override on every GUI pass.
					ConfigurationFile.SetDesignConsoleOverride(key, DesignConsoleSliderControl.DisplayOnce("Override", negatives ? -max : 0, max, (float)varValue, DesignConsoleSliderControl.FloatDisplayer));
					if (DesignConsoleButtonControl.DisplayOnce("Larger Values"))
					{
						max = Mathf.Min(max * 10, 10000000000f);
					}
					if (DesignConsoleButtonControl.DisplayOnce("Smaller Values"))
					{
						max = Mathf.Max(max * 0.1f, 0.0000000001f);
					}
					if (DesignConsoleButtonControl.DisplayOnce((negatives ? "Positive values only" : "Negative Values")))
					{
						negatives = !negatives;
						if (!negatives)
						{
							// Returning to positives forces the override to its absolute value so
							// it fits the slider's new range.
							ConfigurationFile.SetDesignConsoleOverride(key, Mathf.Abs((float)varValue));
						}
					}
					if (DesignConsoleButtonControl.DisplayOnce("Remove Override"))
					{
						ConfigurationFile.RemoveDesignConsoleOverride(key);
					}
				}
				else
				{
					if (DesignConsoleButtonControl.DisplayOnce("Override"))
					{
						ConfigurationFile.SetDesignConsoleOverride(key, varValue);
						SetupMax();
					}
				}
			}

			private void SetupMax()
			{
				var varValue = ConfigurationFile.Instance.GetValue(key);
				// Near-zero values would make Log10 diverge, so they get a range of 1.
				if (Mathf.Abs((float)varValue) < 0.0000000001f)
				{
					max = 1f;
				}
				else
				{
					// The next power of ten above the magnitude, e.g. 350 gives log10 about 2.54,
					// floor 2, so max is 1000.
					max = Mathf.Pow(10, 1 + Mathf.Floor(Mathf.Log10(Mathf.Abs((float)varValue))));
				}
				negatives = varValue < 0;
			}
		}
	}
}
