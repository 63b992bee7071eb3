using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Renratix.Util;

namespace Renratix.Sauron
{
    public class SauronClient
    {
        private readonly string serverURL = "https://" + Sauron.HostName + "/sessionControl";

        // these needs to be kept in sync with code on the server
        private const int responseCodeEnd = 0;
        private const int responseCodeError = 1;
        private const int responseCodeUserID = 2;
        private const int responseCodeAppInstanceID = 3;
        private const int responseCodeAppConfig = 4;
        private const int responseCodeCurrentTime = 5;
        private const int responseCodeAnalyticsUnavailable = 6;
        private const int responseCodeSNSResult = 7;

        public const string ErrorBadResponse = "Bad response code: ";
        public const string ErrorNoConnection = "No Connection";
        public const string ErrorClient = "Client Error: ";

        public SauronClient()
        {

        }

        /// <summary>
        /// Coroutine that makes one session-control round trip. It always posts
        /// SessionControlResponseNotification with the result dictionary, which holds the error
        /// text and any IDs, config or SNS result received.
        /// </summary>
        public virtual IEnumerator Send(float timeout)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            Sauron.Instance.LogVerbose("Client sending information to server.");

            byte[] output = null;
            try
            {
                using (MemoryStream baseOutputStream = new MemoryStream())
                {
                    // we use a memory stream because we actually want the entire length of the output to be included in the header,
                    // so we buffer everything until it has been written
                    Sauron.WriteSauronHeader(baseOutputStream);

                    using (ICSharpCode.SharpZipLib.GZip.GZipOutputStream zipStream = new ICSharpCode.SharpZipLib.GZip.GZipOutputStream(baseOutputStream))
                    using (ExtendedDataOutputStream stream = new ExtendedDataOutputStream(zipStream))
                    {
                        stream.WriteLong(TimeManager.CurrentTimeMillis());
                        RequestParameters.Instance.WriteParametersToStream(stream, RequestType.SessionControl);

                        // The zip stream needs to be closed before we try to get the output stream because it flushes its own buffer.
                        // We use a Using so it will get closed if there is an exception, and then explicitly close so we can get the output array.

                        stream.WriteByte(responseCodeEnd);
                        // Closing the stream flushes the gzip trailer into baseOutputStream.
                        // ToArray called before that would give a truncated body.
                        stream.Close();
                        output = baseOutputStream.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                if (ex is IOException || ex is System.Net.WebException)
                {
                    Sauron.Instance.LogError("Probably a connection error trying to communicate with server: " + ex);
                    AddError(result, ErrorNoConnection);
                }
                else
                {
                    Sauron.Instance.LogError("Error trying to communicate with server: " + ex);
                    AddError(result, ErrorClient + ex);
                }
            }

            // Output is null only when building the body failed. In that case no request is sent,
            // and the notification still goes out with the error.
            if (output != null)
            {
                Renratix.Sauron.Util.SauronRequest request = new Renratix.Sauron.Util.SauronRequest(null, serverURL, output);
                // Only do this if we didn't encounter an error above while trying to create the request
                DateTime beforeRequest = DateTime.Now;
                yield return request.MakeRequest(true, timeout);
                DateTime afterRequest = DateTime.Now;
                try
                {
                    // The request may finish without being done, for example on a timeout. That
                    // case counts as no connection.
                    if (!request.Done)
                    {
                        AddError(result, ErrorNoConnection);
                    }
                    else if (!System.String.IsNullOrEmpty(request.Error))
                    {
                        AddError(result, "Request Error downloading App Config: " + request.Error);
                    }
                    else
                    {
                        // Server time is only trusted when the round trip took under 20 seconds. A
                        // slower reply could hold a timestamp that is off by the whole delay.
                        bool timestampReliable = ((afterRequest - beforeRequest).TotalSeconds < 20);
                        // responseTime is taken after the response arrives, so it marks when the
                        // server timestamp was received.
                        ParseResponse(new ExtendedDataInputStream(new MemoryStream(request.Bytes)), result, TimeManager.GetElapsedRealtime(), timestampReliable,
                                      request.Bytes.Length);
                    }
                }
                catch (Exception ex)
                {
                    if (ex is IOException || ex is System.Net.WebException)
                    {
                        Sauron.Instance.LogError("Probably a connection error trying to communicate with server: " + ex);
                        AddError(result, ErrorNoConnection);
                    }
                    else
                    {
                        Sauron.Instance.LogError("Error trying to communicate with server: " + ex);
                        AddError(result, ErrorClient + ex);
                    }
                }
            }

            // The notification is posted on every path, including errors. Listeners must check
            // ErrorKey instead of assuming the other keys are there.
            NotificationCenter.DefaultCenter.PostNotification(
                new Notification("SessionControlResponseNotification", null, result));

            AppConfig appConfig = result.Get("AppConfigKey", default(AppConfig));
            UnityEngine.Debug.Log(String.Format("Client disconnected, appConfigID = {0} current userID = {1} error = {2}",
                               appConfig == null ? "none" : appConfig.appConfigID.ToString(),
                               RequestParameters.Instance.UserID,
                               result.Get("ErrorKey", System.String.Empty)));
        }

        /// <summary>
        /// Reads segments made of a code byte, a 4-byte length and a body, until the end code
        /// arrives. Received values go into result, and any problems are added to its error text.
        /// </summary>
        private void ParseResponse(ExtendedDataInputStream input, Dictionary<string, object> result, long responseTime,
                                   bool timestampReliable, long totalLength)
        {
            // Reads at most 100 segments. A response that has no end code after that many segments
            // raises an error instead of looping forever.
            for (int i = 0; i < 100; i++)
            { // don't allow more than 100 segments
                // The bounds checks come in a fixed order for each pass: code byte, then a 4-byte
                // length, then the body. Each check uses the bytes still left after the stream
                // position, so a response cut short raises an error before the read would run past
                // the end.
                long remaining = totalLength - input.BaseStream.Position;
                if (remaining < 0)
                {
                    throw new System.Exception("Response not long enough. Length = " + totalLength + "; Remaining = " + remaining);
                }

                int responseCode = input.ReadByte();
                // The end code takes no length field. It must end the parse before the 4-byte
                // length read, or a well-formed response would fail the length check.
                if (responseCode == responseCodeEnd)
                {
                    return;
                }

                remaining = totalLength - input.BaseStream.Position;
                if (remaining < 4)
                {
                    throw new System.Exception("Response not long enough. Length = " + totalLength + "; Remaining = " + remaining);
                }
                int segmentLength = input.ReadInt();
                if (segmentLength < 0)
                {
                    throw new System.Exception("Invalid segment length: " + segmentLength);
                }
                remaining = totalLength - input.BaseStream.Position;
                // A length larger than the bytes left is refused before BeginSegment, so no case
                // can read past the buffer. For example, with totalLength 50 and the position at
                // 10, a segment of 41 raises an error.
                if (segmentLength > remaining)
                {
                    throw new System.Exception("Segment longer than remaining response. Length = " + segmentLength + "; Remaining = " + remaining);
                }

                // this still leaves the condition where the read length is less than the segment length, which would be bad
                // but that could be from a bug in our code or also from the distribution system modifying the response.
                input.BeginSegment(segmentLength);
                try
                {
                    switch (responseCode)
                    {
                        case responseCodeError:
                            {
                                string error = input.ReadUTF();

                                AddError(result, error);

                                input.EndSegment();
                            }
                            break;
                        case responseCodeUserID:
                            {
                                ulong userID = input.ReadUnsignedLong();

                                input.EndSegment();

                                // Dictionary.Add throws if the same code shows up twice in one
                                // response. That exception is not a SegmentException, so it
                                // reaches Send's handler and is reported as a client error.
                                result.Add("UserIDKey", userID);
                            }
                            break;
                        case responseCodeAppInstanceID:
                            {
                                ulong appInstanceID = input.ReadUnsignedLong();

                                input.EndSegment();

                                result.Add("AppInstanceIDKey", appInstanceID);
                            }
                            break;
                        case responseCodeAppConfig:
                            {
                                long appConfigID = input.ReadUnsignedInt();
                                byte[] fileBytes = new byte[input.GetSegmentLengthRemaining()];
                                input.ReadFully(fileBytes);

                                input.EndSegment();

                                // NOTE: the entire app config is first read into memory, instead of passed
                                // to the app config in an iterator format, in case there is an error while reading the app config,
                                // and the app config structure is unable to be parsed.

                                // If this causes too much memory pressure to store the entire dataset,
                                // AppConfig can be rewritten to take a stream in the constructor instead of a byte[]
                                AppConfig appConfig = new AppConfig(appConfigID, fileBytes);
                                result.Add("AppConfigKey", appConfig);
                            }
                            break;
                        case responseCodeCurrentTime:
                            {
                                long currentTimeInMillis = input.ReadLong();

                                input.EndSegment();

                                if (timestampReliable)
                                    TimeManager.Instance.SetReceivedTimestampFromServer(currentTimeInMillis, responseTime, "analytics");
                            }
                            break;
                        case responseCodeAnalyticsUnavailable:
                            {
                                input.ReadInt();

                                input.EndSegment();

                                Sauron.Instance.LogWarning("Received analytics unavailable, but we were not expecting this.");
                            }
                            break;
                        case responseCodeSNSResult:
                            {
                                string snsResult = input.ReadUTF();

                                input.EndSegment();

                                result.Add("SNSResultKey", snsResult);
                            }
                            break;
                        default:
                            {
                                // Unknown codes are skipped whole by their length, so the server
                                // can add new codes without breaking older clients.
                                input.SkipToEndOfSegment();
                                input.EndSegment();
                            }
                            break;
                    }
                }
                catch (SegmentException ex)
                {
                    Sauron.Instance.LogError("Error reading response: " + responseCode + " with error: " + ex);
                    AddError(result, "Error reading response: " + responseCode);
                }
            } // end of loop code
            throw new System.Exception("More than 100 responses");
        }

        /// <summary>
        /// Errors pile up instead of replacing each other. Each new one is added on a new line
        /// after the ones before.
        /// </summary>
        private static void AddError(Dictionary<string, object> result, string error)
        {
            string previousError = result.Get("ErrorKey", default(string));
            if (previousError != null)
            {
                result["ErrorKey"] = previousError + "\r\n" + error;
            }
            else
            {
                result["ErrorKey"] = error;
            }
        }

        /// <summary>
        /// Runs the parser with the timestamp trusted, and the result is thrown away.
        /// </summary>
        internal void UnitTestFakeServerSendWithTimestamp(ExtendedDataInputStream fakeServerResponse,
                                                          long fakeResponseTime, long fakeLength)
        {
            this.ParseResponse(fakeServerResponse, new Dictionary<string, object>(), fakeResponseTime, true, fakeLength);
        }
    }

