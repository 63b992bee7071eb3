using System;
using UnityEngine;

namespace Renratix.Util
{
    /// <summary>
    /// A simple type that can be used to get the content from the remote
    /// content call. Many actions require this content, so this is how they
    /// expect to get it.
    /// </summary>
    public class GetContentSimpleDelegate : IGetContentDelegate
    {
        /// <summary>
        /// Available events that may be posted to the <see cref="NotificationCenter"/>
        /// after all other callbacks have been called.
        /// </summary>
        public const string ContentRetrievedNotification = "GetContentRetrieved";
        public const string ContentNotRetrievedNotification = "GetContentNotRetrieved";

        /// <summary>
        /// Gets the downloaded bundle. This will be null until
        /// ContentRetrieved is called successfully.
        /// </summary>
        /// <value>The downloaded bundle.</value>
        public AssetBundle DownloadedBundle { get; private set; }

        /// <summary>
        /// Get the remote content token associated with this content.
        /// </summary>
        /// <value>The token.</value>
        public RemoteContentToken Token { get; private set; }

        /// <summary>
        /// Gets the error.
        /// </summary>
        /// <value>The error.</value>
        public string Error { get; private set; }

        /// <summary>
        /// Gets the percent complete.
        /// </summary>
        /// <value>The percent complete.</value>
        public float PercentComplete { get; private set; }

        /// <summary>
        /// Gets the size of the total in bytes.
        /// </summary>
        /// <value>The size of the total in bytes.</value>
        public int TotalSizeInBytes { get; private set; }

        public bool Canceled { get; private set; }

        public void Cancel()
        {
            // This only sets a flag. A running bundle download sees it at its next ShouldContinue
            // poll, and a token fetch in progress does not check it.
            this.Canceled = true;
        }

        /// <summary>
        /// EventHandler and EventArgs types for the three event, and their
        /// associated handlers.
        /// </summary>
        public class RetrievalEventArgs : EventArgs
        {
            public readonly GetContentSimpleDelegate Downloader;
            public RetrievalEventArgs(GetContentSimpleDelegate downloader)
            {
                Downloader = downloader;
            }
        }

        /// <summary>
        /// Invoked when contents are retrieved.
        /// </summary>
        public event EventHandler<RetrievalEventArgs> OnContentRetrieved;

        /// <summary>
        /// Invoked when contents are not retrieved.
        /// </summary>
        public event EventHandler<RetrievalEventArgs> OnContentNotRetrieved;

        /// <summary>
        /// Invoked as the download makes progress.
        /// </summary>
        public event EventHandler<RetrievalEventArgs> OnProgress;

        /// <summary>
        /// Polled during the bundle download. Returning false stops the download for every listener
        /// sharing the same content key. The base version ignores the elapsed time.
        /// </summary>
        public virtual bool ShouldContinue(float timeSinceLastUpdate)
        {
            return !Canceled;
        }

        /// <summary>
        /// Called by the remote content callback when the contents are
        /// successfully retrieved. This includes contents that were up-to-date
        /// in the cache. For these, the percent will be 1 an only this method
        /// will be called. For other downloads, there will be progress
        /// reports.
        /// </summary>
        /// <param name="bundle">The loaded bundle.</param>
        /// <param name="cacheToken">The cache token identifying the cached
        /// bundle.</param>
        public virtual void ContentRetrieved(AssetBundle bundle, RemoteContentToken cacheToken)
        {
            // Set before the handlers run, so they can read the bundle and token from the
            // delegate.
            DownloadedBundle = bundle;
            Token = cacheToken;

            OnContentEvent(OnContentRetrieved, ContentRetrievedNotification);
        }

        /// <summary>
        /// Called when a recoverable error has occurred, but that does not
        /// preclude the possibility of a future retry.
        /// </summary>
        /// <param name="error">Text describing the error.</param>
        public virtual void ContentNotRetrieved(string error)
        {
            // An empty string is accepted as a reason, so Error alone cannot tell a failure from
            // no result.
            Error = error;

            OnContentEvent(OnContentNotRetrieved, ContentNotRetrievedNotification);
        }

        /// <summary>
        /// Invoked as with updates on download progress.
        /// </summary>
        /// <param name="percent">Percent complete.</param>
        /// <param name="totalSizeInBytes">The total size in bytes of the
        /// content.</param>
        public virtual void Progress(float percent, int totalSizeInBytes)
        {
            // The size can be zero or less early on, until a size is known.
            PercentComplete = percent;
            TotalSizeInBytes = totalSizeInBytes;

            OnContentEvent(OnProgress, null);
        }

        /// <summary>
        /// Calls the given action while unregistering event handlers for all
        /// the events, and posts any given notification.
        /// </summary>
        private void OnContentEvent(EventHandler<RetrievalEventArgs> callback,
                string notificationName)
        {
            // Order: handlers run, then all handlers are cleared, then the notification is posted.
            if(callback != null)
            {
                callback(this, new RetrievalEventArgs(this));
            }

            // Only the two final events clear handlers; progress leaves them in place. Clearing
            // all three means earlier subscribers are not called again and the delegate drops its
            // references to them.
            if(notificationName != null)
            {
                OnContentRetrieved = null;
                OnContentNotRetrieved = null;
                OnProgress = null;

                NotificationCenter.DefaultCenter.PostNotification(notificationName, this);
            }
        }
    }
}
