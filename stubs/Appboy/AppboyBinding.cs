// Stand-in for the Braze (Appboy) SDK's AppboyBinding: an outside marketing service; it keeps the current user and sends nothing.
using System.Collections.Generic;

namespace Appboy
{
    public static class AppboyBinding
    {
        public static string CurrentUserId { get; private set; }

        public static void ChangeUser(string userId, string sdkAuthSignature)
        {
            CurrentUserId = userId;
        }

        public static void WipeData()
        {
            CurrentUserId = null;
        }

        public static void LogCustomEvent(string eventName)
        {
        }

        public static void LogCustomEvent(string eventName, Dictionary<string, object> properties)
        {
        }

        public static void LogInAppMessageImpression(string inAppMessageJSONString)
        {
        }
    }
}
