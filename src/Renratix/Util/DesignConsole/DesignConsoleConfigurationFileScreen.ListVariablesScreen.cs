/*
 * Nested screen that browses configuration variables as a tree over dot-separated names. Names
 * under the current prefix that have no further dot become buttons opening a single-variable
 * screen. Deeper names fold into one button per next-level prefix, which opens another list screen
 * on that prefix. Overridden values, and groups containing any override, are drawn in red italics.
 */
using System;
using System.Collections.Generic;
using PelranorJSON;
using Renratix.Config;

#pragma warning disable 219, 414

using Object = UnityEngine.Object;

namespace Renratix.Util.DesignConsole {
	public partial class DesignConsoleConfigurationFileScreen<T> {
		private class DesignConsoleConfigurationFileListVariablesScreen : DesignConsoleScreen {
			private string Prefix;
			private Dictionary<string, bool> displayedPrefixes = new Dictionary<string, bool>();

			public DesignConsoleConfigurationFileListVariablesScreen(string prefix = null)
				: base(prefix == null ? ConfigFileName + " Values" : ConfigFileName + " Values: " + prefix + "*") {
				Prefix = prefix;
			}

			public override void OnGUI(DesignConsoleDisplayer displayer) {
				// Groups are rebuilt on every GUI pass, so override changes show up at once.
				displayedPrefixes.Clear();
                var config = ConfigurationFile.Instance;
                int prefixLength = Prefix == null ? 0 : Prefix.Length;
                foreach (var name in ConfigurationFile.Instance.EnumerateSortedVariables) {
					if (Prefix == null || name.StartsWith(Prefix)) {
						// Searching from prefixLength finds the dot that ends the next segment.
						// For example, prefix "a." and name "a.b.c" give nextDot 3, so the group
						// is "a.b.".
						int nextDot = name.IndexOf('.', prefixLength);
						if (nextDot != -1) {
							var prefix = name.Substring(0, nextDot + 1);
							// Once any variable in a group is overridden, the group stays flagged,
							// because a later unoverridden name never resets it to false.
							if (ConfigurationFile.HasDesignConsoleOverride(name)) {
								displayedPrefixes[prefix] = true;
							} else if (!displayedPrefixes.ContainsKey(prefix)) {
								displayedPrefixes[prefix] = false;
							}
						} else {
							var buttonTitle = name.Substring(prefixLength) + ": ";
							if (ConfigurationFile.HasDesignConsoleOverride(name)) {
								buttonTitle += config.GetValue(name);
								buttonTitle = GetModifiedTitle(buttonTitle);
							} else {
								buttonTitle += EvaluatorVariables.Instance.GetVariable(name);
							}
							if (DesignConsoleButtonControl.DisplayOnce(buttonTitle)) {
								displayer.PushScreen(
									new DesignConsoleConfigurationFileVariableScreen(name));
							}
						}
					}
				}
				foreach (var item in displayedPrefixes) {
					string itemKey = item.Key;
					var buttonTitle = itemKey.Substring(prefixLength, itemKey.Length - prefixLength) + "*";
					if (item.Value) {
						buttonTitle = GetModifiedTitle(buttonTitle);
					}
					if (DesignConsoleButtonControl.DisplayOnce(buttonTitle)) {
						displayer.PushScreen(
							new DesignConsoleConfigurationFileListVariablesScreen(itemKey));
					}
				}
			}

			private static string GetModifiedTitle(string buttonTitle) {
				return "<color=red><i>" + buttonTitle + "</i></color>";
			}
		}
	}
}
