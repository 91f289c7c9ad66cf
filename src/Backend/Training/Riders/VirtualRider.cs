/*
 * Replays a recorded activity as a virtual partner. Speed and distance are read from copied
 * timeseries at the training time elapsed since BackToStart, shifted by StartTimeOffset, and
 * distance is capped at the route length. During setup each series gets a leading value and the
 * distance series is stretched so its last sample reaches the route end. Any recorded speed is
 * then replaced by speeds derived from consecutive distance samples. Reaching the route end raises
 * FinishLineCrossed once and stores the finish time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.Training.Sample;
using PeldaRia.Maths;
using PeldaRia.Trajectories;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.Backend.Training.Riders
{
    public class VirtualRider : Rider, IRouteRider
    {
        #region Fields
        private double timeOffset;
        private Dictionary<SydenorAttribute, List<double>> allSamples;
        private int lapCount;
        private double lapLength;
        #endregion

        #region Event

        public event Action<IRouteRider> FinishLineCrossed = a => { };

        #endregion

        #region Properties


        public new int Id
        {
            get => riderId;
            set => riderId = value;
        }

        public VirtualPartnerType VirtualPartnerType { get; private set; }
        public Trajectory Route { get; private set; }
        public double RouteDistance { get; set; }
        public double LapDistance => lapCount > 1 ? MultiLapRouteUtils.GetLapDistance(RouteDistance, lapLength) : RouteDistance;
        public bool IsAtFinish => RouteDistance >= Route.Length;

        public double FinishTime { get; private set; }
        public int JerseyId { get; protected set; }
        public override string NameShort => Username;
        public override string NameLong => Username;
        public bool HiddenInRiderListViews { get; set; }

        #endregion

        #region ConstructorAndDestructor

        public VirtualRider(VirtualRiderSettings settings) : base(settings)
        {
            // Personal-best partners are shown as "PR" instead of the recorded user name.
            Username = settings.PartnerData.Type != VirtualPartnerType.MyPersonalBest ?
                settings.PartnerData.UserName : "PR";
            VirtualPartnerType = settings.PartnerData.Type;
            JerseyId = settings.PartnerData.JerseyId;
            Gender = settings.PartnerData.UserGender;
            AvatarUrl = settings.PartnerData.UserAvatarUrl;
            Ftp = settings.PartnerData.UserFtp;
            Route = settings.Route;

            lapCount = 1;
            lapLength = Route.Length;
            FinishTime = double.MaxValue;

            PrepareSamples(settings.ActivityData.Timeseries);
        }

        #endregion

        #region Methods

        public void BackToStart()
        {
            RouteDistance = 0.0;
            Speed         = 0.0;
            timeOffset    = TrainingTime;
            FinishTime    = double.MaxValue;
        }

        public void SetMultiLap(int lapCount, double lapLength)
        {
            this.lapCount  = lapCount;
            this.lapLength = lapLength;
        }

        public void SetUserColor(Color userColor)
        {
            UserColor = userColor;
        }

        public void SetSkinColor(Color skinColor)
        {
            SkinColor = skinColor;
        }

        public override double GetCurrentValue(SydenorAttribute attribute)
        {
            if (attribute == SydenorAttribute.Latitude)
                return Route?.GetLatLon(RouteDistance).x ?? double.NaN;

            if (attribute == SydenorAttribute.Longitude)
                return Route?.GetLatLon(RouteDistance).y ?? double.NaN;

            if (!SupportAttribute(attribute))
                return double.NaN;

            // Before any BackToStart, timeOffset is zero, so playback follows TrainingTime shifted
            // by StartTimeOffset.
            var elapsedTrainingTime = TrainingTime - timeOffset + StartTimeOffset;
            return ActivityValuesBuffer.GetValue(allSamples[attribute], elapsedTrainingTime);
        }

        protected override void UpdateCurrentValues(double deltaTime, double deltaTrainingTime)
        {
            // There is no step-size guard here: every update reads the samples, and a NaN reading
            // keeps the previous speed or distance.
            var speed = GetCurrentValue(SydenorAttribute.Speed);

            if (!double.IsNaN(speed))
                Speed = speed;

            var previousRouteDistance = RouteDistance;

            var distance = GetCurrentValue(SydenorAttribute.Distance);

            if(!double.IsNaN(distance))
                RouteDistance = Math.Min(distance, Route.Length);

            // Because distance is capped at route length, the finish is detected only on the
            // update that first reaches it.
            if (previousRouteDistance < Route.Length && RouteDistance >= Route.Length)
            {
                FinishTime = TrainingTime + StartTimeOffset;
                FinishLineCrossed.Invoke(this);
            }
        }

        public override bool SupportAttribute(SydenorAttribute attribute)
        {
            return allSamples.ContainsKey(attribute);
        }

        private void PrepareSamples(Dictionary<SydenorAttribute, List<double>> timeseries)
        {
            allSamples = new Dictionary<SydenorAttribute, List<double>>();

            // Make sample lists.
            foreach (var attribute in timeseries.Keys)
            {
                // Each series is copied so the insertions and edits below leave the caller's
                // timeseries unchanged.
                var copyOfSample = new List<double>(timeseries[attribute]);
                allSamples.Add(attribute, copyOfSample);
            }

            // Insert initial values. They will be used only if there are situations where the requested 'elapsed time'
            // is lower than 'initial_training_time'.
            foreach (var attribute in allSamples.Keys)
            {
                var sample = allSamples[attribute];

                // Empty series get no leading value and stay empty.
                if (sample == null || sample.Count == 0)
                    continue;

                switch (attribute)
                {
                    case SydenorAttribute.Speed:
                        sample.Insert(0, 0.0);
                        break;
                    case SydenorAttribute.Distance:
                        sample.Insert(0, 0.0);

                        // Raising the final distance to the route length lets the replay reach the
                        // finish even when the recording was shorter; a longer recording is left
                        // as is and clamped during updates.
                        if (sample.Last() < Route.Length)
                            sample[sample.Count - 1] = Route.Length;

                        break;

                    default:
                        sample.Insert(0, sample[0]);
                        break;
                }
            }

            CalculateSpeedsFromDistances();
        }

        private void CalculateSpeedsFromDistances()
        {
            // Without a distance series, the speed series prepared above is kept.
            if (!allSamples.TryGetValue(SydenorAttribute.Distance, out var distances))
                return;

            var speeds = new List<double>();

            speeds.Add(0d);

            for (var i = 1; i < distances.Count; i++)
            {
                // Each speed is the difference between consecutive distance samples, clamped to
                // 0..20, with a leading 0 so the list matches the distance count. Distances 0, 5,
                // 12, 40 give speeds 0, 5, 7, 20.
                var speed = distances[i] - distances[i - 1];
                speed = VTMath.Clamp(speed, 0d, 20d);
                speeds.Add(speed);
            }

            // The derived list overwrites any recorded speed, including its inserted leading
            // value.
            allSamples[SydenorAttribute.Speed] = speeds;
        }
        #endregion
    }
}
