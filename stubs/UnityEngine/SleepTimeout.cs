// Stand-in for the Unity engine's SleepTimeout: the values Screen.sleepTimeout takes besides a number of seconds.
namespace UnityEngine
{
    public static class SleepTimeout
    {
        public const int NeverSleep = -1;

        public const int SystemSetting = -2;
    }
}
