// Stand-in for the Unity engine's MonoBehaviour: a script component with its life cycle (Awake, OnEnable, Start, Update, ..., OnDisable, OnDestroy), coroutines and Invoke calls, run by the frame loop.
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

        // Awake was called (the object was first active); OnEnable was called and OnDisable not since; Start was called; OnDestroy is coming.
        private bool awoken;

        private bool onEnabled;

        private bool started;

        private bool dying;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (gameObject == null || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(this, routine);
            Coroutines.Add(coroutine);
            coroutine.Resume();
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.Finished = true;
                Coroutines.Remove(routine);
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in Coroutines)
            {
                c.Finished = true;
            }
            Coroutines.Clear();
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

        // Brings the script in line with its object: Awake once the object is first active in the hierarchy, then OnEnable or
        // OnDisable whenever "enabled and active" changes; the object going inactive stops its coroutines.
        internal void Refresh()
        {
            if (dying || isDestroyed || gameObject == null)
            {
                return;
            }
            bool active = gameObject.activeInHierarchy;
            if (!active)
            {
                StopAllCoroutines();
            }
            if (!awoken)
            {
                if (!active)
                {
                    return;
                }
                awoken = true;
                ScriptMessages.Send(this, "Awake");
                if (dying || isDestroyed)
                {
                    return;
                }
            }
            bool on = enabled && gameObject.activeInHierarchy;
            if (on != onEnabled)
            {
                onEnabled = on;
                ScriptMessages.Send(this, on ? "OnEnable" : "OnDisable");
            }
        }

        internal override void EnabledChanged()
        {
            Refresh();
        }

        // OnDisable (if it was enabled) and OnDestroy (if it had awoken), while the object is still whole.
        internal void SendDestroyMessages()
        {
            if (dying)
            {
                return;
            }
            dying = true;
            if (onEnabled)
            {
                onEnabled = false;
                ScriptMessages.Send(this, "OnDisable");
            }
            if (awoken)
            {
                ScriptMessages.Send(this, "OnDestroy");
            }
        }

        internal void RunStart()
        {
            if (!started && IsRunning())
            {
                started = true;
                ScriptMessages.Send(this, "Start");
            }
        }

        // A per-frame message (FixedUpdate, Update, LateUpdate), to a started script that is active and enabled.
        internal void RunMessage(string message)
        {
            if (started && IsRunning())
            {
                ScriptMessages.Send(this, message);
            }
        }

        // An application message (OnApplicationQuit, OnApplicationPause), to a script that is active and enabled.
        internal void SendApplicationMessage(string message, object[] args)
        {
            if (IsRunning())
            {
                ScriptMessages.Send(this, message, args);
            }
        }

        // Invoke calls are made whether the script is enabled or not, as Unity makes them.
        internal void RunInvokes()
        {
            foreach (ScheduledInvoke invoke in Invokes.ToArray())
            {
                if (isDestroyed || Time.time < invoke.DueTime || !Invokes.Contains(invoke))
                {
                    continue;
                }
                if (invoke.RepeatRate < 0f)
                {
                    Invokes.Remove(invoke);
                }
                else
                {
                    invoke.DueTime += invoke.RepeatRate;
                }
                if (!ScriptMessages.Send(this, invoke.MethodName))
                {
                    Debug.LogError("Trying to Invoke method: " + GetType().Name + "." + invoke.MethodName + " couldn't be called.");
                }
            }
        }

        internal void RunCoroutines(bool endOfFramePass)
        {
            foreach (Coroutine coroutine in Coroutines.ToArray())
            {
                if (!isDestroyed && coroutine.IsReady(endOfFramePass))
                {
                    coroutine.Resume();
                }
            }
            Coroutines.RemoveAll(c => c.Finished);
        }

        internal override void DestroyObject()
        {
            SendDestroyMessages();
            base.DestroyObject();
            StopAllCoroutines();
            Invokes.Clear();
            Live.Remove(this);
        }

        private bool IsRunning()
        {
            return awoken && onEnabled && !dying && isActiveAndEnabled;
        }
    }
}