    /// <summary>
    /// Schedules session sends on a timer: one right away, then every normalDelaySeconds while
    /// running. All changes to the receipt happen under lockObject, so at most one send is pending
    /// at a time.
    /// </summary>
    public class SauronTimer
    {
        private SauronClient client;
        private bool running;
        private bool pausedForTesting;
        private object runLaterReceipt;
        private object lockObject = new object();

        public SauronTimer(SauronClient client)
        {
            this.client = client;
        }

        public void Start()
        {
            lock (lockObject)
            {
                if (!running)
                {
                    this.running = true;
                }

                // Any pending send is cancelled before a new one is queued, so calling Start twice
                // does not create two send chains.
                if (runLaterReceipt != null)
                    ThreadingUtil.Instance.CancelRunLater(runLaterReceipt);
                runLaterReceipt = ThreadingUtil.Instance.RunLater(ThreadingUtil.FlattenCoroutine(Send()), 0);
            }
        }

        private static float normalDelaySeconds = 300;

        public void Stop()
        {
            lock (lockObject)
            {
                // A stop request is ignored while paused for testing.
                if (!running || pausedForTesting)
                    return;

                // running is cleared first, so the final send below sends once and does not
                // schedule itself again.
                this.running = false;

                // but send the key when the user pauses so their referrer is more up to date
                if (runLaterReceipt != null)
                {
                    ThreadingUtil.Instance.CancelRunLater(runLaterReceipt);
                    // The 5 second timeout keeps the last send short while the app is pausing.
                    runLaterReceipt = ThreadingUtil.Instance.RunLater(ThreadingUtil.FlattenCoroutine(Send(timeout:5)), 0);
                }
            }
        }

