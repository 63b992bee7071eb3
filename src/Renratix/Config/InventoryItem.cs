/*
 * Defines a config item sold through store bundles. Its preferred store item IDs come from the
 * comma-separated "storeItems" config value or, when that is absent, are found lazily by scanning
 * every StoreItemBundle that includes it. The lookup helpers pick from that list by clamped index,
 * by first unlocked and visible bundle, or by first existing bundle.
 */
using System.Collections.Generic;
using Renratix.Adventure;
using Renratix.Saving;
using System.Linq;
using Renratix.Util;
using UnityEngine;

namespace Renratix.Config {
	public class InventoryItem : Item {
		private string[] preferredStoreItems;
		public string[] PreferredStoreItems {
			get {
				if (preferredStoreItems == null) {
					// This is computed once and cached, including an empty array, and needs
					// ConfigurationFile.Instance.Store to be populated at first access.
					preferredStoreItems = ConfigurationFile.Instance.Store.OfType<StoreItemBundle>().Where(delegate(StoreItemBundle item) {
						return item.IncludesItem(this);
					}).Select((StoreItemBundle item) => item.ID).ToArray();
				}
				return preferredStoreItems;
			}
		}

		public virtual bool UnlimitedUse { get { return false; } }
		public string CustomData { get; private set; }

		public InventoryItem(Dictionary<string, object> dict, int sortOrder)
			: base(dict, sortOrder) {
			var storeItems = dict.GetList<string>("storeItems", ',');
			if (storeItems != null) {
				// Setting the list here skips the lazy store scan.
				preferredStoreItems = storeItems.Cast<string>().ToArray();
			}
			CustomData = dict.Get<string, string, object>("customData", "");
		}

		public virtual string AwardString { get { return Name; } }

		public StoreItem GetStoreItemAtIndex(int index) {
			// An empty list gives null; otherwise the index is clamped, so with three IDs, -1
			// picks 0 and 5 picks 2.
			if (PreferredStoreItems.Length == 0) {
				return null;
			}
			index = Mathf.Clamp(index, 0, PreferredStoreItems.Length - 1);
			StoreItem item = ConfigurationFile.Instance.Store.Get(PreferredStoreItems[index]);
			return item;
		}

		/// <summary>
		/// Returns the first listed ID that resolves to a StoreItemBundle unlocked and not hidden
		/// for the given save game, which may be null.
		/// </summary>
		public StoreItem GetStoreItem(ISaveGameBase saveGame = null) {
			foreach (var storeItemID in PreferredStoreItems) {
				var storeItem = ConfigurationFile.Instance.Store.Get<StoreItemBundle>(storeItemID);
				if (storeItem != null && storeItem.GetUnlocked(saveGame, null) && !storeItem.GetHidden(saveGame, null)) {
					return storeItem;
				}
			}
			return null;
		}
		/// <summary>
		/// Falls back to the first listed ID that resolves to a bundle at all, ignoring the
		/// unlocked and hidden state.
		/// </summary>
		public StoreItem GetStoreItemIncludingUnavailable(ISaveGameBase saveGame = null) {
			StoreItem availableStoreItem = GetStoreItem(saveGame);
			if (availableStoreItem != null) {
				return availableStoreItem;
			}
			StoreItemDatabase store = ConfigurationFile.Instance.Store;
			foreach (var storeItemID in PreferredStoreItems) {
				var storeItem = store.Get<StoreItemBundle>(storeItemID);
				if (storeItem != null) {
					return storeItem;
				}
			}
			return null;
		}
	}
}
