// Stand-in for the Unity engine's WaitWhile: a coroutine waits while the predicate is true.
using System;

namespace UnityEngine
{
    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> predicate;

        public override bool keepWaiting => predicate();
    }
}
