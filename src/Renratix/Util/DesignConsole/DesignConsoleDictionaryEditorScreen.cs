using System;
using System.Collections;

namespace Renratix.Util.DesignConsole
{
	internal class DesignConsoleDictionaryEditorScreen : DesignConsoleEditorScreen
	{

		public DesignConsoleDictionaryEditorScreen(string name, IDictionary data, Type valueType) : base(name)
		{
			// Keys are shown with ToString, so two keys with the same text look alike here.
			foreach (var key in data.Keys)
			{
				AddField(key.ToString(), valueType, () => data[key], (value) => data[key] = value);
			}

			var newItemKey = new DesignConsoleTextFieldControl("New Key", string.Empty);
			AddControl(newItemKey);
			AddButton(
				"Add Item",
				(parameters) => {
					// A duplicate key is not added; the entered text is cleared instead.
					if (data.Contains(newItemKey.Text))
					{
						newItemKey.Text = string.Empty;
						return;
					}
					// The key is always stored as a string, whatever key type the dictionary
					// holds.
					data[newItemKey.Text] = CreateEmptyInstance(valueType);
					parameters.Displayer.PopScreen();
					parameters.Displayer.PushScreen(new DesignConsoleDictionaryEditorScreen(name, data, valueType));
				});
		}
	}
}