        public void Trigger()
        {
            lock (lockObject)
            {
                // reset timer to send SessionControl as it's quite important (ie. appConfig)
                if (runLaterReceipt != null)
                {
                    ThreadingUtil.Instance.CancelRunLater(runLaterReceipt);
                    runLaterReceipt = ThreadingUtil.Instance.RunLater(ThreadingUtil.FlattenCoroutine(Send()), 0);
                }
            }
        }

        IEnumerator Send(float timeout = 15f)
        {
            lock (lockObject)
            {
                // Clearing the receipt first marks this send as running, so Trigger and Stop will
                // not cancel it while it is in progress.
                runLaterReceipt = null;
            }

            SauronBehaviour.SubmitReferrerIfRecentlyReceived();

            yield return client.Send(timeout);

            lock (lockObject)
            {
                if (running)
                {
                    //if the user has tried to trigger the timer before we setup the next coroutine, cancel the old one before setting it again
                    if (runLaterReceipt != null)
                        ThreadingUtil.Instance.CancelRunLater(runLaterReceipt);
                    // Only reschedules while running. After Stop, the chain ends once this send
                    // finishes.
                    runLaterReceipt = ThreadingUtil.Instance.RunLater(ThreadingUtil.FlattenCoroutine(Send()), normalDelaySeconds);
                }
            }
        }

        public void PauseForTesting()
        {
            this.pausedForTesting = true;
        }

        public void ResumeForTesting()
        {
            this.pausedForTesting = false;
            // Queues a send only if one was pending. This line does not take the lock and does not
            // cancel the earlier receipt.
            if (runLaterReceipt != null)
                runLaterReceipt = ThreadingUtil.Instance.RunLater(ThreadingUtil.FlattenCoroutine(Send()), 0);
        }

