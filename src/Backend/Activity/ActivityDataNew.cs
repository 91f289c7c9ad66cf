/*
 * Serializable record of one activity, filled by ActivityDataBuilder. The DataMember names give
 * the keys for serializers that honour that attribute, and the two NonSerialized fields hold local
 * bookkeeping that binary serialization skips. The nullable fields stay null until a builder
 * setter assigns them, while the plain numeric and bool fields default to 0 or false.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Sydenor.Backend.Training;

namespace Sydenor.Backend.Activity
{
    [Serializable]
    public class ActivityDataNew : IActivityData
    {
        /// <summary>
        /// Upload progress for this record; it is kept locally and excluded from binary
        /// serialization.
        /// </summary>
        [NonSerialized]
        public ActivitySendState SendState;
        
        /// <summary>
        /// Identifier assigned by the server; it is local only, like SendState.
        /// </summary>
        [NonSerialized]
        public string ServerId;

        [DataMember(Name = "localId")]
        public Guid LocalId;

        [DataMember(Name = "sessionId")]
        public Guid SessionId;

        [DataMember(Name = "title")]
        public string Title;

        [DataMember(Name = "sport")]
        public string SportType;

        [DataMember(Name = "activityPhase")]
        public string ActivityPhase;

        [DataMember(Name = "activityType")]
        public string ActivityType;

        /// <summary>
        /// Nullable so that a record where drafting was never set can be told apart from one with
        /// drafting off.
        /// </summary>
        [DataMember(Name = "drafting")]
        public bool? Drafting;

        [DataMember(Name = "bike")]
        public string BikeType;

        [DataMember(Name = "routeId")]
        public int? RouteId;

        [DataMember(Name = "workoutId")]
        public int? WorkoutId;

        [DataMember(Name = "eventId")]
        public int? EventId;

        [DataMember(Name = "startUTC")]
        public DateTime StartTimeUtc;

        /// <summary>
        /// Whole hours only, taken by the builder from the local offset at StartTimeUtc.
        /// </summary>
        [DataMember(Name = "hourOffset")]
        public int HourOffset;

        [DataMember(Name = "elapsedTimeSec")]
        public double ElapsedTimeInSeconds;

        [DataMember(Name = "movingTimeSec")]
        public double MovingTimeInSeconds;

        [DataMember(Name = "routeEstimatedTimeSec")]
        public int? EstimatedTimeInSeconds;

        [DataMember(Name = "raceTime")]
        public double RaceTime;

        [DataMember(Name = "distM")]
        public double TraveledDistanceInMetres;

        /// <summary>
        /// Capped at 1 by the builder.
        /// </summary>
        [DataMember(Name = "routeCompletionPercentage")]
        public double? RouteCompletionPercentage;

        [DataMember(Name = "elevM")]
        public double ElevationGainInMetres;

        [DataMember(Name = "user")]
        public ActivityUserData User;

        [DataMember(Name = "careerInfo")]
        public ActivityCareerInfoData CareerInfo;

        [DataMember(Name = "timeseries")]
        public Dictionary<string, List<double>> Timeseries;

        [DataMember(Name = "pauses")]
        public List<ActivityPauseDataNew> Pauses;

        [DataMember(Name = "laps")]
        public List<ActivityLapDataNew> Laps;

        [DataMember(Name = "sensors")]
        public ActivitySensorsData SensorsData;
        
        [DataMember(Name = "realityLevelModified")]
        public bool RealityLevelModified;
        
        /// <summary>
        /// The serialized key differs from the field name; the key is what travels on the wire.
        /// </summary>
        [DataMember(Name = "pinTeleportUsed")]
        public bool RouteDistanceModified;
    }
}
