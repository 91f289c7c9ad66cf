/*
 * Extends IMpMonitor with read-only session statistics: connect and disconnect counts, a tally per
 * LiteNetLib DisconnectReason, peak and mean latency, and accumulated offline time.
 */
using System.Collections.Generic;
using System;
using LiteNetLib;
using MPCommon.Monitoring;

namespace Sydenor.Backend.Network.Monitoring
{
    public interface IMpSessionMonitor : IMpMonitor
    {
        int SuccessfulConnectCount { get; }
        int DisconnectCount { get; }
        Dictionary<DisconnectReason, int> DisconnectReasons { get; }
        int MaxLatency { get; }
        double AvgLatency { get; }
        TimeSpan TotalOfflineTime { get; }
    }
}
