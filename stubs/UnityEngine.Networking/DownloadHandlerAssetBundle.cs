// Stand-in for UnityEngine.Networking.DownloadHandlerAssetBundle: no bundle can be built from the bytes
// here, so assetBundle stays null.
namespace UnityEngine.Networking
{
	public class DownloadHandlerAssetBundle : DownloadHandler
	{
		internal DownloadHandlerAssetBundle()
		{
		}

		public AssetBundle assetBundle
		{
			get { return null; }
		}
	}
}
