/*
 * Stands in as the analytics backend before a real one is set, recording each event or transaction
 * as a small tagged dictionary. When AnalyticsManager assigns the real backend, it calls
 * ResendQueuedEvent. That replays the buffer in arrival order through AnalyticsManager's static
 * methods and switches this instance to pass-through mode, so later calls on a kept reference are
 * forwarded too.
 */
using System;
using System.Collections.Generic;
using Renratix.Util;

namespace Renratix.Analytics
{
    public class FastStartAnalytics : IAnalytics
    {
        private object lockObject = new object();
        private List<Dictionary<String, Object>> eventsToResubmit;
        private const string eventType = "FastStartTypeEvent";
        private const string transactionType = "FastStartTypeTransaction";
        /// <summary>
        /// Set once by ResendQueuedEvent and never cleared. Checking it under lockObject means no
        /// call can be added to the list after the replay has emptied it.
        /// </summary>
        private bool replaced;

        internal FastStartAnalytics()
        {
            eventsToResubmit = new List<Dictionary<String, Object>>();
        }

        private void Submit(Dictionary<string, object> dict)
        {
            lock(lockObject)
            {
                if (replaced)
                {
                    Resubmit(dict);
                }
                else
                {
                    eventsToResubmit.Add(dict);
                }                
            }
        }

        private void Resubmit(Dictionary<String, Object> dict)
        {
            // Entries whose type tag is missing or unknown are skipped without error.
            string type = dict.Get("type", string.Empty);
            if (eventType.Equals(type))
            {
                // This routes back through AnalyticsManager. AnalyticsManager sets its Instance to
                // the new backend before calling ResendQueuedEvent, so the call doesn't land back
                // in this placeholder.
                AnalyticsManager.LogEvent(dict.Get<EventParameters, String, Object>("parameters", null));
            }
            else if (transactionType.Equals(type))
            {
                AnalyticsManager.LogTransaction(dict.Get<IAPPurchase, String, Object>("purchase", null), dict.Get<IAPProduct, String, Object>("product", null));
            }
        }

        internal void ResendQueuedEvent()
        {
            lock (lockObject)
            {
                replaced = true;
                foreach (Dictionary<String, Object> dict in eventsToResubmit)
                {
                    Resubmit(dict);
                }
                eventsToResubmit.Clear();
            }
        }

        public void LogEvent(Renratix.Analytics.EventParameters parameters)
        {
            Submit(new Dictionary<String, Object>() { { "type", eventType }, { "parameters", parameters } });
        }

        public void LogTransaction(IAPPurchase purchase, IAPProduct product)
        {
            Submit(new Dictionary<String, Object>() { { "type", transactionType }, { "purchase", purchase }, { "product", product } });
        }

        public AnalyticsState GetState()
        {
            // Reports Running even while it only buffers, so callers see no gap before the real
            // backend is set.
            return AnalyticsState.Running;
        }
    }
}
