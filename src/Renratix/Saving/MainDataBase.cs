/*
 * Packs a save into four sections: metadata, identity, game data and merged transactions. Each
 * section can be held as an object, as UTF-8 JSON bytes, or both. Either form is produced lazily
 * from the other when first asked for and then cached, so a section built from bytes is decoded
 * only when its object is read. An object is serialized only when its bytes are read. Binary
 * serialization stores only the four byte arrays. The Clear methods drop one form on purpose, but
 * only while the other form is present, so every section can still be rebuilt.
 */
using System;
using System.Runtime.Serialization;
using UnityEngine;

using Renratix.Saving;

using System.Text;

namespace Renratix.Saving {
    /// <summary>
    /// Describes who saved the data and with which app version; the device name and ID come from
    /// the static fields as they stand when the constructor runs.
    /// </summary>
    [Serializable]
    public class Metadata {
        public static string DeviceNameAtLaunch = "Error, Uninitialized";
        public static string DeviceIDAtLaunch = string.Empty;

        public DateTime SaveDate;
        public string SavingDeviceName;
        public int AppVersion;
        public int MinAppVersion;

        [Optional]
        public string SavingDeviceID;

        // a private contructor to force use to use the other.  Needed by .deserialize
        private Metadata() { }

        /// <summary>
        /// Use this constructor when writing a new save; the parameterless one exists for the
        /// deserializer.
        /// </summary>
        public Metadata(int currentAppVersion, int currentMinAppVersion) {
            AppVersion = currentAppVersion;
            MinAppVersion = currentMinAppVersion;
            // Local time, not UTC.
            SaveDate = DateTime.Now;
            SavingDeviceName = DeviceNameAtLaunch;
            SavingDeviceID = DeviceIDAtLaunch;
        }

        public override string ToString() {
            return string.Format("[Metadata: SaveDate={0}, SavingDeviceName={1}, SavidDeviceID={2} AppVersion={3}, MinAppVersion={4}]", SaveDate, SavingDeviceName, SavingDeviceID, AppVersion, MinAppVersion);
        }
    }

    /// <summary>
    /// Each section pairs an object field with a byte field, and at least one of the two must be
    /// non-null whenever the section is read.
    /// </summary>
    [Serializable]
    public class MainDataBase<TGameData, TMergedTransactionData> : ISerializable where TGameData : GameDataBase where TMergedTransactionData : MergedTransactionDataBase {
        private Metadata metadata;
        private byte[] metaBytes;

        private IdentityData identityData;
        private byte[] identityBytes;

        private TGameData gameData;
        private byte[] gameBytes;

        private TMergedTransactionData transactionData;
        private byte[] transactionBytes;

        /// <summary>
        /// Called by binary deserialization; only bytes are restored, and every object is decoded
        /// on first access.
        /// </summary>
        public MainDataBase(SerializationInfo info, StreamingContext context) {
            metaBytes = (byte[])info.GetValue("MetaBytes", typeof(byte[]));
            identityBytes = (byte[])info.GetValue("IdentityBytes", typeof(byte[]));
            gameBytes = (byte[])info.GetValue("GameBytes", typeof(byte[]));
            transactionBytes = (byte[])info.GetValue("TransactionBytes", typeof(byte[]));
        }

        public MainDataBase(IdentityData identity, Metadata meta, TGameData game, TMergedTransactionData transactions) {
            identityData = identity;
            metadata = meta;
            gameData = game;
            transactionData = transactions;
        }

        /// <summary>
        /// Wraps raw section bytes, such as those read back from storage, without decoding any of
        /// them.
        /// </summary>
        public MainDataBase(byte[] identity, byte[] metadata, byte[] game, byte[] transaction) {
            identityBytes = identity;
            metaBytes = metadata;
            gameBytes = game;
            transactionBytes = transaction;
        }

