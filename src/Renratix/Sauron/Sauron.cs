/*
 * Keeps one process-wide client object that builds the instance manager, request client and send
 * timer, starts the other managers, and holds the current app configuration. The configuration
 * comes from three places: a bundled default file that is copied into a cache file when nothing
 * usable exists yet, that cache file read lazily by GetConfig, and fresh configs from the
 * session-control notification. Fresh configs are decrypted, swapped in under configLock,
 * announced with ConfigurationLoadedNotification, then written back to the cache. A four-byte
 * serialization header and unit-test hooks are also provided.
 */
using System;
using System.Collections.Generic;
using Renratix.Util;
using Renratix.Analytics;
using System.IO;
using UnityEngine;
using Renratix.Sauron.Util;
using MiscUtil.Conversion;

namespace Renratix.Sauron {
	public class Sauron {
		/// <summary>
		/// Set by either constructor and cleared only by TearDownUnitTestingSauron; while it is
		/// non-null, Initialize does nothing.
		/// </summary>
		public static Sauron Instance { get; private set; }

		public long AppConfigID { get; private set; }
		public string AppleID { get; private set; }

		private AppInstanceManager appInstanceManager;

		public const string SessionControlResponseNotification = "SessionControlResponseNotification";
		public const string ErrorKey = "ErrorKey";// Key to get errors back through the notification
		public const string UserIDKey = "UserIDKey";
		public const string AppInstanceIDKey = "AppInstanceIDKey"; // Key to get the appInstanceID from the notification
		public const string AppConfigKey = "AppConfigKey"; // Key to get the appconfig from the notification
		public const string SNSResultKey = "SNSResultKey"; // Key to get the SNS registration back from the notification
		public const string TestHostKey = "UseSauronTestHost";

		private SauronClient client;
		private SauronTimer timer;
		private LifecycleHandler lifecycleHandler;

		#region Sauron Configuration
		private string encryptionKey;
		/// <summary>
		/// A stored value of 0 marks the cache file as valid to read; any other value, such as the
		/// -1 set by the test constructor, makes GetConfig ignore the file.
		/// </summary>
		private const string CachedConfigVersionKey = "CachedConfigVersion";
		/// <summary>
		/// Live config from the latest accepted server response; while non-null it takes precedence
		/// over cachedConfig.
		/// </summary>
		private Dictionary<string, object> sauronConfig;
		public const string ConfigurationLoadedNotification = "ConfigurationLoadedNotification";

		private readonly object configLock = new object();
		private Dictionary<string, object> cachedConfig;
		#endregion Sauron Configuration
		
		#region Logging
		public enum LogLevel {
			Verbose, // design debug
			Warning,
			Error, // Fatal
			Silent
		};
		/// <summary>
		/// A log method prints only when this is at or below its own level, so Silent suppresses
		/// all three and Verbose prints everything.
		/// </summary>
		public static LogLevel DebugMessageLevel = LogLevel.Verbose;
		#endregion // Logging
		
		private Sauron(string encryptionKey, TextAsset defaultAppConfigFile, string appleID, string googlePushRegistrationID, string appID,
		               string buildType, AppStore store, short appVariationID, Dictionary<string, string> customParameters, LifecycleHandler lifecycleHandler) {
			// Instance is assigned before any manager is created or initialized below.
			Instance = this;
			appInstanceManager = new AppInstanceManager(appID, buildType, store, appVariationID, lifecycleHandler);
			RequestParameters.Instance.SetParameters(customParameters);
			client = new SauronClient();
			timer = new SauronTimer(client);
			this.lifecycleHandler = lifecycleHandler;
			VersionManager.Initialize();
			
			// Must run before the managers start, since it stores the encryption key that
			// GetConfig and NewAppConfig use to decrypt configs and registers the observer that
			// receives server configs.
			InitializeSauron(encryptionKey, defaultAppConfigFile, appleID);
			AdManager.Initialize();
			PushManager.Initialize(googlePushRegistrationID);
			SocialManager.Initialize();
			RatingsPromptManager.Initialize();
			
			InboxManager.Instance.CheckForMailNow();
			this.lifecycleHandler.Init();
			
			timer.Start();
			
			// A missing preference reads as 0, so the test delay override applies only when a
			// positive value was saved earlier.
			if (PlayerPrefs.GetInt("testingSetTimerSeconds") > 0) {
				TestingSetTimerSeconds(PlayerPrefs.GetInt("testingSetTimerSeconds"));
			}
		}

