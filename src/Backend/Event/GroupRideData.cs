using System;
using System.Collections.Generic;

namespace Sydenor.Backend.Event
{
    /// <summary>
    /// Event data extended with group-ride-only settings; the constructor copies base fields from
    /// an existing EventData.
    /// </summary>
    public class GroupRideData : EventData
    {
        public GroupRideMode Mode;

        public int DurationSeconds;
        public int DistanceMeters;

        public int LeaderId;
        
        //if not null riders should use this spline to catch leader
        public List<KeyValuePair<double, double>> MagnetModeSpline;

        //if this is not 0, riders further than this distance (in km) must be teleported to acceptable sane position (they should be almost behind us, not leading)
        public double MagnetModeTeleportGap;

        public string VirtualGroupRideLeaderUrl;
        public VirtualGroupRideLeaderData VirtualLeaderData;

        public GroupRideData(EventData eventData)
        {
            Id = eventData.Id;
            Name = eventData.Name;
            Status = eventData.Status;
            RouteId = eventData.RouteId;
            RouteProfileUrl = eventData.RouteProfileUrl;
            Distance = eventData.Distance;
            StartTimeUtc = eventData.StartTimeUtc;
            OwnerName = eventData.OwnerName;
            OwnerAvatarUrl = eventData.OwnerAvatarUrl;
            Capacity = eventData.Capacity;
            SmartTrainersOnly = eventData.SmartTrainersOnly;
            PasswordRequired = eventData.PasswordRequired;
            IsExclusive = eventData.IsExclusive;
            Drafting = eventData.Drafting;
            Laps = eventData.Laps;
            // Same list instance as the source event, so Register/Unregister updates on either
            // object are visible through both.
            RacerIds = eventData.RacerIds;
            AllowedLateStartSeconds = eventData.AllowedLateStartSeconds;
            FreeAccess = eventData.FreeAccess;
            ExternalRegistrationUrl = eventData.ExternalRegistrationUrl;
            
            SuitableForRunning = eventData.SuitableForRunning;
            SuitableForCycling = eventData.SuitableForCycling;
            Racers = eventData.Racers;
            IsMultiLap = eventData.IsMultiLap;
            Type = eventData.Type;
            ForceJerseyId = eventData.ForceJerseyId;
        }
    }
}
