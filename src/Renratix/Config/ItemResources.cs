/*
 * A MonoBehaviour that stores an item's icon Sprite in slot 0 of its serialized storage.
 */
using UnityEngine;

namespace Renratix.Config {
	public class ItemResources : ResourceScript {
		private const int IconIndex = 0;

		public Sprite Icon {
			set { this.StoreItem(IconIndex, value); }
			get { return this.FetchItem<Sprite>(IconIndex); }
		}
	}
}
