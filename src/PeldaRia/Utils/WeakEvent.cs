using System;
using System.Collections.Generic;
using System.Reflection;

namespace PeldaRia.Utils
{
    /// <summary>
    /// An event that holds its handlers' targets through weak references: a subscriber that
    /// nothing else keeps alive can be collected without unsubscribing, and its handler is then
    /// dropped. Handlers of static methods are held normally. Used through += and -= (a null
    /// WeakEvent field is created by the first +=) and invoked with ExceptionUtils.SafeInvoke.
    /// </summary>
    public class WeakEvent<T> where T : Delegate
    {
        private readonly List<Subscription> subscriptions = new List<Subscription>();

        public static WeakEvent<T> operator +(WeakEvent<T> weakEvent, T handler)
        {
            weakEvent = weakEvent ?? new WeakEvent<T>();
            if (handler != null)
            {
                lock (weakEvent.subscriptions)
                {
                    foreach (var single in handler.GetInvocationList())
                    {
                        weakEvent.subscriptions.Add(new Subscription(single));
                    }
                }
            }

            return weakEvent;
        }

        /// <summary>
        /// Removes the last subscription of each method in handler, as removing from an ordinary
        /// event does.
        /// </summary>
        public static WeakEvent<T> operator -(WeakEvent<T> weakEvent, T handler)
        {
            if (weakEvent != null && handler != null)
            {
                lock (weakEvent.subscriptions)
                {
                    foreach (var single in handler.GetInvocationList())
                    {
                        var index = weakEvent.subscriptions.FindLastIndex(s => s.Matches(single));
                        if (index >= 0)
                        {
                            weakEvent.subscriptions.RemoveAt(index);
                        }
                    }
                }
            }

            return weakEvent;
        }

        public void RemoveAllHandlers()
        {
            lock (subscriptions)
            {
                subscriptions.Clear();
            }
        }

        /// <summary>
        /// The handlers whose targets are still alive, in subscription order; collected ones are
        /// removed on the way.
        /// </summary>
        internal List<T> GetHandlers()
        {
            var handlers = new List<T>();
            lock (subscriptions)
            {
                for (var i = 0; i < subscriptions.Count; i++)
                {
                    var handler = subscriptions[i].CreateHandler();
                    if (handler == null)
                    {
                        subscriptions.RemoveAt(i--);
                    }
                    else
                    {
                        handlers.Add(handler);
                    }
                }
            }

            return handlers;
        }

        private sealed class Subscription
        {
            private readonly Delegate staticHandler;
            private readonly WeakReference<object> target;
            private readonly MethodInfo method;

            public Subscription(Delegate handler)
            {
                if (handler.Target == null)
                {
                    staticHandler = handler;
                }
                else
                {
                    target = new WeakReference<object>(handler.Target);
                    method = handler.Method;
                }
            }

            public bool Matches(Delegate handler)
            {
                if (staticHandler != null)
                {
                    return staticHandler.Equals(handler);
                }

                return handler.Method.Equals(method) && target.TryGetTarget(out var live) && ReferenceEquals(live, handler.Target);
            }

            /// <summary>
            /// Null once the target has been collected.
            /// </summary>
            public T CreateHandler()
            {
                if (staticHandler != null)
                {
                    return (T)staticHandler;
                }

                return target.TryGetTarget(out var live) ? (T)Delegate.CreateDelegate(typeof(T), live, method) : null;
            }
        }
    }
}
