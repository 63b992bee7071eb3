using System;

namespace Renratix.Util {

	/// <summary>
	/// Utility functions for enum values.
	/// </summary>
	public static class EnumUtil {

		/// <summary> Helper function for getting all values of an enum </summary>
		/// <typeparam name="T">The enum type to get the values from</typeparam>
		/// <returns>An array of enum values for the given type</returns>
		/// <param name="signedOrder">Method will attempt to preserve sign order of values if true</param>
		public static T[] GetValues<T>(bool signedOrder = true) where T : struct {
			// Enum.GetValues returns an array of the enum type, so this cast holds. A T that is
			// not an enum throws ArgumentException.
			return (T[])GetValues( typeof( T ), signedOrder );
		}

		/// <summary> Helper function for getting all values of an enum</summary>
		/// <param name="t">The enum type to get the values from </param>
		/// <returns>An array of enum values for the given type</returns>
		/// <param name="signedOrder">Method will attempt to preserve sign order of values if true</param>
		public static Array GetValues( Type t, bool signedOrder = true ) {
			var values = Enum.GetValues( t );

			//prevents poor list sorting behavior
			if( signedOrder ) {
				// Enum.GetValues orders by unsigned magnitude, so {-1,0,1} comes back as 0,1,-1.
				// Sorting the enum array yields -1,0,1.
				Array.Sort( values );
			}

			return values;
		}

		/// <summary> Helper function for getting names of an enum </summary>
		/// <typeparam name="T">The enum type to get the values from</typeparam>
		/// <returns>An array of enum names for the given type</returns>
		/// <param name="signedOrder">Method will attempt to preserve sign order of values if true</param>
		public static string[] GetNames<T>( bool signedOrder = true ) where T : struct {
			return GetNames( typeof( T ), signedOrder );
		}

		/// <summary> Helper function for getting all names given an enum type</summary>
		/// <param name="t">The enum type to get the values from </param>
		/// <returns>An array of enum names for the given type</returns>
		/// <param name="signedOrder">Method will attempt to preserve sign order of values if true</param>
		public static string[] GetNames( Type t, bool signedOrder = true ) {
			var values = Enum.GetNames( t );

			//prevents poor list sorting behavior
			if( signedOrder ) {
				//length doesn't work with enums, grab the number of values, not the length
				var array = Enum.GetValues( t );
				int count = array.GetLength( 0 );

				//By default unsigned ordering puts negative values last, so only sort when the last value is negative.
				if(Convert.ToDouble( array.GetValue( count - 1 ) ) < 0) {
					// The values act as sort keys and the names array is reordered in step, so
					// each name stays paired with its value.
					Array.Sort( array, values ); 
					return values;
				}
			}

			return values;
		}

		/// <summary>
		/// Attempts to parse an enum value and returns it if gives a valid value
		/// </summary>
		/// <returns><c>true</c>, if parse was successful, <c>false</c> otherwise.</returns>
		/// <param name="value">Value.</param>
		/// <param name="ignoreCase">If set to <c>true</c> ignore case.</param>
		/// <param name="result">Result.</param>
		/// <typeparam name="T">The enum type to try and parse against</typeparam>
		public static bool TryParse<T>( string value, bool ignoreCase, out T result ) where T : struct {
			try {
				// Enum.Parse also accepts numeric text, so "7" succeeds even with no member 7. A
				// null or empty value returns false.
				result = (T)Enum.Parse( typeof( T ), value, ignoreCase );
				return true;
			}
			catch(Exception) {
				result = default(T);
				return false;
			}
		}
	}
}
