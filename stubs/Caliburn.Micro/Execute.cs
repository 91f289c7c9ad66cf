// Stand-in for Caliburn.Micro's Execute: runs actions on the UI thread, which is the engine's main thread while the host runs
// its frame loop (or the thread whose SynchronizationContext the host hands in); with neither, actions run at once.
using System;
using System.Threading;
using UnityEngine;

namespace Caliburn.Micro
{
    public static class Execute
    {
        private static SynchronizationContext uiContext;

        private static SynchronizationContext Context => uiContext ?? FrameRunner.MainThread;

        public static void OnUIThread(Action action)
        {
            SynchronizationContext context = Context;
            if (context == null || SynchronizationContext.Current == context)
            {
                action();
                return;
            }
            Exception error = null;
            context.Send(_ =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    error = e;
                }
            }, null);
            if (error != null)
            {
                throw new System.Reflection.TargetInvocationException(error);
            }
        }

        public static void BeginOnUIThread(Action action)
        {
            SynchronizationContext context = Context;
            if (context == null)
            {
                action();
                return;
            }
            context.Post(_ => action(), null);
        }
    }
}
