using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Renratix.Util;
using UnityEngine;

namespace Renratix.Analytics
{
    public static class UserFunnelLogger
    {
        const string AppLaunchedEvent = "App Launched";
        /// <summary>
        /// Stores the names of funnel events already sent, one per line, or only CompleteToken once
        /// the funnel is finished.
        /// </summary>
        const string FunnelFile = "sentFunnel.txt";
        const string CompleteToken = "--complete";
        
        /// <summary>
        /// Keeps the order in which steps were added, along with optional custom parameters for
        /// each step. Adding a name twice leaves two entries in Order but only one in Map.
        /// </summary>
        public class UserFunnelOrder : IEnumerable<string>
        {
            List<string> Order = new List<string>();
            Dictionary<string, EventParameters> Map = new Dictionary<string, EventParameters>();

            public UserFunnelOrder() {}

            public void Add(string funnelName)
            {
                Add(funnelName, null);
            }

            public void Add(string funnelName, EventParameters parameters)
            {
                Order.Add(funnelName);
                // A null here means DefaultParameters is used when the step is sent.
                Map[funnelName] = parameters;
            }
            
            public bool ContainsKey(string key)
            {
                return Map.ContainsKey(key);
            }

            public EventParameters this[string key]
            {
                get
                {
                    return Map[key];
                }
            }

            public IEnumerator<string> GetEnumerator()
            {
                return Order.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return ((System.Collections.IEnumerable)Order).GetEnumerator();
            }

            /**
             * Dequeues the next event from the funnel and returns it in a KeyValuePair,
             * so the caller can use the name to match against expectation/already-activated events,
             * and optionally leverage custom parameters for the event if set (or default otherwise).
             */
            public KeyValuePair<string, EventParameters> Dequeue()
            {
                // Removes the first step in order; this fails if the order is empty.
                var name = Order.Dequeue();
                var parms = Map[name];
                Map.Remove(name);
                return new KeyValuePair<string, EventParameters>(name, parms);
            }

            public int Count
            {
                get
                {
                    return Order.Count;
                }
            }
        }


        #region Initialization

        static UserFunnelOrder EventOrder;
        static List<string> UnknownEvents;
        static List<string> SentEvents;
        static bool Complete;

        static UserFunnelLogger()
        {
            // Saving is deferred only while analytics awaits server data; SaveSentEvents refuses
            // to write in that state.
            if (AnalyticsManager.GetState() == AnalyticsState.AwaitingDataFromServer)
                NotificationCenter.DefaultCenter.AddObserver(AnalyticsInitialized, "AnalyticsInitialized");
        }

        static void AnalyticsInitialized(Notification note)
        {
            // Persist the sent events now that analytics is ready
            NotificationCenter.DefaultCenter.RemoveObserver(typeof(UserFunnelLogger), "AnalyticsInitialized");
            SaveSentEvents();
        }
        
        #endregion

        #region File Persistence
        
        static string FunnelPath
        {
            get { return Path.Combine(ApplicationUtils.PersistentDataPath, FunnelFile); }
        }

