/*
 * Base for reflection-driven editor screens. AddField and AddProperty turn a member of an object
 * into getter and setter delegates, and the general AddField picks a control from the member's
 * type. Arrays, lists, dictionaries and other class types become buttons that push nested editor
 * screens. Their name, getter and type data travel in an object[] context that the matching Browse
 * method unpacks by position. Button titles are stored as delegates and re-evaluated in OnAppear,
 * so counts refresh when this screen is shown again.
 */
using UnityEngine;
using System.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Renratix.Config;

namespace Renratix.Util.DesignConsole
{
    [System.Obsolete("Use the version within Renratix.Config instead.")]
    public abstract class DesignConsoleEditorScreen : DesignConsoleScreen
    {
        /// <summary>
        /// Maps each collection or object button to its title delegate; it stays null until the
        /// first such button is added.
        /// </summary>
        private Dictionary<DesignConsoleButtonControl, Func<string>> RenamableButtons;

        public DesignConsoleEditorScreen(string name)
            : base(name)
        {
        }
        private void AddCollectionButton(Func<string> title, DesignConsoleButtonControl.ClickWithParameters callback, object context)
        {
            if (this.RenamableButtons == null)
            {
                this.RenamableButtons = new Dictionary<DesignConsoleButtonControl, Func<string>>();
            }
            var button = new DesignConsoleButtonControl(title(), callback, context);
            AddControl(button);
            // Each button is a new instance, so this assignment always adds a new entry rather
            // than replacing one.
            this.RenamableButtons[button] = title;
        }
        
        /// <summary>
        /// Titles are recomputed when the screen reappears; a list that grew from 3 to 4 items then
        /// reads "(list of 4 items)". For lists and dictionaries the title reads the instance
        /// captured when the field was added, while arrays call getValue again.
        /// </summary>
        public override void OnAppear()
        {
            if (this.RenamableButtons != null)
            {
                foreach (KeyValuePair<DesignConsoleButtonControl, System.Func<string>> each in this.RenamableButtons)
                {
                    each.Key.Title = each.Value();
                }
            }
        }
        protected void AddField(object item, FieldInfo field)
        {
            float min, max;
            GetRange(field, out min, out max);
            Action<object> setter;
            // Readonly fields get no setter, which routes simple types to read-only text below.
            if (field.IsInitOnly)
            {
                setter = null;
            }
            else
            {
                setter = (object value) => field.SetValue(item, value);
            }
            AddField(field.Name, field.FieldType, () => field.GetValue(item), setter, min, max);
        }

        protected void AddProperty(object item, PropertyInfo property)
        {
            float min, max;
            GetRange(property, out min, out max);

            Func<object> getValue;
            if (property.GetGetMethod() != null)
            {
                getValue = () => property.GetGetMethod().Invoke(item, new object[] { });
            }
            else
            {
                getValue = null;
            }

            Action<object> setter;
            if (property.GetSetMethod() != null)
            {
                // GetSetMethod with no arguments returns only a public set accessor, so properties
                // with a non-public setter are treated as read-only.
                setter = (object value) => property.GetSetMethod().Invoke(item, new[] { value });
            }
            else
            {
                setter = null;
            }
            AddField(property.Name, property.PropertyType, getValue, setter, min, max);
        }

