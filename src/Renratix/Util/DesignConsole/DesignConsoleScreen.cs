/*
 * Base screen that subclasses fill in their constructors by calling the Add helpers, each of which
 * appends one control to a private list. OnGUI walks that list in insertion order and passes each
 * control the displayer and this screen, so the order of Add calls is the display order. The
 * helpers adapt fixed values, getter delegates, ref-access callbacks, parsed text and enum values
 * into control constructors. The remaining virtual methods are empty hooks for subclasses to
 * override.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Renratix.Sauron;
using Renratix;

namespace Renratix.Util.DesignConsole
{
	/// <summary>
	/// A screen contains a set of controls and a tree of descendant screens.
	/// </summary>
	public class DesignConsoleScreen
	{
		/// <summary>
		/// Screens built without a title, such as the main screen, get "Design Console".
		/// </summary>
		public DesignConsoleScreen() : this("Design Console") {}
		
		public DesignConsoleScreen(string windowTitle)
		{
			WindowTitle = windowTitle;
		}
		
		/// <summary>
		/// Gets or sets the name of the screen.
		/// </summary>
		/// <value>
		/// The title.
		/// </value>
		public string WindowTitle { get; set; }

		/// <summary>
		/// List of controls in a linear hierarchy.
		/// </summary>
		private List<DesignConsoleControl> controls = new List<DesignConsoleControl>();
		
		public void RemoveAllControls()
		{
			// Empties the list, so the screen draws nothing until controls are added again.
			controls.Clear();
		}
		
		public void AddControl(DesignConsoleControl control)
		{
			controls.Add(control);
		}
		
		/// <summary>
		/// The context object is stored with the button; handlers read it back from the click
		/// parameters, as the save screen does with slot numbers.
		/// </summary>
		public void AddButton(string title, DesignConsoleButtonControl.ClickWithParameters click, object context = null)
		{
			controls.Add(new DesignConsoleButtonControl(title, click, context));
		}
		
		public void AddButton(string title, DesignConsoleButtonControl.ClickWithNoParameters click)
		{
			controls.Add(new DesignConsoleButtonControl(title, click));
		}
		
		public void AddButton(Func<string> titleGetter, DesignConsoleButtonControl.ClickWithParameters click, object context = null)
		{
			controls.Add(new DesignConsoleButtonControl(titleGetter, click, context));
		}
		
		/// <summary>
		/// Takes a fixed starting value; the next overload takes a getter instead, which the main
		/// screen's time scale slider uses to read Time.timeScale.
		/// </summary>
		public void AddSlider(string label, float min, float max, float value, DesignConsoleSliderControl.OnChanged changed)
		{
			controls.Add(new DesignConsoleSliderControl(label, min, max, value, changed, null));
		}
		
		public void AddSlider(string label, float min, float max, DesignConsoleSliderControl.GetValue value, DesignConsoleSliderControl.OnChanged changed)
		{
			controls.Add(new DesignConsoleSliderControl(label, min, max, value, changed, null));
		}

		public void AddSlider(string label, float min, float max, DesignConsoleSliderControl.FloatReferenceGetter getReference)
		{
			// Turns one ref-access callback into a getter and a setter: the getter copies the
			// referenced float into ret, and the setter writes newValue through the same
			// reference. If getReference never invokes its callback, the getter yields 0.
			controls.Add(new DesignConsoleSliderControl(label, min, max, delegate() {
			
				float ret = 0.0f;
				
				getReference(delegate(ref float val) {
					ret = val;
				});
				
				return ret;
				
			}, delegate(float newValue) {
			
				getReference(delegate(ref float val) {
					val = newValue;
				});
				
			}, null));
		}
		
		public void AddIntSlider(string label, int min, int max, int value, DesignConsoleSliderControl.OnChanged changed)
		{
			// Same as a float slider, but with IntDisplayer as the display formatter.
			DesignConsoleSliderControl control = new DesignConsoleSliderControl(label, min, max, value, changed, DesignConsoleSliderControl.IntDisplayer);
			controls.Add(control);
		}

		public void AddOtherSlider(string label, float min, float max, float value, DesignConsoleSliderControl.OnChanged changed, Func<float, string> displayFormatter)
		{
			DesignConsoleSliderControl control = new DesignConsoleSliderControl(label, min, max, value, changed, displayFormatter);
			controls.Add(control);
		}
		
		public void AddDynamicRangeSlider(string label, float value, DesignConsoleSliderControl.OnChanged changed)
		{
			float min = 0.0f;
			// The range scales with the start value: 2.5 gives 0 to 25, while 0 would give an
			// empty range, so max falls back to 0.1.
			float max = value * 10.0f;
			if(max == 0.0)
			{
				max = 0.1f;
			}
			
			AddSlider(label, min, max, value, changed);
		}
		
		public void AddFloatTextField(string label, float min, float max, DesignConsoleSliderControl.GetValue getValue, DesignConsoleSliderControl.OnChanged setValue)
		{
			DesignConsoleTextFieldControl control = new DesignConsoleTextFieldControl(label,
																					  delegate
																					  {
																					  	return getValue().ToString();
																					  }, delegate(string text)
		                                                                              {
																					  	float val;
																					  	// Both bounds are inclusive; text that fails to
																					  	// parse or lies outside them is dropped without
																					  	// calling setValue, so with 0 to 1, "1" is set and
																					  	// "1.5" is ignored. float.TryParse follows the
																					  	// current culture's number format.
																					  	if(float.TryParse(text, out val) && val >= min && val <= max)
																						{
																							setValue(val);
																						}
																					});
			controls.Add(control);
		}
		
		/// <summary>
		/// Matches the signature of int.TryParse and ulong.TryParse, so those method groups can be
		/// passed as parsers.
		/// </summary>
		public delegate bool NumberTryParser<T>(string text, out T value);
		
		public void AddIntTextField(string label, Func<int> getValue, Action<int> setValue, int min = int.MinValue, int max = int.MaxValue)
		{
			// The defaults allow the whole int range, so only text that fails to parse is
			// rejected.
			AddNumericTextField<int>(label, getValue, setValue, min, max, int.TryParse);
		}
		
		public void AddULongTextField(string label, Func<ulong> getValue, Action<ulong> setValue, ulong min = 0, ulong max = ulong.MaxValue)
		{
			// Negative text fails ulong.TryParse, so it never reaches setValue.
			AddNumericTextField<ulong>(label, getValue, setValue, min, max, ulong.TryParse);
		}
		
		public void AddNumericTextField<T>(string label, Func<T> getValue, Action<T> setValue, T min, T max, NumberTryParser<T> parser) where T : IComparable<T>
		{
			DesignConsoleTextFieldControl control = new DesignConsoleTextFieldControl(label,
																					  delegate
																					  {
																					  	return getValue().ToString();
																					  }, delegate(string text)
		                                                                              {
																					  	T val;
		                                                                              	
																					  	// CompareTo keeps both bounds inclusive, as in the
																					  	// float field.
																					  	if(parser(text, out val) && val.CompareTo(min) >= 0 && val.CompareTo(max) <= 0)
																						{
																							setValue(val);
																						}
																					});
			controls.Add(control);
		}
		
		public void AddToggle(string label, bool value, DesignConsoleToggleControl.OnChanged changed)
		{
			controls.Add(new DesignConsoleToggleControl(label, value, changed));
		}
		
		public void AddToggle(string label, DesignConsoleToggleControl.GetValue value, DesignConsoleToggleControl.OnChanged changed)
		{
			controls.Add(new DesignConsoleToggleControl(label, value, changed));
		}
		
		public void AddText(string text, bool selectable = false)
		{
			controls.Add(new DesignConsoleTextControl(text, selectable));
		}
		
		public void AddText(Func<string> text, bool selectable = false)
		{
			controls.Add(new DesignConsoleTextControl(text, selectable));
		}
		
		public void AddText(string label, string text, bool selectable = false)
		{
			controls.Add(new DesignConsoleTextControl(label, text, selectable));
		}
		
		public void AddText(string label, Func<string> text, bool selectable = false)
		{
			controls.Add(new DesignConsoleTextControl(label, text, selectable));
		}
		
		public void AddTextField(string labelOrNull, string text, Action<string> changed)
		{
			controls.Add(new DesignConsoleTextFieldControl(labelOrNull, text, changed));
		}
		
		public void AddTextField(string labelOrNull, Func<string> value, Action<string> changed)
		{
			controls.Add(new DesignConsoleTextFieldControl(labelOrNull, value, changed));
		}
		
		public void AddSelectionGrid(string labelOrNull, int selected, string[] options, DesignConsoleSelectionGridControl.OnChanged changed, int width = -1)
		{
			controls.Add(new DesignConsoleSelectionGridControl(labelOrNull, selected, options, changed, width));
		}
		
		public void AddEnumSelectionGrid<T>(string labelOrNull, T selected, Action<T> changed, int width = -1)
		{
			// The grid index is the value's place among the enum's values, which need not be 0 to N-1.
			Array values = Enum.GetValues(typeof(T));
			// Array.IndexOf yields -1 when selected is not among the values. The change handler
			// maps the chosen index back through the same values array.
			controls.Add(new DesignConsoleSelectionGridControl(labelOrNull, Array.IndexOf(values, selected), Enum.GetNames(typeof(T)), delegate(int i) { changed((T)values.GetValue(i)); }, width));
		}
		
		public void AddEnumSelectionGrid<T>(string labelOrNull, T? selected, Action<T> changed, Action changedToNull, int width = -1) where T : struct
		{
			string[] options = Enum.GetNames(typeof(T));
			// Grows the array by one and shifts the names right; Array.Copy handles the
			// overlapping ranges, which leaves slot 0 free for the unset entry.
			Array.Resize(ref options, options.Length + 1);
			Array.Copy(options, 0, options, 1, options.Length - 1);
			options[0] = "[Unset]";
			
			int selectedVal;
			if(selected == null)
			{
				selectedVal = 0;
			}
			else
			{
				// Here the index is the enum's numeric value plus one: for an enum with A=0 and
				// B=1, the options are [Unset], A, B, and B selects index 2.
				selectedVal = (int)(object)selected + 1;
			}
			
			DesignConsoleSelectionGridControl.OnChanged onChanged = delegate(int i) {
				
				// Index 0 reports null; any other index is reduced by one and converted back to T.
				if(i == 0) { changedToNull(); } else { changed((T)(object)(i - 1)); }
			
			};
			
			controls.Add(new DesignConsoleSelectionGridControl(labelOrNull, selectedVal, options, onChanged, width));
		}
		
		public void AddGroup(DesignConsoleControlGroup.ShouldBeVisibleChecker shouldBeVisible, params DesignConsoleControl[] controlsInGroup)
		{
			controls.Add(new DesignConsoleControlGroup(shouldBeVisible, controlsInGroup));
		}
		
		/// <summary>
		/// This function prints the Screen's title and then causes all its controls to draw.
		/// </summary>
		public virtual void OnGUI(DesignConsoleDisplayer displayer)
		{
			// The count is read once before the loop, so a control added while drawing waits for
			// the next call.
			for(int i = 0, end = controls.Count; i < end; i++)
			{
				controls[i].OnGUI(displayer, this);
			}
		}
		
		/// <summary>
		/// Called when this screen is pushed onto the designer..
		/// </summary>
		public virtual void OnPush()
		{
		}

		/// <summary>
		/// Called when the screen is popped off the designer.
		/// </summary>
		public virtual void OnPop()
		{
		}
		
		public virtual void OnDisappear()
		{
		}
		
		/// <summary>
		/// Empty by default; the main and save screens override it to refresh text that depends on
		/// PlayerPrefs.
		/// </summary>
		public virtual void OnAppear()
		{
		}
		
		public virtual void OnHide()
		{
		}
		
		public virtual void OnShow()
		{
		}
	}
}
