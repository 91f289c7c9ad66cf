/*
 * Publishes analytic events through a wrapped publisher and keeps the ones it fails to deliver for
 * later retries, persisting them through AnalyticEventDao. Failed events are batched into one
 * container. That container is flushed to a queue and to storage once it is 5 seconds old or holds
 * 25 events. A scheduler driven by RefreshAsync retries one queued container per run while the
 * network is up, and deletes it from storage on success. Dispose saves a partly filled batch to
 * storage so that LoadDaoAsync can queue it.
 */
#define NLOG_ALL
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;
using AiUnity.NLog.Core;
using Sydenor.Backend.AnalyticsNew.Model;
using Sydenor.Backend.NetworkChecking;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.DateTimeHelper;

using PeldaRia.Logging;
using PeldaRia.Utils;
namespace Sydenor.Backend.AnalyticsNew.Common
{
    [UsedImplicitly]
    public sealed class PersistAnalyticEventPublisher : IAnalyticEventPublisher, IRefreshable, IDisposable
    {
        private readonly AnalyticEventDao dao;
        private readonly IAnalyticEventPublisher googleAnalyticEventPublisher;
        private readonly INetworkCheckingManager networkCheckingManager;
        private readonly IAnalyticEventsContainerFactory analyticEventsContainerFactory;
        private readonly SchedulePolicyAsync daoSenderScheduler;
        private readonly ICurrentDateTimeProvider currentDateTimeProvider;

        /// <summary>
        /// The batch currently collecting failed events. It is null until the first failure and
        /// again after each flush.
        /// </summary>
        private AnalyticEventsContainer unsentEventsContainer;
        /// <summary>
        /// Containers awaiting resend, filled from storage at start and by flushes. Items are taken
        /// from the front, and failed ones go back to the end.
        /// </summary>
        private readonly ConcurrentQueue<AnalyticEventsContainer> unsentQueue;

        internal readonly TimeSpan UnsentEventAggregationInterval = TimeSpan.FromSeconds(5);
        internal readonly TimeSpan DaoSenderInterval = TimeSpan.FromMilliseconds(1000);
        private static readonly NLogger Log = SydenorLogger.GetLogger();
        private static readonly NLogger AnalyticsLog = SydenorLogger.GetLogger("Analytics");

        public PersistAnalyticEventPublisher(
            IAnalyticEventsContainerFactory analyticEventsContainerFactory,
            ICurrentDateTimeProvider currentDateTimeProvider,
            INetworkCheckingManager networkCheckingManager, 
            IAnalyticEventPublisher googleAnalyticEventPublisher)
        {
            unsentQueue = new ConcurrentQueue<AnalyticEventsContainer>();
            this.networkCheckingManager = networkCheckingManager;
            this.analyticEventsContainerFactory = analyticEventsContainerFactory;
            this.googleAnalyticEventPublisher = googleAnalyticEventPublisher;
            this.currentDateTimeProvider = currentDateTimeProvider ?? 
                throw new ArgumentNullException(nameof(currentDateTimeProvider));
            // DaoSenderInterval.Seconds is the seconds component, 1 for 1000 ms. The retry routine
            // is handed to the scheduler here.
            daoSenderScheduler = SchedulePolicyFactory.ClockSchedulePolicyAsync(DaoSenderInterval.Seconds, TryToSendDaoAnalyticEvents);
            dao = new AnalyticEventDao();
            // Loading is started but not awaited, so persisted containers appear in the queue only
            // once it completes.
            LoadDaoAsync();
        }

        public async Task<bool> PublishAsync(AnalyticEvent ae)
        {
            if (ae is null)
                return false;

            // The result is true whenever ae is non-null. A failed forward is not reported to the
            // caller; it is stored for retry instead.
            if (!await googleAnalyticEventPublisher.PublishAsync(ae))
            {
                AddUnsentAnalyticEventToContainer(new []{ae});
            }

            return true;
        }

        public async Task<bool> PublishAllAsync(IEnumerable<AnalyticEvent> events)
        {
            if (events is null)
                return false;

            // The sequence is materialised once, so the same events are forwarded and, on failure,
            // stored.
            var analyticEvents = events as AnalyticEvent[] ?? events.ToArray();
            if (!await googleAnalyticEventPublisher.PublishAllAsync(analyticEvents))
            {
                AddUnsentAnalyticEventToContainer(analyticEvents);
            }

            return true;
        }

