using System;
using System.Collections.Generic;
using System.Threading;
using Renratix.Util;
using UnityEngine;

namespace Renratix.Sauron
{
	/// <summary>
	/// Device identifier read through the Android Java bridge and cached process-wide under
	/// lockObject.
	/// </summary>
	public class DeviceUID
	{
		private static object lockObject = new object();
		private static DeviceUID cachedDeviceUID;
		private DeviceUID(bool usingAdvertisingID, bool optedOut, string id)
		{
			UsingAdvertisingID = usingAdvertisingID;
			OptedOut = optedOut;
			ID = id;
		}
		
		public bool UsingAdvertisingID { get; private set; }
		
		public bool OptedOut { get; private set; }
		
		public string ID { get; private set; }
		
		/// <summary>
		/// Clears the cache and asks the Java side to refresh, so the next blocking read fetches a
		/// new value.
		/// </summary>
		public static void CacheDeviceUIDNow()
		{
			lock (lockObject)
			{
				cachedDeviceUID = null;
				
				AndroidJavaClass helper = new AndroidJavaClass("com.valdarel.unityjavabridge.DeviceUIDHelper");
				helper.CallStatic("cacheDeviceUIDNow");
			}
		}
		
		public static bool HasCachedDeviceUID
		{
			get
			{
				return cachedDeviceUID != null;
			}
		}
		
		
		//this is blocking, and may take up to a second if you are not on the main thread
		public static DeviceUID GetCachedDeviceUID()
		{
			bool needToWaitForValue;
			bool haveRequestedValue = false;
			lock (lockObject)
			{
				needToWaitForValue = (cachedDeviceUID == null);
			}
			
			// From the main thread the value is fetched straight away; from any other thread the
			// fetch is posted to the main thread, which then waits on the monitor in slices of up
			// to one second until the value is set.
			while (needToWaitForValue)
			{
				if (!haveRequestedValue)
				{
					haveRequestedValue = true;
					if (ThreadingUtil.Instance.IsMainThread)
					{
						DoGetDeviceIDFromAndroid();
						
						return cachedDeviceUID;
					}
					else
					{
						//wait on the main thread to actually get and store the new value
						ThreadingUtil.Instance.RunOnUnityMainThread(()=>
						{
							DoGetDeviceIDFromAndroid();
						});
					}
				}
				
				lock (lockObject)
				{
					// Wait releases the lock, so the main thread can run DoGetDeviceIDFromAndroid
					// and pulse while this thread waits.
					Monitor.Wait(lockObject, 1000);
					needToWaitForValue = (cachedDeviceUID == null);
				}
			}
			
			return cachedDeviceUID;
		}
		
		//this does not block. It will return the cached value if it has one, or it will return null if we
		//have not cahced a device UID yet.
		public static DeviceUID GetDeviceUIDNonBlocking()
		{
			// Any bridge failure, including running off Android, gives null rather than an
			// exception.
			if (cachedDeviceUID == null)
			{
				try
				{
					using (var helper = new AndroidJavaClass("com.valdarel.unityjavabridge.DeviceUIDHelper"))
					{
						using (var cachedDeviceUIDJavaClass = helper.CallStatic<AndroidJavaObject>("getCachedDeviceUID"))
						{
							if (cachedDeviceUIDJavaClass != null)
							{
								bool usingAdvertisingID = cachedDeviceUIDJavaClass.Call<bool>("getUsingAdvertisingID");
								bool optedOut = cachedDeviceUIDJavaClass.Call<bool>("getOptedOut");
								string id = cachedDeviceUIDJavaClass.Call<string>("getID");
								
								cachedDeviceUID = new DeviceUID(usingAdvertisingID, optedOut, id);
							}
						}
					}
				}
				catch
				{
					return null;
				}
			}
			
			return cachedDeviceUID;
		}
		
		// the standard distinct device ID that will be used by all Renratix games as the default way to get a per-device
		// identifier. This is equivalent to Android ID.
		public static string GetStandardDeviceID()
		{
			return GetAndroidID();
		}
		
		public static Dictionary<string, string> GetAllDeviceIDs()
		{
			using (var helper = new AndroidJavaClass("com.valdarel.unityjavabridge.DeviceUIDHelper"))
			{
				string[] ids = helper.CallStatic<string[]>("getAllIDs");

				Dictionary<string, string> allIDs = new Dictionary<string, string>();
				// Each entry is "name:value" and is split only at the first colon, so values may
				// hold colons; entries without a colon are dropped and later duplicate names win.
				foreach (string nameValue in ids)
				{
					if (!string.IsNullOrEmpty(nameValue))
					{
						string[] components = nameValue.Split(new char[]{':'}, 2);
						if (components.Length == 2)
						{
							allIDs[components[0]] = components[1];
						}
					}
				}
				return allIDs;
			}
		}
		
		public static string GetAndroidID()
		{
			using (var helper = new AndroidJavaClass("com.valdarel.unityjavabridge.DeviceUIDHelper"))
			{
				return helper.CallStatic<string>("getPersistentID");
			}
		}
		
		private static void DoGetDeviceIDFromAndroid()
		{
			lock (lockObject)
			{
				AndroidJavaClass unityJavaBridge = new AndroidJavaClass("com.valdarel.unityjavabridge.DeviceUIDHelper");
				AndroidJavaObject deviceUIDJavaClass = unityJavaBridge.CallStatic<AndroidJavaObject>("getCacheDeviceUIDNow");
				
				bool usingAdvertisingID = deviceUIDJavaClass.Call<bool>("getUsingAdvertisingID");
				bool optedOut = deviceUIDJavaClass.Call<bool>("getOptedOut");
				string id = deviceUIDJavaClass.Call<string>("getID");
				
				cachedDeviceUID = new DeviceUID(usingAdvertisingID, optedOut, id);
				
				// Wakes every thread blocked in GetCachedDeviceUID.
				Monitor.PulseAll(lockObject);
			}
		}
	}
}
