using Renratix.Sauron;
using Renratix.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Renratix;
using UnityEngine;

namespace Renratix.Util
{
    /// <summary>
    /// A <see cref="GetContentSimpleDelegate"/> for level downloads that
    /// reports its progress as a <see cref="LevelDownloadStatus"/>.
    /// </summary>
    public class LevelDownloadDelegate : GetContentSimpleDelegate
    {
        /// <summary>
        /// If set to <c>true</c>, then the download has been disallowed for
        /// some reason, e.g. the current network type doesn't match the
        /// <see cref="LevelDownloadAllowance"/>.
        /// </summary>
        public bool Disallowed;

        /// <summary>
        /// Convert our canceled/etc. booleans into a <see cref="LevelDownloadStatus"/>.
        /// </summary>
        public LevelDownloadStatus Status
        {
            get
            {
                // Disallowed is tested first. The disallowed path fails with an empty string,
                // which leaves Error empty, so without this test it would read as NotStarted.
                if(Disallowed)
                {
                    return LevelDownloadStatus.NotDownloading;
                }
                else if(DownloadedBundle != null)
                {
                    // A delivered bundle wins over any error or cancel flag.
                    return LevelDownloadStatus.Success;
                }
                else if(!string.IsNullOrEmpty(Error))
                {
                    return LevelDownloadStatus.Failed;
                }
                else if(this.Canceled)
                {
                    return LevelDownloadStatus.Canceled;
                }
                else if(TotalSizeInBytes > 0)
                {
                    // Zero until the first Progress call carries a known size, so an early
                    // download can still read NotStarted.
                    return LevelDownloadStatus.Downloading;
                }
                else
                {
                    return LevelDownloadStatus.NotStarted;
                }
            }
        }
    }

    /// <summary>
    /// This class manages level downloads by deferring to the
    /// <see cref="RemoteBundleManager"/>. Subclass it for a specific level
    /// type.
    /// </summary>
    /// <typeparam name="TLevel">The level's type. Usually just an enum.</typeparam>
    public abstract class LevelDownloadManager<TLevel>
    {
        /// <summary>
        /// Get whether the given level is within the game's bundle.
        /// </summary>
        /// <returns><c>true</c> if the level is local, <c>false</c> otherwise.</returns>
        /// <param name="level">The level.</param>
        protected abstract bool IsLocal(TLevel level);

        /// <summary>
        /// Get whether or not the given deferred local level asset has been
        /// downloaded to the device.
        /// </summary>
        /// <returns><c>true</c> if the given level is downloaded; otherwise,
        /// <c>false</c>.</returns>
        /// <param name="level">The level to check.</param>
        protected abstract bool IsLocalDeferred(TLevel level);

        /// <summary>
        /// Based on the level type, get the name of an asset in the level that
        /// will be used to identify the level after it's downloaded.
        /// </summary>
        /// <returns>An asset name relative to the level's root directory.</returns>
        /// <param name="level">The level per the parametrized type.</param>
        protected abstract string LevelIdentifyingAsset(TLevel level);

        /// <summary>
        /// Get the asset bundle name for a given level.
        /// </summary>
        /// <returns>The asset bundle name for the given bundle.</returns>
        /// <param name="level">The level to get the asset bundle name for.</param>
        protected abstract string BundleName(TLevel level);

        /// <summary>
        /// Get the content name for the given level.
        /// </summary>
        /// <returns>The content name for the given level.</returns>
        /// <param name="level">The level to get the content name for.</param>
        protected abstract string ContentName(TLevel level);

        /// <summary>
        /// Determine whether or not the level type is based on scenes. Because
        /// this cannot be statically determined, it is queried at run-time. If
        /// this returns <c>true</c> but the levels were actually prefabs, they
        /// would never load.
        /// </summary>
        /// <returns><c>true</c> if our levels are scenes, <c>false</c> otherwise.</returns>
        protected abstract bool LevelsAreScenes();

        /// <summary>
        /// The set of levels that are names of either scenes or prefabs (as
        /// determined by the abstract <see cref="LevelsAreScenes"/> method).
        /// </summary>
        private HashSet<string> LoadedLevels = new HashSet<string>();

        /// <summary>
        /// The set of currently-in-progress download callbacks.
        /// </summary>
        private Dictionary<string, LevelDownloadDelegate> Downloaders = new Dictionary<string, LevelDownloadDelegate>();

        /// <summary>
        /// Seconds. The token fetch spends from this budget, and only what is left becomes the
        /// longest allowed pause without progress in the bundle download.
        /// </summary>
        private const float GetContentTimeout = 30f;