        public async Task<bool> PublishContainerAsync(AnalyticEventsContainer container)
        {
            if (container?.Events is null)
                return false;
            
            if (!await googleAnalyticEventPublisher.PublishContainerAsync(container))
            {
                AddUnsentAnalyticEventToContainer(container.Events);
            }

            return true;
        }

        public void Dispose()
        {
            // Only a non-empty batch is saved. It is written to storage without entering the
            // queue, so it is retried only after LoadDaoAsync reads it back.
            if (unsentEventsContainer == null || unsentEventsContainer.Events.Count == 0)
                return;

            dao.Save(unsentEventsContainer);
            unsentEventsContainer = null;
        }
        
        public async Task RefreshAsync()
        {
            await daoSenderScheduler.RunIfScheduled(CancellationToken.None);
        }
        
        internal async Task LoadDaoAsync()
        {
            (await dao.LoadAllAsync()).ForEach(item =>
            {
                unsentQueue.Enqueue(item);
            });

            if (unsentQueue.Count > 0)
                LogDebug($"Analytic events dao to send has been loaded. Number of dao: {unsentQueue.Count}");
        }
        
        internal async Task<ScheduledActionResult> TryToSendDaoAnalyticEvents(
            CancellationToken token)
        {
            // While offline, nothing is flushed or sent, and the scheduler receives 5, the seconds
            // of UnsentEventAggregationInterval, as its custom schedule.
            if (!networkCheckingManager.CurrentStatus.IsNetworkConnected)
            {
                return  ScheduledActionResultFactory.FailedWithCustomSchedule(UnsentEventAggregationInterval.Seconds);
            }
            
            // Flushing first lets an aged batch join the queue before the dequeue below.
            TryToSaveDaoWithUnsentEvents();
           
            if (!unsentQueue.TryDequeue(out var eventToSend))
            {
                return ScheduledActionResultFactory.Successful;
            }
            
            // Storage is deleted only on success. A failed container goes to the back, so each run
            // tries at most one container and the others get their turn.
            if (await googleAnalyticEventPublisher.PublishContainerAsync(eventToSend))
            {
                var id = eventToSend.TimeStamp.ToString();
                LogDebug($"Analytic events dao has been sent ID:{id}.");
                AnalyticsLog.Info($"Analytic events dao has been sent ID:{id}.");
                dao.Delete(eventToSend);
            }
            else
            {
                unsentQueue.Enqueue(eventToSend);
            }

            return ScheduledActionResultFactory.Successful;
        }

        private void AddUnsentAnalyticEventToContainer(IEnumerable<AnalyticEvent> events)
        {
            TryToSaveDaoWithUnsentEvents();

            if (unsentEventsContainer is null)
            {
                unsentEventsContainer = analyticEventsContainerFactory.Create();
            }

            foreach (var ae in events)
            {
                // The failure time is stamped in microseconds on the event itself, so the caller's
                // event object is modified.
                ae.Parameters["created_timestamp_micros"] = currentDateTimeProvider.UnixTimeMilliseconds() * 1000;
                unsentEventsContainer.Events.Add(ae);
            }
        }

        private void TryToSaveDaoWithUnsentEvents()
        {
            if (unsentEventsContainer == null)
                return;
            
            // Both sides are in microseconds. A batch created at 2,000,000 flushes once the clock
            // reaches 7,000,000, or as soon as it holds 25 events. The check runs only when
            // another failure arrives or the scheduler gets past the network check.
            if (currentDateTimeProvider.UnixTimeMilliseconds() * 1000 - unsentEventsContainer.TimeStamp >= UnsentEventAggregationInterval.TotalMilliseconds * 1000 ||
                unsentEventsContainer.Events.Count >= 25)
            {
                // The batch is queued for resend and persisted together, so it survives a restart
                // until a successful send lets Delete remove it.
                unsentQueue.Enqueue(unsentEventsContainer);
                dao.Save(unsentEventsContainer);
                unsentEventsContainer = null;
            }
        }

        private static void LogDebug(string message)
        {
            if (Log.IsDebugEnabled)
            {
                Log.Debug(message);
            }
        }
    }
}
