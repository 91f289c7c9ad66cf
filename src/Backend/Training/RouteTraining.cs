/*
 * Runs a route ride on top of BaseRouteTraining, tracking virtual, network and StravaRider riders
 * in separate maps keyed by generated rider id. Each of these riders is also registered with the
 * base through AddRider and dropped through RemoveRider. A lap count set by SetMultiLap applies to
 * every rider present and to every rider added later, so riders who join mid-session get the same
 * laps. On each update tick, all extra riders move to the training time, and resistance follows
 * the route slope scaled by reality level. At the end, route, race and split data are written into
 * both the activity and the builder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.Common.Extensions;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Device;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Route.VirtualPartner;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Training
{
    public class RouteTraining : BaseRouteTraining<RouteRider>
    {
        private readonly RouteDetailData routeData;
        /// <summary>
        /// Slope sent to the trainer while the training is not running.
        /// </summary>
        private const double PauseTargetSlope = 0.005;

        /// <summary>
        /// Starts at 1, and riders get multi-lap settings only when it is above 1.
        /// </summary>
        private int lapCount;

        private readonly Dictionary<int, VirtualRider> virtualRiders = new Dictionary<int, VirtualRider>();
        private readonly Dictionary<int, NetRider> netRiders = new Dictionary<int, NetRider>();
        /// <summary>
        /// A second index over the same NetRider objects, keyed by UserId, used to reject a user
        /// who joins twice and to look riders up by user.
        /// </summary>
        private readonly Dictionary<int, NetRider> netRiderByUserId = new Dictionary<int, NetRider>();
        private readonly Dictionary<int, StravaRider> stravaRiders = new Dictionary<int, StravaRider>();
        /// <summary>
        /// Keyed by split distance, so recording the same distance again overwrites the earlier
        /// time.
        /// </summary>
        private readonly Dictionary<double, double> splitResults = new Dictionary<double, double>();

        public RouteTraining(RouteRider rider, Guid trainingSessionId, RouteDetailData route, bool race) : base(rider, trainingSessionId)
        {
            routeData = route;
            Race = race;
            lapCount = 1;
            // Tags Unity Analytics events with the main rider's username from construction onward.
            UnityEngine.Analytics.Analytics.SetUserId(MainRider.Username);
        }

        public bool Race { get; }

        public int RouteId => routeData.Id;

        public double RealityLevel
        {
            get => MainRider.RealityLevel;
            set => MainRider.RealityLevel = value;
        }

        public IReadOnlyDictionary<int, NetRider> NetRiders => netRiders;

        public IReadOnlyDictionary<int, VirtualRider> VirtualRiders => virtualRiders;

        public bool DistanceChanged { get; set; }

        public IReadOnlyDictionary<int, StravaRider> StravaRiders => stravaRiders;


        public void SetSplitResult(double splitDistance, double time)
        {
            splitResults[splitDistance] = time;
        }

        /// <summary>
        /// The stored count is updated first, so riders added afterwards through the Add methods
        /// pick up the same laps.
        /// </summary>
        protected void SetMultiLap(int lapCount)
        {
            this.lapCount = lapCount;
            foreach (var rider in AllRiders)
                rider.SetMultiLap(lapCount, routeData.RouteInfo.LapLength);
        }

        public void AddVirtualRider(VirtualRider rider)
        {
            // Ids come from the base, so all three maps and the base rider list share one id
            // space.
            rider.Id = GenerateRiderId();

            if (lapCount > 1)
                rider.SetMultiLap(lapCount, routeData.RouteInfo.LapLength);

            virtualRiders.Add(rider.Id, rider);
            AddRider(rider);
        }

        public override void AddGhostRider(GhostRider rider)
        {
            if (lapCount > 1)
                rider.SetMultiLap(lapCount, routeData.RouteInfo.LapLength);
            base.AddGhostRider(rider);
        }

        public override void AddTestRider(TestRider rider)
        {
            if (lapCount > 1)
                rider.SetMultiLap(lapCount, routeData.RouteInfo.LapLength);
            base.AddTestRider(rider);
        }

        public void AddNetRider(NetRider rider)
        {
            // A second rider with a UserId already present is ignored and gets no id.
            if (netRiderByUserId.ContainsKey(rider.UserId))
                return;

            rider.Id = GenerateRiderId();

            if (lapCount > 1)
                rider.SetMultiLap(lapCount, routeData.RouteInfo.LapLength);

            netRiders.Add(rider.Id, rider);
            netRiderByUserId.Add(rider.UserId, rider);
            AddRider(rider);
        }

        public void RemoveNetRider(NetRider rider)
        {
            netRiders.Remove(rider.Id);
            netRiderByUserId.Remove(rider.UserId);
            // Removal goes by rider.Id, so the object passed in must be the one that was added and
            // given its id.
            RemoveRider(rider.Id);
        }

        protected NetRider GetNetRiderByUserId(int userid)
        {
            return netRiderByUserId.GetValueOrDefault(userid, null);
        }

        public virtual void AddStravaRider(StravaRider rider)
        {
            rider.Id = GenerateRiderId();

            if (lapCount > 1)
                rider.SetMultiLap(lapCount, routeData.RouteInfo.LapLength);

            stravaRiders.Add(rider.Id, rider);
            AddRider(rider);
        }

        public void RemoveStravaRider(int riderId)
        {
            stravaRiders.Remove(riderId);
            RemoveRider(riderId);
        }

        public override ActivityData CreateActivity()
        {
            var activity = base.CreateActivity();

            if (activity == null)
                return null;

            activity.Name = routeData.RouteInfo.Name;
            activity.TrainingType = ActivityTrainingType.Route;
            activity.RouteId = RouteId;
            activity.Climb = MainRider.Climb;
            // A race is recorded only when the main rider has reached the finish. An unfinished
            // race is stored as a plain route ride, with no total time or splits.
            activity.Race = Race && MainRider.IsAtFinish;
            activity.RealityLevelModified = MainRider.RealityLevelModified;
            activity.RouteDistanceModified = MainRider.RouteDistanceModified;

            if (activity.Race)
            {
                activity.TotalTime = Timer.Time;
                // Creates one split per recorded distance, in dictionary enumeration order.
                activity.Splits = new List<ActivitySplitData>(splitResults.Keys.Select(x => new ActivitySplitData(x, splitResults[x])));
            }

            return activity;
        }
        
        protected override ActivityDataBuilder SetUpActivityDataBuilder()
        {
            var builder = base.SetUpActivityDataBuilder();

            if (builder == null)
            {
                return null;
            }
            
            var type = Race ? ActivityTrainingTypeNew.Race : ActivityTrainingTypeNew.Route;

            var phase = ActivityPhase.Normal;
            
            // Drafting is marked on only outside races. Completion is activity distance divided by
            // route length, so 15 of 30 gives 0.5.
            builder
                .SetRouteId(RouteId)
                .SetActivityPhase(phase)
                .SetActivityType(type)
                .SetTitle(routeData.RouteInfo.Name)
                .SetElevationGain(MainRider.Climb)
                .SetRealityLevelModified(MainRider.RealityLevelModified)
                .SetRouteDistanceModified(MainRider.RouteDistanceModified)
                .SetDrafting(!Race)
                .SetRaceTime(MovingTime)
                .SetEstimatedTime(routeData.RouteInfo.EstimatedTime)
                .SetRouteCompletionPercentage(MainRider.ActivityDistance / routeData.RouteInfo.Length);
            
            return builder;
        }

        protected override void UpdateRiders()
        {
            base.UpdateRiders();

            var time = Time;

            foreach (var r in virtualRiders.Values)
                r.Update(time);

            foreach (var r in netRiders.Values)
            {
                // Each network rider's expected data rate is refreshed from the main rider before
                // that rider moves.
                r.UpdateExpectedDataRate(MainRider);
                r.Update(time);
            }

            foreach (var r in stravaRiders.Values)
                r.Update(time);
        }

        protected override bool UpdateResistanceCycling(ResistanceController controller)
        {
            var iSlope = Route.GetSlope(MainRider.RouteDistance);
            // Only climbs are scaled by reality level, so a 0.08 slope at level 0.5 becomes 0.04.
            // Descents and flat sections keep the route value.
            if (iSlope > 0)
                iSlope *= RealityLevel;

            // While paused, the trainer gets the fixed pause slope with drafting factor 0 and
            // force factor 1, regardless of the route.
            if (!IsRunning)
                return controller.SetTargetSlope(MainRider.PhysicalModel, PauseTargetSlope, 0, 1, true);

            var draftingFactor = MainRider.DraftingController.FactorForResistanceControl;
            // Without ride reality data the force factor is 1, leaving the force unreduced.
            var forceReduction = MainRider.RideReality?.ForceReductionCoefficient ?? 1d;
            return controller.SetTargetSlope(MainRider.PhysicalModel, iSlope, draftingFactor, forceReduction, true);
        }

        public override MainTrainingActivityAnalyticsData GetAnalyticsData()
        {
            var result = base.GetAnalyticsData();

            result.RouteId = RouteId;
            result.TrainingType = Race ? AnalyticTrainingType.Race : AnalyticTrainingType.Training;
            // Counts only virtual partners of the AnotherPerson type; personal-best partners
            // instead set the flag on the next line.
            result.VirtualRiderCount = VirtualRiders?.Count(vp => vp.Value.VirtualPartnerType == VirtualPartnerType.AnotherPerson) ?? 0;
            result.RealityLevel = RealityLevel;
            result.PersonalBestEnabled = VirtualRiders.Values.Any(r => r.VirtualPartnerType == VirtualPartnerType.MyPersonalBest);
            return result;
        }
    }
}
