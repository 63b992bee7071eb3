using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;
using Renratix;
using Renratix.Sauron;

namespace Renratix.Util
{
    /// <summary>
    /// Class for managing remote bundles
    /// </summary>
    /// <description>
    /// In addition to managing the remote bundles this class also provides you with the functionality
    /// to load remote content and get information about the status of the content while bundles
    /// are downloading or waiting for a call back.
    /// </description>
    public class RemoteBundleManager
    {
        /// <summary>
        /// Built once when the type initializes, from Sauron.HostName.
        /// </summary>
        private static readonly string ContentRequestURL = "https://" + Renratix.Sauron.Sauron.HostName + "/content";
        private static RemoteBundleManager instance = new RemoteBundleManager();

        /// <summary>
        /// Keyed by bucket and content name joined with one space. Null until first read from disk.
        /// </summary>
        private Dictionary<string, RemoteContentToken> tokens;
        /// <summary>
        /// Listeners waiting on one content key. The first in each list drives the download
        /// coroutine.
        /// </summary>
        private Dictionary<string, List<IGetContentDelegate>> downloadListeners;
        /// <summary>
        /// Bundles kept loaded per token, so a repeat request skips the web request.
        /// </summary>
        private Dictionary<RemoteContentToken, AssetBundle> loadedBundles = new Dictionary<RemoteContentToken, AssetBundle>();

        private RemoteBundleManager()
        {
        }

        public static RemoteBundleManager Instance
        {
            get
            {
                return instance;
            }
        }

        #region Token functions
        private static string GetTokensFilePath()
        {
            return Path.Combine(ApplicationUtils.PersistentDataPath, "downloadedBundles.json");
        }

        private void ReadTokensFromFile()
        {
            // Assigned before any early return, so a missing or unparsable file leaves an empty
            // map that is not read again.
            tokens = new Dictionary<string, RemoteContentToken>();

            string filePath = GetTokensFilePath();
            if(!File.Exists(filePath))
            {
                return;
            }

            JSONObject json;
            try
            {
                json = JSONObject.Parse(File.ReadAllText(GetTokensFilePath()));
            }
            catch(Exception e)
            {
                Debug.LogError("Error reading remote bundle token file: " + e);
                return;
            }

            // Check if the tokens file could be parsed
            if(json == null)
            {
                return;
            }

            foreach(var kvp in json)
            {
                string error;
                // Entries that fail to parse are dropped, and they disappear from the file at the
                // next write.
                RemoteContentToken token = RemoteContentToken.GenerateToken(kvp.Value.Obj, out error);
                if(token != null)
                {
                    tokens[kvp.Key] = token;
                }
            }
        }

        private void WriteTokensToFile()
        {
            // Null means the file was never read. Writing now would replace it with an empty
            // object.
            if(tokens == null)
            {
                return;
            }

            string tokensPath = GetTokensFilePath();

            JSONObject json = new JSONObject();
            foreach(KeyValuePair<string, RemoteContentToken> token in tokens)
            {
                json[token.Key] = token.Value.ToJSON();
            }

            File.WriteAllText(tokensPath, json.ToString());
        }

        public string DefaultBucket { get; set; }

        /// <summary>
        /// Gets the stored token for this content item, if it was downloaded.
        /// </summary>
        /// <param name="RCI">The identifier of the content.</param>
        /// <returns>The token for content.</returns>
        public RemoteContentToken GetTokenForContent(RemoteContentIdentifier RCI)
        {
            if(RCI == null)
            {
                return null;
            }

            if(string.IsNullOrEmpty(RCI.ContentName))
            {
                return null;
            }

            if(tokens == null)
            {
                ReadTokensFromFile();
            }

            // The bucket falls back to DefaultBucket. For example, bucket null, default "levels"
            // and content "forest" give the key "levels forest".
            string key = (RCI.BucketName ?? DefaultBucket) + " " + RCI.ContentName;
            return tokens.Get(key);
        }

