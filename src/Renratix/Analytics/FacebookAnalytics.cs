/*
 * Sends events and purchases to the Facebook SDK once a session flag is on, and that flag turns on
 * when FB reports it is initialized. The flag and the pending-event list are static, so all
 * instances share them. Events that arrive before initialization are queued. They are flushed when
 * a later EnsureSessionStarted finds the SDK ready, which is checked on construction, on app
 * resume and at the start of each targeted LogEvent. Purchases made before then are dropped.
 */
using UnityEngine;
using Facebook.Unity;
using System.Collections.Generic;
using Renratix.Util;
using System;
using Renratix.Config;

namespace Renratix.Analytics
{
    public class FacebookAnalytics : IAnalytics
    {
        private static bool sessionStarted = false;
        private static List<EventParameters> queuedEvents = new List<EventParameters>();
        private static object lockObject = new object();

        public FacebookAnalytics()
        {
            // Each instance subscribes its own handlers, but they act on shared static state, so
            // extra instances only repeat the same checks.
            Aragog.Instance.OnResume += EnsureSessionStarted;
            Aragog.Instance.OnShutdown += HandleOnApplicationQuitEvent;
            EnsureSessionStarted();
        }

        private void HandleOnApplicationQuitEvent()
        {
            lock (lockObject)
            {
                if (!sessionStarted)
                {
                    return;
                }
                // Clearing the flag makes the next resume re-check FB.IsInitialized and flush
                // anything queued meanwhile.
                sessionStarted = false;
                // facebook doesn't need to end a session, because it seems to extend one automatically
            }
        }

        private void EnsureSessionStarted()
        {
            lock (lockObject)
            {
                if (sessionStarted)
                {
                    return;
                }
                if (FB.IsInitialized)
                {
                    sessionStarted = true;

                    // Queued events are logged here directly, on whichever thread called and while
                    // the lock is held, rather than through RunOnUnityMainThread. They use the
                    // stored EventName, not the 40-character cut made in LogEvent.
                    while (queuedEvents.Count > 0)
                    {
                        var eventToLog = queuedEvents.Dequeue();
                        DoLogEvent(eventToLog.EventName, null, eventToLog);
                    }
                }
            }
        }

        private void DoLogEvent(string eventName, float? valueToSum, EventParameters parameters)
        {
            // Convert Item types into their ID's.
            var facebookParameters = parameters.GetFormattedParameters(e => e.ID);
            FB.LogAppEvent(eventName, null, facebookParameters);
        }

        public void LogEvent(EventParameters parameters)
        {
            if ((parameters.Target & AnalyticsTarget.Facebook) != 0)
            {
                EnsureSessionStarted();
                string eventName = parameters.EventName;
                // Facebook has a length request for the event name
                if (eventName != null && eventName.Length > 40)
                {
                    // Example: a 45-character name keeps its first 40 characters; null and shorter
                    // names pass through unchanged.
                    eventName = eventName.Substring(0, 40);
                }

                if (sessionStarted)
                {
                    // The SDK call is posted to the Unity main thread, and the name captured is
                    // the already shortened one.
                    ThreadingUtil.Instance.RunOnUnityMainThread(() =>
                    {
                        DoLogEvent(eventName, null, parameters);
                    }, 0);
                }
                else
                {
                    // The caller's own object is queued, so changes the caller makes to it before
                    // the flush show up in what is finally sent.
                    queuedEvents.Enqueue(parameters);
                }
            }
        }

        public void LogTransaction(IAPPurchase purchase, IAPProduct product)
        {
            EnsureSessionStarted();
            if (sessionStarted)
            {
                ThreadingUtil.Instance.RunOnUnityMainThread(() =>
                {
                    // The product ID goes under the "sku" key, and the price is cast from
                    // ParsedPrice to float for FB.LogPurchase.
                    var parameters = new Dictionary<String, object>() { { "sku", purchase.ProductID } };
                    FB.LogPurchase((float)product.ParsedPrice, product.CurrencyCode, parameters);
                }, 0);
            }
            else
            {
                // Does nothing - we don't queue transactions for Facebook analytics, since we should always have a live connection.
            }
        }

        public AnalyticsState GetState()
        {
            // The state reflects only the shared flag, so it reads Stopped after shutdown until a
            // resume finds FB initialized.
            if (!sessionStarted)
            {
                return AnalyticsState.Stopped;
            }
            return AnalyticsState.Running;
        }
    }
}
