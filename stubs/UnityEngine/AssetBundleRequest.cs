// Stand-in for UnityEngine.AssetBundleRequest: AssetBundle.LoadAssetAsync's result, done at once.
namespace UnityEngine
{
	public class AssetBundleRequest : AsyncOperation
	{
		internal Object m_Asset;

		public Object asset
		{
			get { return m_Asset; }
		}
	}
}
