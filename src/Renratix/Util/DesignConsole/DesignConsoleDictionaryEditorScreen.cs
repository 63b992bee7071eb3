/*
 * Builds an editor screen for a dictionary, with one field per existing key that writes edits
 * straight into it. A text box and an Add Item button insert a new key with an empty value, then
 * reopen the screen so the entry appears.
 */
using System;
using System.Collections;

namespace Renratix.Util.DesignConsole
{
	internal class DesignConsoleDictionaryEditorScreen : DesignConsoleEditorScreen
	{

		public DesignConsoleDictionaryEditorScreen(string name, IDictionary data, Type valueType) : base(name)
		{
			foreach (var key in data.Keys)
			{
				AddField(key.ToString(), valueType, () => data[key], (value) => data[key] = value);
			}

			var newItemKey = new DesignConsoleTextFieldControl("New Key", string.Empty);
			AddControl(newItemKey);
			AddButton(
				"Add Item",
				(parameters) => {
					// The entered text is converted to the dictionary's key type.
					var generics = data.GetType().GetGenericArguments();
					// For a non-generic dictionary the raw text is used as the key.
					object newKey = generics.Length == 2 ? System.ComponentModel.TypeDescriptor.GetConverter(generics[0]).ConvertFromInvariantString(newItemKey.Text) : newItemKey.Text;
					// An existing key is not overwritten; the text box is cleared instead.
					if (data.Contains(newKey))
					{
						newItemKey.Text = string.Empty;
						return;
					}
					data[newKey] = CreateEmptyInstance(valueType);
					parameters.Displayer.PopScreen();
					parameters.Displayer.PushScreen(new DesignConsoleDictionaryEditorScreen(name, data, valueType));
				});
		}
	}
}