		/// <summary>
		/// Unlike the public constructor, this leaves encryptionKey null, registers no config
		/// observer, skips the inbox check and does not start the timer.
		/// </summary>
		private Sauron(string appID, string buildType, LifecycleHandler lifecycleHandler, byte[] appConfigFile) {
			Instance = this; // only for the unit testing flow
			appInstanceManager = new AppInstanceManager(appID, buildType, AppStore.Generic, 124, lifecycleHandler);
			client = new SauronClient();
			timer = new SauronTimer(client);
			this.lifecycleHandler = lifecycleHandler;
			VersionManager.Initialize();
			
			if (appConfigFile != null) {
				// Marking the cache invalid makes GetConfig return null inside SetDefaultFile, so
				// the supplied file is always copied.
				PlayerPrefs.SetInt(CachedConfigVersionKey, -1);
				SetDefaultFile(appConfigFile);
			}
			
			AdManager.Initialize();
			PushManager.Initialize(null);
			SocialManager.Initialize();
			RatingsPromptManager.Initialize();

			this.lifecycleHandler.Init();
			
			if (PlayerPrefs.GetInt("testingSetTimerSeconds") > 0) {
				TestingSetTimerSeconds(PlayerPrefs.GetInt("testingSetTimerSeconds"));
			}
		}
		public static void Initialize(string encryptionKey, TextAsset defaultAppConfigFile, string appleID,
		                              string googlePushRegistrationID, string appID, string buildType, AppStore store, short appVariationID) {
			if (Instance != null) {
				return;
			}
			new Sauron(encryptionKey, defaultAppConfigFile, appleID, googlePushRegistrationID, appID, buildType, store, appVariationID, null, new ClientLifecycleHandler());
		}

		private void InitializeSauron(string encryptionKey, TextAsset defaultAppConfigFile, string appleID) {
			this.encryptionKey = encryptionKey;
			AppleID = appleID;
			if (defaultAppConfigFile != null) {
				SetDefaultFile(defaultAppConfigFile.bytes);
			}
			
			NotificationCenter.DefaultCenter.AddObserver(AppConfigRefreshed, SessionControlResponseNotification);
		}

		public void Pause()
		{
			timer.Stop();
		}

		public void Resume()
		{
			timer.Start();
		}
		
		public void Send() {
			timer.Trigger();
		}
		
		/// <summary>
		/// Restarts the timer only if it is already running, so a paused client stays paused.
		/// </summary>
		public void SendSessionRequestNow() {
			if (timer.IsRunning()) {
				timer.Start();
			}
		}

		public void Shutdown() {
			timer.Stop();
		}

		/// <summary>
		/// Expected layout: one ignored byte, a four-byte big-endian length, then that many bytes
		/// of encrypted config. For example, length bytes 00 00 01 00 are reversed to 00 01 00 00,
		/// which a little-endian BitConverter reads as 256. The payload is cached without being
		/// parsed, and only when no config is available, so an existing valid cache is not
		/// overwritten. Read errors are logged and not rethrown.
		/// </summary>
		private void SetDefaultFile(byte[] defaultAppConfigFile) {
			if(GetConfig(false) == null) {
				// don't have anything now, so check to make sure we don't overwrite something we have.
				try {
					using (BinaryReader reader = new BinaryReader(new MemoryStream(defaultAppConfigFile))) {
						reader.ReadByte();
						int size = BitConverter.ToInt32(EndianUtil.Reverse(reader.ReadBytes(4)), 0);
						byte[] data = reader.ReadBytes(size);
						CacheConfigData(data);
					}
				} catch (Exception e) {
					LogError("Unable to copy default files: " + e);
				}
			}
		}

		private void AppConfigRefreshed(Notification note)
		{
			object appConfig;
			// Notifications without an app config entry are ignored.
			if (note.UserInfo.TryGetValue (AppConfigKey, out appConfig)) {
				NewAppConfig((AppConfig) appConfig);
			}
		}
		
		/// <summary>
		/// A config with no data or an ID of -1 is rejected before any work. If decryption or
		/// parsing fails, the previous config and AppConfigID remain in place. On success,
		/// listeners are notified before the new bytes are written to the cache.
		/// </summary>
		private void NewAppConfig(AppConfig newConfig) {
			if (newConfig.appConfigData == null) {
				LogWarning("No config data supplied for app config " + newConfig.appConfigID);
				return;
			}
			if (newConfig.appConfigID == -1) {
				LogWarning("No app config ID supplied for app config");
				return;
			}
			
			Dictionary<string, object> newSauronConfig = null;
			try {
				newSauronConfig = new PropertyList(newConfig.appConfigData, encryptionKey).RootObject as Dictionary<string, object>;
			} catch (Exception e) {
				LogError("Error loading new config: " + e);
			}
			
			if(newSauronConfig == null) {
				// we don't actually have a new one
				return;
			}
			lock(configLock) {
				sauronConfig = newSauronConfig;
				// Keeps the ID and the config it belongs to consistent for readers holding
				// configLock.
				AppConfigID = newConfig.appConfigID; // Only store this once we know for sure that the response worked so that it will be requested again if anyting goes wrong along the way
			}
			NotificationCenter.DefaultCenter.PostNotification(ConfigurationLoadedNotification, this);
			CacheConfigData(newConfig.appConfigData);
		}
		
		private void CacheConfigData(byte[] data) {
			// PlayerPrefs is written only on the Unity main thread, so off-thread calls queue the
			// marker update there. The file write still happens right away on the calling thread.
			if (ThreadingUtil.Instance.IsMainThread) {
				PlayerPrefs.SetInt(CachedConfigVersionKey, 0);
			} else {
				ThreadingUtil.Instance.RunOnUnityMainThread(() => {
					PlayerPrefs.SetInt(CachedConfigVersionKey, 0);
				});
			}
			SaveUtil.WriteAllBytes(GetCacheConfigFilePath(), data);
		}

