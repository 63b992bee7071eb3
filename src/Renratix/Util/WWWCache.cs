using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Collections;

namespace Renratix.Util
{
	/// <summary>
	/// Caches WWW data on disk, keyed by url.
	/// </summary>
	public static class WWWCache
	{
		const string WWWCachePrefix = "cswww";
		
		/// <summary>
		/// Loads data from the on-disk cache, downloading if necessary. You should wait until the
		/// download is complete before reading the WWW's data (that is, don't use the return value
		/// of this method directly if you're doing anything other than polling isDone).
		/// 
		/// CAUTION: Ignores dependency url's
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url)
		{	
			// The cache file name is derived from the URL.
			string cachePath = UrlToCachePath(url);
			
			if (!string.IsNullOrEmpty(url) && File.Exists(cachePath))
			{
				// A cached file is read through a file URL.
				return new WWW("file:///" + cachePath);
			}
			else
			{
				return new WWW(url);
			}
		}
		
		/// <summary>
		/// Attempt to load WWW data first from the cache, using the download as a fallback. Passes the loaded
		/// WWW object to the provided callback when the download is complete. If the download succeeds, the
		/// data will be cached for next time.
		/// 
		/// Ignores dependencies.
		/// </summary>
		public static IEnumerator LoadFromCacheOrDownload(string url, Action<WWW> callback)
		{
			if(string.IsNullOrEmpty(url))
			{
				yield break;
			}

			var @file = LoadFromCacheOrDownload(url);
			// Waits for the download to finish before checking its error or caching it.
			yield return @file;
			if(string.IsNullOrEmpty(@file.error))
			{
				AddToCache(@file);
			}
			callback(@file);
		}
		
		public static void AddToCache(WWW file)
		{
			try{
				// Warns and skips a download that has not finished or failed.
				if(!file.isDone)
				{
					Debug.LogWarning("Can't cache a download before it's finished");
				}
				else if(!string.IsNullOrEmpty(file.error))
				{
					Debug.LogWarning("Can't cache a download that failed: " + file.error);
				}
				else if(!file.url.StartsWith("file://"))
				{
					File.WriteAllBytes(UrlToCachePath(file.url), file.bytes);
				}
			}
			catch(Exception ex){
				Debug.LogError("Unable to write file to cache. " + ex);
			}
		}
		
		
		static string MD5Hash(string str)
		{
			var bstr = Encoding.UTF8.GetBytes(str);
			MD5 md5 = MD5.Create();
			byte[] hash = md5.ComputeHash(bstr);
			// Base64 may contain '/', which is not valid in a file name, so it is replaced.
			return Convert.ToBase64String(hash).Replace('/', '_');
		}
		
		static string UrlToCachePath(string url)
		{
			return Path.Combine(ApplicationUtils.TemporaryCachePath, WWWCachePrefix + MD5Hash(url));
		}
		
		public static void ClearCache()
		{
			try
			{
				if(Directory.Exists(ApplicationUtils.TemporaryCachePath))
				{
					// Deletes only files with the cache prefix, so others in the temporary folder
					// stay.
					var files = Directory.GetFiles(ApplicationUtils.TemporaryCachePath, WWWCachePrefix + "*");
					foreach(string fileName in files)
					{
						File.Delete(fileName);
					}
				}
			}
			catch(Exception)
			{
			}
		}
	}
}
