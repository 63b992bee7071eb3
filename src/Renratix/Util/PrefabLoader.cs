using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Renratix;
using UnityEngine;
using Object = UnityEngine.Object;
using Debug = UnityEngine.Debug;

namespace Renratix.Util {

  /// <summary>Utility that loads prefabs (game objects)</summary>
  /// <remarks>
  /// Loads a prefab given a path. This will first check all the given
  /// AssetBundles, and if the named prefab is not found it will fallback to
  /// Unity's Resources.Load. To make best use of load performance, use
  /// prefabs ending with ".prefab" to make use of pre-existing AssetBundle
  /// information.
  /// </remarks>
  public class PrefabLoader {

    /// <summary>
    /// Adds an AssetBundle to the list of bundles to load from.
    /// </summary>
    /// <param="bundle"><c>AssetBundle</c> to load from.</param>
    public static void AddAssetBundle(AssetBundle bundle) {
      // Null bundles are logged and dropped, so neither set ever holds null; later lookups call
      // methods on every element.
      if (bundle == null) {
        Debug.LogWarning("Null asset bundles cannot be added to PrefabLoader");
        return;
      }
      // A bundle holding any scene goes only into sceneBundles. GetScenes lists those, but the
      // load task never searches them; it walks assetBundles alone.
      bool isSceneBundle = bundle.GetAllScenePaths().Length > 0;
      if (isSceneBundle) {
        sceneBundles.Add(bundle);
      } else {
        assetBundles.Add(bundle);
      }
    }

    /// <summary>
    /// Removes an AssetBundle from the list of bundles to load from.
    /// </summary>
    /// <param="bundle"><c>AssetBundle</c> to stop loading from.</param>
    public static void RemoveAssetBundle(AssetBundle bundle) {
      // The caller need not know which set the bundle went into; removing a bundle a set does not
      // hold does nothing.
      assetBundles.Remove(bundle);
      sceneBundles.Remove(bundle);
    }

    /// <summary>
    /// Retrieves a collection of all the loaded scene names.
    /// </summary>
    /// <returns>A collection of all loaded scene names.</returns>
    public static IEnumerable<string> GetScenes() {
      return sceneBundles.SelectMany(e => e.GetAllScenePaths());
    }

    /// <summary>
    /// Retrieves a collection of all loaded prefab names.
    /// </summary>
    /// <returns>A collection of all loaded prefab names.</returns>
    public static IEnumerable<string> GetPrefabs() {
      // Only entries ending in ".prefab" are listed. Other asset types can still be loaded but are
      // not reported here.
      return assetBundles.SelectMany(e => e.GetAllAssetNames())
          .Where(e => e.EndsWith(".prefab"));
    }

    /// <summary>
    /// Load the specified asset, falling back to a Resource.Load, and return
    /// the result directly.
    /// </summary>
    /// <remarks>
    /// Track the life of the returned object carefully, as it cannot be safely
    /// destroyed (see http://docs.unity3d.com/Manual/class-AssetBundle.html)
    /// if the object had been loaded from an AssetBundle.
    /// </remarks>
    /// <returns>The loaded object.</returns>
    /// <param name="name">Path to the asset.</param>
    /// <typeparam name="T">The intended object type to load.</typeparam>
    public static T LoadObject<T>(string name) where T: Object {
      // ret holds whatever the callback assigned by the time RunLater returns, and stays null if
      // the callback has not run by then. This overload always loads synchronously.
      var ret = (T) null;
      LoadObject<T>(name, (T result) => { ret = result; }, false);
      return ret;
    }

    /// <summary>
    /// Load the specified asset, falling back to a Resource.Load, and invoke
    /// the callback with the result on the main thread.
    /// </summary>
    /// <param name="name">Path to the asset.</param>
    /// <param name="callback">Function called when the asset is loaded</param>
    /// <param name="asynchronous">Whether to load the object asynchronously.</param>
    /// <typeparam name="T">The intended object type to load.</typeparam>
    public static void LoadObject<T>(string name, LoadCallback<T> callback,
        bool asynchronous = false) where T: Object {
      ThreadingUtil.Instance.RunLater(LoadCoroutine(name, callback, asynchronous), 0f);
    }

    /// <summary>Load a prefab or scene by path and invoke the callback with it.</summary>
    /// <param name="name">Path to the asset.</param>
    /// <param name="callback">Function to call when loaded.</param>
    /// <param name="asynchronous">If true, load the prefab asynchronously</param>
    public static void Load(string name, LoadCallback<GameObject> callback, bool asynchronous = false) {
      LoadObject(name, callback, asynchronous);
    }

