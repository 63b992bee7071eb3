/*
 * Builds an editor screen for a fixed-length array, with one field per element that reads and
 * writes that slot in place. When a setter is given, Add Item builds a copy one longer, hands it
 * to the setter and reopens the screen on it.
 */
using System;

namespace Renratix.Util.DesignConsole {
	internal class DesignConsoleArrayEditorScreen : DesignConsoleEditorScreen {

		public DesignConsoleArrayEditorScreen(string name, Array data, Type elementType, System.Action<object> setter) : base(name) {
			for (int i = 0, count = data.Length; i < count; ++i) {
				// Each closure captures its own copy of the index rather than the shared loop
				// variable.
				int idx = i;
				AddField("[" + idx + "]", elementType, () => data.GetValue(idx), (value) => data.SetValue(value, idx));
			}

			if (setter != null) {
				AddButton(
					"Add Item",
					(parameters) => {
						Array newArrayData = Array.CreateInstance(elementType, data.Length + 1);
						Array.Copy(data, newArrayData, data.Length);
						newArrayData.SetValue(CreateEmptyInstance(elementType), data.Length);
						setter(newArrayData);
						parameters.Displayer.PopScreen();
						parameters.Displayer.PushScreen(new DesignConsoleArrayEditorScreen(name, newArrayData, elementType, setter));
					});
			}
		}
	}
}
