// Stand-in for the Unity engine's Coroutine: a started coroutine of a MonoBehaviour, stepped by the frame loop to its next wait.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        // The routine and the IEnumerators it yielded, innermost on top.
        private readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();

        // What the routine waits for: not before this frame, not before this Time.time, the end of a frame, another coroutine.
        private int resumeFrame;

        private float resumeTime;

        private bool endOfFrame;

        private Coroutine waitedFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            Routine = routine;
            routines.Push(routine);
        }

        internal MonoBehaviour Owner { get; }

        internal IEnumerator Routine { get; }

        // Set once the routine has run to its end or was stopped.
        internal bool Finished { get; set; }

        // Whether the wait is over: in the end-of-frame pass only the routines waiting for it, in the other pass the rest.
        internal bool IsReady(bool endOfFramePass)
        {
            if (Finished || endOfFrame != endOfFramePass || Time.frameCount < resumeFrame)
            {
                return false;
            }
            return endOfFrame || (Time.time >= resumeTime && (waitedFor == null || waitedFor.Finished));
        }

        // Runs the routine on to its next wait; a yielded IEnumerator (a CustomYieldInstruction too) runs inside it, at once.
        internal void Resume()
        {
            endOfFrame = false;
            waitedFor = null;
            resumeTime = 0f;
            while (!Finished)
            {
                IEnumerator top = routines.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Finished = true;
                    return;
                }
                if (Finished)
                {
                    return;
                }
                if (!more)
                {
                    routines.Pop();
                    Finished = routines.Count == 0;
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    routines.Push(nested);
                    continue;
                }
                Wait(top.Current);
                return;
            }
        }

        // Anything other than these waits one frame, as null does.
        private void Wait(object instruction)
        {
            resumeFrame = Time.frameCount + 1;
            if (instruction is WaitForSeconds seconds)
            {
                resumeTime = Time.time + seconds.Seconds;
            }
            else if (instruction is WaitForEndOfFrame)
            {
                // Each pass resumes a coroutine once, so one waiting again from the end of this frame waits for the next.
                endOfFrame = true;
                resumeFrame = Time.frameCount;
            }
            else if (instruction is Coroutine coroutine)
            {
                waitedFor = coroutine;
            }
        }
    }
}
