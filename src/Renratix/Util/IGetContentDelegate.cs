using UnityEngine;

namespace Renratix.Util {
	/// <summary>
	/// Receives the outcome and progress of a remote content download.
	/// </summary>
	public interface IGetContentDelegate {
		void ContentRetrieved(AssetBundle bundle, RemoteContentToken cacheToken);
		void ContentNotRetrieved(string error);
		void Progress(float percent, int totalSizeInBytes);
		/// <summary>
		/// Asked while waiting; false stops the download.
		/// </summary>
		bool ShouldContinue(float timeSinceLastUpdate);
	}
}