    /// <summary>
    /// Load a given prefab and returns a specified component from the loaded game object.
    /// </summary>
    /// <returns>The loaded component.</returns>
    /// <param name="name">Path to the prefab.</param>
    public static T GetPrefabComponent<T>(string name) where T: Component {
      // As with LoadObject, component is set only if the callback runs before Load returns.
      T component = null;
      Load(name, (GameObject obj) => {
        component = obj.GetComponent<T>();
      });
      return component;
    }

    /// <summary>Loads a named asset from the AssetBundles this PrefabLoader has.</summary>
    /// <param name="name">Name to load, as a relative path to prefab.</param>
    /// <param name="callback">Function to call when loaded.</param>
    /// <param name="asynchronous">If true, load the asset asynchronously</param>
    public static IEnumerator LoadCoroutine<T>(string name, LoadCallback<T> callback,
        bool asynchronous = false) where T: Object {
      // The result is cast to T, so the callback receives null when nothing was found.
      return Instance.PerformTask(new PrefabLoadTask(name, typeof(T), asynchronous), r => {
        callback((T) r);
      });
    }

    /// <summary>Collection of AssetBundles that are being loaded from</summary>
    static HashSet<AssetBundle> assetBundles = new HashSet<AssetBundle>();

    /// <summary>Collection of scene AssetBundles that are being loaded from</summary>
    static HashSet<AssetBundle> sceneBundles = new HashSet<AssetBundle>();

    private class PrefabLoadPerformer : MultiCallbackTaskPerformer<PrefabLoadTask, Object> {
      protected override IEnumerator DoPerformTask(PrefabLoadTask task,
          ResultCallback loadedCallback) {
        Object loaded = null;
        // Bundles are searched by file name alone, so "Units/Tank.prefab" is looked up as
        // "Tank.prefab". The full path is kept for the Resources fallback.
        string rootName = Path.GetFileName(task.AssetName);
        foreach (AssetBundle bundle in PrefabLoader.assetBundles) {
          if (!bundle.Contains(rootName)) {
            continue;
          }
          if (!task.Asynchronous) {
            try {
              loaded = bundle.LoadAsset(rootName, task.TypeToLoad);
            } catch (NullReferenceException e) {
              Debug.LogException(new Exception("NullReferenceException trying to load asset \"" +
                  rootName + "\" from bundle " + bundle, e));
            }
          } else {
            var request = bundle.LoadAssetAsync(rootName, task.TypeToLoad);
            // A null request leaves loaded unset, and the next bundle is tried.
            if (request != null) {
              yield return request;
              loaded = request.asset;
            }
          }
          // Unity's implicit bool conversion also treats a destroyed object as missing. The first
          // bundle that yields an object wins; HashSet order is unspecified, so when several
          // bundles hold the name, which one wins is not fixed.
          if (loaded) {
            break;
          }
        }
        // Resources takes the path as given, not the file name used for bundles.
        if (loaded == null) {
          if (task.Asynchronous) {
            var request = Resources.LoadAsync(task.AssetName, task.TypeToLoad);
            if (request != null) {
              yield return request;
              loaded = request.asset;
            }
          } else {
            loaded = Resources.Load(task.AssetName, task.TypeToLoad);
          }
        }
        // The assertion only reports. The callback below still runs, with null when every source
        // failed.
        Debug.AssertFormat(loaded != null,
            "Unable to load a game object named \"{0}\" from any asset bundle or resources.",
            task.AssetName);
        loadedCallback(loaded);
      }
    }

    /// <summary>Callback you can provide to LoadObject.</summary>
    /// <param name="loadedObject">The loaded object.</param>
    public delegate void LoadCallback<T>(T loadedObject);

    /// <summary>
    /// A struct collecting the parameters of a prefab load task.
    /// </summary>
    private struct PrefabLoadTask : IEquatable<PrefabLoadTask> {

      /// <summary> The name of the asset to load. </summary>
      public readonly string AssetName;
      /// <summary> The type of the object to load. </summary>
      public readonly Type TypeToLoad;
      /// <summary>Whether the task is loadling the object asynchronously.</summary>
      public readonly bool Asynchronous;

      public PrefabLoadTask(string name, Type t, bool loadAsync) {
        AssetName = name;
        TypeToLoad = t;
        Asynchronous = loadAsync;
      }

      /// <summary>
      /// Asynchronous is left out of equality and the hash, so a synchronous and an asynchronous
      /// request for the same name and type compare equal.
      /// </summary>
      public bool Equals(PrefabLoadTask other) {
        return AssetName == other.AssetName && TypeToLoad == other.TypeToLoad;
      }

      public override bool Equals(object other) {
        return other is PrefabLoadTask && Equals((PrefabLoadTask)other);
      }

      /// <summary>
      /// Throws if AssetName is null.
      /// </summary>
      public override int GetHashCode() {
        return AssetName.GetHashCode() ^ TypeToLoad.GetHashCode();
      }
    }
    
    private static PrefabLoadPerformer Instance = new PrefabLoadPerformer();
  }
}
