// Stand-in for UnityEngine.AssetBundleManifest: named by the code only; nothing in it.
namespace UnityEngine
{
	public class AssetBundleManifest : Object
	{
	}
}
