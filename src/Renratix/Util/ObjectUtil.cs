using System.Text;

namespace Renratix.Util {
	public static class ObjectUtil {
		/// <summary>
		/// The UTF-8 bytes of the string.
		/// </summary>
		public static byte[] GetBytes(this string str) {
			return Encoding.UTF8.GetBytes(str);
		}

		public static string GetString(this byte[] bytes) {
			return Encoding.UTF8.GetString(bytes);
		}

		public static bool ByteArraysAreEqual(byte[] a, byte[] b) {
			if (a == b) {
				return true;
			}
			if (a == null || b == null || a.Length != b.Length) {
				return false;
			}
			for (int i = 0; i < a.Length; i++) {
				if (a[i] != b[i]) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Equals that treats two nulls as equal.
		/// </summary>
		public static bool IsEqual(object a, object b) {
			return a == null ? b == null : a.Equals(b);
		}
	}
}