        static void SaveSentEvents()
        {
            if (AnalyticsManager.GetState() != AnalyticsState.AwaitingDataFromServer && SentEvents != null)
            {
                try
                {
                    if (Complete)
                        File.WriteAllText(FunnelPath, CompleteToken);
                    else
                        File.WriteAllLines(FunnelPath, SentEvents.ToArray());
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        static void LoadSentEvents()
        {
            if (SentEvents == null)
            {
                string path = FunnelPath;
                if (File.Exists(path))
                {
                    try
                    {
                        SentEvents = File.ReadAllLines(path).ToList();
                    }
                    catch (Exception e)
                    {
                        SentEvents = new List<string>();
                        Debug.LogException(e);
                    }
                    // A file holding only the token marks the funnel as done, so nothing more is
                    // sent after a restart.
                    Complete = (SentEvents.Count == 1 && SentEvents[0] == CompleteToken);
                }
                else
                {
                    SentEvents = new List<string>();
                }
            }
        }

        #endregion

        #region Sending Methods

        /**
         * Sets the order of events for the new user funnel.
         * Assuming the user has never seen this funnel before, this will include
         * any events that occurred before the order was set, so it's important
         * that this be called as early in the user experience as possible.
         * Additional events can be queued up prior to this being set,
         * but they will be delayed if they are logged prior to this being called.
         */
        public static void SetUserFunnelOrder(UserFunnelOrder order)
        {
            EventOrder = order;
            LoadSentEvents();
            // Events logged before the order was known are replayed here in their original order.
            if (!Complete && UnknownEvents != null)
            {
                Debug.Log("Sending previously queued funnel events");
                foreach (string evt in UnknownEvents)
                {
                    ActivateFunnelEvent(evt);
                }
            }
            UnknownEvents = null;
        }

        /**
         * The "New User Flow" has been exited; any future funnel events will not be sent.
         */
        public static void ExitFunnel()
        {
            LoadSentEvents();
            if (!Complete)
            {
                Complete = true;
                SendEvent("New User Flow Exited", null);
                SaveSentEvents();
            }
        }

        /**
         * Marks the given event as active
         */
        public static void ActivateFunnelEvent(string funnelEvent)
        {
            if (Complete) return;
            try
            {
#pragma warning disable 168
                if (EventOrder == null)
                {
                    // The user funnel order hasn't been set up yet.
                    // This can happen early in the app when the first few events fire
                    // before we can get our data from the server.  When this happens,
                    // we queue them all up and then send them all once we get back.

                    if (UnknownEvents == null)
                        UnknownEvents = new List<string>();
                    UnknownEvents.Add(funnelEvent);
                }
                else
                {
                    // Each step is sent once per install; the names are loaded from the funnel
                    // file.
                    if (SentEvents != null && SentEvents.Contains(funnelEvent))
                        return;

                    if (!EventOrder.ContainsKey(funnelEvent))
                    {
                        // Client didn't report this event in the order provided.
                        // This is probably an error, but we don't want to know about it because
                        // it's client-side behavior, and we don't want the log to be spammed with ad-hoc events.
                        Debug.LogWarning("Tried to log invalid event " + funnelEvent + " during funnel");
                        return;
                    }

                    // The event is part of this user's "new user" funnel.
                    string name;
                    // Reaching a later step also sends every skipped earlier step that was not yet
                    // sent, tagged "automatic" with its position. For example, jumping to the
                    // third unsent step sends steps 1 and 2 with automatic=1 and 2.
                    int index = 0;
                    do
                    {
                        var pair = EventOrder.Dequeue();
                        // Steps already sent in a past session are dequeued silently; name stays
                        // null so the loop continues.
                        if (SentEvents.Contains(pair.Key))
                        {
                            name = null;
                            continue;
                        }

                        name = pair.Key;
                        var parms = pair.Value ?? DefaultParameters(name);

                        if (name != funnelEvent)
                        {
                            index += 1;
                            parms.Add("automatic", index);
                        }
                        SendEvent(name, parms);
                    } while (name != funnelEvent);
                    // Once every step has been dequeued, the funnel is marked complete and later
                    // events are ignored.
                    Complete = (EventOrder.Count == 0);
                    SaveSentEvents();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        static EventParameters DefaultParameters(string eventName)
        {
            return new EventParameters(AnalyticsTarget.UnityFacebook, eventName);
        }

        static void SendEvent(string eventName, EventParameters parameters)
        {
            // Acts as the single guard against duplicates; the name is recorded before the event
            // is logged.
            if (SentEvents.Contains(eventName))
                return;
            SentEvents.Add(eventName);
            AnalyticsManager.LogEvent(parameters ?? DefaultParameters(eventName));
        }

        /**
         * Called at app launch.
         * Sends the event to indicate that the app has been launched.
         */
        public static void AppLaunch()
        {
            LoadSentEvents();
            SendEvent(AppLaunchedEvent, null);
            SaveSentEvents();
        }

        #endregion
    }
}
