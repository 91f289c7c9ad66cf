/*
 * Holds how much a group ride affects the user as a time gap, a force reduction coefficient and an
 * estimated flag, and adds a small distance and time pair with accessors that treat a null pair as
 * zero.
 */
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Training.GroupRide {
    /// <summary>
    /// Peloton reality - how much the group helps to the user
    /// </summary>
    public class GroupRideReality {
        public GroupRideReality(double timeGap, double forceReductionCoefficient, bool gapEstimated) {
            TimeGap = timeGap;
            ForceReductionCoefficient = forceReductionCoefficient;
            GapEstimated = gapEstimated;
        }

        /// <summary>
        /// No gap, coefficient 1 (so RealityLevel is 100), and the gap counts as estimated.
        /// </summary>
        public static GroupRideReality CreateDefault() => new GroupRideReality(0, 1, true);

        /// <summary>
        /// Map of power reductions
        /// </summary>
        public double ForceReductionCoefficient { get; }

        public double TimeGap { get; }

        public bool GapEstimated { get; }

        /// <summary>
        /// The coefficient is scaled to a percentage and truncated, so 0.857 gives 85 and 1 gives
        /// 100.
        /// </summary>
        public int RealityLevel => (int)(100 * ForceReductionCoefficient);
    }

    internal class GapPair {
        public double Dist { get; }

        public double Time { get; set; }

        public GapPair(double dist, double time) {
            Dist = dist;
            Time = time;
        }

        /// <summary>
        /// Takes the rider's current route distance and training time.
        /// </summary>
        public GapPair(IRouteRider rider) : this(rider.RouteDistance, rider.TrainingTime) { }

        public override string ToString() { // e.g. [7953;649.0]
            return $"[{Dist:F0};{Time:F1}]";
        }
    }

    internal static class GapPairExtension {
        /// <summary>
        /// A missing pair reads as 0, so callers need not check for null first.
        /// </summary>
        public static double DistOrZero(this GapPair pair) => pair?.Dist ?? 0;

        public static double TimeOrZero(this GapPair pair) => pair?.Time ?? 0;
    }
}
