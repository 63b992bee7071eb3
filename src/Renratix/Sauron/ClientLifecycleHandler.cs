/*
 * Unity implementation of LifecycleHandler. InitInternal links the engine's pause, resume and
 * shutdown events to the base handlers, which forward them to Sauron. GetCurrentAppInstance builds
 * an AppInstance from the app version, device model, OS version and screen resolution, and takes
 * the version or OS string from PlayerPrefs instead when the matching override preference holds
 * "true".
 */
using System;
using Renratix.Util;
using UnityEngine;

namespace Renratix.Sauron
{	
	public class ClientLifecycleHandler : LifecycleHandler
	{
		/// <summary>
		/// Each override flag key is read as a string and only the exact value "true" enables it;
		/// the paired value key then supplies the version string.
		/// </summary>
		public const string TestingOverrideOSPreference = "OSOverride";
		public const string TestingOverrideOSValue = "OSValue";
		public const string TestingOverrideVersionPreference = "VersionOverride";
		public const string TestingOverrideVersionValue = "VersionValue";
		
		public ClientLifecycleHandler()
		{
		}
		
		/// <summary>
		/// Runs from the base Init; until then pause, resume and shutdown do not reach Sauron.
		/// </summary>
		protected override void InitInternal()
		{
			Aragog.Instance.OnPause += AppPaused;
			Aragog.Instance.OnResume += AppResumed;
			Aragog.Instance.OnShutdown += AppDestroyed;
		}
		
		public override AppInstance GetCurrentAppInstance ()
		{		
			//meh, handle the version tests
			string testingVersionString = PlayerPrefs.GetString(TestingOverrideVersionPreference, "false").Equals("true") ? PlayerPrefs.GetString(TestingOverrideVersionValue) : Application.version;
			long testingVersion = AppInstance.EncodeVersion(testingVersionString);
			
			string thisDeviceType = SystemInfo.deviceModel;
			
			//meh, handle the os version tests
			string testingOSVersionName = PlayerPrefs.GetString(TestingOverrideOSPreference, "false").Equals("true") ? PlayerPrefs.GetString(TestingOverrideOSValue) : GetOSVersionName();
			long testingOSVersion = AppInstance.EncodeVersion(testingOSVersionName);
			
			//do the app instance
			int screenWidth = Screen.currentResolution.width;
			int screenHeight = Screen.currentResolution.height;
			
			// Device size is read from the same current resolution as the screen size, so both
			// pairs carry equal values.
			int deviceWidth = Screen.currentResolution.width;
			int deviceHeight = Screen.currentResolution.height;
			
			AppInstance ai = new AppInstance(testingVersion, testingVersionString, thisDeviceType, testingOSVersion, testingOSVersionName, screenWidth, screenHeight, deviceWidth,
					deviceHeight);
			
			return ai;
		}
		
		/// <summary>
		/// Scans from the end for the trailing run of digits and dots; for "OS 10.3.1" the space at
		/// index 2 stops it and "10.3.1" is returned. A string ending in another character, or made
		/// only of digits and dots, gives "0".
		/// </summary>
		private string GetOSVersionName()
		{
			string os = UnityEngine.SystemInfo.operatingSystem;
			
			char[] chars = os.ToCharArray();
			for (int i = os.Length - 1; i >= 0; --i)
			{
				if (!(char.IsDigit(chars[i]) || chars[i].Equals('.')))
				{
					if (i == os.Length - 1)	return "0";
					return os.Substring(i+1);
				}
			}
			return "0";
		}
	}
}
