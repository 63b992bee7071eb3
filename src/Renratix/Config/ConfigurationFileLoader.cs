using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using UnityEngine;
using Renratix.Util;

namespace Renratix.Config
{
	public class ConfigurationFileLoader<T> where T : ConfigurationFile
	{
		private readonly string FileName;
		public readonly string DefaultURL;
		public readonly string TestURL;

		public const string LoadedNotification = "ConfigFileLoaded";

		private readonly ConfigurationFileCreator Create;
		private readonly MessageDisplayer DisplayMessage;
		private readonly IConfigurationFileReader Reader;
		private readonly IConfigurationFileValidator Validator;
		private T _instance;
		private bool AppConfigListenerInitialized;

		/// <summary>
		/// Platform character for use with "compatibility" dict key checking.
		/// </summary>
		#if UNITY_ANDROID
		private const char MyPlatform = 'a';
		#elif UNITY_IOS
		private const char MyPlatform = 'i';
		#else
		private const char MyPlatform = 'x';
		#endif
		private static int myVersionNumber;
		
		static ConfigurationFileLoader ()
		{
			myVersionNumber = ParseAppVersionNumber(Application.version);
		}

		public delegate T ConfigurationFileCreator(Dictionary<string, object> root);

		public delegate void MessageDisplayer (string message, string title, string ok, string cancel, Action<bool> onClose);
		
		public ConfigurationFileLoader(string fileName, IConfigurationFileReader reader, string defaultURL, string testURL, ConfigurationFileCreator creator, MessageDisplayer messageDisplayer = null)
		{
			FileName = fileName;
			DefaultURL = defaultURL;
			TestURL = testURL;
			Create = creator;
			Reader = reader;
			Validator = new SHA512ConfigurationFileValidator();
			if (messageDisplayer == null)
			{
				DisplayMessage = (message, title, ok, cancel, onClose) =>
				{
					GameObject go = new GameObject(title);
					GUIDialog.ShowDialog(go, message, title, ok, cancel, result =>
					{
						UnityEngine.Object.Destroy(go);
						onClose(result == GUIDialog.Result.Yes);
					});
				};
			}
			else
			{
				DisplayMessage = messageDisplayer;
			}
		}

		public string CachedConfigPath
		{
			get
			{
				return Path.Combine(Renratix.Util.ApplicationUtils.PersistentDataPath, FileName + "." + Reader.FileExtension);
			}
		}

		public T Instance
		{
			get
			{
				return _instance;
			}
			private set
			{
				if (!ThreadingUtil.Instance.IsMainThread)
				{
					throw new Exception("Don't do this on a background thread. It isn't safe.");
				}
				if (value != _instance)
				{
					if (_instance != null)
					{
						_instance.Unload();
					}
					_instance = value;
					ConfigurationFile.Instance = value;
					if (value != null)
					{
						value.Load();
						NotificationCenter.DefaultCenter.PostNotification(LoadedNotification, value);
					}
				}
			}
		}

		public T InitializeConfigurationFile()
		{
			// first try to load the cached file.
			Dictionary<string, object> root = LoadRootObject(ReadCachedFile());
			if ( root == null )
			{
				File.Delete(CachedConfigPath);
			}
			// our cached file is no good for some reason (probably unsupported), fall back to built-in file.
			if (root == null) root = LoadRootObject(ReadBuiltinFile());
			if ( root == null )
			{
				Debug.LogError("No valid " + this.FileName + ". This is a very serious error!");
				DisplayErrorMessageUntilConfigurationFileLoads();
			}
			else
			{
				RemoveIncompatibleDictionaries(root);
				Instance = Create(root);
			}

			if ( !AppConfigListenerInitialized )
			{
				AppConfigListenerInitialized = true;


				NotificationCenter.DefaultCenter.AddObserver(SauronConfigLoaded, "ConfigurationLoadedNotification", Renratix.Sauron.Sauron.Instance, false);
				CheckRevisionAndDownloadNewConfigIfNecessary();
			}
			return Instance;
		}

