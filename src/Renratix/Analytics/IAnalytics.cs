namespace Renratix.Analytics
{
    /// <summary>
    /// An analytics backend: takes events and purchases and tells whether it is running.
    /// </summary>
    public interface IAnalytics
    {
        void LogEvent(EventParameters parameters);

        void LogTransaction(IAPPurchase purchase, IAPProduct product);

        AnalyticsState GetState();
    }
}