        public void TestingSetNormalDelayAsSeconds(int seconds)
        {
            // This is a static field, so the new delay applies to every timer instance.
            normalDelaySeconds = seconds;

            // reset timer to be this new value
            lock (lockObject)
            {
                if (runLaterReceipt != null)
                    ThreadingUtil.Instance.CancelRunLater(runLaterReceipt);
                runLaterReceipt = ThreadingUtil.Instance.RunLater(ThreadingUtil.FlattenCoroutine(Send()), normalDelaySeconds);
            }
        }

        public bool IsRunning()
        {
            return running;
        }

        public bool UnitTestRunLaterReceiptIsNull()
        {
            return runLaterReceipt == null;
        }

        public System.Object UnitTestGetLockObject()
        {
            return this.lockObject;
        }
    }

    /// <summary>
    /// Asks the Android helper once whether this is a test device and keeps the answer for the life
    /// of the process.
    /// </summary>
    public class TestDevice
    {
        private static bool cachedTestDeviceValue;
        private static bool hasCachedTestDevice;
        private static object lockObject = new object();

        public TestDevice()
        {
        }

        /// <summary>
        /// Blocks until the value is cached. On the main thread it queries right away. Other
        /// threads hand the query to the main thread and wait, checking every second.
        /// </summary>
        public static bool IsTestDevice()
        {
            bool done;
            bool calledRunLater = false;
            lock (lockObject)
            {
                done = hasCachedTestDevice;
            }
            while (!done)
            {
                if (!calledRunLater)
                {
                    calledRunLater = true;
                    // Waiting here on the main thread would deadlock, since the queued query runs
                    // on that same thread. So the main thread does the query itself.
                    if (ThreadingUtil.Instance.IsMainThread)
                    {
                        DoGetTestDeviceFromAndroid();
                        return cachedTestDeviceValue;
                    }
                    else
                        ThreadingUtil.Instance.RunOnUnityMainThread(delegate ()
                        {
                            DoGetTestDeviceFromAndroid();
                            return;
                        });
                }
                lock (lockObject)
                {
                    // The one-second limit guards against a missed pulse. The loop checks the flag
                    // again after each wake.
                    System.Threading.Monitor.Wait(lockObject, 1000);
                    done = hasCachedTestDevice;
                }
            }
            return cachedTestDeviceValue;
        }

        private static void DoGetTestDeviceFromAndroid()
        {
            lock (lockObject)
            {
                AndroidJavaClass TestDeviceHelper = new AndroidJavaClass("com.valdarel.unityjavabridge.TestDeviceHelper");
                cachedTestDeviceValue = TestDeviceHelper.CallStatic<bool>("isTestDevice");
                hasCachedTestDevice = true;
                // Wakes every thread waiting in IsTestDevice once the value is stored.
                System.Threading.Monitor.PulseAll(lockObject);
            }
        }
    }