        /// <summary>
        /// Sets the content item's cache token and checks whether there is an
        /// update.
        /// </summary>
        /// <param name="contentName">Name of the content.</param>
        /// <param name="token">The cache token representing the current
        /// bundle; this overwrites any existing such token. If the supplied
        /// value is <c>null</c>, then the token entry is removed.</param>
        private void SetTokenForContent(RemoteContentToken token, AssetBundle bundle, string bucketName, string contentName)
        {
            if(tokens == null)
            {
                ReadTokensFromFile();
            }

            // Callers pass an already-resolved bucket, so this key matches the one
            // GetTokenForContent builds.
            string key = bucketName + " " + contentName;
            bool remove = token == null;
            if(remove)
            {
                // Nothing removed means nothing to write.
                if(!tokens.Remove(key))
                {
                    return;
                }
            }
            else
            {
                tokens[key] = token;
                
                // The bundle is kept in memory under its token and handed to PrefabLoader.
                loadedBundles[token] = bundle;
                PrefabLoader.AddAssetBundle(bundle);
            }

            WriteTokensToFile();
        }

        private void RemoveToken(RemoteContentToken token, bool unloadAllLoadedObjects)
        {
            if(tokens == null)
            {
                ReadTokensFromFile();
            }

            // Remove using the actual token
            string foundKey = null;
            // Matched by value because callers hold only the token. Only the first match is
            // removed.
            foreach(KeyValuePair<string, RemoteContentToken> kvp in tokens)
            {
                if(kvp.Value.Equals(token))
                {
                    foundKey = kvp.Key;
                    break;
                }
            }

            if(foundKey != null)
            {
                tokens.Remove(foundKey);
            }

            // Written even when no entry matched.
            WriteTokensToFile();

            // Unload the bundle
            AssetBundle bundle = loadedBundles.Get(token);
            if(bundle != null)
            {
                bundle.Unload(unloadAllLoadedObjects);
                PrefabLoader.RemoveAssetBundle(bundle);
                loadedBundles.Remove(token);
            }
        }
        #endregion

        #region Status functions
        /// <summary>
        /// Determines whether the desired token is already present in the cache.
        /// </summary>
        /// <returns><c>true</c>, if cached; otherwise, <c>false</c>.</returns>
        /// <param name="token">Token.</param>
        public bool IsCached(RemoteContentToken token, Hash128 hash = new Hash128())
        {
            // An expired token counts as not cached, even if Unity's cache still holds the file.
            if(token == null || token.IsExpired)
            {
                return false;
            }

            // A valid build hash from AssetBundleLoader takes precedence. Otherwise the token
            // version, cast to int, is the cache version.
            if(hash.isValid)
            {
                return Caching.IsVersionCached(token.URL, hash);
            }

            return Caching.IsVersionCached(token.URL, (int)token.version);
        }

        /// <summary>
        /// Determines whether the desired bundle is already present in the cache.
        /// </summary>
        /// <returns><c>true</c>, if cached; otherwise, <c>false</c>.</returns>
        /// <param name="token">Token.</param>
        public bool IsCached(RemoteContentIdentifier RCI)
        {
            return IsCached(GetTokenForContent(RCI), GetHashForIdentifier(RCI));
        }

        /// <summary>
        /// Marks the cache content as newly used.
        /// </summary>
        /// <param name="contentName">Content name.</param>
        public void Use(RemoteContentIdentifier RCI)
        {
            if(RCI != null)
            {
                RemoteContentToken token = GetTokenForContent(RCI);
                if(token != null)
                {
                    Hash128 hash = GetHashForIdentifier(RCI);
                    // Marks by build hash, even when IsCached fell back to the version.
                    Caching.MarkAsUsed(token.URL, hash);
                }
            }
        }
        #endregion

        /// <summary>
        /// Removes a file from the cache and clears our token from our tokens
        /// archive.
        /// </summary>
        /// <param name="token">The remote content token.</param>
        /// <param name="unloadAllLoadedObjects">If set to <c>true</c>, then
        /// all loaded objects will be unloaded from their assets.</param>
        public void Delete(RemoteContentToken token, bool unloadAllLoadedObjects = false)
        {
            if(token == null)
            {
                return;
            }

            string localFileURL = "http://127.0.0.1/" + Path.GetFileName(token.URL);
            {
                var localRequest = UnityWebRequest.GetAssetBundle(
                        localFileURL, token.version, token.crc + 1);
                localRequest.Send();
            }

            // Drops the token entry and unloads the in-memory bundle, if any.
            RemoveToken(token, unloadAllLoadedObjects);
        }

        private Hash128 GetHashForIdentifier(RemoteContentIdentifier RCI)
        {
            return AssetBundleLoader.GetAssetBundleHash(RCI.BundleName);
        }

