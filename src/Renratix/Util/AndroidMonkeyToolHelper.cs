/*
 * Asks Android's ActivityManager whether the app is being driven by the monkey test tool; on every
 * other platform it returns false.
 */
using UnityEngine;

namespace Renratix.Util
{
    public static class AndroidMonkeyToolHelper
    {
        public static bool CheckIfUserIsMonkey()
        {
            if (Application.platform == RuntimePlatform.Android) {
                AndroidJavaClass activityManager = new AndroidJavaClass("android.app.ActivityManager");
                return activityManager.CallStatic<bool>("isUserAMonkey");
            } else {
                return false;
            }
        }
    }
}