    /// <summary>
    /// Provides methods to download and update downloadable content from Sauron
    /// </summary>
    public abstract class ContentListDownloader<TContent>
        where TContent : ContentListItem
    {
        /// <summary>
        /// List of content from the last request
        /// </summary>
        protected List<TContent> ContentList { get; private set; }

        public ContentListDownloader()
        {
            this.ContentList = new List<TContent>();
        }

        /// <summary>
        /// Generates an object of the content type from JSON
        /// </summary>
        protected abstract TContent GenerateContent(JSONObject obj, out string error);

        /// <summary>
        /// Gets the url to request content from
        /// </summary>
        protected abstract string GetContentRequestURL();

        /// <summary>
        /// Gets the tag that stores the content
        /// </summary>
        protected abstract string GetContentTag();

        /// <summary>
        /// Gets the location to save or load the ContentList and other data
        /// </summary>
        protected abstract string GetContentPath();

        protected virtual void WriteCustomRequestParameters(ExtendedDataOutputStream stream)
        {
        }

        protected virtual void WriteCustomJSONData(JSONObject sourceObject)
        {
        }

        /// <summary>
        /// Triggered when content downloading fails. Can be used for status updates or event handling
        /// </summary>
        protected virtual void DownloadCanceled(string error)
        {
        }

        /// <summary>
        /// Called after content is loaded or downloaded. Can be used for getting custom json data or sending analytics
        /// </summary>
        protected virtual void ContentLoadComplete(JSONObject sourceObject, bool downloaded, bool retry)
        {
        }

        /// <summary>
        /// Restores the ContentList last saved to disk.
        /// Calls ContentLoadComplete after content is restored, if a saved file exists.
        /// </summary>
        protected void LoadContentListFromDisk()
        {
            var path = GetContentPath();
            if (File.Exists(path))
            {
                var json = File.ReadAllText(path);
                // Bad JSON is treated as an empty object. ContentLoadComplete is still called, and
                // the list is left unchanged.
                var contentData = JSONObject.Parse(json) ?? new JSONObject();
                if (contentData.ContainsKey(GetContentTag()))
                {
                    var arrayObj = contentData.GetArray(GetContentTag());
                    this.ContentList = GenerateContentList(arrayObj);
                }
                ContentLoadComplete(contentData, false, false);
            }
        }

        /// <summary>
        /// Saves the current ContentList to a file on disk. Uses the custom JSON data if any was provided
        /// by WriteCustomJSONData
        /// </summary>
        public void SaveContentList()
        {
            var obj = new JSONObject();
            var arrayObj = new JSONArray();
            foreach (var content in ContentList)
            {
                arrayObj.Add(content.ToJSON());
            }
            obj[GetContentTag()] = new JSONValue(arrayObj);
            WriteCustomJSONData(obj);

            var path = GetContentPath();
            // Creates the folder first, because WriteAllText fails when the directory does not
            // exist.
            new DirectoryInfo(Path.GetDirectoryName(path)).Create();
            File.WriteAllText(path, obj.ToString());
        }

        /// <summary>
        /// Creates an array of TContent and trys to sort, if possible
        /// </summary>
        protected List<TContent> GenerateContentList(JSONArray objs)
        {
            if (objs != null)
            {
                var contentList = new List<TContent>(objs.Length);
                foreach (var value in objs)
                {
                    string error;
                    var content = GenerateContent(value.Obj, out error);
                    // Items with a parse error, or that come back null, are dropped. The rest of
                    // the list is still kept.
                    if (!string.IsNullOrEmpty(error))
                    {
                        Debug.LogError("Error parsing conditional content: " + error);
                    }
                    else if (content != null)
                    {
                        contentList.Add(content);
                    }
                }
                // Only sorts when TContent compares with itself. Otherwise List.Sort would throw.
                if (typeof(IComparable<TContent>).IsAssignableFrom(typeof(TContent)))
                {
                    contentList.Sort();
                }
                return contentList;
            }
            // A null array gives an empty list, never null.
            return new List<TContent>(0);
        }

        /// <summary>
        /// Coroutine to download the content list, merge it with the current ContentList and save it to disk
        /// </summary>
        protected IEnumerator DoDownload(float timeout = 15)
        {
            var baseOutput = new MemoryStream();
            Sauron.WriteSauronHeader(baseOutput);

            var zipStream = new ICSharpCode.SharpZipLib.GZip.GZipOutputStream(baseOutput);
            var output = new ExtendedDataOutputStream(zipStream);

            WriteCustomRequestParameters(output);
            RequestParameters.Instance.WriteParametersToStream(output, RequestType.ContentList);

            // Close flushes the gzip trailer before ToArray is read.
            output.Close();

            var request = new WWW(GetContentRequestURL(), baseOutput.ToArray());
            // The timeout counts down by frame time, so it measures game time, not wall-clock
            // time.
            while (!request.isDone && (timeout -= Time.deltaTime) >= 0)
            {
                yield return null;
            }

            if (!request.isDone)
            {
                var error = "Timeout while requesting content list for " + request.url;
                Debug.Log(error);
                DownloadCanceled(error);
                yield break;
            }

            if (!string.IsNullOrEmpty(request.error))
            {
                var error = "Failed to request content list: " + request.error;
                Debug.LogError(error);
                DownloadCanceled(error);
                yield break;
            }

            var result = JSONObject.Parse(request.text);
            if (result == null)
            {
                var error = "Invalid response while requesting content list";
                Debug.LogError(error);
                DownloadCanceled(error);
                yield break;
            }

            if (result.ContainsKey("error"))
            {
                var error = "Error requesting content list: " + result.GetString("error");
                Debug.LogError(error);
                DownloadCanceled(error);
                yield break;
            }

            var contentTag = GetContentTag();
            // Retry is only passed on when the list itself is present. Every failure path returns
            // before ContentLoadComplete.
            var shouldRetry = result.ContainsKey("retry") && result.GetBoolean("retry");
            if (!result.ContainsKey(contentTag))
            {
                var error = "Response did not contain content list";
                Debug.LogError(error);
                DownloadCanceled(error);
                yield break;
            }

            // Merging must happen before saving, so the file holds the merged list with the bundle
            // tokens it carried over.
            MergeContent(GenerateContentList(result.GetArray(contentTag)));
            SaveContentList();

            ContentLoadComplete(result, true, shouldRetry);
        }

        /// <summary>
        /// Compares a downloaded content ID against another. If the IDs are equal, triggers the
        /// merge method on the local content.
        /// </summary>
        private void MergeContent(List<TContent> newContent)
        {
            var comparer = new ContentComparerByID();
            var oldSet = new HashSet<TContent>(ContentList, comparer);
            var newSet = new HashSet<TContent>(newContent, comparer);
            var tokensForRemoval = new HashSet<RemoteContentToken>();

            foreach (var conditional in ContentList)
            {
                var token = RemoteBundleManager.Instance.GetTokenForContent(conditional.RCI);
                if (token != null)
                {
                    tokensForRemoval.Add(token);
                }
            }

            foreach (var conditional in newContent)
            {
                var token = RemoteBundleManager.Instance.GetTokenForContent(conditional.RCI);
                if (token != null)
                {
                    // A token that new content still uses is kept, even if its ID changed.
                    tokensForRemoval.Remove(token);
                }
            }

            foreach (var token in tokensForRemoval)
            {
                RemoteBundleManager.Instance.Delete(token);
            }

            // Only care about content present in both lists, this removes newly added content from the merge dictionary.
            oldSet.IntersectWith(newSet);

            var mergeDict = new Dictionary<TContent, TContent>(comparer);
            foreach (var content in oldSet)
            {
                mergeDict[content] = content;
            }

            foreach (var content in newContent)
            {
                TContent currentContent;
                if (mergeDict.TryGetValue(content, out currentContent))
                {
                    // Marks the bundle as used only when the content identifier is unchanged. A
                    // changed identifier means the bundle is different.
                    if (currentContent.RCI.Equals(content.RCI))
                    {
                        RemoteBundleManager.Instance.Use(currentContent.RCI);
                    }
                    content.MergeWith(currentContent);
                }
            }

            ContentList = newContent;
        }

        /// <summary>
        /// Matches content by ID alone, so a changed RCI still counts as the same item when
        /// merging.
        /// </summary>
        private class ContentComparerByID : IEqualityComparer<TContent>
        {
            public bool Equals(TContent a, TContent b)
            {
                return a.ID == b.ID;
            }

            public int GetHashCode(TContent obj)
            {
                return obj.ID.GetHashCode();
            }
        }
    }

