using System.IO;
using UnityEngine;

namespace Renratix.Util
{
    public static class ApplicationUtils
    {
        static string persistentDataPath;
        public static string PersistentDataPath {
            get {
                if (string.IsNullOrEmpty(persistentDataPath)) {
                    persistentDataPath = Application.persistentDataPath;

                    if (string.IsNullOrEmpty(persistentDataPath)) {
                        try {
                            using (var player = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
                                if (player != null) {
                                    using (var activity = player.GetStatic<AndroidJavaObject>("currentActivity")) {
                                        if (activity != null) {
                                            using (var file = activity.Call<AndroidJavaObject>("getFileStreamPath", "placeholderfile")) {
                                                if (file != null) {
                                                    var path = file.Call<string>("getAbsolutePath");
                                                    if (path != null) {
                                                        persistentDataPath = Path.GetDirectoryName(path);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        } catch (System.Exception e) {
                            Debug.LogError("Exception getting path: " + e + ". Will use final backup method.");
                        }
                    }

                    if (string.IsNullOrEmpty(persistentDataPath)) {
                        persistentDataPath = "/data/data/" + Application.identifier + "/files";
                    }
                }

                return persistentDataPath;
            }
        }

        static string temporaryCachePath;
        public static string TemporaryCachePath {
            get {
                if (string.IsNullOrEmpty(temporaryCachePath) || !Directory.Exists(temporaryCachePath)) {
                    try {
                        string randomString = System.Guid.NewGuid().ToString();
                        temporaryCachePath = Application.temporaryCachePath;
                        if (!Directory.Exists(temporaryCachePath)) {
                            Directory.CreateDirectory(temporaryCachePath);
                        }
                        string filePath = Path.Combine(temporaryCachePath, "testCache");
                        File.WriteAllText(filePath, randomString);
                        var wroteString = File.ReadAllText(filePath);
                        File.Delete(filePath);

                        if (wroteString == randomString) {
                            return temporaryCachePath;
                        }
                    } catch (System.Exception e) {
                        Debug.LogError("Exception trying the application's cache path: " + e + ". Trying our own instead.");
                    }

                    temporaryCachePath = null;
                    try {
                        using (var player = new AndroidJavaClass("com.unity3d.player.UnityPlayer")) {
                            if (player != null) {
                                using (var activity = player.GetStatic<AndroidJavaObject>("currentActivity")) {
                                    if (activity != null) {
                                        using (var cacheDir = activity.Call<AndroidJavaObject>("getCacheDir")) {
                                            if (cacheDir != null) {
                                                temporaryCachePath = cacheDir.Call<string>("getAbsolutePath");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    } catch (System.Exception e) {
                        Debug.LogError("Exception getting path: " + e + ". Will use final backup method.");
                    }

                    if (string.IsNullOrEmpty(temporaryCachePath)) {
                        temporaryCachePath = "/data/data/" + Application.identifier + "/cache";
                    }
                }

                return temporaryCachePath;
            }
        }

        public static NetworkReachability InternetReachability {
            get {
                var reachability = GameplayConfigurationConstantsManager.Instance.OverrideReachability;
                return reachability.HasValue ? reachability.Value : Application.internetReachability;
            }
        }

        public static bool StoppingEditor {
            get {
#if UNITY_EDITOR
                return UnityEditor.EditorApplication.isPlaying && !UnityEditor.EditorApplication.isPlayingOrWillChangePlaymode;
#else
                return false;
#endif
            }
        }

        public static void OpenURL(string url) {
            #pragma warning disable 612, 618
            Application.OpenURL(url);
            #pragma warning restore 612, 618
        }

        public static void OpenPlatformSpecificURL(string androidURL = null, string iosURL = null, string webGLURL = null) {
            string url = androidURL;
            if (Application.platform == RuntimePlatform.IPhonePlayer) {
                url = iosURL;
            } else if (Application.platform == RuntimePlatform.WebGLPlayer) {
                url = webGLURL;
            }
            if (url != null) {
                Application.OpenURL(url);
            }
        }
    }
}
