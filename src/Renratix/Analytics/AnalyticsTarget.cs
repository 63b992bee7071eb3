using System;

namespace Renratix.Analytics
{
    /// <summary>
    /// The backends an event goes to; each backend tests its own bit.
    /// </summary>
    [Flags]
    public enum AnalyticsTarget
    {
        Google = 1,
        Facebook = 2,
        Adjust = 4,
        Unity = 8,
        GoogleFacebook = Google | Facebook,
        UnityFacebook = Unity | Facebook,
        UnityFacebookAdjust = Unity | Facebook | Adjust,
        All = Google | Facebook | Adjust | Unity
    }
}
