/*
 * Holds a downloaded virtual group ride leader: its route id, per-attribute time series and rider
 * settings.
 */
using System.Collections.Generic;
using Sydenor.Backend.Training.Riders.Settings;

namespace Sydenor.Backend.Event
{
    public class VirtualGroupRideLeaderData
    {
        public int RouteId;
        public Dictionary<SydenorAttribute, List<double>> TimeSeries;
        public RealRiderSettings RiderSettings;
    }
}
