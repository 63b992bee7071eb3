using System.Collections;

namespace Renratix.Util {
	public static class CoroutineUtil {
		/// <summary>
		/// Extension form of ThreadingUtil.FlattenCoroutine.
		/// </summary>
		public static IEnumerator FlattenCoroutine(this IEnumerator coroutine) {
			return ThreadingUtil.FlattenCoroutine(coroutine);
		}
	}
}
