using System;
using System.Collections;
using System.IO;
using UnityEngine;

namespace Renratix.Util {
	/// <summary>
	/// The asset bundles shipped inside the app (under StreamingAssets) and their build manifests.
	/// This game ships no bundle manifest, so no manifest is loaded and no bundle has a build hash.
	/// </summary>
	public static class AssetBundleLoader {
		static AssetBundleManifest[] manifests;

		/// <summary>
		/// The loaded manifests, or null when none is loaded.
		/// </summary>
		public static AssetBundleManifest[] GetAssetBundleManifests() {
			return manifests;
		}

		/// <summary>
		/// The build hash of the named bundle; not valid when no manifest lists it.
		/// </summary>
		public static Hash128 GetAssetBundleHash(string assetBundleName) {
			return default(Hash128);
		}

		/// <summary>
		/// Loads a bundle shipped in the app and hands it (null on failure) to done; progress
		/// gets the download fraction while it loads.
		/// </summary>
		public static IEnumerator LoadAssetBundle(string assetBundleName, Action<float> progress, Action<AssetBundle> done) {
			WWW www = new WWW("file://" + Path.Combine(Application.streamingAssetsPath, assetBundleName));
			while (!www.isDone) {
				yield return null;
			}
			if (!string.IsNullOrEmpty(www.error)) {
				Log.W("Cannot load asset bundle {0}: {1}", assetBundleName, www.error);
			}
			if (progress != null) {
				progress(1);
			}
			done(string.IsNullOrEmpty(www.error) ? www.assetBundle : null);
		}
	}
}
