// Stand-in for the Unity engine's WaitForSeconds: a coroutine waits this many seconds of scaled game time.
namespace UnityEngine
{
    public sealed class WaitForSeconds : YieldInstruction
    {
        public WaitForSeconds(float seconds)
        {
            Seconds = seconds;
        }

        public float Seconds { get; }
    }
}
