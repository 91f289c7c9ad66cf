// Stand-in for Caliburn.Micro's Execute: runs actions on the UI thread, which is the thread whose
// SynchronizationContext the host hands in (the engine's main thread); without one, actions run at once.
using System;
using System.Threading;

namespace Caliburn.Micro
{
    public static class Execute
    {
        private static SynchronizationContext uiContext;

        public static void InitializeWithContext(SynchronizationContext context)
        {
            uiContext = context;
        }

        public static void OnUIThread(Action action)
        {
            if (uiContext == null || SynchronizationContext.Current == uiContext)
            {
                action();
                return;
            }
            Exception error = null;
            uiContext.Send(_ =>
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
            if (uiContext == null)
            {
                action();
                return;
            }
            uiContext.Post(_ => action(), null);
        }
    }
}
