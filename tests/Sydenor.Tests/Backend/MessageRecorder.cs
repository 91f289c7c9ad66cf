/*
 * Subscribes to the container's IEventAggregator for every message type and stores each published
 * message. Of returns a snapshot list of the messages of one type. The list is locked on both
 * sides because publishing and reading can run on different threads.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;

namespace Sydenor.Tests.Backend
{
    /// <summary>
    /// Keeps every message published through the container's IEventAggregator.
    /// </summary>
    internal sealed class MessageRecorder : IHandle<object>
    {
        private readonly List<object> messages = new List<object>();

        public MessageRecorder(SimpleContainer container)
        {
            container.GetInstance<IEventAggregator>().Subscribe(this);
        }

        public void Handle(object message)
        {
            lock (messages)
            {
                messages.Add(message);
            }
        }

        public List<T> Of<T>()
        {
            lock (messages)
            {
                return messages.OfType<T>().ToList();
            }
        }
    }
}
