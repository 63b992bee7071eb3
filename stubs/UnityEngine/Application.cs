// Stand-in for UnityEngine.Application: a playing Android player whose files live in the data folder the host sets.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		static string s_DataFolder = Path.GetFullPath("data");

		// Called by the host: the data folder holds the saves, the preferences and the cache.
		internal static void Configure(string dataFolder)
		{
			s_DataFolder = Path.GetFullPath(dataFolder);
			Directory.CreateDirectory(s_DataFolder);
			Directory.CreateDirectory(temporaryCachePath);
		}

		public static string persistentDataPath { get { return s_DataFolder; } }
		public static string temporaryCachePath { get { return Path.Combine(s_DataFolder, "cache"); } }
		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar); } }
		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

		public static string version { get { return "1.0"; } }
		public static string identifier { get { return "com.example.cribbage"; } }
		public static string productName { get { return "Cribbage"; } }
		public static string unityVersion { get { return "2017.1.0f3"; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isPlaying { get { return true; } }
		public static int targetFrameRate { get; set; } = -1;

		// The maker's server answers in-process, so the network is always there.
		public static NetworkReachability internetReachability
		{
			get { return NetworkReachability.ReachableViaLocalAreaNetwork; }
		}

		public static void OpenURL(string url)
		{
			Debug.Log("OpenURL: " + url);
		}

		public static void Quit()
		{
			Host.QuitRequested = true;
		}

		internal static void RaiseLogMessage(string condition, string stackTrace, LogType type)
		{
			LogCallback handler = logMessageReceived;
			if (handler != null)
				handler(condition, stackTrace, type);
		}
	}
}
