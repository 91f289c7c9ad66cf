// Stand-in for the Unity engine's UnityEventBase: the list of listeners behind every UnityEvent, called in the order added.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public abstract class UnityEventBase
    {
        private readonly List<Delegate> listeners = new List<Delegate>();

        public void RemoveAllListeners()
        {
            listeners.Clear();
        }

        internal void Add(Delegate listener)
        {
            listeners.Add(listener);
        }

        internal void Remove(Delegate listener)
        {
            listeners.Remove(listener);
        }

        // A copy, so that a listener may add or remove listeners while the event is raised.
        internal List<Delegate> Listeners()
        {
            return new List<Delegate>(listeners);
        }
    }
}