        /// <summary>
        /// Get whether the given level is already downloaded. This is so that
        /// callers can show/hide UI for don't-select-level-quite-yet, rather
        /// than letting the selection happen and then failing with message
        /// boxes and stuff.
        /// </summary>
        /// <returns><c>true</c>, if ready, <c>false</c> otherwise.</returns>
        /// <param name="level">The level to check.</param>
        public bool IsLevelReady(TLevel level)
        {
            if(IsLocal(level))
            {
                return true;
            }

            // The lowercased name is the lookup key. A miss refills the set from PrefabLoader once
            // before answering.
            string asset = LevelIdentifyingAsset(level).ToLower();
            if(LoadedLevels.Contains(asset))
            {
                return true;
            }

            // Extensions are stripped. The set only grows until RecheckAllLevels clears it.
            if(LevelsAreScenes())
            {
                LoadedLevels.UnionWith(from p in PrefabLoader.GetScenes()
                                    select Path.GetFileNameWithoutExtension(p).ToLower());
            }
            else
            {
                LoadedLevels.UnionWith(from p in PrefabLoader.GetPrefabs()
                                    select Path.GetFileNameWithoutExtension(p).ToLower());
            }

            return LoadedLevels.Contains(asset);
        }

        /// <summary>
        /// Download all of the content for the given level, if the given
        /// allowance permits it.
        /// </summary>
        /// <param name="level">The level to download content for.</param>
        /// <param name="allowance">The network types the download may use.</param>
        public LevelDownloadDelegate EnsureLevelReady(TLevel level, LevelDownloadAllowance allowance)
        {
            // Early-out if the level is already ready. This can happen in the
            // Android store version where the levels are all baked in.
            if (IsLevelReady(level))
            {
                // Null, rather than a delegate, means there is nothing to wait for. Callers must
                // check for it.
                return null;
            }

            string contentName = ContentName(level);
            // One delegate per content name. A repeat request while one is in flight gets the same
            // object, and its own allowance is not looked at.
            if(Downloaders.ContainsKey(contentName))
            {
                return Downloaders[contentName];
            }

            LevelDownloadDelegate callback = new LevelDownloadDelegate();
            // The entry is dropped on success or failure, so a later call starts over. The
            // handlers are attached before any path can fire, because the disallowed path below
            // fires synchronously.
            EventHandler<GetContentSimpleDelegate.RetrievalEventArgs> removeHandler =
                (sender, args) =>
                {
                    Downloaders.Remove(contentName);
                };
            callback.OnContentRetrieved += removeHandler;
            callback.OnContentNotRetrieved += removeHandler;
            Downloaders[contentName] = callback;

            // If it's local, load it that way.
            if(IsLocalDeferred(level))
            {
                // Local deferred bundles ship with the app, so no allowance check applies.
                LoadLocalDeferredLevel(BundleName(level), callback);
            }
            // Else, try the cache. If it is not in the cache (i.e. would
            // require a download), then check whether or not the network
            // allowance allows that.
            else
            {
                RemoteContentIdentifier rci = new RemoteContentIdentifier(null, contentName, BundleName(level));
                // Cached content is loaded whatever the allowance. WifiOnly permits a download
                // only on a local area network connection.
                bool willDownload = RemoteBundleManager.Instance.IsCached(rci) ||
                        allowance == LevelDownloadAllowance.Always ||
                        (allowance == LevelDownloadAllowance.WifiOnly && ApplicationUtils.InternetReachability ==
                             NetworkReachability.ReachableViaLocalAreaNetwork);

                if(willDownload)
                {
                    LoadRemote(rci, callback);
                }
                else
                {
                    // Set before ContentNotRetrieved so handlers reading Status see
                    // NotDownloading.
                    callback.Disallowed = true;
                    // This fires removeHandler at once, so a disallowed request never stays in
                    // Downloaders.
                    callback.ContentNotRetrieved(string.Empty);
                    return callback;
                }
            }

            return callback;
        }

        /// <summary>
        /// Load remote content by downloading it, using 
        /// <see cref="RemoteBundleManager.GetContentAsync"/>.
        /// </summary>
        /// <param name="rci">RCI.</param>
        /// <param name="callback">Callback.</param>
        private void LoadRemote(RemoteContentIdentifier rci, LevelDownloadDelegate callback)
        {
            RemoteBundleManager.Instance.GetContentAsync(rci, callback, GetContentTimeout);
        }

        /// <summary>
        /// Forcibly delete the loaded scene list, usually because some level
        /// got downloaded during the session.
        /// </summary>
        public void RecheckAllLevels()
        {
            // The next IsLevelReady call rebuilds the set from PrefabLoader.
            LoadedLevels.Clear();
        }

        /// <summary>
        /// Loads the local deferred level. Local deferred levels are shipped
        /// as asset bundles in-app, and are deferred by the game until they're
        /// first requested for play.
        /// </summary>
        /// <param name="assetBundleName">Asset bundle name.</param>
        /// <param name="callback">Callback.</param>
        private void LoadLocalDeferredLevel(string assetBundleName, LevelDownloadDelegate callback)
        {
            // ContentRetrieved gets a null token, so Token stays null for bundles loaded this way.
            ThreadingUtil.Instance.RunLater(
                AssetBundleLoader.LoadAssetBundle(assetBundleName,
                    null,
                    (bundle) =>
                    {
                        // begin to load the level synchronously, which will
                        // invoke the callback we gave to the
                        // LevelDownloadManager.
                        callback.ContentRetrieved(bundle, null);
                    }));
        }
    }
}
