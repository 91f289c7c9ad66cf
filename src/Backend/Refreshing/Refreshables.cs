/*
 * Keeps an ordered list of refresh targets and refreshes them one after another, awaiting each
 * before starting the next. A target that throws ObjectDisposedException, or any exception judged
 * non-transient, is logged and removed from the list. A timeout, or an HTTP request failure while
 * the network checker reports no connection, is only logged at debug level, and the target stays
 * for the next pass.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using Caliburn.Micro;
using Sydenor.Backend.NetworkChecking;

namespace Sydenor.Backend.Refreshing
{
    public class Refreshables
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        private readonly List<IRefreshable> refreshables = new List<IRefreshable>();
        private readonly INetworkCheckingManager networkCheckingManager;

        /// <summary>
        /// When no checker is passed in, one is resolved from the Caliburn.Micro IoC container at
        /// construction time.
        /// </summary>
        public Refreshables(INetworkCheckingManager networkCheckingManager = null)
        {
            this.networkCheckingManager =
                networkCheckingManager ?? IoC.Get<INetworkCheckingManager>();
        }
        public void Register(IRefreshable obj)
        {
            refreshables.Add(obj);
        }

        public async Task Run()
        {
            for (int i = 0; i < refreshables.Count; i++)
            {
                var refreshable = refreshables[i];
                try
                {
                    await refreshable.RefreshAsync();
                }
                catch (ObjectDisposedException ex)
                {
                    log.Info(ex, $"Refreshable disposed, disabling {refreshables[i]}");
                    // RemoveAt shifts later items down one slot, so i is decremented to visit the
                    // item that moved into slot i rather than skip it.
                    refreshables.RemoveAt(i);
                    i--;
                }
                catch (Exception ex)
                {
                    if (IsTransient(ex))
                    {
                        log.Debug(ex, "Items: {0} throw exception, but it can be still refreshed", new object[]{ refreshables[i] });
                    }
                    else
                    {
                        log.Error(ex, $"Refresh error, disabling {refreshables[i]}");
                        refreshables.RemoveAt(i);
                        i--;
                    }
                }
            }
        }
        
        /// <summary>
        /// An HTTP error counts as transient only while the network is down; with a connection it
        /// is treated as a real failure and the target is removed.
        /// </summary>
        private bool IsTransient(Exception ex)
        {
            switch (ex)
            {
                case TimeoutException _:
                    return true;
                case HttpRequestException _:
                {
                    var status = networkCheckingManager.CurrentStatus;
                    return !status.IsNetworkConnected;
                }
                default:
                    return false;
            }
        }
        
        public int ItemsCount => refreshables.Count;
    }
}
