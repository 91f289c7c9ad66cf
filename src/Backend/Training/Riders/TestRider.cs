/*
 * Drives a test rider from prerecorded power and cadence samples, looked up by the training time
 * elapsed since the last BackToStart. Cycling speed comes from the physical model using that power
 * and the route slope. Speed multiplied by the training step then advances the route distance, up
 * to the route length. Speed is recomputed only on updates selected by SpeedUpdateRate and held in
 * between. Reaching the route end raises FinishLineCrossed once and records the finish time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.TestRider;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.User.Settings;
using PeldaRia.Trajectories;
using PeldaRia.Maths;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.Backend.Training.Riders
{
    public class TestRider : Rider, IRouteRider
    {
        #region Fields
        /// <summary>
        /// Training time at the last BackToStart; sample lookups measure time from here.
        /// </summary>
        private double timeOffset;
        private Dictionary<SydenorAttribute, TestRiderSamples> allSamples;
        private int lapCount;
        private double lapLength;
        private long updateCounter;
        #endregion

        #region Event

        /// <summary>
        /// Starts with an empty handler so Invoke needs no null check.
        /// </summary>
        public event Action<IRouteRider> FinishLineCrossed = a => { };

        #endregion

        #region Properties

        public new int Id
        {
            get => riderId;
            set => riderId = value;
        }

        public Trajectory Route { get; }
        public double RouteDistance { get; set; }
        public double LapDistance => lapCount > 1 ? MultiLapRouteUtils.GetLapDistance(RouteDistance, lapLength) : RouteDistance;
        public bool IsAtFinish => RouteDistance >= Route.Length;
        public double FinishTime { get; private set; }
        public int JerseyId { get; private set; }
        public double RealityLevel { get; }
        public double DraftingParameter { get; }
        public override string NameShort => Username;
        public override string NameLong => Username;
        public bool HiddenInRiderListViews { get; set; }
        public int SpeedUpdateRate { get; set; } = 1;

        #endregion

        #region ConstructorAndDestructor

        public TestRider(TestRiderSettings settings) : base(settings)
        {
            UserId      = settings.TestRiderData.UserId;
            JerseyId    = 1;
            Username    = settings.TestRiderData.UserName ?? "Test Rider";
            Gender      = settings.TestRiderData.Gender;
            CountryCode = settings.TestRiderData.CountryCode;
            AvatarUrl   = null;
            UserColor   = settings.TestRiderData.UserColor;
            SkinColor   = settings.TestRiderData.SkinColor;
            Ftp         = 200.0;
            Route       = settings.Route;

            RealityLevel      = 1.0;
            DraftingParameter = 0.0;

            RouteDistance = settings.TestRiderData.RouteDistance;

            lapCount     = 1;
            lapLength    = settings.Route.Length;
            FinishTime   = double.MaxValue;

            PrepareSamples(settings.TestRiderData);
        }

        #endregion

        #region Methods

        public void SetJersey(int index)
        {
            JerseyId = index;
        }

        public void BackToStart()
        {
            RouteDistance = 0.0;
            Speed         = 0.0;
            // Restarting the sample clock here replays the recorded samples from their beginning.
            timeOffset    = TrainingTime;
            FinishTime    = double.MaxValue;
        }

        public void SetMultiLap(int lapCount, double lapLength)
        {
            this.lapCount  = lapCount;
            this.lapLength = lapLength;
        }

        public override double GetCurrentValue(SydenorAttribute attribute)
        {
            // Speed and position come from the simulation, so they are answered before the sample
            // check. Other attributes are NaN unless samples were supplied for them.
            if (attribute == SydenorAttribute.Speed)
                return Speed;

            if (attribute == SydenorAttribute.Latitude)
                return Route?.GetLatLon(RouteDistance).x ?? double.NaN;

            if (attribute == SydenorAttribute.Longitude)
                return Route?.GetLatLon(RouteDistance).y ?? double.NaN;

            if (!SupportAttribute(attribute))
                return double.NaN;

            var elapsedTrainingTime = TrainingTime - timeOffset;

            return allSamples[attribute].GetValue(elapsedTrainingTime);
        }

        protected override void UpdateCurrentValues(double deltaTime, double deltaTrainingTime)
        {
            // The counter advances on every call, including calls skipped for a non-positive step.
            ++updateCounter;

            if (deltaTrainingTime <= 0)
                return;

            // Speed is recomputed on the first update and then every SpeedUpdateRate updates,
            // offset by Id so riders are staggered. With rate 3, rider 0 updates at counts 1, 3,
            // 6, 9 and rider 1 at counts 1, 2, 5, 8.
            if (updateCounter <= 1 || (updateCounter + Id) % SpeedUpdateRate == 0)
            {
                if (Sport == SportProfile.Cycling)
                {
                    var power = GetCurrentValue(SydenorAttribute.Power);

                    if (double.IsNaN(power))
                    {
                        power = 0;
                    }

                    var slope = Route.GetSlope(RouteDistance);

                    // Only uphill slopes are scaled by RealityLevel, which this rider fixes at
                    // 1.0, and drafting stays at the constructor's 0.0.
                    if (slope > 0)
                    {
                        slope *= RealityLevel;
                    }

                    Speed = PhysicalModel.CalculateSpeed(Speed, power, slope, DraftingParameter, deltaTime);
                }
                else if (Sport == SportProfile.Running)
                {
                    Speed = CalculateCurrentSpeedRunning();
                }
            }

            // Distance advances on every positive step using the held speed, even when speed was
            // not recomputed.
            var totalDistance = Route.Length;
            var previousRouteDistance = RouteDistance;
            var distance = Speed * deltaTrainingTime;
            RouteDistance = RouteDistance + distance;
            RouteDistance = Math.Min(RouteDistance, totalDistance);

            // Clamping to route length means the crossing test fires only on the step that first
            // reaches the end. Later steps start at the length and fail the first condition.
            if (previousRouteDistance < totalDistance && RouteDistance >= totalDistance)
            {
                FinishTime = TrainingTime + StartTimeOffset;
                FinishLineCrossed.Invoke(this);
            }
        }

        public override bool SupportAttribute(SydenorAttribute attribute)
        {
            return allSamples.ContainsKey(attribute);
        }

        public void SetSamples(SydenorAttribute attribute, TestRiderSamples samples)
        {
            // Passing null removes the attribute, after which SupportAttribute and GetCurrentValue
            // treat it as absent.
            if (samples != null)
                allSamples[attribute] = samples;
            else
                allSamples.Remove(attribute);
        }

        public TestRiderSamples GetSamples(SydenorAttribute attribute)
        {
            return allSamples.GetValueOrDefault(attribute, null);
        }

        /// <summary>
        /// Only power and cadence are taken from the data, and only when present. A rider without
        /// power samples reads NaN, which the speed step turns into zero.
        /// </summary>
        private void PrepareSamples(TestRiderData data)
        {
            allSamples = new Dictionary<SydenorAttribute, TestRiderSamples>();

            if (data.PowerSamples != null)
            {
                allSamples.Add(SydenorAttribute.Power, data.PowerSamples);
            }

            if (data.CadenceSamples != null)
            {
                allSamples.Add(SydenorAttribute.Cadence, data.CadenceSamples);
            }
        }

        private double CalculateCurrentSpeedRunning()
        {
            // Running speed is always zero, so a running test rider does not move.
            return 0;
        }
        #endregion
    }
}
