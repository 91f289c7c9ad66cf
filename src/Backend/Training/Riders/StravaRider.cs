/*
 * Replays a recorded segment effort of the KOM, QOM or PR kind as a rider on a route. The
 * constructor turns the effort's segment points into a smoothed time-to-distance spline. It also
 * builds an inverse distance-to-time spline when distances allow it. While ControlledBySegment is
 * set, each update reads distance and speed from the spline at the time elapsed since
 * TrainingTimeAtSegmentStart; outside segment control speed is pinned to 1. Once the segment or
 * route end is reached, the rider coasts through the physical model with zero power. Terminate
 * makes every later update return early.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Route;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Training.Riders.Settings;
using PeldaRia.Logging;
using PeldaRia.Maths;
using PeldaRia.Maths.Spline;
using PeldaRia.Trajectories;
using UnityEngine;

namespace Sydenor.Backend.Training.Riders
{
    public class StravaRider : Rider, IRouteRider
    {
        #region Fields

        private const double SmoothingParameter = 0.5;
        private const int SmoothingPointsGap = 3;
        private static readonly AiUnity.NLog.Core.NLogger Log = PeldaRia.Logging.SydenorLogger.GetLogger();
        private static readonly System.Random Rand = new System.Random();
        private int lapCount;
        private double lapLength;
        private readonly LiveSegmentEffort effort;
        private readonly double segmentStartDistance;
        private readonly double segmentLength;

        private bool shouldBeTerminated;
        #endregion

        #region Properties

        public LinearSpline TimeDistanceSpline { get; private set; }
        public LinearSpline DistanceTimeSpline { get; private set; }
        public long SegmentId { get; }

        public bool ControlledBySegment { get; set; }
        public double TrainingTimeAtSegmentStart { get; set; }

        public double CurrentSegmentDistance { get; private set; }

        public double CurrentSegmentTime { get; private set; }

        public double RealRiderInitialGap { get; private set; }
        public double RouteDistance { get; set; }
        public double FinishTime { get; private set; }
        public double Cadence { get; private set; }

        /// <summary>
        /// True within 0.1 of the segment length, once segment distance passes the route length, or
        /// at the route finish.
        /// </summary>
        public bool IsAtSegmentFinish =>
            Math.Abs(CurrentSegmentDistance - segmentLength) < 0.1 ||
            CurrentSegmentDistance > Route.Length || IsAtFinish;

        public bool IsAtFinish => RouteDistance >= Route.Length;

        public bool ShouldBeTerminated => shouldBeTerminated;

        public int Id
        {
            get => riderId;
            set => riderId = value;
        }

        public override string NameLong => Username;

        /// <summary>
        /// Shows the effort kind in capitals, for example KOM for EffortType.Kom.
        /// </summary>
        public override string NameShort => effort.Type.ToString().ToUpper();

        public bool HiddenInRiderListViews { get; set; } = true;

        public int JerseyId { get; private set; }
        public Trajectory Route { get; private set; }

        /// <summary>
        /// With more than one lap, position within the current lap comes from MultiLapRouteUtils; a
        /// single lap uses the full route distance.
        /// </summary>
        public double LapDistance =>
            lapCount > 1
                ? MultiLapRouteUtils.GetLapDistance(RouteDistance, lapLength)
                : RouteDistance;

        public EffortType EffortType => effort.Type;

        #endregion

        #region Public_methods

        public StravaRider(StravaRiderSettings settings, int smoothingPointsGap = SmoothingPointsGap,
            double smoothingParam = SmoothingParameter) : base(settings)
        {
            Route = settings.Route;
            var startDistance = settings.Segment.StartDistance;
            SegmentId = settings.Segment.Data.SegmentId;
            segmentStartDistance = startDistance;
            segmentLength = settings.Segment.Length;
            RouteDistance = settings.SpawnDistance;

            RealRiderInitialGap = settings.RealRiderDistanceGap;
            effort = settings.Effort;

            // The effort field must already be set here, because smoothing picks each point's time
            // according to the effort kind.
            SmoothSegmentPoints(settings.Segment.Data.Points, smoothingPointsGap, smoothingParam);

            Username = effort.Name;
            Gender = settings.Gender;
            AvatarUrl = settings.AvatarUrl;
            JerseyId = settings.JerseyId;
            SkinColor = settings.SkinColor;
            UserColor = settings.UserColor;

            lapCount = 1;
            lapLength = Route.Length;
            FinishTime = double.MaxValue;
            Weight = settings.Weight;
            // A fixed random cadence from 70 to 89, since Random.Next excludes the upper bound; it
            // drops to zero at the finish.
            Cadence = Rand.Next(70, 90);
        }

        public void Terminate()
        {
            shouldBeTerminated = true;
        }

        public override bool SupportAttribute(SydenorAttribute attribute)
        {
            return attribute == SydenorAttribute.Distance ||
                   attribute == SydenorAttribute.Speed ||
                   attribute == SydenorAttribute.Cadence;
        }

        public override double GetCurrentValue(SydenorAttribute attribute)
        {
            switch (attribute)
            {
                case SydenorAttribute.Distance:
                    return RouteDistance;
                case SydenorAttribute.Speed:
                    return Speed;
                case SydenorAttribute.Cadence:
                    return Cadence;
                // Power answers a constant 1 even though SupportAttribute does not list it.
                case SydenorAttribute.Power:
                    return 1;
            }

            return double.NaN;
        }

        public double GetDistance(double time)
        {
            return TimeDistanceSpline.Y(time);
        }

        public double GetSpeed(double time)
        {
            // Takes the spline segment ending at the index found for the given time, clamped so
            // that upper - 1 names a point, and returns that segment's distance-over-time slope.
            // Between points (10 s, 100) and (20 s, 180) the speed is 8.
            var upper = VTMath.Clamp(TimeDistanceSpline.Index(time), 1, TimeDistanceSpline.Count - 1);
            var deltaDistance = TimeDistanceSpline.YAt(upper) - TimeDistanceSpline.YAt(upper - 1);
            var deltaTime = TimeDistanceSpline.XAt(upper) - TimeDistanceSpline.XAt(upper - 1);

            return deltaDistance / deltaTime;
        }

        public double GetTimeGap(double distanceGap)
        {
            // Finds when the effort reached a point distanceGap ahead of its current segment
            // distance and subtracts the current segment time; a positive result means the effort
            // gets there that many seconds later. It reads DistanceTimeSpline, which is null when
            // the inverse spline could not be built.
            var distance = CurrentSegmentDistance + distanceGap;
            return DistanceTimeSpline.Y(distance) - CurrentSegmentTime;
        }

        public void BackToStart()
        {
            // Do nothing.
        }

        public void SetMultiLap(int lapCount, double lapLength)
        {
            this.lapCount = lapCount;
            this.lapLength = lapLength;
        }

        public void SetDistance(double distance)
        {
            RouteDistance = distance;
        }
        #endregion

        #region PrivateProtectedInternal_methods

        protected static bool ShouldUpdateCurrentValues(double deltaTrainingTime)
        {
            // Training time steps that are zero, negative, or one second or longer are ignored.
            return deltaTrainingTime > 0 && deltaTrainingTime < 1;
        }

        protected override void UpdateCurrentValues(double deltaTime, double deltaTrainingTime)
        {
            if (!ShouldUpdateCurrentValues(deltaTrainingTime) || ShouldBeTerminated)
                return;

            // Finish handling wins over segment control, so a rider at the end coasts even while
            // ControlledBySegment is still set.
            if (IsAtSegmentFinish)
                UpdateInFinish(deltaTime, deltaTrainingTime);
            else if (ControlledBySegment)
                UpdateBySegment();
            else
                Speed = 1;
        }
        private void UpdateBySegment()
        {
            // Speed is read at the previous segment time before that time advances, so it lags the
            // position by one update. A NaN speed keeps the last value.
            var speed = GetSpeed(CurrentSegmentTime);
            if (!double.IsNaN(speed))
                Speed = speed;

            CurrentSegmentTime = TrainingTime - TrainingTimeAtSegmentStart;
            var distance = GetDistance(CurrentSegmentTime);
            // Route distance is rebuilt from the segment start plus the effort's distance, so it
            // follows the recording rather than integrating speed.
            RouteDistance = segmentStartDistance + distance;
            CurrentSegmentDistance = distance;
        }

        private void UpdateInFinish(double deltaTime, double deltaTrainingTime)
        {
            Cadence = 0;

            var slope = Route.GetSlope(RouteDistance);
            // Coasting uses zero power and zero drafting, and the distance is capped at the route
            // length.
            Speed = PhysicalModel.CalculateSpeed(Speed, 0, slope, 0, deltaTime);
            var distance = Speed * deltaTrainingTime;
            RouteDistance = Math.Min(RouteDistance + distance, Route.Length);
        }

        internal void SmoothSegmentPoints(List<LiveSegmentPoint> points, int gap, double smoothingCoeff)
        {
            // A negative gap is logged and treated as zero, which keeps every intermediate point
            // whose time does not go backwards.
            if (gap < 0)
            {
                Log.Warn("The gap should be positive number!");
                gap = 0;
            }

            // Firstly, both initial and final points must be inserted without any smoothing.
            var firstPointTime = GetEffortTime(points[0]).TotalSeconds;
            var firstPointDistance = points[0].DistanceMeter;

            var lastPointTime = GetEffortTime(points[points.Count - 1]).TotalSeconds;
            var lastPointDistance = points[points.Count - 1].DistanceMeter;

            // The straight line from the first to the last point is the reference that
            // intermediate distances are pulled towards.
            var rawSpline = new LinearSpline();
            rawSpline.AddPoint(firstPointTime, firstPointDistance);
            rawSpline.AddPoint(lastPointTime, lastPointDistance);

            var validUntilFailTDS = true;
            var timeDistanceSpline = new LinearSpline();
            var distanceTimeSpline = new LinearSpline();

            timeDistanceSpline.AddPoint(firstPointTime, firstPointDistance);
            distanceTimeSpline.AddPoint(firstPointDistance, firstPointTime);

            double previousAddedTime = firstPointTime;
            double previousAddedDistance = firstPointDistance;

            for (int i = 1; i < points.Count - 1; i++)
            {
                var current = points[i];

                var effortTime = GetEffortTime(current).TotalSeconds;
                var distance = current.DistanceMeter;

                var frontGap = effortTime - previousAddedTime;
                var backGap = lastPointTime - effortTime;
                // A point is kept only if it lies at least gap seconds after the last kept point
                // and gap seconds before the final one. With gap 3, points 1 s and 2 s after the
                // start are skipped.
                var enoughGaps = frontGap >= gap && backGap >= gap;

                if (!enoughGaps)
                    continue;

                var smoothedDistance =
                    VTMath.Lerp(distance, rawSpline.Y(effortTime), smoothingCoeff);

                timeDistanceSpline.AddPoint(effortTime, smoothedDistance);

                // After the first failed insertion the inverse spline gets no more intermediate
                // points, though the previous kept point still moves forward.
                if (validUntilFailTDS)
                    validUntilFailTDS = TryAddToDistanceTimeSpline(distanceTimeSpline, effortTime, smoothedDistance, previousAddedTime, previousAddedDistance);

                previousAddedTime = effortTime;
                previousAddedDistance = smoothedDistance;
            }

            timeDistanceSpline.AddPoint(lastPointTime, lastPointDistance);

            // The result of adding the final point replaces the running flag, so the inverse
            // spline is published or set to null according to this last attempt.
            validUntilFailTDS = TryAddToDistanceTimeSpline(distanceTimeSpline, lastPointTime, lastPointDistance,
                previousAddedTime, previousAddedDistance);

            TimeDistanceSpline = timeDistanceSpline;
            DistanceTimeSpline = validUntilFailTDS ? distanceTimeSpline : null;
        }

        internal static bool TryAddToDistanceTimeSpline(LinearSpline spline, double time, double distance,
            double previousTime, double previousDistance)
        {
            // A point earlier than the previous one is skipped without failing. A falling distance
            // fails, because the inverse would no longer be a function of distance.
            if (time < previousTime)
                return true;

            if (distance < previousDistance)
                return false;

            spline.AddPoint(distance, time);
            return true;
        }

        private TimeSpan GetEffortTime(LiveSegmentPoint point)
        {
            switch (effort.Type)
            {
                case EffortType.Kom:
                    return point.KomTime;
                case EffortType.Qom:
                    return point.QomTime;
                case EffortType.Pr:
                    return point.PrTime;
                // Effort kinds other than KOM, QOM and PR throw, and this surfaces during
                // construction through SmoothSegmentPoints.
                default: throw new NotImplementedException();
            }
        }

        #endregion
    }
}
