/*
 * Reverses a byte array in place by swapping mirrored pairs inward, then returns that same array.
 */
namespace Renratix.Util {
	public class EndianUtil {
		
		public static byte[] Reverse( byte[] data ) {
			//in-place byte reversal
			for( int i = 0; i < data.Length / 2; i++ ) {
				var temp = data[i];
				data[i] = data[data.Length - i - 1];
				data[data.Length - i - 1] = temp;
			}

			return data;
		}
	}
}
