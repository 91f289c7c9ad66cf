/*
 * Estimates how many seconds a rider is behind or ahead of a group leader and turns that gap into
 * a force factor through a linear spline. Each ComputeRideReality call adds distance and time
 * samples for both riders to their histories and trims old samples. It then finds when the front
 * rider was at the rear rider's current distance; the time difference is the gap. GetDistanceAtGap
 * reads the histories left by the last ComputeRideReality call. The leader is either a network
 * rider looked up by user id or a virtual rider passed in directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.NLog.Core;
using Sydenor.Backend.Training.Riders;
using PeldaRia.Logging;
using PeldaRia.Maths;
using PeldaRia.Maths.Spline;
using PeldaRia.Utils.Clocks;

namespace Sydenor.Backend.Training.GroupRide {
    public class MagnetRealityCalculator {
        private static readonly NLogger Log = SydenorLogger.GetLogger();
        private readonly LinearSpline forceReductionSpline;

        /// <summary>
        /// Holds values of time of when the log performed,
        /// in order to not spam it every time of update.
        /// Do not attempt to read anything from here.
        /// </summary>
        private object logRiderNotConnectedHash;

        private int NetGroupLeaderUserId { get; }
        private IRouteRider Leader { get; set; }
        private int RiderUserId { get; }
        private IRouteRiderProvider RiderProvider { get; }
        public double MaxMagnetTimeGap { get; private set; }

        public MagnetRealityCalculator(int riderId, int netGroupLeaderUserId, IRouteRiderProvider riderProvider, double offset,
            LinearSpline forceReductionSpline) :
            this(riderId, netGroupLeaderUserId, null, riderProvider, offset, forceReductionSpline) { }

        public MagnetRealityCalculator(int riderId, IRouteRider virtualGroupLeader, IRouteRiderProvider riderProvider, double offset,
            LinearSpline forceReductionSpline) :
            this(riderId, 0, virtualGroupLeader, riderProvider, offset, forceReductionSpline) { }

        // Private constructor for chaining
        private MagnetRealityCalculator(int riderId, int netGroupLeaderUserId, IRouteRider virtualGroupLeader, IRouteRiderProvider riderProvider,
            double offset, LinearSpline forceReductionSpline) {
            // A positive network leader id takes priority, and that leader is looked up lazily in
            // ComputeRideReality. The virtual leader is used only when the id is 0 or less. With
            // neither, Leader stays null and only the rider's history grows.
            if (netGroupLeaderUserId > 0) {
                if (riderId == netGroupLeaderUserId) {
                    throw new ArgumentException("riderId must be different from netGroupLeaderUserId");
                }

                NetGroupLeaderUserId = netGroupLeaderUserId;
            } else if (virtualGroupLeader != null) {
                Leader = virtualGroupLeader;
            }

            RiderProvider = riderProvider ?? throw new ArgumentNullException(nameof(riderProvider));
            this.forceReductionSpline = forceReductionSpline ?? throw new ArgumentNullException(nameof(forceReductionSpline));
            RiderUserId = riderId;

            // Both histories start with one synthetic sample built from the offset, so neither is
            // ever empty. A first real sample taken while slow replaces it instead of being
            // appended.
            leaderGapData.Add(new GapPair(0, -offset));
            riderGapData.Add(new GapPair(0, -offset));

            for (int i = 0; i < forceReductionSpline.Count; i++) {
                CheckAndSetMaxMagnetTimeGap(forceReductionSpline.XAt(i));
            }
        }

        public GroupRideReality ComputeRideReality() {
            IRouteRider rider = RiderProvider.GetRider(RiderUserId);


            if (NetGroupLeaderUserId > 0 && Leader == null) {
                Leader = RiderProvider.GetRider(NetGroupLeaderUserId);
            }

            // A network leader silent for more than 5 s gets a warning keyed by the time the
            // silence was first seen. The key is kept while the silence lasts and cleared once
            // data is fresh, so each silent spell gets a new key.
            if (Leader is NetRider leader && leader.TimeSinceLastNetworkUpdate > TimeSpan.FromSeconds(5)) {
                logRiderNotConnectedHash ??= Clock.Now.TotalMilliseconds;
                Log.Once(logRiderNotConnectedHash)?.Warn("GroupRide Leader not receiving data");
            } else {
                logRiderNotConnectedHash = null;
            }

            UpdateGapData(riderGapData, rider);
            UpdateGapData(leaderGapData, Leader);

            double lastLeaderTime = leaderGapData.LastOrDefault().TimeOrZero();

            // Until the leader has a sample with positive time there is nothing to compare, so the
            // result is gap 0, force 1, marked as an estimate.
            if (lastLeaderTime <= 0) {
                return new GroupRideReality(0, 1, true);
            }

            bool iAmBehindLeader = IsBehindLeader();
            (List<GapPair> frontRider, List<GapPair> rearRider) = GetGapData(iAmBehindLeader);

            CleanGapData(frontRider, rearRider);

            // Gap could be notable different even if in same position, because xAxis is in seconds
            double gap = GetGapToFrontRider(frontRider, rearRider, out bool estimate);
            // A positive gap means the rider is behind the leader by that many seconds; a negative
            // gap means ahead. With the default spline, 7.5 s lies between 5 s (0.8) and 10 s
            // (0.6) and gives 0.7.
            gap =  iAmBehindLeader ? gap : -1 * gap;
            double force = forceReductionSpline.Y(gap);

            return new GroupRideReality(gap, force, estimate);
        }

        /// <summary>
        /// Compute distance in meters I have to be traveled at given gap
        /// </summary>
        /// <param name="gap">In seconds</param>
        /// <returns>In meters or NaN if distance cannot be predicted</returns>
        public double GetDistanceAtGap(double gap) {
            bool behindLeader = IsBehindLeader();
            (List<GapPair> frontRider, List<GapPair> rearRider) = GetGapData(behindLeader);

            double frontBackGap = GetGapToFrontRider(frontRider, rearRider, out bool _);

            // Predict distance, cannot be computed outside curve because it is linear
            if (!(behindLeader ? gap : -1 * gap).InBounds(0, frontBackGap)) {
                return double.NaN;
            }

            double futureTime;

            // When behind, the target time is the leader's latest time minus the gap, so a latest
            // time of 100 s and a gap of 3 s gives 97 s. When ahead, the target is the time the
            // rider was at the leader's current distance, minus the gap.
            if (behindLeader) {
                futureTime = frontRider.LastOrDefault().TimeOrZero() - gap;
            } else {
                GapPair firstFront = frontRider[0];
                GapPair secondFront = frontRider[1];

                futureTime = VTMath.Lerp(firstFront.Dist, firstFront.Time,
                    secondFront.Dist, secondFront.Time,
                    rearRider.LastOrDefault().DistOrZero()) - gap;
            }

            // FindIndex returns -1 when no sample is late enough, and the clamp turns that into 1,
            // so the first two samples are used. The clamp also keeps nextIndex - 1 a valid index.
            int nextIndex = frontRider.FindIndex(pair => pair.Time >= futureTime)
                .Clamp(1, frontRider.Count - 1);

            GapPair future0 = frontRider[nextIndex - 1];
            GapPair future1 = frontRider[nextIndex];

            double futureDist = VTMath.Lerp(future0.Time, future0.Dist, future1.Time, future1.Dist, futureTime);

            return futureDist;
        }

        /// <summary>
        /// Negative gaps mean ahead. The factor is 1 within ±2 s, rises to 1.3 at 30 s ahead and
        /// returns to 1 at 120 s ahead. It falls to 0.6 at 10 s behind and 0.1 at 20 s behind.
        /// </summary>
        public static LinearSpline GetDefaultFrcSpline() {
            var frcSpline = new LinearSpline();
            frcSpline.AddPoint(-120, 1);
            frcSpline.AddPoint(-30, 1.3);
            frcSpline.AddPoint(-5, 1.05);
            frcSpline.AddPoint(-2, 1);
            frcSpline.AddPoint(2, 1);
            frcSpline.AddPoint(5, 0.8);
            frcSpline.AddPoint(10, 0.6);
            frcSpline.AddPoint(20, 0.1);
            return frcSpline;
        }

        private readonly List<GapPair> leaderGapData = new List<GapPair>();
        private readonly List<GapPair> riderGapData = new List<GapPair>();

        private bool IsBehindLeader() {
            double lastLeaderDist = leaderGapData.LastOrDefault().DistOrZero();
            double lastRiderDist = riderGapData.LastOrDefault().DistOrZero();

            return lastRiderDist < lastLeaderDist;
        }

        private void CheckAndSetMaxMagnetTimeGap(double timeGap) {
            if (timeGap > MaxMagnetTimeGap) {
                MaxMagnetTimeGap = timeGap;
            }
        }

        /// <summary>
        /// Null riders, and network riders without runtime data, are ignored, as are samples less
        /// than 0.1 s after the last one. Moving faster than 0.2 m/s appends a sample. Slower
        /// movement replaces the last sample and shifts every earlier sample's time later by the
        /// elapsed delta, which removes time spent stopped from the history's timing.
        /// </summary>
        private static void UpdateGapData(IList<GapPair> data, IRouteRider rider) {
            if (rider == null) {
                return;
            }

            if (rider is NetRider netRider && !netRider.ReceivedRuntimeData) {
                return;
            }

            GapPair last = data.LastOrDefault();

            double deltaDist = rider.RouteDistance - last.DistOrZero();
            double deltaTime = rider.TrainingTime - last.TimeOrZero();

            if (deltaTime < 0.1) {
                return;
            }

            // Choose a large enough value to filter out sensor with zero position
            if (deltaDist / deltaTime > 0.2) {
                data.Add(new GapPair(rider));
            } else {
                data[^1] = new GapPair(rider);

                // Reconstruct history
                for (int i = 0; i < data.Count - 1; i++) {
                    data[i].Time += deltaTime;
                }
            }
        }

        private (List<GapPair> front, List<GapPair> rear) GetGapData(bool behindLeader) {
            return behindLeader ? (leaderGapData, riderGapData) : (riderGapData, leaderGapData);
        }

        /// <summary>
        /// The rear history keeps only its latest sample. The front history is cut so its first
        /// sample is the last one at or below the rear distance. For example, front distances 0,
        /// 40, 80, 120 with the rear at 90 lose the first two, leaving 80 and 120.
        /// </summary>
        private static void CleanGapData(List<GapPair> front, List<GapPair> rear) {
            if (rear.Count > 1) {
                rear.RemoveRange(0, rear.Count - 1);
            }

            double rearDist = rear.LastOrDefault().DistOrZero();

            // Remove older data that is not useful for computations.
            // Note: dist[x] <= rearDist < dist[x+1], index must be at least 1 since index 0 is a fake data
            // due to gap offset. Maximum size is Count - 2 since there is no index[x+1] for Count - 1
            int rangeCount = Math.Min(front.FindIndex(pair => pair.Dist > rearDist) - 1, front.Count - 2);

            if (rangeCount < 1) {
                return;
            }

            front.RemoveRange(0, rangeCount);
        }

        /// <summary>
        /// Too few samples, meaning no rear sample or fewer than two front samples, give gap 0
        /// marked as an estimate.
        /// </summary>
        private static double GetGapToFrontRider(IReadOnlyList<GapPair> front, IReadOnlyList<GapPair> rear, out bool estimate) {
            estimate = true;
            if (rear.Count < 1) {
                return 0;
            }

            if (front.Count < 2) {
                return 0;
            }

            return ComputeGap(front[0], front[1], rear[0], out estimate);
        }

        /// <summary>
        /// Interpolates the time the leader was at the follower's distance and subtracts it from
        /// the follower's time. For example, leader samples at 80 m / 50 s and 120 m / 54 s with
        /// the follower at 90 m / 58 s give 51 s and a gap of 7 s. The result is marked as an
        /// estimate when the two leader samples are more than 10 m apart.
        /// </summary>
        private static double ComputeGap(GapPair leaderData0, GapPair leaderData1, GapPair followerData, out bool estimate) {
            double t = VTMath.Lerp(leaderData0.Dist, leaderData0.Time, leaderData1.Dist, leaderData1.Time, followerData.Dist);

            estimate = leaderData1.Dist - leaderData0.Dist > 10;

            return followerData.Time - t;
        }
    }
}
