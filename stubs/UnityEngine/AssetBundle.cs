// Stand-in for UnityEngine.AssetBundle: none is ever downloaded here, so none is made; the members only answer empty.
using System;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		internal AssetBundle()
		{
		}

		public Object mainAsset
		{
			get { return null; }
		}

		public bool Contains(string name)
		{
			return false;
		}

		public string[] GetAllAssetNames()
		{
			return new string[0];
		}

		public string[] GetAllScenePaths()
		{
			return new string[0];
		}

		public Object LoadAsset(string name, Type type)
		{
			return null;
		}

		public AssetBundleRequest LoadAssetAsync(string name, Type type)
		{
			AssetBundleRequest r = new AssetBundleRequest();
			r.m_IsDone = true;
			return r;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
		}
	}
}