        /// <summary>
        /// Removes the content token in the cache, if there is one, clears our
        /// persisted tokens archive, and unloads the loaded bundle if any,
        /// forcing the next use to get the data from the cache or remotely.
        /// </summary>
        /// <description>
        /// This function is asynchronous. No indication that the tokens has been
        /// refreshed is given here. Data existing in the cache will be
        /// immediately be considered invalid before this function completes
        /// refreshing the cache token.
        /// </description>
        public void Refresh(RemoteContentToken token)
        {
            // Unloading with true also destroys objects already loaded from the bundle.
            RemoveToken(token, true);
        }

        public void RecheckTokenForContent(RemoteContentIdentifier rci)
        {
            RemoteContentToken token = GetTokenForContent(rci);
            if(token == null)
            {
                return;
            }

            // Runs as a coroutine, and no callback reports its outcome.
            ThreadingUtil.Instance.RunLater(RedownloadToken(token, rci.BucketName, rci.ContentName));
        }

        public void Unload(RemoteContentToken token, bool unloadAllLoadedObjects)
        {
            AssetBundle bundle;
            if(loadedBundles.TryGetValue(token, out bundle))
            {
                bundle.Unload(unloadAllLoadedObjects);
                PrefabLoader.RemoveAssetBundle(bundle);
                loadedBundles.Remove(token);
            }
        }

        public void UnloadAll(bool unloadAllLoadedObjects)
        {
            foreach(var bundle in loadedBundles.Values)
            {
                bundle.Unload(unloadAllLoadedObjects);
                PrefabLoader.RemoveAssetBundle(bundle);
            }

            loadedBundles.Clear();
        }

        #region Retrieval functions
        /// <summary>
        /// Builds but does not send the request; the caller must Send it. Screen size and a fixed
        /// platform go with every token request.
        /// </summary>
        private static UnityWebRequest BeginTokenDownload(string bucketName, string contentName)
        {
            // Build the request for the network.
            WWWForm postData = new WWWForm();
            postData.AddField("bucketName", bucketName);
            postData.AddField("contentName", contentName);
            postData.AddField("screenWidth", Screen.width);
            postData.AddField("screenHeight", Screen.height);
            postData.AddField("useHttps", "true");

            string platform = "android";
            postData.AddField("platform", platform);

            return UnityWebRequest.Post(ContentRequestURL, postData);
        }

        /// <summary>
        /// Gets content asynchronously and invokes a callback when the data
        /// has been received. This does not need to be called from the main
        /// thread; it is rescheduled onto the main thread if needed.
        /// </summary>
        /// <param name="RCI">The identifier of the content.</param>
        /// <param name="callback">Callback.</param>
        /// <param name="timeout">The timeout for the download.</param>
        public void GetContentAsync(RemoteContentIdentifier RCI, IGetContentDelegate callback,
                float timeout = float.PositiveInfinity)
        {
            // Coroutines must start on the main thread. From another thread, the call is re-posted
            // there and repeats this check.
            if(ThreadingUtil.Instance.IsMainThread)
            {
                ThreadingUtil.Instance.RunLater(GetContentCoroutine(RCI, callback, timeout));
            }
            else
            {
                ThreadingUtil.Instance.RunOnUnityMainThread(() =>
                {
                    GetContentAsync(RCI, callback, timeout);
                });
            }
        }

        /// <summary>
        /// Returns true when the caller should drive the download. A new key makes the caller
        /// first. A listener already at index 0 gets true again, which lets the owning coroutine
        /// pass its second registration in DownloadBundle. Any other listener is parked and only
        /// receives callbacks.
        /// </summary>
        private bool RegisterListener(string listenerListKey, IGetContentDelegate callback)
        {
            if(downloadListeners == null)
            {
                downloadListeners = new Dictionary<string, List<IGetContentDelegate>>();
            }

            List<IGetContentDelegate> listenerList;
            if(downloadListeners.TryGetValue(listenerListKey, out listenerList))
            {
                int index = listenerList.IndexOf(callback);
                if(index >= 0)
                {
                    // Return true if this is the first time it's registered
                    return index == 0;
                }

                listenerList.Add(callback);
                return false;
            }

            listenerList = new List<IGetContentDelegate>();
            listenerList.Add(callback);
            downloadListeners[listenerListKey] = listenerList;

            return true;
        }

