// Stand-in for the Unity engine's UnitySynchronizationContext: the main thread's context; what is posted to it runs on the thread that runs the frames, at the start of the next frame.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace UnityEngine
{
    internal sealed class UnitySynchronizationContext : SynchronizationContext
    {
        private sealed class WorkItem
        {
            public SendOrPostCallback Callback;
            public object State;
            // Set for Send: the sender waits for it, and gets what the callback threw.
            public ManualResetEventSlim Done;
            public Exception Error;
        }

        private readonly List<WorkItem> queue = new List<WorkItem>();

        // The thread that runs the frames (the last one that ran a frame).
        internal int MainThreadId { get; set; } = -1;

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (queue)
            {
                queue.Add(new WorkItem { Callback = d, State = state });
            }
        }

        // On the main thread the callback runs at once; from another thread the caller waits for the next frame to run it.
        public override void Send(SendOrPostCallback d, object state)
        {
            if (Environment.CurrentManagedThreadId == MainThreadId)
            {
                SynchronizationContext outer = Current;
                SetSynchronizationContext(this);
                try
                {
                    d(state);
                }
                finally
                {
                    SetSynchronizationContext(outer);
                }
                return;
            }
            WorkItem item = new WorkItem { Callback = d, State = state, Done = new ManualResetEventSlim() };
            lock (queue)
            {
                queue.Add(item);
            }
            item.Done.Wait();
            item.Done.Dispose();
            if (item.Error != null)
            {
                ExceptionDispatchInfo.Capture(item.Error).Throw();
            }
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }

        // Runs what was posted before this call; what that work posts runs in the next frame.
        internal void RunPosted()
        {
            WorkItem[] items;
            lock (queue)
            {
                items = queue.ToArray();
                queue.Clear();
            }
            foreach (WorkItem item in items)
            {
                try
                {
                    item.Callback(item.State);
                }
                catch (Exception e)
                {
                    if (item.Done == null)
                    {
                        Debug.LogException(e);
                    }
                    item.Error = e;
                }
                item.Done?.Set();
            }
        }
    }
}
