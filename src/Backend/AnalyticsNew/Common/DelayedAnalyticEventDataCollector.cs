/*
 * An event builder whose sends are postponed. Each SendAsync queues one default delay and then
 * awaits a task wrapper that runs SendEventInternal. That run waits out the queued delays in
 * order, then publishes one built snapshot. It can then clear back to the initial parameters when
 * WithClearAfterSent(true) was set.
 */
#define NLOG_ALL
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using BestHTTP.Extensions;
using AiUnity.NLog.Core;
using Sydenor.Backend.AnalyticsNew.Model;
using Sydenor.Utils.Threading;

using PeldaRia.Logging;
namespace Sydenor.Backend.AnalyticsNew.Common
{
    public sealed class DelayedAnalyticEventDataCollector : BasicAnalyticEventBuilder, IAnalyticEventDataCollector
    {
        private static readonly NLogger Log = SydenorLogger.GetLogger();
        
        private readonly IAnalyticEventPublisher analyticEventPublisher;
        
        private readonly OnlyOneTask<bool> delayTask;
        private readonly TimeSpan defaultDelay;
        private readonly ConcurrentQueue<TimeSpan> delayedQueue;
        
        private bool clearAfterSent;

        public DelayedAnalyticEventDataCollector(
            AnalyticEvent      analyticEvent,
            IAnalyticEventPublisher analyticEventPublisher,
            TimeSpan      delayed) : base(analyticEvent)
        {
            this.analyticEventPublisher = analyticEventPublisher;
            this.defaultDelay = delayed;
            delayTask = new OnlyOneTask<bool>(SendEventInternal);
            delayedQueue = new ConcurrentQueue<TimeSpan>();

            clearAfterSent = false;
        }

        public IAnalyticEventBuilder WithClearAfterSent(bool clear)
        {
            clearAfterSent = clear;
            return this;
        }
        
        public async Task SendAsync()
        {
            delayedQueue.Enqueue(defaultDelay);
            await delayTask.GetOrInvokeAsync();
        }
        
        private async Task<bool> SendEventInternal()
        {
            try
            {
                // Queued delays are dequeued and awaited one by one, so with a 2-second default,
                // two delays taken here add up to about 4 seconds before publishing.
                while (delayedQueue.TryDequeue(out var delayed))
                {
                    await Task.Delay(delayed).ConfigureAwait(false);
                }

                var result = await analyticEventPublisher.PublishAsync(Build()).ConfigureAwait(false);
            
                if (clearAfterSent)
                    Clear();
            
                // Delays queued after the loop ended but before this point are discarded rather
                // than delaying a later run.
                delayedQueue.Clear();
            
                // Returns the publisher's flag. Any exception is logged and reported as false
                // instead of reaching SendAsync callers.
                return result;
            }
            catch (Exception e)
            {
                Log.Warn(e, $"Analytic event can not be sent, cause: {e.Message}");
                return false;
            }
        }
    }
}
