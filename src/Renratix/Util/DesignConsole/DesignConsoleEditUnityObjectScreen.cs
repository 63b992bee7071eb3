/*
 * Builds an editor screen for a Unity object by wrapping its public fields and properties in
 * FieldOrProperty adapters and drawing one control per member on every OnGUI pass. For each member
 * an editor delegate is chosen: an exact type match in the shared FieldEditors table, else the
 * most derived registered reference type, else the enum editor, else a read-only name=value line.
 * Editors read member.Value, draw an immediate control, and write back only when the input
 * differs. Members whose names were passed as hidden are skipped, and an exception from one member
 * is shown in red without stopping the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Renratix.Util.DesignConsole {
	public class DesignConsoleEditUnityObjectScreen : DesignConsoleScreen {
		private UnityEngine.Object UnityObject;
		private List<FieldOrProperty> members = new List<FieldOrProperty>();
		private HashSet<string> HiddenNames = new HashSet<string>();

		/// <summary>
		/// Gives fields and properties one shape so editors can read, write and type-check either,
		/// and Value goes through reflection on the wrapped object on each access.
		/// </summary>
		public abstract class FieldOrProperty {
			public abstract Type Type { get; }
			public UnityEngine.Object UnityObject { get; private set; }
			public MemberInfo MemberInfo { get; private set; }
			public string Name { get { return MemberInfo.Name; } }
			public abstract object Value { get; set; }
			public abstract bool Settable { get; }
			
			public FieldOrProperty(UnityEngine.Object unityObject, MemberInfo info) {
				UnityObject = unityObject;
				MemberInfo = info;
			}
		}

		private class ActuallyField : FieldOrProperty {
			private FieldInfo field;
			public ActuallyField(UnityEngine.Object unityObject, FieldInfo info) : base(unityObject, info) {
				field = info;
			}
			public override Type Type { get { return field.FieldType; } }
			public override object Value { get { return field.GetValue(UnityObject); } set { field.SetValue(UnityObject, value); } }
			public override bool Settable { get { return true; } }
		}
		
		private class ActuallyProperty : FieldOrProperty {
			private PropertyInfo property;
			public ActuallyProperty(UnityEngine.Object unityObject, PropertyInfo info) : base(unityObject, info) {
				property = info;
			}
			public override Type Type { get { return property.PropertyType; } }
			public override object Value { get { return property.GetValue(UnityObject, null); } set { property.SetValue(UnityObject, value, null); } }
			/// <summary>
			/// A property without a public setter counts as not settable, which sends it to the
			/// read-only default editor.
			/// </summary>
			public override bool Settable { get { return property.GetSetMethod() != null; } }
		}

		public DesignConsoleEditUnityObjectScreen(UnityEngine.Object unityObject, string name, IEnumerable<string> hiddenPropertyAndFieldNames = null) : base(name) {
			UnityObject = unityObject;
			
			var fields = unityObject.GetType().GetFields();
			var properties = unityObject.GetType().GetProperties();
			foreach(var field in fields) {
				members.Add(new ActuallyField(unityObject, field));
			}
			foreach(var property in properties) {
				members.Add(new ActuallyProperty(unityObject, property));
			}

			if(hiddenPropertyAndFieldNames != null) {
				HiddenNames.UnionWith(hiddenPropertyAndFieldNames);
			}
		}

		public override void OnGUI(DesignConsoleDisplayer displayer) {
			// Unity's object truth test is false once the object is destroyed, so no member is
			// read after that.
			if(UnityObject) {
				foreach(var member in members) {
					if(HiddenNames.Contains(member.Name)) continue;
					
					try {
						FieldEditor editor = DefaultFieldEditor;
						
						// Non-settable members never look up an editor and keep the default.
						// TryGetValue sets editor to null on a miss, so it is reset to the default
						// before the fallbacks run.
						if(member.Settable && !FieldEditors.TryGetValue(member.Type, out editor)) {
							editor = DefaultFieldEditor;

							if(!member.Type.IsValueType) {
								Type closest = null;
								foreach(var kvp in FieldEditors) {
									if(kvp.Key.IsValueType) continue; // reference-types only...
									if(kvp.Key.IsAssignableFrom(member.Type)) { // so this could be assigned to that.
										// Keeps the most derived match whatever the dictionary
										// order. With A and B : A registered and a member of type
										// C : B, A is replaced by B, and if B comes first, A never
										// replaces it.
										if(closest == null || closest.IsAssignableFrom(kvp.Key)) { // so if there is no candidate, or the candidate could be assigned to this
											closest = kvp.Key; // we must be the closer version
										}
									}
								}
								if(closest != null) {
									editor = FieldEditors[closest];
								}
							} else if(member.Type.IsEnum) {
								editor = EnumFieldEditor;
							}
						}

						editor(displayer, this, member);
					} catch(Exception e) {
						DesignConsoleTextControl.DisplayOnce(
							member.Name + "=<color=\"red\">" + e.Message + "</color>",
							false
						);
					}
				}
			} else {
				DesignConsoleTextControl.DisplayOnce(
					"The object you were editing has been destroyed. Your current" +
					" configuration was lost.",
					false
				);
			}
		}

		public delegate void FieldEditor(DesignConsoleDisplayer displayer, DesignConsoleEditUnityObjectScreen screen, FieldOrProperty member);

		void DefaultFieldEditor(DesignConsoleDisplayer displayer, DesignConsoleEditUnityObjectScreen screen, FieldOrProperty member) {
			DesignConsoleTextControl.DisplayOnce(member.Name + "=" + member.Value, false);
		}

		void EnumFieldEditor(DesignConsoleDisplayer displayer, DesignConsoleEditUnityObjectScreen screen, FieldOrProperty member) {
			var names = Enum.GetNames(member.Type);
			// Enums with up to three names are edited inline. Larger ones show a name=value button
			// that opens a separate screen holding the grid.
			if(names.Length <= 3) {
				// just edit in-place with a selection grid
				int selectedIndex;
				object[] values;
				SetupEnumSelectionGrid(ref names, out values, out selectedIndex, member);

				var newIndex = DesignConsoleSelectionGridControl.DisplayOnce(
					member.Name,
					selectedIndex,
					names,
					-1
				);

				// The grid reports the chosen index on every pass, so the value is only written
				// when the index moves away from the current one.
				if(newIndex != selectedIndex) {
					member.Value = values[newIndex];
				}
			} else {
				// push a new screen with the selection grid
				if(DesignConsoleButtonControl.DisplayOnce(member.Name + "=" + member.Value)) {
					object[] values;
					DesignConsoleScreen newScreen = new DesignConsoleScreen("Edit " + member.Name);
					int selectedIndex;
					SetupEnumSelectionGrid(ref names, out values, out selectedIndex, member);

					newScreen.AddSelectionGrid(null, selectedIndex, names,
						newIndex => {
							member.Value = values[newIndex];
						},
						3
					);
					displayer.PushScreen(newScreen);
				}
			}
		}

		/// <summary>
		/// Enum.GetNames and Enum.GetValues list members in the same order, so names[i] labels
		/// values[i]; IndexOf compares the boxed enum values by Equals.
		/// </summary>
		private void SetupEnumSelectionGrid(ref string[] names, out object[] values, out int selectedIndex, FieldOrProperty member) {
			values = Enum.GetValues(member.Type).Cast<object>().ToArray();
			var currentValue = member.Value;
			selectedIndex = Array.IndexOf(values, currentValue);
			
			if(selectedIndex == -1) { // not in list?
				// weird, an enum value not in the enum?
				// Some enum combinations can result in undefined values?
				// Well, show it anyway!
				selectedIndex = names.Length;
				Array.Resize(ref names, names.Length + 1);
				names[selectedIndex] = currentValue.ToString();
				Array.Resize(ref values, names.Length);
				values[selectedIndex] = currentValue;
			}
		}

		private static void StringConvertibleTextFieldFieldEditor<T>(DesignConsoleDisplayer displayer, DesignConsoleEditUnityObjectScreen screen, FieldOrProperty member) where T : IEquatable<T> {
			var currentValue = (T)member.Value;
			var newText = DesignConsoleTextFieldControl.DisplayOnce(
				member.Name,
				StringUtil.SafeToString(currentValue)
			);
			try {
				T newValue;
				// For reference types, the literal text "null" clears the member; otherwise
				// Convert.ChangeType parses the text. On an int, "12" gives 12, while "1.5" throws
				// and leaves the member unchanged.
				if(!typeof(T).IsValueType && newText == "null") {
					newValue = default(T);
				} else {
					newValue = (T)Convert.ChangeType(newText, typeof(T));
				}

				// Value types compare through IEquatable; reference types use static Equals, which
				// also handles null on either side.
				if(
					( typeof(T).IsValueType && !newValue.Equals(currentValue) ) ||
					( !typeof(T).IsValueType && !Equals(newValue, currentValue) )
				) {
					member.Value = newValue;
				}
			} catch(Exception e) {
				// odds are its a format exception, but still show this for better transparency for what went wrong.
				Debug.LogException(e);
			}
		}

		/// <summary>
		/// The table is keyed by exact type and is public, so other code can register editors.
		/// OnGUI also walks these keys for the reference-type fallback.
		/// </summary>
		public static readonly Dictionary<Type, FieldEditor> FieldEditors = new Dictionary<Type, FieldEditor>() {
			{ typeof(bool), (displayer, screen, member) => {
				var currentValue = (bool)member.Value;
				var newValue = DesignConsoleToggleControl.DisplayOnce(member.Name, currentValue);
				if(newValue != currentValue) {
					member.Value = newValue;
				}
			} },
			{ typeof(string), StringConvertibleTextFieldFieldEditor<string> },
			{ typeof(byte), StringConvertibleTextFieldFieldEditor<byte> },
			{ typeof(char), StringConvertibleTextFieldFieldEditor<char> },
			{ typeof(decimal), StringConvertibleTextFieldFieldEditor<decimal> },
			{ typeof(double), StringConvertibleTextFieldFieldEditor<double> },
			{ typeof(short), StringConvertibleTextFieldFieldEditor<short> },
			{ typeof(int), StringConvertibleTextFieldFieldEditor<int> },
			{ typeof(long), StringConvertibleTextFieldFieldEditor<long> },
			{ typeof(sbyte), StringConvertibleTextFieldFieldEditor<sbyte> },
			{ typeof(float), StringConvertibleTextFieldFieldEditor<float> },
			{ typeof(ushort), StringConvertibleTextFieldFieldEditor<ushort> },
			{ typeof(uint), StringConvertibleTextFieldFieldEditor<uint> },
			{ typeof(ulong), StringConvertibleTextFieldFieldEditor<ulong> },
			{ typeof(Sprite), (displayer, screen, member) => {
				var currentValue = (Sprite)member.Value;
				// Unity's truth test shows a destroyed or missing sprite as (null), and the click
				// hands the member wrapper itself to the sprite screen.
				if(DesignConsoleButtonControl.DisplayOnce(
					member.Name + " : " + (currentValue ? currentValue.name : "(null)")
				)) {
					displayer.PushScreen(new DesignConsoleEditSpriteScreen(member));
				}
			} }
		};
	}
}
