// Stand-in for the Unity engine's UnityEngine.Analytics.Analytics: Unity's own analytics service; nothing is sent, the user id is kept.
namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        public static string UserId { get; private set; }

        public static void SetUserId(string userId)
        {
            UserId = userId;
        }

        public static void CustomEvent(string customEventName)
        {
        }
    }
}
