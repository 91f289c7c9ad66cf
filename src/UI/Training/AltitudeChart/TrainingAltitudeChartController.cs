using System;
using System.Collections.Generic;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.LiveSegment;
using Sydenor.Backend.Training.Riders;
using Sydenor.UI.Common.AltitudeChart;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;

namespace Sydenor.UI.Training.AltitudeChart
{
    /// <summary>
    /// Feeds the training's altitude chart: the followed (main) rider's pin, the group ride
    /// leader's pin and the pins of the other riders, grouped into clusters by the riders update
    /// resolver. Where drag is allowed, moving the main rider's pin asks through
    /// MainRiderPositionChangedAction (new route distance) to move the rider.
    /// </summary>
    public class TrainingAltitudeChartController : ViewController, IAltitudeChartController
    {
        private TrainingAltitudeChartView view;
        private RidersUpdateResolver updateResolver;
        private bool leaderShown;

        public UnitSystem UnitSystem { get; private set; }

        public bool SpectatorMode { get; private set; }

        public Action<int> RiderPinClickedAction { get; set; }

        public bool AllowPinDrag { get; set; }

        public double RouteLength { get; set; }

        public Action<double> MainRiderPositionChangedAction { get; set; }

        public bool MainRiderDragging => view.MainRiderDragging;

        protected override void Awake()
        {
            base.Awake();
            view = GetComponent<TrainingAltitudeChartView>();
        }

        /// <summary>
        /// A time trial shows the route's split markers.
        /// </summary>
        public void SetData(RouteDetailData route, UnitSystem unitSystem, bool spectatorMode, bool timeTrial)
        {
            UnitSystem = unitSystem;
            SpectatorMode = spectatorMode;
            RouteLength = route.RouteInfo.Length;
            view.SetRoute(route, timeTrial);
        }

        public void SetStravaLiveSegments(IReadOnlyList<TrainingLiveSegment> segments)
        {
            foreach (TrainingLiveSegment segment in segments)
            {
                view.CreateStravaLiveSegments(segment.StartDistance, segment.EndDistance - segment.StartDistance, segment.Data.Name);
            }
        }

        public void SetUpdateResolver(RidersUpdateResolver updateResolver)
        {
            this.updateResolver = updateResolver;
        }

        public void SetVisibility(bool visible)
        {
            view.Active = visible;
        }

        /// <summary>
        /// A leader id below 0 means no group ride leader.
        /// </summary>
        public void UpdateChart(int mainRiderId, int leaderId)
        {
            if (updateResolver == null || !view.Active)
            {
                return;
            }

            IRouteRider mainRider = updateResolver.GetRider(mainRiderId);
            if (mainRider != null)
            {
                view.UpdateFollowedRiderPin(mainRider);
            }

            IRouteRider leader = leaderId >= 0 && leaderId != mainRiderId ? updateResolver.GetRider(leaderId) : null;
            if (leader != null)
            {
                view.UpdateGroupLeaderPin(leader);
                leaderShown = true;
            }
            else if (leaderShown)
            {
                view.CleanGroupLeader();
                leaderShown = false;
            }

            if (updateResolver.SortedCluster != null)
            {
                view.UpdatePins(updateResolver.SortedCluster);
            }
        }
    }
}
