using System;
using System.Collections.Generic;
using Sydenor.Backend.Training.TrainingData;

namespace Sydenor.Backend.Activity
{
    /// <summary>
    /// An activity of the older model, as a training creates it and ActivityManager stores and
    /// imports it. LocalId is the key of the stored copy (0 until first saved), Id the server's id
    /// once imported. Times are seconds, distances metres.
    /// </summary>
    [Serializable]
    public class ActivityData : IActivityData
    {
        public int LocalId;
        public int Id;
        public int UserId;

        public string Name;
        public ActivityTrainingType TrainingType;
        public ActivityPhase ActivityType;
        public ActivitySportId SportId;

        public DateTime StartTimeUtc;
        /// <summary>
        /// Elapsed time, pauses included; for a finished race the race time.
        /// </summary>
        public double TotalTime;
        public double Distance;
        public double Climb;

        public int RouteId;
        public int WorkoutId;
        public int EventId;
        public bool Race;

        public string DeviceName;
        /// <summary>
        /// False when the power was computed from speed.
        /// </summary>
        public bool CurrentFormula;
        public bool RealityLevelModified;
        public bool RouteDistanceModified;

        public List<ActivityLapData> Laps;
        public List<ActivityPauseData> Pauses;
        public List<ActivitySplitData> Splits;
        public Dictionary<SydenorAttribute, List<double>> Timeseries;

        public ActivityStatisticData Statistic;
        public ActivityCareerInfoData CareerInfo;
        public ActivityFtpTestResult FtpTestResult;

        /// <summary>
        /// Null until the import started.
        /// </summary>
        public ActivityImportData Import;
    }
}
