// Stand-in for the Unity engine's WaitForSecondsRealtime: a coroutine waits this many seconds of Time.realtimeSinceStartup, unscaled.
namespace UnityEngine
{
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float seconds;

        private float waitUntil = -1f;

        // The wait starts when the coroutine first asks, and the instruction can be yielded again afterwards.
        public override bool keepWaiting
        {
            get
            {
                if (waitUntil < 0f)
                {
                    waitUntil = Time.realtimeSinceStartup + seconds;
                }
                if (Time.realtimeSinceStartup < waitUntil)
                {
                    return true;
                }
                waitUntil = -1f;
                return false;
            }
        }
    }
}