        private void CallAllListeners(string listenerListKey, Action<IGetContentDelegate> action, bool removeWhenDone)
        {
            List<IGetContentDelegate> listenerList;
            if(downloadListeners.TryGetValue(listenerListKey, out listenerList))
            {
                // Iterates a copy, so callbacks that change the list do not break the loop.
                foreach(var listener in listenerList.ToArray())
                {
                    action(listener);
                }

                // Removing the key makes the next request for this content start a new download.
                if(removeWhenDone)
                {
                    downloadListeners.Remove(listenerListKey);
                }
            }
        }

        public IEnumerator GetContentCoroutine(RemoteContentIdentifier RCI,
                IGetContentDelegate listener, float timeout = float.PositiveInfinity)
        {
            if(listener == null)
            {
                Debug.LogError("A listener must be provided for fetching a remote asset bundle.");
                yield break;
            }

            string bucketName = RCI.BucketName ?? DefaultBucket;
            string contentName = RCI.ContentName;
            // Fails this listener directly, since nothing is registered yet.
            if(string.IsNullOrEmpty(bucketName) || string.IsNullOrEmpty(contentName))
            {
                listener.ContentNotRetrieved("Empty bucket or content name");
                yield break;
            }

            string listenerListKey = bucketName + " " + contentName;
            // Another coroutine owns this key and will call this listener back.
            if(!RegisterListener(listenerListKey, listener))
            {
                yield break;
            }

            RemoteContentToken token = GetTokenForContent(RCI);
            // A missing or expired token is fetched from the content server before the bundle.
            if(token == null || token.IsExpired)
            {
                UnityWebRequest tokenResponse = BeginTokenDownload(bucketName, contentName);
                tokenResponse.Send();

                while(!tokenResponse.isDone)
                {
                    // Counts down scaled frame time as a total budget. Only the remainder goes to
                    // DownloadBundle: with 30 s and a 4 s token fetch, the bundle gets 26 s.
                    if((timeout -= Time.deltaTime) < 0)
                    {
                        break;
                    }

                    yield return null; // DELAY!
                }

                if(!tokenResponse.isDone)
                {
                    // Aborting frees the request. Every waiting listener fails, and the key is
                    // cleared.
                    tokenResponse.Abort();
                    CallAllListeners(listenerListKey,
                            (callback) => callback.ContentNotRetrieved("Timeout downloading token for " + RCI),
                            true);
                    yield break;
                }

                if(!string.IsNullOrEmpty(tokenResponse.error))
                {
                    CallAllListeners(listenerListKey,
                            (callback) => callback.ContentNotRetrieved(tokenResponse.error),
                            true);
                    yield break;
                }

                string error;
                RemoteContentToken newToken = RemoteContentToken.GenerateToken(tokenResponse.downloadHandler.text, out error);

                if(!string.IsNullOrEmpty(error) || newToken == null)
                {
                    CallAllListeners(listenerListKey,
                            (callback) => callback.ContentNotRetrieved(error),
                            true);
                    yield break;
                }

                // A different token means the old content is outdated. Its entry is removed and
                // its in-memory bundle unloaded, leaving loaded objects alive.
                if(token != null && !newToken.Equals(token))
                {
                    Delete(token, false);
                }

                token = newToken;
            }

            // Runs inline in this coroutine. DownloadBundle re-registers the same listener, which
            // sits at index 0 and so passes.
            var finalDownload = DownloadBundle(RCI, token, listener, timeout);
            while(finalDownload.MoveNext())
            {
                yield return finalDownload.Current;
            }
        }

        /// <summary>
        /// Only checks whether the server's token changed and downloads no bundle. A changed token
        /// is removed via Refresh, so the next request fetches the new one. Failures end silently.
        /// </summary>
        private IEnumerator RedownloadToken(RemoteContentToken token, string bucketName,
                string contentName, float timeout = float.PositiveInfinity)
        {
            if(token == null)
            {
                yield break;
            }

            if(bucketName == null)
            {
                bucketName = DefaultBucket;
            }

            if(string.IsNullOrEmpty(bucketName) || string.IsNullOrEmpty(contentName))
            {
                yield break;
            }

            UnityWebRequest tokenResponse = BeginTokenDownload(bucketName, contentName);
            tokenResponse.Send();

            while(!tokenResponse.isDone)
            {
                if((timeout -= Time.deltaTime) < 0)
                {
                    break;
                }

                yield return null; // DELAY!
            }

            if(!tokenResponse.isDone)
            {
                tokenResponse.Abort();
                yield break;
            }

            if(!string.IsNullOrEmpty(tokenResponse.error))
            {
                yield break;
            }

            string error;
            RemoteContentToken newToken = RemoteContentToken.GenerateToken(tokenResponse.downloadHandler.text, out error);
            if(!string.IsNullOrEmpty(error))
            {
                yield break;
            }

            if(token != null && !newToken.Equals(token))
            {
                Refresh(token);
            }
        }

