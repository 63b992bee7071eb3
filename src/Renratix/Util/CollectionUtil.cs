using System.Collections.Generic;

namespace Renratix.Util {
	/// <summary>
	/// Stack (end of the list) and queue (front of the list) helpers on plain lists.
	/// </summary>
	public static class CollectionUtil {
		public static void Push<T>(this List<T> list, T item) {
			list.Add(item);
		}

		public static T Pop<T>(this List<T> list) {
			T item = list[list.Count - 1];
			list.RemoveAt(list.Count - 1);
			return item;
		}

		public static T Peek<T>(this List<T> list) {
			return list[list.Count - 1];
		}

		public static void Enqueue<T>(this List<T> list, T item) {
			list.Add(item);
		}

		public static T Dequeue<T>(this List<T> list) {
			T item = list[0];
			list.RemoveAt(0);
			return item;
		}
	}
}
