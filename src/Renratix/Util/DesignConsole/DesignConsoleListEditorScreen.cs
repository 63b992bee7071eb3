/*
 * Builds an editor screen for a list that may be null, with per-item fields, optional delete
 * buttons, and buttons to add an item, create an empty list or set the list to null. Structural
 * changes update Data and rebuild the screen by popping it and pushing a fresh instance. The
 * setter receives Data when the screen is hidden or popped.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Renratix.Util.DesignConsole {
	public class DesignConsoleListEditorScreen : DesignConsoleEditorScreen {
		private bool ItemDeletionEnabled;
		private IList Data;
		private Action<object> Setter;

		public DesignConsoleListEditorScreen(string name, IList data, Type elementType, Action<object> setter, Type listType)
			: base(name) {
			Data = data;
			Setter = setter;
			var repushScreen = new Action<DesignConsoleButtonControl.ButtonClickParameters>((parameters) => {
				parameters.Displayer.PopScreen();
				parameters.Displayer.PushScreen(new DesignConsoleListEditorScreen(name, Data, elementType, Setter, listType));
			});

			if (data == null) {
				AddText("List is null");
				AddButton("Create Empty List",
					(parameters) => {
						// listType must have a public parameterless constructor for
						// Activator.CreateInstance.
						var newList = (IList)Activator.CreateInstance(listType);
						Data = newList;
						repushScreen(parameters);
					});
			} else {
				for (int i = 0, count = data.Count; i < count; ++i) {
					int idx = i;
					AddField("[" + idx + "]", elementType, () => data[idx], (value) => data[idx] = value);

					// Delete buttons appear only while the deletion toggle is on, and each rebuilt
					// screen starts with it off.
					AddGroup(() => ItemDeletionEnabled,
						new DesignConsoleButtonControl("Delete [" + idx + "]", (parameters) => {
							Data.RemoveAt(idx);
							repushScreen(parameters);
						}));
				}

				AddButton(
					"Add Item",
					(parameters) => {
						data.Add(CreateEmptyInstance(elementType));
						repushScreen(parameters);
					});

				AddButton(
					"Delete list (set to null)",
					(parameters) => {
						Data = null;
						repushScreen(parameters);
					});

				AddToggle("Enable Item Deletion", false,
					(b) => ItemDeletionEnabled = b);
			}
		}

		public override void OnPop() {
			if (Setter != null) {
				Setter(Data);
			}
		}

		public override void OnHide() {
			if (Setter != null) {
				Setter(Data);
			}
		}
	}
}