		private void SauronConfigLoaded(Renratix.Util.Notification note)
		{
			if ( ThreadingUtil.Instance.IsMainThread )
			{
				CheckRevisionAndDownloadNewConfigIfNecessary();
			}
			else
			{
				ThreadingUtil.Instance.RunOnUnityMainThread(() =>
				{
					CheckRevisionAndDownloadNewConfigIfNecessary();
				}, 0f);
			}
		}

		private void CheckRevisionAndDownloadNewConfigIfNecessary(bool downloadEvenIfNotNecessary = false)
		{
			Renratix.Sauron.Sauron sauron = Renratix.Sauron.Sauron.Instance;
			if ( sauron == null )
			{
				return;
			}
			Dictionary<string, object> remoteFileDict = sauron.GetAppDictionary().Get<Dictionary<string, object>, string, object>(FileName, null);
			int newRevision = remoteFileDict.Get<int, string, object>("revision", 0);
			if ( downloadEvenIfNotNecessary || _instance == null || _instance.Revision < newRevision )
			{
				string url = remoteFileDict.Get<string, string, object>("url", null);
				if ( url == null )
				{
					url = string.Format(DefaultURL, newRevision);
				}
				ThreadingUtil.Instance.RunLater(DownloadFile(newRevision, url, downloadEvenIfNotNecessary), 0f);
			}
		}
		
		public void DownloadCurrentRevisionAgain()
		{
			CheckRevisionAndDownloadNewConfigIfNecessary(true);
		}

		private IEnumerator DownloadFile(int revision, string url, bool forceLoad)
		{
			url = url.Replace(" ", "+");
			WWW download = new WWW(url);
			yield return download;
			if ( string.IsNullOrEmpty(download.error) )
			{
				if(forceLoad || Instance == null || Instance.Revision < revision)
				{
					byte[] result = download.bytes;
					T config = LoadConfigurationFile(result);
					if ( config != null )
					{
						UpdateCachedFile(result);
						Instance = config;
					}
				}
			}
		}

		public void DownloadTestData(int revision, bool useTestURL)
		{
			string url = string.Format(useTestURL?TestURL:DefaultURL, revision);
			ThreadingUtil.Instance.RunLater(DownloadFile(revision, url, true), 0f);
		}

		public void ReloadBuiltinConfig()
		{
			T newConfig = LoadConfigurationFile(ReadBuiltinFile());
			if ( newConfig == null )
			{
				return;
			}
			Instance = newConfig;
			File.Delete(CachedConfigPath);
		}

		public void LoadCustomData(Dictionary<string, object> data)
		{
			if ( data == null )
			{
				Instance = null;
			}
			else
			{
				Instance = Create(data);
			}
		}

		private Dictionary<string, object> LoadRootObject(byte[] rawData)
		{
			if ( rawData == null )
			{
				return null;
			}
			int signatureStart;
			byte[] data = Reader.GetData(rawData, Validator, out signatureStart);
			if ( data == null || !Validator.Validate(Reader, data, signatureStart) )
			{
				return null;
			}
			Dictionary<string, object> dict = Reader.ReadDictionary(data);
			if ( dict != null )
			{
				string compatibility = dict.Get<string, string, object>("compatibility", null);
				if ( compatibility != null )
				{
					if ( !CheckCompatibility(compatibility) )
					{
						Debug.LogWarning("Configuration file compatibility check failed: " + compatibility);
						return null;
					}
				}
			}
			return dict;
		}

		private static int ParseAppVersionNumber(string versionString )
		{
			string[] nums = versionString.Split('.');
			int value = 0;
			for ( int i=0; i<3; i++)
			{
				value *= 100;
				if ( nums.Length > i )
				{
					value += Int32.Parse(nums[i]);
				}
			}
			return value;
		}

