using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Achievements;
using Sydenor.Backend.Career.Session;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.Training.Sample.Power;
using Sydenor.Backend.User.Settings;
using Sydenor.Utils;

namespace Sydenor.Backend.Training.Riders
{
    /// <summary>
    /// The user riding: current values come from the device set, and every second of training
    /// time adds a sample of each recorded attribute to the activity buffers. Keeps the ride's
    /// statistics (normalized power, TSS, work, FTP estimate) and feeds the career session with
    /// pedalling points and achievement samples.
    /// </summary>
    public abstract class RealRider : Rider, IRealRider
    {
        /// <summary>
        /// Joules of work per kilocalorie burned, at 25 % gross metabolic efficiency.
        /// </summary>
        private const double JoulesPerKCal = 4184.0 * CareerHelper.GrossMetabolicEfficiencyPercentage / 100.0;

        private const string SampleKey = CareerHelper.SydenorAchievementSampleKey;

        protected readonly Dictionary<SydenorAttribute, ActivityValuesBuffer> samplesBuffers =
            new Dictionary<SydenorAttribute, ActivityValuesBuffer>();

        protected readonly DeviceSetManager deviceSetManager;

        private readonly FtpEstimator ftpEstimator;
        private readonly double pointsCoefficient = 1.0;
        private readonly List<Lap> laps = new List<Lap>();

        protected RealRider(RealRiderSettings settings) : base(settings)
        {
            riderId = settings.RiderId;
            deviceSetManager = settings.DeviceSetManager;
            ftpEstimator = settings.FtpEstimator;
            CareerSession = settings.CareerTrainingSession;

            var user = settings.UserData;
            if (user != null)
            {
                UserId = user.Id;
                Username = user.Username;
                Firstname = user.FirstName;
                Lastname = user.LastName;
                Gender = user.Gender;
                AvatarUrl = user.AvatarUrl;
                CountryCode = user.CountryCode;
                Team = user.Team;
                Ftp = user.Ftp;
                SkinColor = ColorUtils.FromHex(user.SkinColor);
                UserColor = ColorUtils.FromHex(user.JerseyColor);
            }

            CareerFtp = Ftp;
            if (CareerSession != null)
            {
                var careerInfo = IoC.Get<CareerManager>()?.GetCareerInfo();
                if (careerInfo != null)
                {
                    if (careerInfo.CareerFtp > 0)
                    {
                        CareerFtp = careerInfo.CareerFtp;
                    }

                    pointsCoefficient = careerInfo.SydenorPointsCoefficient;
                }
            }

            if (Sport == SportProfile.Cycling)
            {
                PowerBuffer = new ActivityPowerBuffer(0);
                samplesBuffers[SydenorAttribute.Power] = PowerBuffer;
            }

            AddAttributeBuffer(SydenorAttribute.HeartRate);
            AddAttributeBuffer(SydenorAttribute.Cadence);
        }

        public bool UsedSimulators { get; private set; }

        public string Firstname { get; }

        public string Lastname { get; }

        /// <summary>
        /// Metres ridden.
        /// </summary>
        public double Distance { get; protected set; }

        public virtual double ActivityDistance => Distance;

        public double PedallingPoints { get; private set; }

        public double NormalizedPower { get; private set; } = double.NaN;

        public double TrainingStressScore { get; private set; } = double.NaN;

        public double IntensityFactor { get; private set; } = double.NaN;

        /// <summary>
        /// Intensity factor of the last pedalling points.
        /// </summary>
        public double CareerIntensityFactor { get; private set; }

        /// <summary>
        /// Joules; NaN without a power series.
        /// </summary>
        public double Work => PowerBuffer?.Work ?? double.NaN;

        /// <summary>
        /// Highest FTP estimate from the peak powers so far; 0 until one can be made.
        /// </summary>
        public double EstimatedFtp { get; private set; }

        /// <summary>
        /// FTP the pedalling points are measured against: the career FTP, else the user's FTP.
        /// </summary>
        public double CareerFtp { get; }

