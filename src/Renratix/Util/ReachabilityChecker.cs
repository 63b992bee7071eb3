using UnityEngine;
using System;

namespace Renratix.Util
{
    /// <summary>
    /// Process-wide singleton. It decides reachability by fetching one known text file and
    /// comparing its length, its body and one response header.
    /// </summary>
    public class ReachabilityChecker
    {
        private readonly string TestInternetConnectivityURL = "https://connectivity-check.example/ConnectionTest.txt";
        private readonly string TestInternetConnectivityExpectedResult = "Success!";
        private readonly string TestInternetConnectivityHeaderKey = "x-amz-meta-test-header";
        private readonly string TestInternetConnectivityExpectedHeaderValue = "correct";
        private bool Checking;

        /// <summary>
        /// A result older than this is fetched again on the next CheckNow.
        /// </summary>
        private readonly TimeSpan CheckPeriod = TimeSpan.FromMinutes(2);
        private DateTime LastChecked;

        private readonly float CheckTimeout = 15;
        private Action<bool> ReachabilityDeterminedCallback;

        private static ReachabilityChecker instance;
        public static ReachabilityChecker Instance
        {
            get
            {
                if(instance == null)
                {
                    instance = new ReachabilityChecker();
                }

                return instance;
            }
        }

        private ReachabilityChecker()
        {
            // Resuming the app discards the cached answer and starts a fresh check at once.
            Aragog.Instance.OnResume += ResetReachability;
        }

        private void ResetReachability()
        {
            LastChecked = DateTime.MinValue;
            CheckNow();
        }

        public bool? IsReachable { get; private set; }
        public bool? HeadersMangled { get; private set; }
        /// <summary>
        /// When the cached answer is fresh, the callback runs immediately. Otherwise it is queued
        /// to run once when the current check finishes. Callers arriving mid-check join it, and
        /// only the first starts the coroutine.
        /// </summary>
        public void CheckNow(Action<bool> callback = null)
        {
            // Check if it's been a while since we checked. If it's been a while,
            // definitely check now. If it hasn't been a while, check again if
            // we don't know the answer yet.
            if(LastChecked < DateTime.Now.Subtract(CheckPeriod) || IsReachable == null || Checking)
            {
                // do another check so that we don't call a ton of checks in a row
                LastChecked = DateTime.MaxValue;

                // register the calback
                ReachabilityDeterminedCallback += callback;

                if(!Checking)
                {
                    // kick off a coroutine to do the check
                    ThreadingUtil.Instance.RunLater(DoCheck());
                }
            }
            else if(callback != null)
            {
                callback(IsReachable.Value);
            }
        }

        private System.Collections.IEnumerator DoCheck()
        {
            // Readers see null (unknown) for as long as a check is running.
            IsReachable = null;
            Checking = true;
            // MaxValue keeps the age test false until this check finishes.
            LastChecked = DateTime.MaxValue;

            // Try to download a simple text file. It should say "Success!", or
            // something. If it doesn't, or there's a connection error, then the
            // internet isn't reachable.
            WWW check = new WWW(TestInternetConnectivityURL);
            float start = Time.realtimeSinceStartup;
            // Real time since startup, so pausing or slowing game time does not stretch the
            // 15-second limit.
            while(!check.isDone && Time.realtimeSinceStartup < start + CheckTimeout)
            {
                yield return null;
            }

            LastChecked = DateTime.Now;
            bool reachable = check.isDone;
            if(reachable)
            {
                reachable = string.IsNullOrEmpty(check.error);
            }

            if(reachable)
            {
                // The expected text is 8 bytes in UTF-8, so a body of any other length fails
                // before the text comparison.
                reachable = check.bytesDownloaded == System.Text.Encoding.UTF8.GetByteCount(TestInternetConnectivityExpectedResult);
            }

            if(reachable)
            {
                reachable = check.text == TestInternetConnectivityExpectedResult;
            }

            // True only when the body matched but the marker header is missing or has another
            // value. It is always false when unreachable.
            HeadersMangled = reachable &&
                    (!check.responseHeaders.ContainsKey(TestInternetConnectivityHeaderKey) ||
                    check.responseHeaders[TestInternetConnectivityHeaderKey] != TestInternetConnectivityExpectedHeaderValue);

            IsReachable = reachable;
            Checking = false;

            // The list is detached before the calls, so each queued callback runs once per check.
            Action<bool> callback = ReachabilityDeterminedCallback;
            ReachabilityDeterminedCallback = null;
            if(callback != null)
            {
                callback(IsReachable.Value);
            }
        }
    }
}
