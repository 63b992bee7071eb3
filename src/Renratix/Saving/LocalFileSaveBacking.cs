/*
 * Stores the whole save as one UTF-8 text file under the application's persistent data path, with
 * no identity providers and no remote syncing. GetData reads the file, PutData overwrites it after
 * creating its folder, and WipeData deletes it. Read failures return null and write failures are
 * logged rather than thrown, so callers see a missing save instead of an exception.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using Renratix.Util;

namespace Renratix.Saving {
    public class LocalFileSaveBacking : SaveBacking {

        public LocalFileSaveBacking() {
        }

        public override bool Supported {
            get { return true; }
        }

        public override bool SupportsSyncing {
            get {
                return false;
            }
        }

        public override void RemoveIdentityProvider(IdentityProvider provider) { }

        public override void AddIdentityProvider(IdentityProvider provider) { }

        public override void WipeData() {
            File.Delete(FilePath);
        }

        public override string GetData() {
            return LoadStringFromFile(FilePath);
        }

        public override void PutData(string toWrite) {
            WriteStringToFile(FilePath, toWrite);
            
        }

        /// <summary>
        /// Syncing is not possible here, so each request reports failure to SyncFailed listeners at
        /// once, on the calling thread, whatever wait is.
        /// </summary>
        public override void Synchronize(bool wait) {
            OnSyncFailed(new SyncFailedEventArgs());
        }

        public override int ProviderCount {
            get { return 0; }
        }

        public override bool CanSync {
            get { return false; }
        }

        public override bool HasUnsynchronizedData {
            get { return true; }
        }

        string FilePath {
            get {
                return FakeCognitoFilePath("Main", "Main");
            }
        }

        /// <summary>
        /// The path is the persistent data path, then a fixed folder, then the dataset, then the
        /// record. FilePath passes "Main" for both, so one file holds the whole save.
        /// </summary>
        string FakeCognitoFilePath(string dataset, string record) {
            return Path.Combine(Path.Combine(Path.Combine(ApplicationUtils.PersistentDataPath, "FakeCognito"), dataset), record);
        }

        /// <summary>
        /// Any exception, not only a missing file, returns null, which GetData passes on as the "no
        /// data" case.
        /// </summary>
        static string LoadStringFromFile(string path) {
            try {
                return File.ReadAllText(path, Encoding.UTF8);
            } catch {
                SaveBacking.DebugLog("Save file " + path + " not found.");
                return null;
            }
        }

        void WriteStringToFile(string path, string str) {
            try {
                string directory = Path.GetDirectoryName(path);
                if(!Directory.Exists(directory)) {
                    Directory.CreateDirectory(directory);
                }
                File.WriteAllText(path, str, Encoding.UTF8);
            } catch (Exception e) {
                SaveBacking.DebugLog("Saving to file " + path + " failed");
                Debug.LogException(e);
            }
        }
    }
}