    public class ContentListItem
    {
        public ContentListItem(JSONObject obj)
        {
            RCI = new RemoteContentIdentifier(obj);
            BundleToken = RemoteBundleManager.Instance.GetTokenForContent(RCI);
        }

        /// <summary>
        /// Gets the custom ID for this content type
        /// </summary>
        public int ID { get; protected set; }

        /// <summary>
        /// Gets the current RemoteContentIdentifier
        /// </summary>
        public RemoteContentIdentifier RCI { get; private set; }

        public RemoteContentToken BundleToken { get; private set; }

        /// <summary>
        /// Merges the local content with a previous version.  Currently called only when the
        /// RemoteContentIdentifier is the same between two versions, but can be overriden
        /// </summary>
        public virtual void MergeWith(ContentListItem other)
        {
            if (this.RCI.Equals(other.RCI))
            {
                this.BundleToken = other.BundleToken;
            }
        }

        /// <summary>
        /// Returns a string containing the JSON data
        /// </summary>
        public override string ToString()
        {
            return ToJSON().ToString();
        }

        /// <summary>
        /// Creates and/or writes the JSON object with the content ID
        /// </summary>
        public virtual JSONObject ToJSON(JSONObject obj = null)
        {
            if (obj == null)
            {
                obj = new JSONObject();
            }

            obj = RCI.ToJSON(obj);

            return obj;
        }

        public System.Collections.IEnumerator DownloadContent(IGetContentDelegate downloadDelegate, float timeout = float.PositiveInfinity)
        {
            // Wraps the delegate so that a retrieved bundle also updates this item's BundleToken.
            downloadDelegate = new GetContentDelegateProxy(this, downloadDelegate);
            // A token that exists and has not expired lets the download go through that token.
            // Otherwise the content is fetched by its identifier.
            if (this.BundleToken != null && !this.BundleToken.IsExpired)
            {
                return RemoteBundleManager.Instance.DownloadBundle(RCI, BundleToken, downloadDelegate, timeout);
            }
            else
            {
                return RemoteBundleManager.Instance.GetContentCoroutine(RCI, downloadDelegate, timeout);
            }
        }

        public bool HasContent
        {
            get { return RCI.HasContent; }
        }

        public bool IsContentDownloaded
        {
            get { return RemoteBundleManager.Instance.IsCached(RCI); }
        }

        private class GetContentDelegateProxy : IGetContentDelegate
        {
            private ContentListItem parent;
            private IGetContentDelegate target;

            public GetContentDelegateProxy(ContentListItem parent, IGetContentDelegate target)
            {
                this.parent = parent;
                this.target = target;
            }