        public List<Lap> Laps => laps;

        public Dictionary<SydenorAttribute, ActivityValuesBuffer> SamplesBuffers => samplesBuffers;

        /// <summary>
        /// Null unless cycling.
        /// </summary>
        public ActivityPowerBuffer PowerBuffer { get; }

        public CareerTrainingSession CareerSession { get; }

        public ActivityValuesBuffer GetSamplesBuffer(SydenorAttribute attribute)
        {
            return samplesBuffers.GetValueOrDefault(attribute);
        }

        public override bool SupportAttribute(SydenorAttribute attribute)
        {
            if (attribute == SydenorAttribute.Speed || attribute == SydenorAttribute.Distance)
            {
                return true;
            }

            return deviceSetManager?.DeviceSet?.SupportedAttributes.Contains(attribute) ?? false;
        }

        /// <summary>
        /// Speed and distance are the rider's own; the other attributes are the device set's valid
        /// current values, NaN when missing or stale.
        /// </summary>
        public override double GetCurrentValue(SydenorAttribute attribute)
        {
            switch (attribute)
            {
                case SydenorAttribute.Speed:
                    return Speed;
                case SydenorAttribute.Distance:
                    return Distance;
            }

            var sample = deviceSetManager?.DeviceSet?.CurrentValue(attribute);
            return sample.IsValid() ? sample.Value : double.NaN;
        }

        /// <summary>
        /// Closes a lap from the end of the previous one (or the start) to now.
        /// </summary>
        public Lap Lap(double movingTime, double totalTime)
        {
            var previous = laps.LastOrDefault();
            var lap = new Lap($"Lap {laps.Count + 1}",
                previous?.EndOffsetMovingTime ?? 0, previous?.EndOffsetElapsedTime ?? 0,
                movingTime, totalTime,
                previous?.EndDistance ?? 0, ActivityDistance);
            laps.Add(lap);
            return lap;
        }

        /// <summary>
        /// Records the last, partial second of the ride, e.g. a ride of 125.9 s gets 126 samples.
        /// </summary>
        public virtual void Finish(double trainingTime)
        {
            TryAddCurrentValueToBuffers((int)Math.Ceiling(trainingTime));
        }

        public void ResetMovingAverageStats(Func<int, bool> filter)
        {
            foreach (var buffer in samplesBuffers.Values)
            {
                buffer.ResetMovingAverageStats(filter);
            }
        }

        /// <summary>
        /// A buffer added during the ride starts with NaN samples for the seconds already recorded.
        /// </summary>
        public void AddAttributeBuffer(SydenorAttribute attribute)
        {
            if (samplesBuffers.ContainsKey(attribute))
            {
                return;
            }

            var ignoreZeros = attribute == SydenorAttribute.Cadence || attribute == SydenorAttribute.HeartRate;
            samplesBuffers[attribute] = new ActivityValuesBuffer(GetSampleCount(), null, ignoreZeros);
        }

        public override void Update(double trainingTime)
        {
            base.Update(trainingTime);
            TryAddCurrentValueToBuffers((int)trainingTime);
        }

        /// <summary>
        /// Only steps strictly between 0 and 1 second move the rider, so pauses, restarts and long
        /// frame stalls do not.
        /// </summary>
        protected static bool ShouldUpdateCurrentValues(double deltaTrainingTime)
        {
            return deltaTrainingTime > 0 && deltaTrainingTime < 1;
        }

        protected abstract void InitializeSamplesBuffers();

        protected override void UpdateCurrentValues(double deltaTime, double deltaTrainingTime)
        {
            if (!ShouldUpdateCurrentValues(deltaTrainingTime))
            {
                return;
            }

            if (deviceSetManager != null && deviceSetManager.UseSimulators)
            {
                UsedSimulators = true;
            }

            if (CareerSession != null)
            {
                if (CareerSession.CurrentLevelIndex >= 0)
                {
                    CareerLevelIndex = CareerSession.CurrentLevelIndex;
                }

                UpdatePedallingPoints(deltaTrainingTime);
            }
        }

