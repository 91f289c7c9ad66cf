// Stand-in for the Unity engine's MonoBehaviour: a script component; coroutines and Invoke calls are kept for the frame loop.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        // Every script component added and not yet destroyed, in the order added.
        internal static readonly List<MonoBehaviour> Live = new List<MonoBehaviour>();

        internal readonly List<Coroutine> Coroutines = new List<Coroutine>();

        internal readonly List<ScheduledInvoke> Invokes = new List<ScheduledInvoke>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(this, routine);
            Coroutines.Add(coroutine);
            return coroutine;
        }

        public void Invoke(string methodName, float time)
        {
            Invokes.Add(new ScheduledInvoke(methodName, Time.time + time, -1f));
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Invokes.Add(new ScheduledInvoke(methodName, Time.time + time, repeatRate));
        }

        public void CancelInvoke()
        {
            Invokes.Clear();
        }

        public void CancelInvoke(string methodName)
        {
            Invokes.RemoveAll(i => i.MethodName == methodName);
        }

        internal override void DestroyObject()
        {
            base.DestroyObject();
            foreach (Coroutine c in Coroutines)
            {
                c.Finished = true;
            }
            Coroutines.Clear();
            Invokes.Clear();
            Live.Remove(this);
        }
    }
}
