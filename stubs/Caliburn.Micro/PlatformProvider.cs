// Stand-in for Caliburn.Micro's PlatformProvider: the current platform runs actions on the UI thread as Execute does.
using System;

namespace Caliburn.Micro
{
    public class PlatformProvider
    {
        public static PlatformProvider Current { get; } = new PlatformProvider();

        public void BeginOnUIThread(Action action)
        {
            Execute.BeginOnUIThread(action);
        }
    }
}