        /// <summary>
        /// Cached bundles are judged only by the handler and a non-null bundle. For a download,
        /// isDone with progress 0.5 still counts as not done, while progress 0 or at least 0.9 goes
        /// on to the bundle check.
        /// </summary>
        private bool IsAssetBundleDownloadDone(UnityWebRequest assetBundleRequest, bool cached)
        {
            // In either case, if the downloadHandler is done, we're done
            if(assetBundleRequest.downloadHandler.isDone)
            {
                return true;
            }

            // If it's not done, then see if we're downloading an uncached bundle
            if(!cached)
            {
                // If the download isn't done, then continue
                if(!assetBundleRequest.isDone)
                {
                    return false;
                }

                // For some reason, asset bundle requests often have a progress
                // that is odd before it ends, so explicitly check for that.
                if(assetBundleRequest.downloadProgress < 0.900f &&
                        assetBundleRequest.downloadProgress > 0.000f)
                {
                    return false;
                }
            }

            // If we don't have a valid bundle, then the download is not done
            if(((DownloadHandlerAssetBundle)assetBundleRequest.downloadHandler).
                    assetBundle == null)
            {
                return false;
            }

            // In all other cases, we can return true
            return true;
        }

        /// <summary>
        /// Start the download of a bundle for a particular identifier, request token and callback.
        /// This function download the assetbundle for a particular token and callback.
        /// </summary>
        /// <returns>IEnumerator.</returns>
        /// <param name="RCI">The identifier of the content</param>
        /// <param name="token">The request token (containing version and CRC)</param>
        /// <param name="aCallback">The IGetContentDelegate</param>
        /// <param name="timeout">The timeout for the download</param>
        public IEnumerator DownloadBundle(RemoteContentIdentifier RCI, RemoteContentToken token,
                IGetContentDelegate aCallback, float timeout = float.PositiveInfinity)
        {
            string bucketName = RCI.BucketName ?? DefaultBucket;
            string contentName = RCI.ContentName;
            string listenerListKey = bucketName + " " + contentName;
            if(!RegisterListener(listenerListKey, aCallback))
            {
                yield break;
            }

            // Size from the token. When it is zero or less, it is read from Content-Length below.
            int contentSize = token.contentSize;
            AssetBundle bundle = loadedBundles.Get(token);
            // An in-memory bundle skips the request but still passes through SetTokenForContent
            // and the callbacks below.
            if(bundle != null)
            {
                Use(RCI);
            }
            else
            {
                bool cached = IsCached(RCI);

                // Start the content request.
                Hash128 hash = GetHashForIdentifier(RCI);
                UnityWebRequest contentResponse;

                // Uses the same version choice as IsCached, so the cached check and the request
                // agree.
                if(hash.isValid)
                {
                    if(token.hasCRC)
                    {
                        contentResponse = UnityWebRequest.GetAssetBundle(token.URL, hash, token.crc);
                    }
                    else
                    {
                        // A CRC of 0 makes Unity skip the CRC check.
                        contentResponse = UnityWebRequest.GetAssetBundle(token.URL, hash, 0);
                    }
                }
                else
                {
                    if(token.hasCRC)
                    {
                        contentResponse = UnityWebRequest.GetAssetBundle(token.URL, token.version, token.crc);
                    }
                    else
                    {
                        contentResponse = UnityWebRequest.GetAssetBundle(token.URL, token.version, 0);
                    }
                }

                contentResponse.Send();

                float lastProgress = -1f;
                float lastUpdateTime = Time.unscaledTime;
                while(true)
                {
                    if(contentSize <= 0)
                    {
                        // If the content size is less than zero, then we need to
                        // update it based on the web request. If the content size is
                        // zero, then keep trying to get it: since the return value
                        // will be valid when the response header comes in, this will
                        // eventually converge on the correct value. We can't return
                        // zero here because that means "never downloaded" to the caller
                        // rather than "no data downloaded yet"
                        string contentLength = contentResponse.GetResponseHeader("Content-Length");
                        int length;
                        if(Int32.TryParse(contentLength, out length))
                        {
                            contentSize = length;
                        }
                    }

                    // Sent on every pass, possibly with the size still 0.
                    CallAllListeners(listenerListKey,
                        (callback) => callback.Progress(contentResponse.downloadProgress, contentSize),
                        false);

                    // Remember this for future use.
                    lastProgress = contentResponse.downloadProgress;

                    // If this is a failed request, then the downloadProgress can
                    // return inaccurate values, we have to make sure that the
                    // download isn't an aborted one: explicitly break from the loop
                    // in this case.
                    // Otherwise, do a fast wait
                    if(!IsAssetBundleDownloadDone(contentResponse, cached))
                    {
                        // Waits 0.1 s only while not done, so a finished download leaves on this
                        // pass.
                        yield return new WaitForSeconds(0.1f); // DELAY!
                    }

                    // Safety. Since we are guaranteed to have called
                    // downloadProgress before, check the value. If it changed and
                    // we didn't update the lastUpdateTime, then update it. This
                    // also happens at the end.
                    if(contentResponse.downloadProgress > lastProgress)
                    {
                        // The timeout measures time since progress last rose, not total time. With
                        // 30 s, a slow but moving download never times out, while 30 s with no
                        // growth ends it.
                        lastUpdateTime = Time.unscaledTime;
                    }

                    // If it's been a while since the last update, then give up on
                    // the download and free up resources.
                    float timeSinceLastUpdate = Time.unscaledTime - lastUpdateTime;
                    bool shouldContinue = !IsAssetBundleDownloadDone(contentResponse, cached) &&
                            timeSinceLastUpdate < timeout;

                    // Ask the listeners if we should continue
                    if(shouldContinue)
                    {
                        // Every listener is asked, since &= evaluates each call. One false stops
                        // the download for all listeners on this key.
                        CallAllListeners(listenerListKey,
                            (callback) => shouldContinue &= callback.ShouldContinue(timeSinceLastUpdate),
                            false);
                    }

                    if(!shouldContinue)
                    {
                        // Break out of the read loop
                        break;
                    }
                }

                // If there's no error but the download is not done, then it was a timeout:
                // also stop the web request to free up resources
                if(!IsAssetBundleDownloadDone(contentResponse, cached))
                {
                    // Both a stall and a listener veto end here, and both are reported with the
                    // timeout text.
                    contentResponse.Abort();
                    CallAllListeners(listenerListKey,
                            (callback) => callback.ContentNotRetrieved("Timeout downloading bundle for " + token),
                            true);
                    yield break;
                }

                // If there was an error, then call back
                if(!string.IsNullOrEmpty(contentResponse.error))
                {
                    CallAllListeners(listenerListKey,
                            (callback) => callback.ContentNotRetrieved(contentResponse.error),
                            true);
                    yield break;
                }

                bundle = ((DownloadHandlerAssetBundle)contentResponse.downloadHandler).assetBundle;
            }

            // This also covers a handler that finished without a bundle. On success, the token and
            // bundle are saved before any listener is told.
            if(bundle == null)
            {
                // If there's no bundle, then there was an error. Call the error callback.
                CallAllListeners(listenerListKey,
                        (callback) => callback.ContentNotRetrieved("Response did not contain a valid asset bundle"),
                        true);
            }
            else
            {
                // Save the new token
                SetTokenForContent(token, bundle, bucketName, contentName);

                // Otherwise, report the progress and then the content as retrieved.
                // Some callbacks might rely on receiving a 1.0 progress before the
                // completion callback.
                CallAllListeners(listenerListKey,
                    (callback) => callback.Progress(1, token.contentSize),
                    false);

                // Progress 1 goes out first while handlers stay registered. Listeners are removed
                // only with ContentRetrieved.
                CallAllListeners(listenerListKey,
                    (callback) => callback.ContentRetrieved(bundle, token),
                    true);
            }
        }
        #endregion
    }
}
