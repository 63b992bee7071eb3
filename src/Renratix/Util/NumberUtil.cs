/*
 * Tests a double against zero; NaN counts as non-zero, since NaN != 0.
 */
namespace Renratix.Util {
	public static class NumberUtil {
		public static bool IsNonZero(double value) {
			return value != 0;
		}
	}
}
