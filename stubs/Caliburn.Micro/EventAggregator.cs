// Stand-in for Caliburn.Micro's EventAggregator: keeps weak references to subscribers and calls each
// IHandle<T> whose T the message is assignable to, on the thread that the subscription or publication asks for.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Caliburn.Micro
{
    public class EventAggregator : IEventAggregator
    {
        private sealed class Subscription
        {
            public WeakReference Subscriber;
            public bool OnUIThread;
        }

        private readonly List<Subscription> subscriptions = new List<Subscription>();

        public void Subscribe(object subscriber)
        {
            Add(subscriber, false);
        }

        public void SubscribeBeginOnUIThread(object subscriber)
        {
            Add(subscriber, true);
        }

        public void Unsubscribe(object subscriber)
        {
            if (subscriber == null)
            {
                throw new ArgumentNullException(nameof(subscriber));
            }
            lock (subscriptions)
            {
                subscriptions.RemoveAll(s => !s.Subscriber.IsAlive || ReferenceEquals(s.Subscriber.Target, subscriber));
            }
        }

        public void Publish(object message, Action<Action> marshal)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }
            List<Subscription> current;
            lock (subscriptions)
            {
                subscriptions.RemoveAll(s => !s.Subscriber.IsAlive);
                current = subscriptions.ToList();
            }
            // A null marshal fails here with a NullReferenceException, unlike Caliburn.Micro's
            // EventAggregator, which checks marshal first and throws ArgumentNullException.
            marshal(() =>
            {
                foreach (var subscription in current)
                {
                    object subscriber = subscription.Subscriber.Target;
                    if (subscriber == null)
                    {
                        continue;
                    }
                    if (subscription.OnUIThread)
                    {
                        Execute.BeginOnUIThread(() => Deliver(subscriber, message));
                    }
                    else
                    {
                        Deliver(subscriber, message);
                    }
                }
            });
        }

        public void PublishOnCurrentThread(object message)
        {
            Publish(message, action => action());
        }

        public void PublishOnUIThread(object message)
        {
            Publish(message, Execute.OnUIThread);
        }

        public void BeginPublishOnUIThread(object message)
        {
            Publish(message, Execute.BeginOnUIThread);
        }

        public void PublishOnBackgroundThread(object message)
        {
            Publish(message, action => Task.Run(action));
        }

        private void Add(object subscriber, bool onUIThread)
        {
            if (subscriber == null)
            {
                throw new ArgumentNullException(nameof(subscriber));
            }
            lock (subscriptions)
            {
                if (subscriptions.Any(s => ReferenceEquals(s.Subscriber.Target, subscriber)))
                {
                    return;
                }
                subscriptions.Add(new Subscription { Subscriber = new WeakReference(subscriber), OnUIThread = onUIThread });
            }
        }

        private static void Deliver(object subscriber, object message)
        {
            Type messageType = message.GetType();
            foreach (Type handler in subscriber.GetType().GetInterfaces())
            {
                if (handler.IsGenericType && handler.GetGenericTypeDefinition() == typeof(IHandle<>)
                    && handler.GetGenericArguments()[0].IsAssignableFrom(messageType))
                {
                    handler.GetMethod("Handle").Invoke(subscriber, new[] { message });
                }
            }
        }
    }
}