		private static bool CheckCompatibility(string compatibility)
		{
			int colon = compatibility.IndexOf(':');
			for ( int i=0; i<colon; i++)
			{
				if ( compatibility[i] == MyPlatform )
				{
					return false;
				}
			}
			int brace = colon+1;
			char[] splitVersionsAt = new char[]{'-'};
			string[] versions = compatibility.Substring(brace).Split(splitVersionsAt);
			bool hasLeft = versions.Length > 1 && !string.IsNullOrEmpty(versions[0]);
			bool hasRight = !string.IsNullOrEmpty(versions[versions.Length-1]);
			if ( hasLeft )
			{
				int minVer;
				if ( !Int32.TryParse(versions[0], out minVer) )
				{
					return false;
				}
				if ( myVersionNumber < minVer )
				{
					return false;
				}
			}
			if ( hasRight )
			{
				int maxVer;
				if ( !Int32.TryParse(versions[versions.Length-1], out maxVer))
				{
					return false;
				}
				if ( myVersionNumber > maxVer )
				{
					return false;
				}
			}
			return true;
		}

		private bool RemoveIncompatibleDictionaries(Dictionary<string, object> dictionary)
		{
			string compatibility = dictionary.Get<string, string, object>("compatibility", null);
			if ( compatibility != null && !CheckCompatibility(compatibility) )
			{
				return true;
			}
			List<string> removeKeys = null;
			foreach (KeyValuePair<string, object> entry in dictionary)
			{
				if ( entry.Value is Dictionary<string, object> )
				{
					if ( RemoveIncompatibleDictionaries((Dictionary<string, object>)entry.Value) )
					{
						if ( removeKeys == null )
						{
							removeKeys = new List<string>();
						}
						removeKeys.Add(entry.Key);
					}
				}
				else if ( entry.Value is List<object> )
				{
					RemoveIncompatibleDictionaries((List<object>)entry.Value);
				}
			}
			if ( removeKeys != null )
			{
				foreach (string key in removeKeys)
				{
					dictionary.Remove(key);
				}
			}
			return false;
		}

		private void RemoveIncompatibleDictionaries(List<object> list)
		{
			int i = 0;
			while ( i < list.Count )
			{
				object value = list[i];
				if ( value is Dictionary<string, object> )
				{
					if ( RemoveIncompatibleDictionaries((Dictionary<string, object>)value) )
					{
						list.RemoveAt(i);
						continue;
					}
				}
				else if ( value is List<object> )
				{
					RemoveIncompatibleDictionaries((List<object>)value);
				}
				i++;
			}
		}

		private T LoadConfigurationFile(byte[] data)
		{
			Dictionary<string, object> root = LoadRootObject(data);
			if ( root != null )
			{
				RemoveIncompatibleDictionaries(root);
				return Create(root);
			}
			return null;
		}

		private void UpdateCachedFile(byte[] result)
		{
			try
			{
				File.WriteAllBytes(CachedConfigPath, result);
			}
			catch (Exception e)
			{
				Debug.Log("Error caching " + FileName + " file: " + e);
			}
		}

		private byte[] ReadCachedFile()
		{
			try
			{
				return File.ReadAllBytes(CachedConfigPath);
			}
			catch (Exception)
			{
			}
			return null;
		}
		
		private void DisplayErrorMessageUntilConfigurationFileLoads()
		{
			if ( Instance != null )
			{
				return;
			}
			DisplayMessage("Critical error. Connect to the internet and try again.", "No Game Data", "OK", null, (bool result) =>
			{
				DisplayErrorMessageUntilConfigurationFileLoads();
			});
		}

		private byte[] ReadBuiltinFile()
		{
			TextAsset asset = Resources.Load<TextAsset>(FileName + "." + Reader.FileExtension);
			if ( asset == null )
			{
				return null;
			}
			return asset.bytes;
		}

	}
}
