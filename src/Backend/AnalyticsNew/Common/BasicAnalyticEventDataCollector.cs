/*
 * An event builder that can also publish itself. SendAsync builds a snapshot and passes it to the
 * injected publisher, and can then clear back to the initial parameters when
 * WithClearAfterSent(true) was set.
 */
#define NLOG_ALL
using System;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Sydenor.Backend.AnalyticsNew.Model;

using PeldaRia.Logging;
namespace Sydenor.Backend.AnalyticsNew.Common
{
    public sealed class BasicAnalyticEventDataCollector : BasicAnalyticEventBuilder, IAnalyticEventDataCollector
    {
        private static readonly NLogger Log = SydenorLogger.GetLogger();

        private readonly IAnalyticEventPublisher analyticEventPublisher;
        private          bool                    clearAfterSent;

        public BasicAnalyticEventDataCollector(AnalyticEvent ae, IAnalyticEventPublisher analyticEventPublisher) : base(ae)
        {
            this.analyticEventPublisher = analyticEventPublisher;
            clearAfterSent              = false;
        }

        public IAnalyticEventBuilder WithClearAfterSent(bool clear)
        {
            clearAfterSent = clear;
            return this;
        }

        public async Task SendAsync()
        {
            try
            {
                // The publisher's returned flag is not inspected, so Clear runs whenever the call
                // completes. If the call throws, the warning is logged, nothing is rethrown and
                // Clear is skipped.
                await analyticEventPublisher.PublishAsync(Build()).ConfigureAwait(false);

                if (clearAfterSent)
                    Clear();
            }
            catch (Exception e)
            {
                Log.Warn(e, $"Analytic event can not be sent, cause: {e.Message}");
            }
        }
    }
}