        /// <summary>
        /// Collection types are checked before the setter, so read-only collections stay browsable;
        /// NaN min and max mean the member had no range.
        /// </summary>
        protected void AddField(string name, System.Type type, Func<object> getValue, Action<object> setter, float min = float.NaN, float max = float.NaN)
        {
            if (type.IsArray)
            {
                // Context layout is name, getter, element type, setter, matching the indices
                // BrowseArray reads back.
                AddCollectionButton(() => { var currentArray = (Array)getValue(); return name + (currentArray == null ? " (null array)" : " (array of " + currentArray.Length + " items)"); }, BrowseArray, new object[] { name, getValue, type.GetElementType(), setter });
            }
            else if (typeof(IList).IsAssignableFrom(type))
            {
                var currentValue = (IList)getValue();
                System.Type elementType;
                var generics = type.GetGenericArguments();
                // Picks the element type from the generic argument, else from the first element,
                // else object; List<int> gives int, and an empty non-generic list gives object.
                if (generics != null && generics.Length == 1)
                {
                    elementType = generics[0];
                }
                else if (currentValue != null && currentValue.Count > 0)
                {
                    elementType = currentValue[0].GetType();
                }
                else
                {
                    elementType = typeof(object);
                }
                AddCollectionButton(() => name + (currentValue == null ? " (null list)" : " (list of " + currentValue.Count + " items)"), BrowseList, new object[] { name, getValue, elementType, setter, type });
            }
            else if (typeof(IDictionary).IsAssignableFrom(type))
            {
                var currentValue = (IDictionary)getValue();
                System.Type valueType;
                var generics = type.GetGenericArguments();
                // For generic dictionaries the value type is the second type argument;
                // Dictionary<string, int> gives int.
                if (generics != null && generics.Length == 2)
                {
                    valueType = generics[1];
                }
                else if (currentValue != null && currentValue.Count > 0)
                {
                    valueType = currentValue.Values.Cast<object>().First().GetType();
                }
                else
                {
                    valueType = typeof(object);
                }
                AddCollectionButton(() => name + (currentValue == null ? " (null dictionary)" : " (dictionary of " + currentValue.Count + " items)"), BrowseDictionary, new object[] { name, getValue, valueType });
            }
            else if (setter == null)
            {
                // With no setter the value is formatted once into fixed text when the control is
                // built.
                AddText("<b>" + name + "</b>: " + getValue(), false);
            }
            else if (type == typeof(string))
            {
                AddTextField(name, () => (string)getValue() ?? string.Empty, value => setter(value));
            }
            else if (type == typeof(bool))
            {
                AddToggle(name, (bool)getValue(), value => setter(value));
            }
            else if (type == typeof(float))
            {
                // Missing range bounds widen to the full float range.
                AddFloatTextField(name, float.IsNaN(min) ? float.MinValue : min, float.IsNaN(max) ? float.MaxValue : max, () => (float)getValue(), value => setter(value));
            }
            else if (type == typeof(int))
            {
                if (!float.IsNaN(min))
                {
                    // With a Range attribute, ints get a slider whose float bounds are truncated;
                    // Range(0.5, 10.9) gives 0..10.
                    AddIntSlider(name, (int)min, (int)max, (int)getValue(), value => setter((int)value));
                }
                else
                {
                    AddIntTextField(name, () => (int)getValue(), value => setter(value), int.MinValue, int.MaxValue);
                }
            }
            else if (type.IsClass)
            {
                // Inside array and list editor screens the title also shows the element's string
                // form, so entries can be told apart.
                Func<string> title = () => { string text = name; if (this is DesignConsoleArrayEditorScreen || this is DesignConsoleListEditorScreen) text += " " + getValue(); return text; };
                AddCollectionButton(title, BrowseObject, new object[] { name, getValue });
            }
            else
            {
                // Remaining value types such as enums, structs and other primitives end up here as
                // text that is not editable.
                AddText("<b>" + name + "</b> (" + type + "): " + getValue());
            }
        }
        protected void BrowseArray(DesignConsoleButtonControl.ButtonClickParameters parameters)
        {
            var contexts = (object[])parameters.Context;
            var name = (string)contexts[0];
            var getValue = (Func<object>)contexts[1];
            var elementType = (System.Type)contexts[2];
            var setter = (Action<object>)contexts[3];
            parameters.Displayer.PushScreen(new DesignConsoleArrayEditorScreen(WindowTitle+"->" + name, (Array)getValue(), elementType, setter));
        }
        protected void BrowseList(DesignConsoleButtonControl.ButtonClickParameters parameters)
        {
            var contexts = (object[])parameters.Context;
            var name = (string)contexts[0];
            var getValue = (Func<object>)contexts[1];
            var elementType = (System.Type)contexts[2];
            var setter = (Action<object>)contexts[3];
            var listType = (System.Type)contexts[4];
            parameters.Displayer.PushScreen(new DesignConsoleListEditorScreen(WindowTitle + "->" + name, (IList)getValue(), elementType, setter, listType));
        }
        protected void BrowseDictionary(DesignConsoleButtonControl.ButtonClickParameters parameters)
        {
            var contexts = (object[])parameters.Context;
            var name = (string)contexts[0];
            var getValue = (Func<object>)contexts[1];
            var elementType = (System.Type)contexts[2];
            parameters.Displayer.PushScreen(new DesignConsoleDictionaryEditorScreen(WindowTitle + "->" + name, getValue() as IDictionary, elementType));
        }
        protected void BrowseObject(DesignConsoleButtonControl.ButtonClickParameters parameters)
        {
            var contexts = (object[])parameters.Context;
            var name = (string)contexts[0];
            var getValue = (Func<object>)contexts[1];
            parameters.Displayer.PushScreen(new DesignConsoleConfigurationFileItemScreen(WindowTitle + "->" + name, getValue()));
        }

        /// <summary>
        /// Reads only a RangeAttribute declared on the member itself (inherit is false) and uses
        /// the first one found; it returns whether one was found.
        /// </summary>
        protected static bool GetRange(MemberInfo field, out float min, out float max)
        {
            var ranges = (RangeAttribute[])field.GetCustomAttributes(typeof(RangeAttribute), false);
            if (ranges.Length > 0)
            {
                min = ranges[0].min;
                max = ranges[0].max;
                return true;
            }
            else
            {
                min = max = float.NaN;
                return false;
            }
        }

        protected static object CreateEmptyInstance(System.Type type)
        {
            if (type.IsClass)
            {
                // Looks only for a public parameterless constructor; a class without one yields
                // null.
                var constructor = type.GetConstructor(System.Type.EmptyTypes);
                if (constructor != null)
                {
                    return constructor.Invoke(new object[] {});
                }
                return null;
            }
            else
            {
                // Value types always have a default instance, so Activator can create one with no
                // arguments.
                return Activator.CreateInstance(type);
            }
        }
    }
}
