/*
 * Wraps one Unity WWW request, or a TestServer response when one is given, and keeps cookies per
 * host in a static table shared by all requests. The constructor copies the caller's headers, adds
 * a Cookie header for the URL's host and creates the WWW on the Unity main thread. MakeRequest is
 * the coroutine that waits for the WWW, fills Done, Bytes, Error and ResponseHeaders, and stores
 * any Set-Cookie value. Cookies are written to PlayerPrefs per domain and read back by
 * LoadCookies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Renratix.Sauron;
using Renratix.Util;

namespace Renratix.Sauron.Util
{
	public class SauronRequest : IDisposable
	{
		/// <summary>
		/// Maps a host name to its cookie names and values. Every access happens under
		/// lock(cookies), because requests may run off the main thread.
		/// </summary>
		private static Dictionary<string, Dictionary<string, string>> cookies = new Dictionary<string, Dictionary<string, string>>();
		private WWW www;
		private string domain;
		private TestServer testServer;
		private TestResponse testResponse;
		private string text;
		private bool disposed = false;

		public SauronRequest(TestServer testServer, string url, byte[] postData = null, Dictionary<string, string> headers = null)
		{
			if(headers == null)
				headers = new Dictionary<string, string>();
			else
				headers = new Dictionary<string, string>(headers);
			
			this.testServer = testServer;
			domain = new Uri(url).Host;
			
			string cookieHeader = GetCookieHeader(domain);
			if(cookieHeader.Length > 0)
				headers["Cookie"] = cookieHeader;
			
			// The WWW is created later on the main thread, so www can still be null when
			// MakeRequest starts; MakeRequest waits for it.
			if(testServer == null)
				ThreadingUtil.Instance.RunOnUnityMainThread(delegate { www = new WWW(url, postData, headers); }, false);
			else
				testResponse = testServer.PrepareResponse(url, postData, headers);
		}
		
		public static void LoadCookies()
		{
			string domainList = PlayerPrefs.GetString("SauronCookieDomains", string.Empty);
			string[] domains = domainList.Split(';');
			
			lock(cookies)
			{
				// The single "SauronCookies" entry is read for Sauron.HostName. ParseCookie
				// deletes that key once this host's cookies are saved under their per-domain key.
				LoadCookies(Sauron.HostName, PlayerPrefs.GetString("SauronCookies", string.Empty));
				foreach(string d in domains)
					LoadCookies(d, PlayerPrefs.GetString("SauronCookie-"+d, string.Empty));
			}
		}
		
		private static void LoadCookies(string domain, string cookieHeader)
		{
			if(string.IsNullOrEmpty(domain))
				return;

			Dictionary<string, string> domainCookies = GetDomainCookies(domain);
			
			// Entries are "name=value" separated by ';'. An entry whose value contains '=' does
			// not split into exactly two parts and is skipped with a warning.
			string[] list = cookieHeader.Split(';');
			foreach(string s in list)
			{
				if(s.Length > 0)
				{
					string[] pair = s.Split('=');
					if(pair.Length != 2)
					{
						Debug.LogWarning("Couldn't parse cookie: " + s);
						continue;
					}
					
					string key = pair[0].Trim();
					string value = pair[1].Trim();
					
					if(key.Length > 0)
						domainCookies[key] = value;
				}
			}
		}

		/// <summary>
		/// Creates an empty table for a domain on first use; callers hold the cookies lock.
		/// </summary>
		private static Dictionary<string, string> GetDomainCookies(string domain)
		{
			if(string.IsNullOrEmpty(domain))
				return null;
			
			Dictionary<string, string> domainCookies = cookies.Get(domain, null);
			if(domainCookies == null)
			{
				domainCookies = new Dictionary<string, string>();
				cookies[domain] = domainCookies;
			}
			return domainCookies;
		}

		public static void ParseCookie(string domain, string newCookie)
		{
			if(string.IsNullOrEmpty(newCookie) || string.IsNullOrEmpty(domain))
				return;

			// Only the first name=value pair of a Set-Cookie value is kept, and attributes after
			// the first ';' are ignored. A pair with no name before '=' is dropped.
			int semicolon = newCookie.IndexOf(';');
			string pair;
			if(semicolon < 0)
			{
				semicolon = newCookie.Length;
				pair = newCookie;
			}
			else
			{
				pair = newCookie.Substring(0, semicolon);
			}
			
			int equals = pair.IndexOf('=');
			if(equals > 0)
			{
				string key = pair.Substring(0, equals).Trim();
				string value = pair.Substring(equals+1, pair.Length-equals-1).Trim();
				
				StringBuilder domains = new StringBuilder();
				
				lock(cookies)
				{
					Dictionary<string, string> domainCookies = GetDomainCookies(domain);
					domainCookies[key] = value;
					
					foreach(string d in cookies.Keys)
					{
						domains.Append(d);
						domains.Append(';');
					}
				}
				
				// Drops the trailing ';' from the domain list.
				if(domains.Length > 0)
					domains.Remove(domains.Length-1, 1);
				
				// PlayerPrefs is written on the main thread. The header is rebuilt there, so it
				// reflects the cookie table at that time.
				ThreadingUtil.Instance.RunOnUnityMainThread(delegate {
					if(domain == Sauron.HostName)
						PlayerPrefs.DeleteKey("SauronCookies");
					PlayerPrefs.SetString("SauronCookie-"+domain, GetCookieHeader(domain));
					PlayerPrefs.SetString("SauronCookieDomains", domains.ToString());
				});
			}
		}
		
		/// <summary>
		/// Joins the domain's cookies as "a=1; b=2". Returns an empty string for an empty domain or
		/// for one with no cookies, and registers an empty table for an unknown domain.
		/// </summary>
		public static string GetCookieHeader(string domain)
		{
			string result = string.Empty;
			if(string.IsNullOrEmpty(domain))
				return result;

			lock(cookies)
			{
				Dictionary<string, string> domainCookies = GetDomainCookies(domain);
				foreach(KeyValuePair<string, string> pair in domainCookies)
				{
					if(result.Length > 0)
						result += "; ";
					result += pair.Key + '=' + pair.Value;
				}
			}
			return result;
		}

		public IEnumerator MakeRequest(bool useTimeout = false, float timeout = 15)
		{
			if(testServer != null)
			{
				ResponseHeaders = testResponse.ResponseHeaders;
				Done = true;
				Bytes = testResponse.Bytes;
				Error = testResponse.Error;
			}
			else
			{
				while(www == null)
					yield return null;
				
				if(useTimeout)
				{
					// Counts timeout down by each frame's Time.deltaTime. If it runs out first,
					// Done stays false and Error reports a timeout.
					while(!www.isDone && (timeout -= Time.deltaTime) >= 0)
						yield return null;
				}
				else
				{
					yield return www;
				}
				
				Done = www.isDone;
				if(Done)
				{
					ResponseHeaders = www.responseHeaders;
					Bytes = www.bytes;
					Error = www.error;
				}
				else
				{
					ResponseHeaders = null;
					Bytes = null;
					Error = "Sauron request timed out";
				}
			}
			
			if(string.IsNullOrEmpty(Error))
			{
				// Tries the header name in two casings and defaults to an empty string, which
				// ParseCookie ignores.
				string newCookie = ResponseHeaders.Get("Set-Cookie", ResponseHeaders.Get("SET-COOKIE", string.Empty));
				ParseCookie(domain, newCookie);
			}
		}

		public void BlockUntilRequestFinishes(int millisecondsTimeout = 0)
		{
			if(ThreadingUtil.Instance.IsMainThread)
				throw new InvalidOperationException("BlockUntilRequestFinishes must not be called from the main thread.");

			if(testServer != null || Done)
				return;
			
			// The lock is held while the coroutine is scheduled, so MakeRequestAndSignal cannot
			// pulse until Wait has released the lock, and the pulse cannot be missed. With a
			// timeout, the method can return before the request is Done.
			object o = new object();
			lock(o)
			{
				ThreadingUtil.Instance.RunOnUnityMainThread(ThreadingUtil.FlattenCoroutine(MakeRequestAndSignal(o)));
				
				if(millisecondsTimeout > 0)
					System.Threading.Monitor.Wait(o, millisecondsTimeout);
				else
					System.Threading.Monitor.Wait(o);
			}
		}
		
		private IEnumerator MakeRequestAndSignal(object o)
		{
			yield return null;
			yield return MakeRequest();
			lock(o)
			{
				System.Threading.Monitor.PulseAll(o);
			}
		}

		public bool Done
		{
			get;
			private set;
		}
		
		public byte[] Bytes
		{
			get;
			private set;
		}
		
		public string Text
		{
			get
			{
				// Null until the request is Done; after that the bytes are decoded once as UTF-8.
				if(text == null && Done)
					text = Encoding.UTF8.GetString(Bytes);
				return text;
			}
		}
		
		public string Error
		{
			get;
			private set;
		}
		
		public Dictionary<string, string> ResponseHeaders
		{
			get;
			private set;
		}

		//Implement IDisposable.
		public void Dispose() 
		{
			Dispose(true);
			GC.SuppressFinalize(this);           
		}

		protected virtual void Dispose(bool disposing)
		{
			if(!disposed)
			{
				if(disposing)
				{
					if(www != null)
						www.Dispose();
				}
				
				disposed = true;
			}
		}
	}
}