		/// <summary>
		/// With mustUseNonCached true, sauronConfig is returned even if it is null. Otherwise the
		/// cache file is parsed at most once successfully. A failed parse leaves cachedConfig null,
		/// so the next call retries. The cached copy is not reloaded after CacheConfigData writes
		/// newer bytes, but by then sauronConfig is set and returned first.
		/// </summary>
		public Dictionary<string, object> GetConfig(bool mustUseNonCached = false) {
			lock (configLock) {
				if (mustUseNonCached || sauronConfig != null) {
					return sauronConfig;
				}
			}

			// This branch runs outside configLock, so two threads can both parse the file; each
			// assigns an equivalent result.
			if (cachedConfig == null && PlayerPrefs.GetInt(CachedConfigVersionKey) == 0 && File.Exists(GetCacheConfigFilePath())) {
				try {
					cachedConfig = new PropertyList (GetCacheConfigFilePath(), encryptionKey).RootObject as Dictionary<string, object>;
				} catch (Exception e) {
					LogVerbose("File: " + GetCacheConfigFilePath() + " Exception while trying to load cached config: " + e);
				}
			}
			return cachedConfig;
		}
		
		public Dictionary<string, object> GetAppDictionary() {
			return GetConfig(false).Get<Dictionary<string, object>, string, object>("app", null);
		}

		private string GetCacheConfigFilePath () {
			return Path.Combine(SaveUtil.PersistentDataPath(), "SauronConfig.bytes");
		}
		
		// Logging
		public void LogWarning(string message) {
			if (DebugMessageLevel <= LogLevel.Warning) {
				Debug.LogWarning(message);
			}
		}
		
		public void LogError(string message) {
			if (DebugMessageLevel <= LogLevel.Error) {
				Debug.LogError(message);
			}
		}
		
		public void LogVerbose(string message) {
			if (DebugMessageLevel <= LogLevel.Verbose) {
				Debug.Log(message);
			}
		}
		
		// Constants
		private const string hostName = "sauron.valdarel.com";
		private const string testHostName = "test.sauron.valdarel.com";
		
		public static string HostName {
			get {
				// The test host is chosen only when the preference holds a positive value. A
				// missing preference defaults to 0.
				return PlayerPrefs.GetInt(Sauron.TestHostKey, 0) > 0 ? testHostName : hostName;
			}
		}

		public const string TimestampSource = "analytics";

		#region Serialization
		private const int DataVersion = 5;

		private const int MinorVersion = 0;
		
		/// <summary>
		/// Writes exactly four bytes: data version 5, minor version 0, then the app variation ID as
		/// two big-endian bytes. Variation 300, for example, gives 05 00 01 2C. Without an
		/// instance, the last two bytes are zero.
		/// </summary>
		public static void WriteSauronHeader(Stream outputStream) {
			outputStream.WriteByte((byte) DataVersion);
			outputStream.WriteByte((byte) MinorVersion);
			if (Instance == null) { 
				outputStream.WriteByte((byte) 0);
				outputStream.WriteByte((byte) 0);
			} else {
				short appVariationID = Instance.appInstanceManager.AppVariation.AppVariationID;
				BigEndianBitConverter bitConverter = new BigEndianBitConverter();
				outputStream.Write(bitConverter.GetBytes(appVariationID), 0, 2);
			}
		}
		#endregion // Serialization

		#region Testing
		public AppInstanceManager GetAppInstanceManager() {
			return appInstanceManager;
		}

		/**
		 * For use in unit testing only.
		 */
		public static void SetupUnitTestingSauron(string appID, string buildType, LifecycleHandler lifecycleHandler, byte[] appConfigFile) {
			// Replaces any existing Instance, because this path does not check Instance the way
			// Initialize does.
			new Sauron(appID, buildType, lifecycleHandler, appConfigFile);
		}

		public static void TearDownUnitTestingSauron() {
			// Clearing Instance lets a later Initialize or test setup create a new object. The old
			// timer is not stopped here.
			Instance = null;
		}

		public void TestingPauseTimer() {
			timer.PauseForTesting();
		}
		
		public void TestingResumeTimer() {
			timer.ResumeForTesting();
		}
		
		/**
		 * For use in unit testing only.
		 * Invalidates any existing timer and waits for this amount
		 */
		public void TestingSetTimerSeconds(int seconds) {
			timer.TestingSetNormalDelayAsSeconds(seconds);
		}
		
		public static void UnitTestFakeServerSendWithTimestamp(ExtendedDataInputStream fakeServerResponse, long fakeResponseTime, long fakeLength) {
			// Requires a current Instance and forwards the fake response to its request client.
			Sauron.Instance.client.UnitTestFakeServerSendWithTimestamp(fakeServerResponse, fakeResponseTime, fakeLength);
		}
		#endregion // Testing
	}
}
