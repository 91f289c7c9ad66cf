/*
 * Collects statistics for a multiplayer network session: successful connects, disconnects per
 * reason, maximum and running average latency, and time spent offline. Connect and disconnect
 * calls toggle the connected flag and are ignored when the state would not change, and latency
 * samples count only while connected. Times come from an IClock resolved through IoC, whose Now is
 * a TimeSpan; a zero disconnectionTime means no disconnection has been stamped yet.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using JetBrains.Annotations;
using LiteNetLib;
using MPCommon.Monitoring;
using PeldaRia.Logging;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Network.Monitoring
{
    public class MpSessionMonitor : IMpSessionMonitor
    {
        private static readonly NLogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Concurrent map from each disconnect reason to how often it occurred; DisconnectReasons
        /// hands out a copy, so callers cannot change these counts.
        /// </summary>
        private readonly ConcurrentDictionary<DisconnectReason, int> disconnectReasons = 
            new ConcurrentDictionary<DisconnectReason, int>();

        private readonly IClock clock;

        private int latencyCount;

        private TimeSpan sumOfflineTime = TimeSpan.Zero;
        private TimeSpan disconnectionTime = TimeSpan.Zero;
        private bool connected;

        private static bool Debug => Log.IsDebugEnabled;

        public int SuccessfulConnectCount { get; private set; }
        public int DisconnectCount { get; private set; }
        public int MaxLatency { get; private set; }
        public double AvgLatency { get; private set; }

        /// <summary>
        /// While disconnected, the span since the stamped disconnection is added to the stored
        /// total. If nothing has been stamped yet, the first read stamps the current time, so later
        /// reads count offline time from that read.
        /// </summary>
        public TimeSpan TotalOfflineTime
        {
            get
            {
                if (connected)
                {
                    return sumOfflineTime;
                }

                var disconnectionTimeNow = clock.Now;

                if (disconnectionTime == TimeSpan.Zero)
                {
                    disconnectionTime = disconnectionTimeNow;
                }

                return sumOfflineTime.Add(disconnectionTimeNow - disconnectionTime);
            }
        }

        public Dictionary<DisconnectReason, int> DisconnectReasons => 
            new Dictionary<DisconnectReason, int>(disconnectReasons);

        public MpSessionMonitor()
        {
            clock = IoC.Get<IClock>();
            if (clock == null)
            {
                throw new ArgumentException("IClock is null in MpSessionMonitor.");
            }
        }

        public void OnLatency(int latency)
        {
            if (!connected)
            {
                return;
            }

            // Zero doubles as the marker for no sample yet, so the first sample always becomes the
            // maximum.
            if (MaxLatency == 0 || latency > MaxLatency)
            {
                MaxLatency = latency;
            }

            // Keeps a running mean without storing samples: with an average of 100 over one
            // sample, a latency of 130 gives 100 + 30 / 2 = 115.
            AvgLatency += (latency - AvgLatency) / (latencyCount + 1);
            latencyCount++;

            if(Debug) Log.Debug($"MpSession monitor - OnLatency latency:{latency}-avg:{AvgLatency}");
        }

        public void OnDisconnect(DisconnectInfo disconnectInfo)
        {
            if (!connected)
            {
                return;
            }

            DisconnectCount++;

            var disconnectionTimeNow = clock.Now;

            if (disconnectionTime == TimeSpan.Zero || connected)
            {
                disconnectionTime = disconnectionTimeNow;
            }

            sumOfflineTime = sumOfflineTime.Add(disconnectionTimeNow - disconnectionTime);
            disconnectionTime = disconnectionTimeNow;

            connected = false;

            // AddOrUpdate starts a new reason at 1 and adds one on each later disconnect with that
            // reason.
            disconnectReasons.AddOrUpdate(disconnectInfo.Reason, 1, (_, oldValue) => oldValue + 1);

            if(Debug) Log.Debug($"MpSession monitor - OnDisconnect FailCount:{DisconnectCount}" +
                               $"-time:{TotalOfflineTime}-disconnectInfo:{DisconnectReasons}");
        }

        public void OnConnect()
        {
            if (connected)
            {
                return;
            }

            // Reconnecting adds the time since the stamped disconnection to the offline total; on
            // a first connect with no stamp, nothing is added.
            if (disconnectionTime != TimeSpan.Zero)
            {
                sumOfflineTime = sumOfflineTime.Add(clock.Now - disconnectionTime);
            }

            connected = true;
            SuccessfulConnectCount++;

            if(Debug) Log.Debug($"MpSession monitor - OnConnect SuccessCount:{SuccessfulConnectCount}");
        }
    }
}