        /// <summary>
        /// Once bytes are cached they are returned as they are, so changes made to the object
        /// afterwards are not reflected until the bytes are cleared.
        /// </summary>
        public byte[] MetaBytes { get { return ObjectToBytes<Metadata>(metadata, ref metaBytes); } }
        public Metadata Metadata { get { return BytesToObject<Metadata>(metaBytes, ref metadata); } }
        public byte[] IdentityBytes { get { return ObjectToBytes<IdentityData>(identityData, ref identityBytes); } }
        public IdentityData IdentityData { get { return BytesToObject<IdentityData>(identityBytes, ref identityData); } }
        public byte[] GameBytes { get { return ObjectToBytes<TGameData>(gameData, ref gameBytes); } }
        public TGameData GameData { get { return BytesToObject<TGameData>(gameBytes, ref gameData); } }
        public byte[] TransactionBytes { get { return ObjectToBytes<TMergedTransactionData>(transactionData, ref transactionBytes); } }
        public TMergedTransactionData TransactionData { get { return BytesToObject<TMergedTransactionData>(transactionBytes, ref transactionData); } }

        /// <summary>
        /// Decodes only when no object is cached; after that the same instance is returned on every
        /// call.
        /// </summary>
        protected T BytesToObject<T>(byte[] bytes, ref T obj) where T : class {
            if (obj == null) {
                // If both the object and the bytes are null, GetString throws
                // ArgumentNullException.
                string str = Encoding.UTF8.GetString(bytes);
                obj = ReflectionDeserializer.DeserializeFromJSON<T>(str);
            }

            return obj;
        }

        protected byte[] ObjectToBytes<T>(T obj, ref byte[] bytes) {
            // Serializes the object to JSON and keeps the UTF-8 bytes; later calls reuse them even
            // if the object has changed.
            if (bytes == null) {
                string str = ReflectionSerializer.SerializeToJSON(obj);
                bytes = Encoding.UTF8.GetBytes(str);
            }

            return bytes;
        }

        /// <summary>
        /// Reads through the byte properties, so sections held only as objects are serialized here;
        /// the key names must match the deserialization constructor.
        /// </summary>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("MetaBytes", MetaBytes, typeof(byte[]));
            info.AddValue("IdentityBytes", IdentityBytes, typeof(byte[]));
            info.AddValue("GameBytes", GameBytes, typeof(byte[]));
            info.AddValue("TransactionBytes", TransactionBytes, typeof(byte[]));
        }

        /// <summary>
        /// Forces every section to decode now, so that decoding failures surface at this point
        /// rather than on later access.
        /// </summary>
        public virtual void DeserializeAll() {
            BytesToObject<Metadata>(metaBytes, ref metadata);
            BytesToObject<IdentityData>(identityBytes, ref identityData);
            BytesToObject<TMergedTransactionData>(transactionBytes, ref transactionData);
            BytesToObject<TGameData>(gameBytes, ref gameData);
        }

        /// <summary>
        /// Drops cached identity and transaction bytes so the next byte read re-serializes the
        /// current objects, picking up changes made to them. Game bytes are kept.
        /// </summary>
        public virtual void ClearBytesForMerge() {
            if (identityData == null || transactionData == null) {
                throw new InvalidOperationException("Clearing bytes will result in an invalid object without data or bytes for one of identity or transactions");
            }

            identityBytes = null;
            transactionBytes = null;
        }

        /// <summary>
        /// Drops the identity, game and transaction objects so those sections are re-decoded from
        /// bytes; metadata is left as it is.
        /// </summary>
        public virtual void ClearDataForDiff() {
            if (identityBytes == null || gameBytes == null || transactionBytes == null) {
                throw new InvalidOperationException("Clearing data will result in an invalid object without data or bytes for one of identity, game or transactions");
            }

            identityData = null;
            gameData = null;
            transactionData = null;
        }

        /// <summary>
        /// Compares identity, game and transaction bytes only, serializing any section held only as
        /// an object. Two saves that differ just in date, device or version count as identical.
        /// </summary>
        public virtual bool DataIdenticalExceptMetadata(MainDataBase<TGameData, TMergedTransactionData> other) {
            if (other == null) {
                return false;
            }

            return compareBytes(IdentityBytes, other.IdentityBytes) && compareBytes(GameBytes, other.GameBytes) && compareBytes(TransactionBytes, other.TransactionBytes);
        }

        /// <summary>
        /// Byte-by-byte equality; arrays of different length are unequal without scanning.
        /// </summary>
        protected bool compareBytes(byte[] b1, byte[] b2) {
            if (b1.Length != b2.Length) {
                return false;
            }

            for (int i = 0; i < b1.Length; i++) {
                if (b1[i] != b2[i]) {
                    return false;
                }
            }
            return true;
        }
    }
}
