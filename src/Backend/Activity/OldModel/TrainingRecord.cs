/*
 * Builds the older XML activity record from an ActivityData and writes it with XmlSerializer.
 * FromActivity copies scalar fields, maps the training type and phase onto this class's own enums,
 * and converts laps, splits, time series and pauses into their XML-shaped counterparts. Each time
 * series becomes one TrainingRecordSample whose values are numbered, and ToXmlStream renumbers
 * them again just before serializing. Private fields back the serialized properties, and several
 * properties filter or clamp what they store or return.
 */
using System;
using System.Collections.Generic;
using System.IO;
using PeldaRia.Utils;
using System.Xml.Serialization;
using System.Linq;
using fastJSON;

namespace Sydenor.Backend.Activity.OldModel
{
    public class TrainingRecord
    {
        /// <summary>
        /// The time zone comes from the machine running this code, not from the activity, and is
        /// truncated to whole hours; e.g. an offset of -3:30 gives -3.
        /// </summary>
        public TrainingRecord()
        {
            timeZone = (int)System.TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalHours;
        }

        #region private resources

        int nRecordID;
        string start;
        string userNick;
        int trackID;
        int workoutID;
        bool trackRec;
        int trackRate;
        int energy;
        int workKJ;
        string deviceName;
        [XmlIgnore]
        public List<TrainingRecordSample> manager = new List<TrainingRecordSample>();
        double dist;
        double ascent;
        double descent;
        string name;
        TimeSpan raceTime = TimeSpan.Zero;
        TimeSpan raceTimeUnOffical = TimeSpan.Zero;
        /// <summary>
        /// -1 marks no race ID and is written as it stands.
        /// </summary>
        int raceID = -1;
        /// <summary>
        /// -1 means unset; CalculationVersion reads it back as 0.
        /// </summary>
        int calculationVersion = -1;

        bool passage;
        List<TrackRecordSplit> splitTimes = new List<TrackRecordSplit>();
        List<TrainingRecordSection> sections = new List<TrainingRecordSection>();
        List<TrainingRecordPause> pauses = new List<TrainingRecordPause>();
        int timeZone;
        int fitnessID;
        TrainingRecordActivityType activityType;
        TrainingRecordActivityBaseType activityBaseType;
        TrainingFtpResult ftpresult;
        ActivityCareerInfoData careerInfoData;
        #endregion

        /// <summary>
        /// Has no XmlElement attribute, so it is written under its property name FTPTestResult.
        /// </summary>
        public TrainingFtpResult FTPTestResult
        {
            get { return ftpresult; }
            set { ftpresult = value; }
        }

        #region public properties and enums

        /// <summary>
        /// XmlSerializer writes enum members by name, so renaming them changes how stored files
        /// read back.
        /// </summary>
        public enum TrainingRecordActivityType
        {
            warmup,
            cooldown,
            normal
        }

        public enum TrainingRecordActivityBaseType
        {
            freeride,
            route,
            workout,
            ftptest,
            onlinerace,
            outdoor
        }

        [XmlElement]
        public int RecordID
        {
            get { return nRecordID; }
            set { nRecordID = value; }
        }

        public TrainingRecordActivityBaseType ActivityBaseType
        {
            get { return activityBaseType; }
            set { activityBaseType = value; }
        }

        public TrainingRecordActivityType ActivityType
        {
            get { return activityType; }
            set { activityType = value; }
        }

        [XmlElement]
        public int FitnessID
        {
            get { return fitnessID; }
            set { fitnessID = value; }
        }

        [XmlElement("trainingName")]
        public string TrainingName
        {
            get { return name; }
            set { name = value; }
        }

        [XmlElement("CalcVersion")]
        public int CalculationVersion
        {
            // Any negative stored value, including the -1 default, reads and serializes as 0.
            get { return Math.Max(calculationVersion, 0); }
            set { calculationVersion = value; }
        }

        [XmlElement]
        public int WorkKJ
        {
            get { return workKJ; }
            set { workKJ = value; }
        }

        [XmlElement]
        public int NetRaceID
        {
            get { return raceID; }
            set { raceID = value; }
        }

        /// <summary>
        /// Set by the constructor unless a caller or XML reading overrides it.
        /// </summary>
        [XmlElement]
        public int TimeZone
        {
            get { return timeZone; }
            set { timeZone = value; }
        }

