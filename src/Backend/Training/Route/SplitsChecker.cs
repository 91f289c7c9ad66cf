using System;
using System.Collections.Generic;
using Sydenor.Backend.Route.Detail;

namespace Sydenor.Backend.Training.Route
{
    /// <summary>
    /// Follows the rider past the splits of a route, given in route order, and keeps the results
    /// at each split. SplitPassed gets the index of each split the rider passes; splits behind the
    /// start position do not count.
    /// </summary>
    public class SplitsChecker
    {
        /// <summary>
        /// A split is current from this many metres before it ...
        /// </summary>
        private const double SplitApproachDistance = 500;

        /// <summary>
        /// ... to this many metres after it.
        /// </summary>
        private const double SplitLeaveDistance = 100;

        /// <summary>
        /// Results belong to the split within this many metres.
        /// </summary>
        private const double ResultDistanceTolerance = 1;

        private readonly List<RouteDetailSplitData> splits;
        private readonly Dictionary<int, List<UserSplitResultData>> results = new Dictionary<int, List<UserSplitResultData>>();
        private int nextSplitIndex;
        private double routeDistance;

        public SplitsChecker(List<RouteDetailSplitData> splits, List<RouteSplitResultData> splitResults, double routeDistance)
        {
            this.splits = splits ?? new List<RouteDetailSplitData>();
            this.routeDistance = routeDistance;

            if (splitResults != null)
            {
                foreach (var splitResult in splitResults)
                {
                    var index = this.splits.FindIndex(s => Math.Abs(s.Distance - splitResult.Distance) <= ResultDistanceTolerance);
                    if (index >= 0)
                    {
                        results[index] = splitResult.UserResults ?? new List<UserSplitResultData>();
                    }
                }
            }

            while (nextSplitIndex < this.splits.Count && this.splits[nextSplitIndex].Distance <= routeDistance)
            {
                nextSplitIndex++;
            }
        }

        public Action<int> SplitPassed { get; set; }

        /// <summary>
        /// -1 without splits.
        /// </summary>
        public int FinishSplitIndex => splits.Count - 1;

        public List<UserSplitResultData> FinishSplitResults => GetSplitResults(FinishSplitIndex);

        /// <summary>
        /// The split being approached or just passed, -1 when the rider is away from every split.
        /// </summary>
        public int CurrentSplitIndex
        {
            get
            {
                if (nextSplitIndex < splits.Count && splits[nextSplitIndex].Distance - routeDistance <= SplitApproachDistance)
                {
                    return nextSplitIndex;
                }

                var lastPassed = nextSplitIndex - 1;
                if (lastPassed >= 0 && routeDistance - splits[lastPassed].Distance <= SplitLeaveDistance)
                {
                    return lastPassed;
                }

                return -1;
            }
        }

        public RouteDetailSplitData GetSplit(int index)
        {
            return index >= 0 && index < splits.Count ? splits[index] : null;
        }

        /// <summary>
        /// Results at the split, empty when there are none.
        /// </summary>
        public List<UserSplitResultData> GetSplitResults(int index)
        {
            return results.TryGetValue(index, out var splitResults) ? splitResults : new List<UserSplitResultData>();
        }

        public void SetSplitResults(int index, List<UserSplitResultData> splitResults)
        {
            results[index] = splitResults ?? new List<UserSplitResultData>();
        }

        /// <summary>
        /// Takes the rider's route position; each split between the last position and this one is
        /// passed, in order.
        /// </summary>
        public void Update(double routeDistance)
        {
            this.routeDistance = routeDistance;
            while (nextSplitIndex < splits.Count && splits[nextSplitIndex].Distance <= routeDistance)
            {
                var passed = nextSplitIndex;
                nextSplitIndex++;
                SplitPassed?.Invoke(passed);
            }
        }
    }
}
