/*
 * Groups route riders into clusters by their route distance. Cluster filters out excluded ids and
 * then splits the list recursively at its largest gap between neighbours. A range is split while
 * that gap exceeds maxRidersGap or the range spans more than maxClusterSize, and neighbouring
 * pieces whose centres lie closer than maxRidersGap are merged again. The arithmetic assumes the
 * list is ordered by RouteDistance from largest to smallest.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Training
{
    /// <summary>
    /// Describes a group of riders by its distance range; CenterDistance is the midpoint, so min 60
    /// and max 100 give a size of 40 and a centre of 80.
    /// </summary>
    public class RidersCluster
    {
        public int RidersCount { get; }
        public double ClusterSize { get; }
        public double MinDistance { get; }
        public double MaxDistance { get; }
        public double CenterDistance { get; }
        public IRouteRider FirstRider { get; }

        public RidersCluster(int count, double minDistance, double maxDistance, IRouteRider firstRider)
        {
            RidersCount = count;
            MinDistance = minDistance;
            MaxDistance = maxDistance;
            ClusterSize = MaxDistance - MinDistance;
            CenterDistance = MinDistance + ClusterSize / 2;
            FirstRider = firstRider;
        }
    }

    /// <summary>
    /// Reuses one rider list across calls, so Cluster is not reentrant on a single instance.
    /// </summary>
    public class RidersClustering
    {
        private readonly double maxRidersGap;
        private readonly double maxClusterSize;

        private readonly List<IRouteRider> localRiders = new List<IRouteRider>();

        private static List<RidersCluster> EmptyList { get; } = new List<RidersCluster>();

        public RidersClustering(double maxRidersGap, double maxClusterSize)
        {
            this.maxRidersGap = maxRidersGap;
            this.maxClusterSize = maxClusterSize;
        }

        /// <summary>
        /// The returned clusters are ordered from the furthest along the route to the least far.
        /// </summary>
        public IReadOnlyList<RidersCluster> Cluster(List<IRouteRider> riders, HashSet<int> excludedRiders)
        {
            localRiders.Clear();

            foreach (IRouteRider rider in riders)
            {
                if (!excludedRiders.Contains(rider.Id))
                {
                    localRiders.Add(rider);
                }
            }

            return ClusterRecursive(localRiders, 0, localRiders.Count);
        }

        /// <summary>
        /// Both halves of a split hold at least one rider, so the shared empty list is returned
        /// only when no rider survives the exclusion filter.
        /// </summary>
        private List<RidersCluster> ClusterRecursive(IReadOnlyList<IRouteRider> riders, int start, int length)
        {
            if (length <= 0)
            {
                return EmptyList;
            }

            if (length == 1)
            {
                return new List<RidersCluster>
                {
                    new RidersCluster(length, riders[start].RouteDistance, riders[start].RouteDistance, riders[start])
                };
            }

            // The span is first minus last because distances fall along the list.
            int end = start + length - 1;
            double size = riders[start].RouteDistance - riders[end].RouteDistance;

            (double maxGap, int maxGapIndex) = FindMaxGap(riders, start, length);

            if (ShouldSplit(maxGap, size))
            {
                // The split index is the rider after the largest gap, so that rider starts the
                // right half.
                List<RidersCluster> left = ClusterRecursive(riders, start, maxGapIndex - start);
                List<RidersCluster> right = ClusterRecursive(riders, maxGapIndex, end - maxGapIndex + 1);

                RidersCluster leftCluster = left.Last();
                RidersCluster rightCluster = right.First();
                // Example with maxRidersGap 10: riders at 100, 95, 70 and 66 split at the 25 m gap
                // into clusters centred at 97.5 and 68; a difference of 29.5 keeps them apart.
                if (leftCluster.CenterDistance - rightCluster.CenterDistance < maxRidersGap)
                {
                    left.Remove(leftCluster);
                    right.Remove(rightCluster);

                    // The merged cluster spans from the right part's minimum to the left part's
                    // maximum and keeps the left part's leading rider.
                    RidersCluster intersection = new RidersCluster(
                        leftCluster.RidersCount + rightCluster.RidersCount,
                        rightCluster.MinDistance,
                        leftCluster.MaxDistance,
                        leftCluster.FirstRider);

                    left.Add(intersection);
                    left.AddRange(right);
                }
                else
                {
                    left.AddRange(right);
                }

                return left;
            }

            // No split is needed, so the whole range becomes one cluster led by its first rider.
            return new List<RidersCluster>
            {
                new RidersCluster(length, riders[end].RouteDistance, riders[start].RouteDistance, riders[start])
            };
        }

        private bool ShouldSplit(double gap, double size)
        {
            if (gap > maxRidersGap)
            {
                return true;
            }

            if (size > maxClusterSize)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the index of the later rider in the widest pair; ties keep the earliest pair
        /// because the comparison is strict.
        /// </summary>
        private static (double gap, int index) FindMaxGap(IReadOnlyList<IRouteRider> riders, int start, int length)
        {
            double maxGap = double.MinValue;
            int maxGapIndex = -1;
            for (int i = start + 1; i < start + length; i++)
            {
                double gap = riders[i - 1].RouteDistance - riders[i].RouteDistance;
                if (gap > maxGap)
                {
                    maxGap = gap;
                    maxGapIndex = i;
                }
            }

            return (maxGap, maxGapIndex);
        }
    }
}