        [XmlElement]
        public int SportID { get; set; }

        [XmlElement("passage")]
        public bool TrackPassage
        {
            get { return passage; }
            set { passage = value; }
        }

        [XmlElement("ascent")]
        public double RecordAscent
        {
            get { return ascent; }
            set { ascent = value; }
        }

        [XmlElement("descent")]
        public double RecordDecent
        {
            get { return descent; }
            set { descent = value; }
        }

        [XmlElement("device")]
        public string DeviceName
        {
            get { return deviceName; }
            set { deviceName = value; }
        }

        /// <summary>
        /// Stored as a TimeSpan and exposed as seconds; e.g. 90.5 round-trips as 90.5.
        /// </summary>
        [XmlElement("racetime")]
        public double RaceTimeInSeconds
        {
            get { return raceTime.TotalSeconds; }
            set { raceTime = TimeSpan.FromSeconds(value); }
        }

        [XmlElement("kj")]
        public int Energy
        {
            get { return energy; }
            set { energy = value; }
        }

        [XmlElement("trackrate")]
        public int TrackRating
        {
            get { return trackRate; }
            set
            {
                // Ratings outside 1 to 5 are dropped without notice and the earlier value, 0 at
                // first, stays.
                if (value < 1 || value > 5)
                {
                    return;
                }
                trackRate = value;
            }
        }

        [XmlElement("trackrec")]
        public bool TrackRecord
        {
            get { return trackRec; }
            set { trackRec = value; }
        }

        [XmlElement("track")]
        public int TrackID
        {
            get { return trackID; }
            set { trackID = value; }
        }

        [XmlElement("workoutid")]
        public int WorkoutID
        {
            get { return workoutID; }
            set { workoutID = value; }
        }

        [XmlElement("user")]
        public string UserNick
        {
            get { return userNick; }
            set { userNick = value; }
        }

        [XmlElement("userId")]
        public int UserId
        {
            get;
            set;
        }

        /// <summary>
        /// Kept as a preformatted string; FromActivity fills it from the UTC start via
        /// DateTimeUtils.
        /// </summary>
        [XmlElement("start")]
        public string RecordStart
        {
            get { return start; }
            set { start = value; }
        }

        [XmlElement("dist")]
        public double RecordDistance
        {
            get { return dist; }
            set { dist = value; }
        }

        [XmlElement("careerInfo")]
        public ActivityCareerInfoData CareerInfo
        {
            get { return careerInfoData; }
            set { careerInfoData = value; }
        }

        /// <summary>
        /// Get-only list: XmlSerializer fills it on reading by adding to the existing instance.
        /// </summary>
        [XmlArray("samples")]
        public List<TrainingRecordSample> Samples
        {
            get
            {
                return manager;
            }
        }

        /// <summary>
        /// Written as TrainingPauses, each item under the XML name Pause.
        /// </summary>
        [XmlArray("TrainingPauses")]
        public List<TrainingRecordPause> TrainingPauses
        {
            get
            {
                return pauses;
            }
        }

        /// <summary>
        /// Split and section lists use XmlSerializer's default names taken from the property names.
        /// </summary>
        [XmlArray()]
        public List<TrackRecordSplit> Splits
        {
            get
            {
                return splitTimes;
            }
        }

        [XmlArray()]
        public List<TrainingRecordSection> Sections
        {
            get
            {
                return sections;
            }
        }

        [XmlElement("realityLevelModified")]
        public bool RealityLevelModified
        {
            get;
            set;
        }

        /// <summary>
        /// Serialized under the XML name pinTeleportUsed, unlike the property name.
        /// </summary>
        [XmlElement("pinTeleportUsed")]
        public bool RouteDistanceModified
        {
            get;
            set;
        }

        #endregion
        #region methods

        /// <summary>
        /// Every sample's values are renumbered from 1 first, so ord attributes match list order
        /// even after values were added or removed.
        /// </summary>
        public void ToXmlStream(Stream stream)
        {
            foreach (TrainingRecordSample trainingRecordSample in this.manager)
                trainingRecordSample.UpdateIndexes();

            XmlSerializer serializer = new XmlSerializer(typeof(TrainingRecord));
            serializer.Serialize(stream, this);
        }

