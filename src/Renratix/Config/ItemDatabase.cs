/*
 * Generic base that turns a list of config entries into items keyed by ID, each built by the
 * overridable MakeItem, which by default tries registered static factories in order. Entries that
 * are not dictionaries, throw, or yield null are logged and skipped. A duplicate ID replaces the
 * earlier item. The database enumerates its items and looks them up by ID.
 */
using Renratix.Util;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Renratix.Config {
	public abstract class ItemDatabase<T> : IEnumerable<T>
		where T : Item {
		public delegate T ItemFactory(int index, string type, Dictionary<string, object> dict, ConfigurationFile config);

		/// <summary>
		/// Initialized here so a null definition list leaves an empty database.
		/// </summary>
		protected Dictionary<string, T> items = new Dictionary<string, T>();

		public ItemDatabase(IEnumerable<object> itemDefinitions, ConfigurationFile config) {
			if (itemDefinitions == null) {
				UnityEngine.Debug.LogWarning("No item data in configuration file for " + typeof(T).Name + ". Game may not work properly if it requires this type of items.");
			} else {
				this.items = new Dictionary<string, T>();
				// Index counts accepted entries only; for entries [dict, "x", dict that throws,
				// dict] the items get 0 and 1.
				var index = 0;

				foreach (var itemDefinition in itemDefinitions) {
					var entry = itemDefinition as Dictionary<string, object>;
					if (entry == null) {
						continue;
					}
					// Type may be null and is passed to MakeItem as is.
					String type = entry.Get("type", null as string);
					T item = null;
					try {
						item = MakeItem(index, type, entry, config);
					} catch (Exception ex) {
						UnityEngine.Debug.LogWarning("Failed to make item: " + ex);
						continue;
					}
					if (item == null) {
						UnityEngine.Debug.Log("Failed to make item: " + entry.Get("name", "<No name>")
							+ " (" + entry.Get("id", "<No ID>") + ") of type " + entry.Get("type", "<No Type>"));
						continue;
					}
					string key = item.ID;
					T existingItem;
					// A reused ID is logged and the later item replaces the earlier one, while the
					// index still advances.
					if (items.TryGetValue(key, out existingItem)) {
						UnityEngine.Debug.LogError("ID " + key + " is being reused. "
							+ existingItem.Name + " is being replaced by " + item.Name);
					}
					this.items[key] = item;
					++index;
				}
			}
		}
		public T Get(string id) {
			if (id == null) {
				return null;
			}
			return this.items.Get(id, null);
		}
		public TResult Get<TResult>(string id) where TResult : T {
			return Get(id) as TResult;
		}

		#region IEnumerable<Item>

		System.Collections.IEnumerator IEnumerable.GetEnumerator() {
			return this.items.Values.GetEnumerator();
		}

		/// <summary>
		/// Order follows the dictionary's values, not SortOrder, so callers needing order must
		/// sort.
		/// </summary>
		public IEnumerator<T> GetEnumerator() {
			return this.items.Values.GetEnumerator();
		}

		#endregion

		public int Count {
			get { return this.items.Count; }
		}

		public virtual void Unload() {
		}

		#region Item factories

		/// <summary>
		/// Being a static of a generic class, each ItemDatabase&lt;T&gt; keeps its own list, and
		/// factories must be added before that database is constructed.
		/// </summary>
		private static List<ItemFactory> ItemFactories = new List<ItemFactory>();

		public static void AddItemFactory(ItemFactory factory) {
			ItemFactories.Add(factory);
		}
		protected virtual T MakeItem(int index, string type, Dictionary<string, object> dict, ConfigurationFile config) {
			foreach (var factory in ItemFactories) {
				// The first non-null result in registration order wins; null means no factory
				// handled the entry.
				T result = factory(index, type, dict, config);
				if (result != null) {
					return result;
				}
			}
			return null;
		}
		#endregion
	}

}
