// Part of the engine stand-in: a MonoBehaviour.Invoke / InvokeRepeating call waiting for its time.
namespace UnityEngine
{
    internal sealed class ScheduledInvoke
    {
        internal ScheduledInvoke(string methodName, float dueTime, float repeatRate)
        {
            MethodName = methodName;
            DueTime = dueTime;
            RepeatRate = repeatRate;
        }

        internal string MethodName { get; }

        // Time.time at which the method is next called.
        internal float DueTime { get; set; }

        // Seconds between calls; negative for a single call.
        internal float RepeatRate { get; }
    }
}