        /// <summary>
        /// Running speed is the speed sensor's, 0 without a valid sample.
        /// </summary>
        protected double CalculateCurrentSpeedRunning()
        {
            var sample = deviceSetManager?.DeviceSet?.CurrentValue(SydenorAttribute.Speed);
            return sample.IsValid() ? sample.Value : 0;
        }

        /// <summary>
        /// The value recorded into the activity for an attribute.
        /// </summary>
        protected virtual double GetCurrentActivityValue(SydenorAttribute attribute)
        {
            return GetCurrentValue(attribute);
        }

        protected virtual int GetSampleCount()
        {
            return samplesBuffers.Count == 0 ? 0 : samplesBuffers.Values.Max(buffer => buffer.Count);
        }

        /// <summary>
        /// Adds samples of the current values until there is one for every whole second up to
        /// time; a frame stall repeats the current values.
        /// </summary>
        protected void TryAddCurrentValueToBuffers(int time)
        {
            var added = 0;
            while (GetSampleCount() < time)
            {
                foreach (var pair in samplesBuffers)
                {
                    pair.Value.Add(GetCurrentActivityValue(pair.Key));
                }

                added++;
            }

            if (added == 0)
            {
                return;
            }

            UpdateStatistics();

            if (CareerSession != null)
            {
                UpdateAchievements();
                // The moving time goal counts the recorded seconds in which the rider moved.
                if (Speed > 0)
                {
                    CareerSession.UpdateAchievements(CareerAchievementSampleAttribute.Time,
                        new Dictionary<string, double> { { SampleKey, added } });
                }
            }
        }

        /// <summary>
        /// Sends the distance and energy goals; called with a career session only.
        /// </summary>
        protected virtual void UpdateAchievements()
        {
            CareerSession.UpdateAchievements(CareerAchievementSampleAttribute.Distance,
                new Dictionary<string, double> { { SampleKey, ActivityDistance } });
            CareerSession.UpdateAchievements(CareerAchievementSampleAttribute.KCal,
                new Dictionary<string, double> { { SampleKey, Work / JoulesPerKCal } });
        }

        private void UpdatePedallingPoints(double deltaTrainingTime)
        {
            var power = GetCurrentValue(SydenorAttribute.Power);
            // The intensity is the 5-minute average power against the career FTP; before five
            // minutes are recorded the points are not scaled.
            var averagePower = PowerBuffer?.GetMovingAverage(ValuesBufferStatsTimeSpan.TimeSpan5Minutes.DurationInSeconds()) ?? double.NaN;
            PedallingPoints += CareerHelper.CalculateSydenorPoints(power, averagePower, deltaTrainingTime, CareerFtp,
                true, pointsCoefficient, out var intensityFactor);
            if (intensityFactor > 0)
            {
                CareerIntensityFactor = intensityFactor;
            }

            CareerSession.UpdatePoints(PedallingPoints, EstimatedFtp > 0 ? EstimatedFtp : double.NaN);
        }

        private void UpdateStatistics()
        {
            if (PowerBuffer == null)
            {
                return;
            }

            NormalizedPower = PowerBuffer.NormalizedPower;
            if (Ftp > 0 && !double.IsNaN(NormalizedPower))
            {
                IntensityFactor = NormalizedPower / Ftp;
                // TSS = seconds · NP · IF / (FTP · 3600) · 100; an hour at FTP gives 100.
                TrainingStressScore = PowerBuffer.Count * NormalizedPower * IntensityFactor / (Ftp * 3600) * 100;
            }

            if (ftpEstimator == null)
            {
                return;
            }

            foreach (var timeSpan in ftpEstimator.SupportedPeakPowerForEstimate)
            {
                var estimate = ftpEstimator.EstimateFtp(timeSpan, PowerBuffer.GetPeakPower(timeSpan));
                if (!double.IsNaN(estimate) && estimate > EstimatedFtp)
                {
                    EstimatedFtp = estimate;
                }
            }
        }
    }
}
