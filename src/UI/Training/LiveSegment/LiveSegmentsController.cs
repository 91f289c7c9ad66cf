using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.LiveSegment.Model;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.LiveSegment;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.Training.Riders.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using PeldaRia.Logging;
using PeldaRia.Maths;
using PeldaRia.Trajectories;
using PeldaRia.Utils;

namespace Sydenor.UI.Training.LiveSegment
{
    /// <summary>
    /// Manages <see cref="RouteTraining"/> live segments.
    /// </summary>
    public class LiveSegmentsController : EventAggregatorSubscriber, IHandle<UserSettingsChangedMessage>
    {

        #region Constants

        /// <summary>
        /// A distance before a segment start at which a <see cref="StravaRider"/> will be set up and ready to start.
        /// </summary>
        private const int SegmentReadySetDistance = 150;

        /// <summary>
        /// A distance behind <see cref="RouteTraining.MainRider"/> at which a pr <see cref="StravaRider"/> will be spawned.
        /// </summary>
        private const int SpawnDistanceBehindRiderPr = 15;

        /// <summary>
        /// A distance behind <see cref="RouteTraining.MainRider"/> at which a qom/kom <see cref="StravaRider"/> will be spawned.
        /// </summary>
        private const int SpawnDistanceBehindRiderKom = 30;

        /// <summary>
        /// A distance ahead of <see cref="RouteTraining.MainRider"/> at which a <see cref="StravaRider"/> that reached a segment finish will be removed from the training.
        /// </summary>
        private const int TerminationDistanceBeforeMainRider = 100;

        /// <summary>
        /// A distance behind <see cref="RouteTraining.MainRider"/> at which a <see cref="StravaRider"/> will be removed from the training.
        /// </summary>
        private const int TerminationDistanceBehindMainRider = 15;

        #endregion

        #region Private fields and consts

        private static readonly NLogger Log = SydenorLogger.GetLogger();

        private readonly IUserManager userManager;

        private readonly IEventAggregator messenger;
        private readonly RouteTraining training;
        private readonly List<TrainingLiveSegment> segments;
        private readonly List<LiveSegmentResult> completedSegments;
        private readonly Dictionary<long, List<StravaRider>> readySegmentsRiders;
        private double lastDistance;
        private double currentSegmentStartTime;
        private long introductionNotificiationSegment;

        #endregion

        #region Properties and events

        /// <summary>
        /// Whether live segments are enabled or not.
        /// </summary>
        public bool LiveSegmentsEnabled { get; private set; }

        /// <summary>
        /// The type of live segments connection.
        /// </summary>
        public LiveSegmentConnectionType ConnectionType { get; private set; }

        /// <summary>
        /// A callback invoked when a live segment is started by a main rider.
        /// </summary>
        public Action<TrainingLiveSegment> SegmentStarted { get; set; }

        /// <summary>
        /// A callback invoked when a live segment is finished by a main rider.
        /// </summary>
        public Action<TrainingLiveSegment, LiveSegmentResult> SegmentFinished { get; set; }

        /// <summary>
        /// All live segments of the training. Null otherwise.
        /// </summary>
        public IReadOnlyList<TrainingLiveSegment> Segments
        {
            // An empty list is reported as null so callers can tell a training without live
            // segments by a single null check.
            get { return segments.Count > 0 ? segments : null; }
        }

        /// <summary>
        /// A current live segment. Null if there is no segment which could be started.
        /// </summary>
        public TrainingLiveSegment CurrentSegment { get; private set; }

        /// <summary>
        /// Gets the current segment time [s].
        /// </summary>
        public double CurrentSegmentTime
        {
            // Measured against the main rider's own training time, so the value is only meaningful
            // while a segment is current; otherwise it counts from the last segment start.
            get { return training.MainRider.TrainingTime - currentSegmentStartTime; }
        }

        /// <summary>
        /// Gets the distance [m] from the current segment start point to the main rider's position.
        /// NaN if there is no current segment.
        /// </summary>
        public double ElapsedDistance
        {
            get { return this.CurrentSegment != null ? training.MainRider.LapDistance - this.CurrentSegment.StartDistance : double.NaN; }
        }

        /// <summary>
        /// Gets the distance [m] from the main rider's position to the current segment end point.
        /// NaN if there is no current segment.
        /// </summary>
        public double RemainingDistance
        {
            get { return this.CurrentSegment != null ? CurrentSegment.EndDistance - training.MainRider.LapDistance : double.NaN; }
        }

