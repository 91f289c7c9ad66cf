// Stand-in for the Unity engine's Coroutine: a started coroutine of a MonoBehaviour, kept for the frame loop to step.
using System.Collections;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Routine = routine;
        }

        internal MonoBehaviour Owner { get; }

        internal IEnumerator Routine { get; }

        // Set once the routine has run to its end or was stopped.
        internal bool Finished { get; set; }
    }
}
