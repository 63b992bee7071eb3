/*
 * Fans every event and transaction out to a fixed list of backends built in the constructor,
 * calling them in list order. One lock keeps calls from interleaving. The reported state comes
 * from the first backend alone.
 */
using System;
using UnityEngine;
using Renratix.Config;
using System.Collections.Generic;

namespace Renratix.Analytics
{
    public class CompoundAnalytics : IAnalytics
    {
        private List<IAnalytics> backends;
        private System.Object lockObject = new System.Object();

        public CompoundAnalytics(AdjustToken[] adjustEventTokens)
        {
            lock (lockObject)
            {
                // Building the list constructs the backends, and the Google and Facebook
                // constructors try to start their sessions right away.
                backends = new List<IAnalytics>();
                backends.Add(new UnityAnalyticsAdapter());
                backends.Add(new GoogleAnalytics());
                backends.Add(new FacebookAnalytics());

                if (backends.Count == 0)
                {
                    throw new ArgumentException("When using CompoundAnalytics, at least one type of anlaytics MUST have information to initialize it (and you really should give two or consider using a different Analytics class)");
                }
            }
        }

        public void LogEvent(EventParameters parameters)
        {
            lock (lockObject)
            {
                // The loop does no filtering by Target; the Google and Facebook backends check
                // their own bit, so every event is offered to all three.
                foreach (IAnalytics analytics in backends)
                {
                    analytics.LogEvent(parameters);
                }
            }
        }

        public void LogTransaction(IAPPurchase purchase, IAPProduct product)
        {
            lock (lockObject)
            {
                foreach (IAnalytics analytics in backends)
                {
                    // Transactions carry no target, so each backend receives every purchase.
                    analytics.LogTransaction(purchase, product);
                }
            }
        }

        public AnalyticsState GetState()
        {
            lock (lockObject)
            {
                // Index 0 is the Unity adapter, so a stopped Google or Facebook session doesn't
                // show in this result.
                return backends[0].GetState();
            }
        }
    }
}