        /// <summary>
        /// A list of live segments which have been completed during this training.
        /// Unsuccessfully completed segments are excluded. They need to end somewhere between start and finish.
        /// </summary>
        public IReadOnlyList<LiveSegmentResult> CompletedSegments
        {
            get { return this.completedSegments; }
        }
        #endregion

        #region Constructor

        public LiveSegmentsController(RouteTraining training, RouteLiveSegments liveSegments, IUserManager uManager = null, IEventAggregator eventAggregator = null) : base(null, true)
        {
            this.training = training;

            this.segments = new List<TrainingLiveSegment>();
            this.completedSegments = new List<LiveSegmentResult>();
            if (liveSegments != null)
                this.ConnectionType = liveSegments.ConnectionType;
            this.readySegmentsRiders = new Dictionary<long, List<StravaRider>>();

            messenger = eventAggregator ?? IoC.Get<IEventAggregator>();
            userManager = uManager ?? IoC.Get<IUserManager>();

            InitLiveSegments(liveSegments?.Segments);

            training.MainRider.RouteDistanceModifiedAction += OnPinTeleport;

            // Falls back to enabled when no settings are available.
            LiveSegmentsEnabled = userManager?.GetSettings()?.LiveSegmentsEnabled ?? true;
        }

        #endregion


        #region Public methods

        /// <summary>
        /// This method is required to be called every frame.
        /// Detects live segments which can be started, do so on the main rider startup,
        /// and terminates them on the finish (or if the main rider is out of a <see cref="TrainingLiveSegment"/> range).
        /// </summary>
        public void Update()
        {
            double currentDistance = this.training.MainRider.LapDistance;
            // Absolute value, so backward movement also counts as movement for the ready check.
            double distanceChange = Math.Abs(currentDistance - this.lastDistance);

            foreach (var segment in this.segments)
            {
                // GetPosition yields a side relative to the segment: negative before the start, 0
                // inside, 1 past the end; transitions between two frames drive the state changes
                // below.
                int currentSide = segment.GetPosition(currentDistance);
                int previousSide = segment.GetPosition(this.lastDistance);
                // Only while approaching from before the start and with real movement; a
                // stationary rider at load never spawns riders.
                if (distanceChange > 0 && previousSide < 0 && currentSide < 0 && ShouldSegmentSetReady(segment, currentDistance))
                {
                    SetSegmentReady(segment);
                }

                // Runs every frame while ready, so ready riders are repositioned until the start
                // is crossed or the segment is unset.
                if (IsSegmentReady(segment))
                {
                    this.HandleSegmentReady(segment, this.training.MainRider);
                }

                // A jump straight from before the start to past the end passes neither here nor
                // the finish check, so such a segment is never started.
                if (previousSide < 0 && currentSide == 0)
                {
                    HandleSegmentStart(segment, this.training.MainRider.TrainingTime);
                }

                if (previousSide == 0 && currentSide == 1)
                {
                    HandleSegmentFinish(segment);
                }

                // Keeps terminating leftover riders of a passed segment each frame while the main
                // rider stays beyond it.
                if (previousSide == 1 && currentSide == 1)
                {
                    HandleSegmentTerminating(segment);
                }
            }

            // Must be stored after the loop so every segment compares the same previous and
            // current distances.
            this.lastDistance = currentDistance;
            UpdateExistingStravaRiders();
            // Runs after the termination checks so riders flagged this frame are removed in the
            // same frame.
            RemoveTerminatedStravaRiders();
        }

