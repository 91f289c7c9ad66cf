/*
 * Gathers device and memory figures from Unity's SystemInfo, Profiler and Time into a "low_memory"
 * analytic event, then sends it. Callers chain WithCollectedData, which fills parameters on the
 * collector obtained from the event manager, and then SendAsync. SendAsync sends only when the
 * device id and allocated-memory values are present, and tags each send with a running count.
 */
#define NLOG_ALL
using System;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Sydenor.Backend.AnalyticsNew.Common;
using UnityEngine;

using PeldaRia.Logging;
namespace Sydenor.Backend.AnalyticsNew.Basic
{
    public class BasicLowMemoryEventDataCollector : ILowMemoryEventDataCollector
    {
        private static readonly NLogger Log = SydenorLogger.GetLogger();
        
        private readonly IAnalyticEventDataCollector eventDataCollector;

        /// <summary>
        /// Counts sends made by this instance. It starts at 0 and advances only when a send goes
        /// ahead, so the first event carries 1.
        /// </summary>
        private int counter;

        public BasicLowMemoryEventDataCollector(IAnalyticEventManager analyticEventManager)
        {
            eventDataCollector = analyticEventManager?.CreateEventDataCollector("low_memory") ?? 
                                 throw new ArgumentNullException(nameof(analyticEventManager));
            counter = 0;
        }
        
        public ILowMemoryEventDataCollector WithCollectedData()
        {
            // A failure while reading any value is logged, not thrown. Parameters set before the
            // failing call stay on the collector, and this is still returned so the chain
            // continues.
            try
            {
                eventDataCollector
                    .WithParameterValue("device_model", SystemInfo.deviceModel)
                    .WithParameterValue("device_name", SystemInfo.deviceName)
                    .WithParameterValue("device_unique_id", SystemInfo.deviceUniqueIdentifier)
                    .WithParameterValue("reserved", UnityEngine.Profiling.Profiler.GetTotalReservedMemoryLong())
                    .WithParameterValue("allocated", UnityEngine.Profiling.Profiler.GetTotalAllocatedMemoryLong())
                    .WithParameterValue("mono", UnityEngine.Profiling.Profiler.GetMonoUsedSizeLong())
                    .WithParameterValue("device_session_time", Time.realtimeSinceStartup);
            }
            catch(Exception e)
            {
                Log.Warn(e, "Data for low memory event cannot be collected");
            }

            return this;
        }
        
        public async Task SendAsync()
        {
            // These two keys guard the send. If collection failed at "reserved", for example,
            // "allocated" was never set and nothing is sent.
            if (eventDataCollector.ContainsAndHasValue("device_unique_id") &&
                eventDataCollector.ContainsAndHasValue("allocated"))
            {
                eventDataCollector.WithParameterValue("device_session_count", ++counter);
                await eventDataCollector.SendAsync().ConfigureAwait(false);
            }
        }
    }
}
