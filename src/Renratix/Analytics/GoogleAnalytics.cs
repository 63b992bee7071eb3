/*
 * Forwards events and purchases to the GoogleAnalyticsV4 component and ties its session to the app
 * lifecycle. A session starts on construction or on resume once the component exists, and it stops
 * on shutdown. The session flag is static and shared by all instances. Nothing is queued: events
 * and transactions go straight to the component whether or not a session has started.
 */
using Renratix.Util;
using UnityEngine;

namespace Renratix.Analytics
{
    public class GoogleAnalytics : IAnalytics
    {
        private static object lockObject = new object();
        private static bool sessionStarted = false;        

        public GoogleAnalytics()
        {
            EnsureSessionStarted();
            Aragog.Instance.OnResume += this.EnsureSessionStarted;
            Aragog.Instance.OnShutdown += this.HandleOnApplicationQuitEvent;
        }

        private void HandleOnApplicationQuitEvent()
        {
            lock (lockObject)
            {
                if (!sessionStarted)
                {
                    return;
                }
                sessionStarted = false;
                GoogleAnalyticsV4.instance.StopSession();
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

                // Unity's object truthiness makes this false when the component is absent or
                // destroyed. The flag then stays off, and the next resume tries again.
                if (GoogleAnalyticsV4.instance)
                {
                    sessionStarted = true;
                    // The ad ID option is enabled before StartSession, so it applies to the
                    // session being opened.
                    GoogleAnalyticsV4.instance.enableAdId = true;
                    GoogleAnalyticsV4.instance.StartSession();
                }
            }
        }

        public void LogEvent(EventParameters parameters)
        {
            if ((parameters.Target & AnalyticsTarget.Google) != 0)
            {
                // Amount is 0 when the event was built without one.
                GoogleAnalyticsV4.instance.LogEvent(parameters.EventName, parameters.Action, parameters.Label, parameters.Amount);
            }
        }

        public void LogTransaction(IAPPurchase purchase, IAPProduct product)
        {
            // Each purchase is logged as one item with quantity 1 and an empty category. It is
            // then logged as a transaction under the same purchase ID, with the price as revenue
            // and the two following amounts at zero.
            GoogleAnalyticsV4.instance.LogItem(purchase.PurchaseID,
                                                    product.Title, purchase.ProductID, "", (double)product.ParsedPrice, 1, product.CurrencyCode);
            GoogleAnalyticsV4.instance.LogTransaction(purchase.PurchaseID, purchase.ProductID, (double)product.ParsedPrice, 0.0,  0.0, product.CurrencyCode);
        }

        public AnalyticsState GetState()
        {
            if (!sessionStarted)
            {
                return AnalyticsState.Stopped;
            }
            return AnalyticsState.Running;
        }
    }
}
