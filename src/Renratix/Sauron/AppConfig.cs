using Renratix.Util;

namespace Renratix.Sauron {

	/// <summary>
	/// AppConfig class provides app configuraton id with configuration as byte array 
	/// </summary>
	public class AppConfig {
		/// <summary>
		/// Configuration Id
		/// </summary>
		public long appConfigID;

		/// <summary>
		/// appConfigData holds configuration as byte array
		/// </summary>
		public byte[] appConfigData;

		/// <summary>
		/// The data array is stored as given.
		/// </summary>
		public AppConfig(long id, byte[] data) {
			appConfigID = id;
			appConfigData = data;
		}
	}
}