        #endregion

        /// <summary>
        /// Returns null for a null activity and throws ArgumentException for a training type
        /// outside the five mapped ones.
        /// </summary>
        public static TrainingRecord FromActivity(ActivityData activity)
        {
            if (activity == null) return null;

            // workoutID and careerInfoData are set on the fields directly; DeviceName has invalid
            // XML characters removed and falls back to an empty string if the result is null;
            // TrackPassage is true only for a positive RouteId.
            TrainingRecord record = new TrainingRecord()
            {
                UserId = activity.UserId,
                SportID = (byte)activity.SportId,
                RecordStart = Sydenor.Backend.Utils.DateTimeUtils.FormatActivityRecordDateTimeUtc(activity.StartTimeUtc),
                RecordDistance = activity.Distance,
                DeviceName = PeldaRia.Utils.XmlUtils.RemoveInvalidXmlCharacters(activity.DeviceName) ?? string.Empty,
                TrackPassage = activity.RouteId > 0,
                TrackID = activity.RouteId,
                workoutID = activity.WorkoutId,
                TrainingName = activity.Name,
                NetRaceID = activity.EventId,
                RecordAscent = activity.Climb,
                careerInfoData = activity.CareerInfo,
                RealityLevelModified = activity.RealityLevelModified,
                RouteDistanceModified = activity.RouteDistanceModified,
            };
            // The outdoor base type is never produced here.
            switch (activity.TrainingType)
            {
                case ActivityTrainingType.FreeRide:
                    record.ActivityBaseType = TrainingRecordActivityBaseType.freeride;
                    break;
                case ActivityTrainingType.FTPTest:
                    record.ActivityBaseType = TrainingRecordActivityBaseType.ftptest;
                    break;
                case ActivityTrainingType.OnlineRace:
                    record.ActivityBaseType = TrainingRecordActivityBaseType.onlinerace;
                    break;
                case ActivityTrainingType.Route:
                    record.ActivityBaseType = TrainingRecordActivityBaseType.route;
                    break;
                case ActivityTrainingType.Workout:
                    record.ActivityBaseType = TrainingRecordActivityBaseType.workout;
                    break;
                default:
                    throw new ArgumentException("Unknown trainingType: " + activity.TrainingType.ToString());
            }
            // A phase not listed leaves activityType at its default, warmup, since that is the
            // enum's zero value.
            switch (activity.ActivityType)
            {
                case ActivityPhase.Normal:
                    record.activityType = TrainingRecordActivityType.normal;
                    break;
                case ActivityPhase.Cooldown:
                    record.activityType = TrainingRecordActivityType.cooldown;
                    break;
                case ActivityPhase.Warmup:
                    record.activityType = TrainingRecordActivityType.warmup;
                    break;
            }

            // Race time and formula version are set only for races; otherwise racetime stays 0 and
            // CalcVersion reads 0 from the -1 default.
            if (activity.Race)
            {
                record.RaceTimeInSeconds = activity.TotalTime;
                record.CalculationVersion = activity.CurrentFormula ? 1 : 0;
            }
            // Null collections are skipped, leaving the matching lists empty.
            if (activity.Laps != null)
            {
                // Lap times below zero become 0 through the section setters.
                record.Sections.AddRange(activity.Laps.Select(TrainingRecordSection.FromActivityLap));
            }
            if (activity.Splits != null)
            {
                // Each split keeps only distance and time.
                record.Splits.AddRange(activity.Splits.Select(s => new TrackRecordSplit(s.Distance, s.Time)));
            }

            if (activity.Timeseries != null)
            {
                // RealityLevel is left out; every other attribute becomes one sample with values
                // numbered from 1 and the default 1000 interval.
                record.Samples.AddRange(activity.Timeseries
                    .Where(kv => kv.Key != SydenorAttribute.RealityLevel)
                    .Select(kv => TrainingRecordSample.FromActivityTimeseries(kv.Key, kv.Value))
                    );
            }

            if (activity.Pauses != null)
            {
                // Each pause keeps its start time and duration unchanged.
                record.TrainingPauses.AddRange(activity.Pauses.Select(TrainingRecordPause.FromActivityPause));
            }
            return record;
        }
    }
}
