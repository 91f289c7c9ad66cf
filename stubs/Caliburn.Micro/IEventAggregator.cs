// Stand-in for Caliburn.Micro's IEventAggregator: publishes messages to the subscribed IHandle<T> handlers.
using System;

namespace Caliburn.Micro
{
    public interface IEventAggregator
    {
        void Subscribe(object subscriber);

        void SubscribeBeginOnUIThread(object subscriber);

        void Unsubscribe(object subscriber);

        void PublishOnCurrentThread(object message);

        void PublishOnUIThread(object message);

        void BeginPublishOnUIThread(object message);

        void PublishOnBackgroundThread(object message);
    }
}