            public void ContentRetrieved(AssetBundle bundle, RemoteContentToken cacheToken)
            {
                this.parent.BundleToken = cacheToken;
                this.target.ContentRetrieved(bundle, cacheToken);
            }

            public void ContentNotRetrieved(string error)
            {
                this.target.ContentNotRetrieved(error);
            }

            public void Progress(float percent, int totalSizeInBytes)
            {
                this.target.Progress(percent, totalSizeInBytes);
            }

            /// <summary>
            /// Always returns true, so the download is never stopped by the caller's delegate.
            /// </summary>
            public bool ShouldContinue(float timeSinceLastUpdate)
            {
                return true;
            }
        }
    }

    /// <summary>
    /// This class contains utility methods for manipulating 'save game' data.
    /// 'save game' data is a binary format that is consistent across all platforms and also
    /// updates itself as new versions are released. NOTE: the format of the binary data that
    /// comprises a save game may change at any time; it is only to be considered opaque.
    /// </summary>
    public class GameDataTransfer
    {
        private static GameDataTransfer instance = new GameDataTransfer();
        public static GameDataTransfer Instance
        {
            get { return instance; }
        }

        private readonly string UploadURL = "https://" + Sauron.HostName + "/uploadGameData";
        private readonly string DownloadURL = "https://" + Sauron.HostName + "/downloadGameData";

        private const string LastTransferDateKey = "GameDataTransferLastAutoUploadDate";
        private const byte ResponseTypeGameData = 2;

        public struct Error
        {
            public enum Type
            {
                NoError = 0,
                NetworkError = 1,
                ServerError = 2,
            };

            public readonly Type ErrorType;
            public readonly string Detail;

            public static Error NoError
            {
                get { return new Error(Type.NoError, null); }
            }

            public Error(Type type, string detail) { this.ErrorType = type; this.Detail = detail; }
        }

        public GameDataTransfer()
        {
        }

        /// <summary>
        /// Called every time the app launches to determine if the client should automatically upload save game data to the server
        /// </summary>
        /// <returns>Whether or not an upload is being attempted</returns>
        public bool AutoTransferSaveGame()
        {
            var manager = Saving.AbstractSaveManager.AbstractInstance;
            if (manager == null)
            {
                return false;
            }

            var now = GameTime.Now;
            // Gives every day a number. For example, 2017 day 10 is 1*366+10 = 376. Using 366 for
            // every year keeps the number rising across leap years.
            var today = (now.Year - 2016) * 366 + now.DayOfYear;
            // A clock set before 2016 gives a negative day, and no upload is tried.
            if (today < 0)
            {
                return false;
            }
            var lastTransferDate = PlayerPrefs.GetInt(LastTransferDateKey);

            // The first launch only records the day. The upload waits for a later day.
            if (lastTransferDate == 0)
            {
                PlayerPrefs.SetInt(LastTransferDateKey, today);
            }
            else if (lastTransferDate > today)
            {
                PlayerPrefs.SetInt(LastTransferDateKey, today);
            }
            else if (lastTransferDate < today)
            {
                var state = manager.SaveCurrentDataToString();
                if (string.IsNullOrEmpty(state))
                {
                    return false;
                }
                var bytes = System.Text.Encoding.UTF8.GetBytes(state);
                // The day is stored before the request, so an app restart on the same day does not
                // upload again.
                PlayerPrefs.SetInt(LastTransferDateKey, today);
                this.TransferToServer(bytes, true, false, false, delegate (Error error)
                {
                    if (error.ErrorType != Error.Type.NoError)
                    {
                        // A failed upload sets the stored day to yesterday, so the next launch
                        // today tries again.
                        PlayerPrefs.SetInt(LastTransferDateKey, today - 1);
                    }
                });
                return true;
            }
            return false;
        }

        /// <summary>
        /// Transfer save game data to a server. The data must be in the format used by the save manager.
        /// </summary>
        /// <param name="data">The data to transfer</param>
        /// <param name="dontReplaceData">If true, and the game data already exists on the server, and the data is different than data passed in, then the request will error</param>
        /// <param name="shortExpirationDate">The data will expire in one month instead of one year from the last time it was accessed</param>
        /// <param name="callback">If non-null, this will be called on the main thread once the request completes</param>
        public void TransferToServer(byte[] data, bool dontReplaceData, bool shortExpirationDate, bool sendRecoveryLink, System.Action<Error> callback = null)
        {
            ThreadingUtil.Instance.RunLater(ThreadingUtil.FlattenCoroutine(DoTransferToServer(data, dontReplaceData, shortExpirationDate, sendRecoveryLink, callback)));
        }

