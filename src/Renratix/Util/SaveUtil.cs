using Renratix.Util;
using System.IO;
using System.Threading;

namespace Renratix.Util {
    /// <summary>
    /// The save utility class.
    /// </summary>
    /// <remarks>
    /// Because Unity3D's File class is limited in capabilities and maps to System.IO.File poorly,
    /// the regular File class can and should be used. This file is a place to put relevant save utilities.
    /// </remarks>
    public static class SaveUtil {

        private static string cachedPersistentDataPath;

        /// <summary>
        /// Gets the path to a persistent folder where regularly non-deleted data can be written to.
        /// Works on any platform, including worker threads.
        /// </summary>
        public static string PersistentDataPath() {
            // The path is looked up once and then served from the cache.
            lock(lockObject) {
                if(cachedPersistentDataPath != null) {
                    return cachedPersistentDataPath;
                }
                if(ThreadingUtil.Instance.IsMainThread) {
                    cachedPersistentDataPath = ApplicationUtils.PersistentDataPath;
                } else {
                    // A worker thread posts the lookup to the main thread and waits here.
                    // Monitor.Wait releases the lock so SetCachedPersistentDataPath can enter. The
                    // main thread must not be blocked waiting on this caller, or this never
                    // returns.
                    ThreadingUtil.Instance.RunOnUnityMainThread(SetCachedPersistentDataPath);
                }

                while(cachedPersistentDataPath == null) {
                    Monitor.Wait(lockObject, 1000);
                }
                // Wakes any other threads still waiting for the path.
                Monitor.PulseAll(lockObject);
            }
            return cachedPersistentDataPath;
        }

        private static void SetCachedPersistentDataPath() {
            lock(lockObject) {
                cachedPersistentDataPath = ApplicationUtils.PersistentDataPath;
                Monitor.PulseAll(lockObject);
            }
        }

        /// <summary>
        /// Writes all the bytes in the given byte buffer to the given path.
        /// </summary>
        /// <param name="path">The path of the file to write to.</param>
        /// <param name="bytes">The bytes to write to the file.</param>
        /// <exception cref="IOException">If an IO error occurs.</exception>
        public static void WriteAllBytes(string path, byte[] bytes) {
            File.WriteAllBytes(path, bytes);
        }

        private static object lockObject = new object();
    }
}
