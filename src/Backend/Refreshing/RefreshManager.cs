/*
 * Runs a shared set of refresh callbacks on a timer. Every tick queues one pass of
 * Refreshables.Run onto the UI thread through Caliburn.Micro's Execute. A manual-reset event,
 * created set, acts as a busy flag, so a tick that arrives while the previous pass is still
 * awaiting is dropped rather than queued. Start arms the timer, and Dispose stops it and releases
 * the event.
 */
using System;
using System.Net.Http;
using System.Threading;
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.Utils.Threading;

namespace Sydenor.Backend.Refreshing
{
    [UsedImplicitly]
    public class RefreshManager : IDisposable
    {
        private static readonly TimeSpan Period = TimeSpan.FromSeconds(2);

        private readonly Timer timer;
        private bool isDisposed;
        private readonly Refreshables refreshables = new Refreshables();
        private readonly ManualResetEventSlim mre = new ManualResetEventSlim(true);

        public RefreshManager()
        {
            // The single-argument Timer constructor leaves the timer stopped until Start calls
            // Change.
            timer = new Timer((TimerCallback)new TimerCallbackMonitor(TimerTick));
        }

        /// <summary>
        /// Spusteni timeru. Obnovovaci polozky jsou volany okamzite a pote jednou za <see cref="Period"/>
        /// </summary>
        public void Start()
        {
            // Changing a disposed Timer throws, so calling Start after Dispose is ignored.
            if (isDisposed)
            {
                return;
            }

            timer.Change(TimeSpan.Zero, Period);
        }

        public void Register(IRefreshable obj)
        {
            refreshables.Register(obj);
        }

        private void TimerTick(object state)
        {
            // Wait(0) tests the flag without blocking; if it is unset, the previous pass has not
            // finished and this tick is skipped.
            if (!mre.Wait(0))
            {
                return;
            }
            // The flag is reset before queueing so that ticks arriving meanwhile see a pass in
            // progress.
            mre.Reset();

            Execute.BeginOnUIThread(async () =>
            {
                try
                {
                    await refreshables.Run();
                }
                finally
                {
                    // Setting the flag in finally means a pass that throws still re-enables later
                    // ticks.
                    mre.Set();
                }
            });
        }

        public void Dispose()
        {
            if (isDisposed)
            {
                return;
            }

            timer.Dispose();
            mre.Dispose();
            isDisposed = true;
        }
    }
}