        System.Collections.IEnumerator DoTransferToServer(byte[] data, bool dontReplaceData, bool shortExpirationDate, bool sendRecoveryLink, System.Action<Error> callback)
        {
            MemoryStream baseOutput = new MemoryStream();
            Sauron.WriteSauronHeader(baseOutput);
            var zipStream = new ICSharpCode.SharpZipLib.GZip.GZipOutputStream(baseOutput);
            var output = new ExtendedDataOutputStream(zipStream);
            // Optional flags are written as name and value string pairs before the shared request
            // parameters.
            if (dontReplaceData)
            {
                output.WriteUTF("dontReplaceData");
                output.WriteUTF("true");
            }
            if (shortExpirationDate)
            {
                output.WriteUTF("shortExpirationDate");
                output.WriteUTF("true");
            }
            if (sendRecoveryLink)
            {
                output.WriteUTF("sendRecoveryLink");
                output.WriteUTF("true");
            }
            RequestParameters.Instance.WriteParametersToStream(output, RequestType.GameDataTransfer);
            // The length prefix comes before the data, so the server can find where it ends.
            output.WriteInt(data.Length);
            output.Write(data);
            // Close flushes the gzip trailer into baseOutput before the body is taken.
            output.Close();

            using (var request = new Util.SauronRequest(null, UploadURL, baseOutput.ToArray()))
            {
                yield return request.MakeRequest(false);

                if (!String.IsNullOrEmpty(request.Error))
                {
                    string error = "Failed to transfer game data to the server: " + request.Error;
                    Debug.LogError(error);
                    if (callback != null)
                    {
                        callback.Invoke(new Error(Error.Type.NetworkError, error));
                    }
                    yield break;
                }

                var result = JSONObject.Parse(request.Text);
                if (result == null)
                {
                    var error = "Invalid response while transferring game data to the server";
                    Debug.LogError(error);
                    if (callback != null)
                    {
                        callback.Invoke(new Error(Error.Type.ServerError, error));
                    }
                    yield break;
                }

                if (result.ContainsKey("error"))
                {
                    var error = "Error transferring game data to the server: " + result.GetString("error");
                    Debug.LogError(error);
                    if (callback != null)
                    {
                        callback.Invoke(new Error(Error.Type.ServerError, error));
                    }
                    yield break;
                }
            }

            // The success callback runs only after the request is disposed and no error was found.
            if (callback != null)
            {
                callback.Invoke(Error.NoError);
            }
        }

        /// <summary>
        /// Retrieves previously-saved game data from the server.
        /// </summary>
        /// <param name="gameDataKey">The key that the game data was saved under</param>
        /// <param name="callback">Called on the main thread once the request completes. Normally data will be non-null, but if the server returns that this game data doesn't exist, data may be null while error reports no error</param>
        public void TransferFromServer(string gameDataKey, Action<byte[], Error> callback)
        {
            ThreadingUtil.Instance.RunLater(ThreadingUtil.FlattenCoroutine(DoTransferFromServer(gameDataKey, callback)));
        }

        System.Collections.IEnumerator DoTransferFromServer(string gameDataKey, Action<byte[], Error> callback)
        {
            MemoryStream baseOutput = new MemoryStream();
            Sauron.WriteSauronHeader(baseOutput);
            var zipStream = new ICSharpCode.SharpZipLib.GZip.GZipOutputStream(baseOutput);
            var output = new ExtendedDataOutputStream(zipStream);
            output.WriteUTF("gameDataKey");
            output.WriteUTF(gameDataKey);
            RequestParameters.Instance.WriteParametersToStream(output, RequestType.GameDataTransfer);
            // Close flushes the gzip trailer before the body is read.
            output.Close();

            using (var request = new Util.SauronRequest(null, DownloadURL, baseOutput.ToArray()))
            {
                yield return request.MakeRequest(false);

                if (!String.IsNullOrEmpty(request.Error))
                {
                    string error = "Failed to transfer game data from the server: " + request.Error;
                    Debug.LogError(error);
                    if (callback != null)
                    {
                        callback(null, new Error(Error.Type.NetworkError, error));
                    }
                    yield break;
                }

                // Only the first error or game-data object is used. Unknown types are skipped. If
                // neither appears, the callback is never called.
                foreach (var response in Util.ResponseObject.ReadResponseObjects(request.Bytes))
                {
                    switch (response.Type)
                    {
                        case Util.ResponseObject.ResponseTypeError:
                            {
                                var error = "Server returned error: " + response.PayloadAsString;
                                Debug.LogError(error);
                                if (callback != null)
                                {
                                    callback(null, new Error(Error.Type.ServerError, error));
                                }
                                yield break;
                            }
                        case ResponseTypeGameData:
                            {
                                if (callback != null)
                                {
                                    callback(response.Payload, Error.NoError);
                                }
                                yield break;
                            }
                        default:
                            {
                                Debug.Log("Skipping unknown object type " + response.Type + " of length " + response.Length);
                            }
                            break;
                    }
                }
            }
        }
    }
}
