/*
 * States an analytics backend reports to callers through IAnalytics.GetState.
 */
namespace Renratix.Analytics
{
    public enum AnalyticsState
    {
        Uninitialized,
        AwaitingDataFromServer,
        Running,
        Stopped
    }
}
