/*
 * A MonoBehaviour holding a serialized array of Unity objects by slot, which subclasses expose as
 * typed properties.
 */
using UnityEngine;

namespace Renratix.Config {
	public class ResourceScript : MonoBehaviour {
		[SerializeField]
		private UnityEngine.Object[] storage;

		protected T FetchItem<T>(int index) where T : UnityEngine.Object {
			// An index past the end or a wrong type gives null; the index must not be negative.
			if (storage == null || index >= storage.Length) {
				return null;
			} else {
				return storage[index] as T;
			}
		}

		protected void StoreItem(int index, UnityEngine.Object value) {
			if (storage == null) {
				// The array grows to index + 1; for example, length 1 and index 3 give length 4,
				// with slots 1 and 2 null.
				storage = new UnityEngine.Object[index + 1];
			}
			if (index >= storage.Length) {
				System.Array.Resize(ref storage, index + 1);
			}
			storage[index] = value;
		}
	}
}
