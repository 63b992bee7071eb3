/*
 * Builds inventory items by trying registered factories first, then making a plain InventoryItem
 * for type "generic"; any other type yields null, so the entry is skipped. Lookups return items of
 * a given type, including subclasses, ordered by SortOrder.
 */
using Renratix.Adventure;
using Renratix.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Renratix.Config {
	public class InventoryItemDatabase : ItemDatabase<InventoryItem> {
		public InventoryItemDatabase(List<object> list, ConfigurationFile config)
			: base(list, config) {
		}

		protected override InventoryItem MakeItem(int index, string type, Dictionary<string, object> dict, ConfigurationFile config) {
			// Factories go first so they can supply subclasses for any type, "generic" included.
			var superItem = base.MakeItem(index, type, dict, config);
			if (superItem != null) {
				return superItem;
			}
			if (type == "generic") {
				return new InventoryItem(dict, index);
			}
			return null;
		}

		/// <summary>
		/// Cache keyed by requested type; cached arrays are handed out directly to every caller.
		/// </summary>
		private Dictionary<Type, InventoryItem[]> typeToItemList = new Dictionary<Type, InventoryItem[]>();

		/// <summary>
		/// Sorted enumeration of items being of the supplied type.
		/// </summary>
		public T[] GetItems<T>()
			where T : InventoryItem {
			T[] castResult = typeToItemList.Get(typeof(T), null) as T[];
			if (castResult == null) {
				// OfType includes subclasses of T.
				castResult = this.items.Values.OfType<T>().OrderBy((T i) => i.SortOrder).ToArray();
				typeToItemList[typeof(T)] = castResult;
			}
			return castResult;
		}

		/// <summary>
		/// Sorted enumeration of items being of the supplied type.
		/// </summary>
		public InventoryItem[] GetItems(Type type) {
			InventoryItem[] items = typeToItemList.Get(type, null);
			if (items == null) {
				InventoryItem[] resultItems = this.items.Values
					.Where((InventoryItem i) => type.IsAssignableFrom(i.GetType()))
					.OrderBy((InventoryItem i) => i.SortOrder)
					.ToArray();
				// Array.CreateInstance gives the array the requested runtime element type, so a
				// caller can cast the result to that array type; the type must derive from
				// InventoryItem or the cast throws.
				items = (InventoryItem[])Array.CreateInstance(type, resultItems.Length);
				resultItems.CopyTo(items, 0);
			}
			return items;
		}
	}
}