        public void OnDestroy()
        {
            training.MainRider.RouteDistanceModifiedAction -= OnPinTeleport;
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Makes sure there are no "strava riders" on the route to ruin the experience.
        /// </summary>
        private void UpdateExistingStravaRiders()
        {
            // Segment id -1 matches riders of every segment; e.g. a rider at 1300 m who reached
            // the finish is removed once the main rider is at 1200 m or less.
            TryTerminateRiders(-1, r => r.IsAtSegmentFinish && r.LapDistance - TerminationDistanceBeforeMainRider >= training.MainRider.LapDistance);

            if (CurrentSegment != null)
            {
                // Only while a segment is being ridden, so disabling live segments hides the
                // riders from lists without removing them.
                training.StravaRiders.Values.ForEach(r => r.HiddenInRiderListViews = !this.LiveSegmentsEnabled);
            }
        }

        private void TryTerminateRiders(long segmentId = -1, Func<StravaRider, bool> removalCondition = null)
        {
            var stravaRiders = this.training.StravaRiders.Values;
            foreach (var stravaRider in stravaRiders)
            {
                if (segmentId == -1 || stravaRider.SegmentId == segmentId)
                {
                    if (removalCondition == null)
                    {
                        stravaRider.Terminate();
                    }
                    else if (removalCondition(stravaRider))
                    {
                        stravaRider.Terminate();
                    }
                }
            }
        }

        /// <summary>
        /// Removes <see cref="StravaRider"/> instances that should be terminated from the training.
        /// </summary>
        private void RemoveTerminatedStravaRiders()
        {
            var stravaRiders = this.training.StravaRiders;
            if (stravaRiders.Count == 0)
                return;

            // Ids are materialised with ToList first because RemoveStravaRider changes the
            // collection being enumerated.
            foreach (var r in stravaRiders.Values.Where(r => r.ShouldBeTerminated).Select(r => r.Id).ToList())
            {
                training.RemoveStravaRider(r);
            }
        }

        /// <summary>
        /// Checks if the segment readiness.
        /// </summary>
        private bool IsSegmentReady(TrainingLiveSegment segment)
        {
            return this.readySegmentsRiders.TryGetValue(segment.Data.SegmentId, out _);
        }

        /// <summary>
        /// A segment set ready once is never set ready again until it is unset, so riders are not
        /// spawned twice.
        /// </summary>
        private bool ShouldSegmentSetReady(TrainingLiveSegment segment, double mainRiderDistance)
        {
            if (IsSegmentReady(segment))
                return false;

            double distanceToSegmentStart = segment.StartDistance - mainRiderDistance;
            // No lower bound: a rider already past the start but still on the negative side cannot
            // occur, and a distance of 0–150 m qualifies.
            return distanceToSegmentStart <= SegmentReadySetDistance;
        }

        /// <summary>
        /// Spawns <see cref="StravaRider"/> instances on a track in the <see cref="RouteTraining"/>
        /// If the live segments are enabled, a notification dialog is scheduled to be shown.
        /// </summary>
        private void SetSegmentReady(TrainingLiveSegment segment)
        {
            Log.Info($"[SLS] Segment (ID: {segment.Data.SegmentId}) has been set as ready.");

            // Scheduling a notification dialog
            this.introductionNotificiationSegment = segment.Data.SegmentId;

            var ridersToPlace = CreateRiders(segment);

            // Dictionary.Add throws on a duplicate id; ShouldSegmentSetReady guards against that
            // by checking readiness first.
            this.readySegmentsRiders.Add(segment.Data.SegmentId, ridersToPlace);
        }

        /// <summary>
        /// Terminates all <see cref="StravaRider"/> riders.
        /// </summary>
        private void UnsetSegmentReady(TrainingLiveSegment segment)
        {
            TryTerminateRiders(segment.Data.SegmentId);
            this.readySegmentsRiders.Remove(segment.Data.SegmentId);
        }

        /// <summary>
        /// Moves the segment ready riders to the correct position,
        /// by taking the main rider's distance to the segment start into an account.
        /// </summary>
        private void HandleSegmentReady(TrainingLiveSegment segment, IRouteRider realRider)
        {
            if (!this.readySegmentsRiders.TryGetValue(segment.Data.SegmentId, out var ridersToUpdate))
                return;

            // Clamped at 0 so riders never move ahead of their start gap once the main rider
            // reaches the segment start.
            double realRiderDistanceToSegmentStart = Math.Max(0, segment.StartDistance - realRider.LapDistance);
            // The notification fires once per ready segment and only strictly inside the 150 m
            // approach window; 0 means no pending notification.
            if (this.LiveSegmentsEnabled && introductionNotificiationSegment != 0 &&
                segment.Data.SegmentId == introductionNotificiationSegment &&
                realRiderDistanceToSegmentStart < SegmentReadySetDistance && realRiderDistanceToSegmentStart > 0)
            {
                // Live segments are enabled and users haven't been notified about the fact we are in "Ready" mode, lets inform them.
                this.messenger.PublishOnUIThread(new LiveSegmentReadyMessage(segment.Data));
                this.introductionNotificiationSegment = 0;
            }

            foreach (var stravaRider in ridersToUpdate)
            {
                if (stravaRider == null) continue;

                // 1 = rider is 150 meters from the segment start, 0 = rider is at the segment start position
                double ratio = realRiderDistanceToSegmentStart / SegmentReadySetDistance;
                stravaRider.SetDistance(realRider.LapDistance - stravaRider.RealRiderInitialGap * ratio);
            }
        }

        /// <summary>
        /// Moves segment ready riders to the start position, sets them as active.
        /// </summary>
        private void HandleSegmentStart(TrainingLiveSegment segment, double trainingTime)
        {
            // Only one segment can be ridden at a time; overlapping segments starting while
            // another runs are ignored.
            if (this.CurrentSegment != null)
                return;

            // Without spawned riders the segment is never started, so it produces no result.
            if (!this.readySegmentsRiders.TryGetValue(segment.Data.SegmentId, out var ridersToStart))
                return;

            Log.Info($"[SLS] Segment (ID: {segment.Data.SegmentId}) has been started.");

            this.CurrentSegment = segment;
            this.currentSegmentStartTime = trainingTime;

            // Auto-disabling the pending notifications about segment ready state. (Smooth experience purposes.)
            this.introductionNotificiationSegment = 0;

            foreach (var stravaRider in ridersToStart)
            {
                if (stravaRider == null) continue;

                stravaRider.TrainingTimeAtSegmentStart = training.Time;
                stravaRider.ControlledBySegment = true;
                // This will allow to show the hidden riders (after user disabled live sgments & then passed another live segment start - through rider lists / tables).
                stravaRider.HiddenInRiderListViews = false;
            }

            SegmentStarted?.Invoke(segment);

            //IMPORTANT: We cannot terminate riders here, it would kill anims and so on on the other hand we cannot just leave them alive because they will be still added to Model
            // So we need to remain them in the session, but make "invisible" in the Higher level code.
            this.readySegmentsRiders.Remove(segment.Data.SegmentId);
        }

        /// <summary>
        /// Detects a segment success when the main rider
        /// reaches a distance equal to or greater than the end of the current segment.
        /// </summary>
        private void HandleSegmentFinish(TrainingLiveSegment segment)
        {
            // Only treating segment finishes if there is a segment that is being ridden at the moment.
            if (this.CurrentSegment == null)
                return;

            if (segment.Data.SegmentId != this.CurrentSegment.Data.SegmentId)
                return;

            // Riders stay in the session after the finish and are only hidden; they are removed
            // later by the distance-based termination.
            foreach (var stravaRider in training.StravaRiders.Values)
            {
                if (stravaRider.SegmentId == segment.Data.SegmentId)
                    stravaRider.HiddenInRiderListViews = true;
            }

            // CurrentSegmentTime must be read before CurrentSegment is cleared and before time
            // advances further.
            LiveSegmentResult lsr = CompleteSegment(segment, this.CurrentSegmentTime, this.training.MainRider.Gender);

            Log.Info($"[SLS] Segment (ID: {segment.Data.SegmentId}) has been finished successfully.");

            SegmentFinished?.Invoke(segment, lsr);
            this.messenger.PublishOnUIThread(new LiveSegmentFinishedMessage(lsr));
            this.CurrentSegment = null;
        }

        /// <summary>
        /// Cancels the current segment when the main rider's distance changes unexpectedly.
        /// </summary>
        private void HandleSegmentCanceled(TrainingLiveSegment segment)
        {
            if (this.CurrentSegment == null)
                return;

            if (segment.Data.SegmentId != this.CurrentSegment.Data.SegmentId)
                return;

            // A canceled segment is still recorded, with a NaN time.
            CompleteSegment(segment, double.NaN, this.training.MainRider.Gender);

            // Immediately cancels the segment by terminating the strava riders immediately and initializing the currentsegment states
            TryTerminateRiders(segment.Data.SegmentId);

            this.CurrentSegment = null;
        }

        /// <summary>
        /// Removes riders which are at least TerminationDistanceBehindMainRider behind the main rider.
        /// </summary>
        private void HandleSegmentTerminating(TrainingLiveSegment segment)
        {

            //Terminating the riders that are behind rider.
            TryTerminateRiders(segment.Data.SegmentId, rider => training.MainRider.LapDistance - TerminationDistanceBehindMainRider >= rider.LapDistance);
        }

        /// <summary>
        /// Calculates the segment start and end points on the route.
        /// </summary>
        /// <param name="liveSegments">Input live segments</param>
        private void InitLiveSegments(List<LiveSegmentItem> liveSegments)
        {
            if (liveSegments == null)
                return;

            var route = training.Route;

            foreach (var liveSegment in liveSegments)
            {
                if (TryGetLiveSegmentEndPoints(liveSegment, route, out var startDistance, out var endDistance))
                {
                    var trainingLiveSegment = new TrainingLiveSegment
                    {
                        Data = liveSegment,
                        StartDistance = startDistance,
                        EndDistance = endDistance
                    };

                    this.segments.Add(trainingLiveSegment);
                }
            }

            // Segments are ordered by start distance so they are processed along the route in
            // riding order.
            this.segments.Sort((x, y) => x.StartDistance.CompareTo(y.StartDistance));
        }

        /// <summary>
        /// Creates a <see cref="LiveSegmentResult"/> out of the completed segment and time.
        /// </summary>
        private LiveSegmentResult CompleteSegment(TrainingLiveSegment segment, double time, UserGender gender)
        {
            var result = new LiveSegmentResult
            {
                SegmentId = segment.Data.SegmentId,
                Name = segment.Data.Name,
                LengthMeters = segment.Length,
                AscentMeters = segment.Data.Ascent,
                AverageGrade = segment.Data.AverageGrade,
                Time = time,
                TimeBest = double.NaN,
                TimePr = double.NaN,
                RiderGender = gender
            };

            // The best-time comparison uses the KOM for male riders and the QOM for everyone else.
            var bestEffortType = gender == UserGender.Male ? EffortType.Kom : EffortType.Qom;
            var effort = segment.Data.Efforts.Find(e => e.Type == bestEffortType);
            // A zero time is treated as missing, leaving the best time as NaN.
            if (effort != null && effort.Time != TimeSpan.Zero)
            {
                result.TimeBest = effort.Time.TotalSeconds;
            }

            effort = segment.Data.Efforts.Find(e => e.Type == EffortType.Pr);
            if (effort != null && effort.Time != TimeSpan.Zero)
            {
                result.TimePr = effort.Time.TotalSeconds;
            }

            // Adds the result to the list.
            AddCompletedSegment(result);

            return result;
        }

        private void AddCompletedSegment(LiveSegmentResult result)
        {
            // Relies on LiveSegmentResult equality; Single assumes at most one stored result per
            // segment id and throws otherwise.
            if (completedSegments.Contains(result))
            {
                // The stored result is kept when it compares lower than the new one, otherwise it
                // is replaced.
                if (completedSegments.Single(r => r.SegmentId == result.SegmentId).CompareTo(result) < 0)
                    return;

                completedSegments.Remove(result);
            }

            completedSegments.Add(result);
        }

        /// <summary>
        /// Creates two <see cref="StravaRider"/> instances which will follow the <see cref="RouteTraining.MainRider"/>
        /// (on a track) with a given segment PR and KOM/QOM (King/Queen of the mountain) effort,
        /// spawned behind the <see cref="RouteTraining.MainRider"/>.
        /// </summary>
        /// <param name="segment">For which segment an instances should be created.</param>
        /// <returns>The created KOM/QOM and PR riders; an entry is null if its <see cref="LiveSegmentEffort"/> is not found.</returns>
        private List<StravaRider> CreateRiders(TrainingLiveSegment segment)
        {
            var pr = StravaRidersFactory.CreatePr(training.MainRider, segment, SpawnDistanceBehindRiderPr);
            // Gender influences PRs and QoMs
            var komOrQom = this.training.MainRider.Gender == UserGender.Male
                ? StravaRidersFactory.CreateKom(training.MainRider, segment, SpawnDistanceBehindRiderKom)
                : StravaRidersFactory.CreateQom(training.MainRider, segment, SpawnDistanceBehindRiderKom);

            if (pr != null)
                training.AddStravaRider(pr);

            if (komOrQom != null)
                training.AddStravaRider(komOrQom);

            // Order is fixed as KOM/QOM first, then PR; entries may be null and readers skip them.
            return new List<StravaRider> { komOrQom, pr };
        }

        /// <summary>
        /// Called when the main rider's route distance is changed directly; any segment with riders
        /// still on the route is canceled and reset so nothing resumes at the new position.
        /// </summary>
        private void OnPinTeleport()
        {
            // Collect the segment ids of all strava riders on the route.
            HashSet<long> reportedIds = new HashSet<long>();
            foreach (var riders in training.StravaRiders.Values)
            {
                reportedIds.Add(riders.SegmentId);
            }

            foreach (var segment in this.segments)
            {
                // Cancel every segment which still has strava riders on the route.
                if (reportedIds.Contains(segment.Data.SegmentId))
                {
                    Log.Info($"[SLS] Segment (ID: {segment.Data.SegmentId}) has been terminated - weird rider's distance behavior has been detected!");
                    HandleSegmentCanceled(segment);
                    // Revert segment to inactive state...
                    UnsetSegmentReady(segment);
                }
            }

            // Clears a pending ready notification so it cannot appear for a segment that no longer
            // applies.
            this.introductionNotificiationSegment = 0L;
        }
        #endregion

        #region Static methods

        /// <summary>
        /// Transforms the <paramref name="liveSegment"/> end points into the <paramref name="trajectory"/> space.
        /// </summary>
        /// <param name="liveSegment">A live segment</param>
        /// <param name="trajectory">A trajectory</param>
        /// <param name="startDistance">Resolved segment start distance along the trajectory if succeeded, <see cref="double.NaN"/> otherwise</param>
        /// <param name="endDistance">Resolved segment end distance along the trajectory if succeeded, <see cref="double.NaN"/> otherwise</param>
        /// <returns>True if succeeded in resolving actual endPoints, False otherwise</returns>
        private bool TryGetLiveSegmentEndPoints(LiveSegmentItem liveSegment, Trajectory trajectory, out double startDistance, out double endDistance)
        {
            startDistance = double.NaN;
            endDistance = double.NaN;

            double trajectoryLength = trajectory.Length;
            double liveSegmentLength = liveSegment.Length;
            if (liveSegmentLength > trajectoryLength)
            {
                Log.Warn($"Live segment {liveSegment.SegmentId} is longer than route {training.RouteId}.");
                return false;
            }

            double ss = trajectory.FindClosestPoint(liveSegment.Start.Latitude, liveSegment.Start.Longitude,
                out double sa);
            double es = trajectory.FindClosestPoint(liveSegment.End.Latitude, liveSegment.End.Longitude, out double eb);

            if (double.IsNaN(ss) || double.IsNaN(es))
            {
                Log.Warn(
                    $"Unable to transform end points of live segment {liveSegment.SegmentId} into the route {training.RouteId} space.");
                return false;
            }

            // The closest-point projections can give a length different from the segment's own;
            // the difference is spread over both ends.
            double resolvedLength = es - ss;
            double lenDelta = liveSegmentLength - resolvedLength;
            double sum = sa + eb;
            // Ends projected farther from the route (larger sa or eb) get less of the correction;
            // frontRatio 0 with both offsets zero puts all correction on the end.
            double frontRatio = sum > 0 ? VTMath.Clamp01(sa / sum) : 0;
            double backRatio = 1 - frontRatio;
            // Example: lenDelta 20 m, sa 3, eb 1 gives frontRatio 0.75, so the start moves back 15
            // m and the end forward 5 m.
            double lenDeltaBack = lenDelta * frontRatio;
            double lenDeltaFront = lenDelta * backRatio;

            ss -= lenDeltaBack;
            es += lenDeltaFront;

            // Clamp
            if (ss < 0d)
            {
                es += -ss;
                ss = 0d;
                if (es > trajectoryLength)
                {
                    Log.Warn(
                        $"Live segment {liveSegment.SegmentId} is longer than route {training.RouteId} after length correction.");
                    return false;
                }
            }

            if (es > trajectoryLength)
            {
                ss -= es - trajectoryLength;
                es = trajectoryLength;
                if (ss < 0d)
                {
                    Log.Warn(
                        $"Live segment {liveSegment.SegmentId} is longer than route {training.RouteId} after length correction.");
                    return false;
                }
            }

            startDistance = ss;
            endDistance = es;
            return true;
        }
        #endregion

        void IHandle<UserSettingsChangedMessage>.Handle(UserSettingsChangedMessage message)
        {
            if (message == null || message.Data == null)
                return;

            LiveSegmentsEnabled = message.Data.LiveSegmentsEnabled;
        }
    }
}
