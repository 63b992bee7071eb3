using System;
using UnityEngine;
using Renratix.Crypto;
using Renratix.Util;

namespace Renratix.Saving {
    public abstract class SaveBacking {

        public event EventHandler<SyncSucceededEventArgs> SyncSucceeded;
        public event EventHandler<SyncFailedEventArgs> SyncFailed;

        /// <summary>
        /// Emits a notification that syncing succeeded.
        /// </summary>
        /// <param name="args">Arguments.</param>
        protected void OnSyncSucceeded(SyncSucceededEventArgs args) {
            // The handler is copied to a local so a listener unsubscribing between the check and
            // the call cannot cause a null call.
            var evt = SyncSucceeded;
            if(evt != null) {
                evt(this, args);
            }
        }

        /// <summary>
        /// Emits a notification that the sync failed.
        /// </summary>
        /// <param name="args">Arguments.</param>
        protected void OnSyncFailed(SyncFailedEventArgs args) {
            var evt = SyncFailed;
            if(evt != null) {
                evt(this, args);
            }
        }

        /// <summary>
        /// Gets or sets the conflict handler - this is an event executed
        /// synchronously during the save, and the resulting modifications are used
        /// in the overall save operation.
        /// </summary>
        /// <value>The conflict handler.</value>
        public ConflictHandler ConflictHandler { get; set; }

        /// <summary>
        /// Removes the given identity provider. Once removed, it will no longer be
        /// Synchronized during calls to Synchronize.
        /// </summary>
        /// <param name="provider">Provider.</param>
        public abstract void RemoveIdentityProvider(IdentityProvider provider);

        /// <summary>
        /// Adds the given identity provider, which will have its PerformSaving method
        /// called during [Save](), and its PerformLoading method called during [Load](),
        /// until it is removed.
        /// </summary>
        /// <param name="provider">Provider.</param>
        public abstract void AddIdentityProvider(IdentityProvider provider);


        /// <summary>
        /// Gets the count of active identity providers.
        /// </summary>
        /// <value>The provider count.</value>
        public abstract int ProviderCount { get; }

        /// <summary>
        /// Wipes the data. No further calls to PutData or GetData are allowed for this object.
        /// </summary>
        public abstract void WipeData();

        /// <summary>
        /// Gets the data from the backing store. This may return null if there is no data.
        /// </summary>
        /// <returns>The data.</returns>
        public abstract string GetData();

        /// <summary>
        /// Puts the given data into the backing store.
        /// </summary>
        /// <param name="toWrite">To write.</param>
        public abstract void PutData(string toWrite);

        /// <summary>
        /// If Synchronize() can be called.
        /// </summary>
        public abstract bool CanSync { get; }

        /// <summary>
        /// Synchronizes data with our remote sources. If wait is true, this method blocks
        /// until it is finished, otherwise it returns immediately and instead emits a notification
        /// after synchronization is complete.
        /// </summary>
        /// <param name="wait">Whether to block.</param>
        public abstract void Synchronize(bool wait);

        /// <summary>
        /// Gets a value indicating whether we have unsynchronized data about which we are aware.
        /// </summary>
        /// <value><c>true</c> if this instance has data which needs synchronizing; otherwise, <c>false</c>.</value>
        public abstract bool HasUnsynchronizedData { get; }

        /// <summary>
        /// Gets a value indicating whether Save() is supported and may be called.
        /// </summary>
        /// <value><c>true</c> if supported; otherwise, <c>false</c>.</value>
        public abstract bool Supported { get; }

        /// <summary>
        /// Gets a value indicating whether this instance supports Synchronize()
        /// </summary>
        /// <value><c>true</c> if supports syncing; otherwise, <c>false</c>.</value>
        public abstract bool SupportsSyncing { get; }

        /// <summary>
        /// Empty on purpose here, so messages sent to this logger are dropped.
        /// </summary>
        public static void DebugLog(string message) {
        }

    }

    public class SyncSucceededEventArgs : EventArgs{
        public SyncSucceededEventArgs ()
        {
        }
    }

    public class SyncFailedEventArgs : EventArgs{
        public SyncFailedEventArgs ()
        {
        }
    }
}
