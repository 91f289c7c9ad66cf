// Stand-in for the Unity engine's CrashReport: native crash reports of an earlier run; a desktop player here has none.
namespace UnityEngine
{
    public sealed class CrashReport
    {
        public static CrashReport lastReport => null;

        public string text { get; private set; }

        public static void RemoveAll()
        {
        }
    }
}
