/*
 * Keeps the riders on a route ordered for display, ranks networked riders, and groups nearby
 * riders into clusters. On each Update the list is re-sorted in place, net ranks are reassigned in
 * that order, and clusters are rebuilt. The main rider, the group leader and optionally Strava
 * riders are left out of clustering.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Training
{
  public class RidersUpdateResolver
  {
    private const double ScreenSize = 1024;
    private const double PinSize = 20;
    private const double PinsScreenRatio = PinSize / ScreenSize;

    /// <summary>
    /// Both events default to no-op handlers, so raising them needs no null check.
    /// </summary>
    public event Action<IRider> RiderAdded = a => { };
    public event Action<int> RiderRemoved = a => { };

    private readonly List<IRouteRider> sortedRiders = new List<IRouteRider>();
    private readonly HashSet<int> clusteringExcludedId = new HashSet<int>();
    private readonly RidersClustering ridersClustering;

    public int MainRiderId { get; private set; }
    public int GroupRideLeaderId { get; private set; }

    public RidersUpdateResolver(double routeLength)
    {
      // The cluster radius scales with the pin's share of the screen. For example, a route of
      // 10240 gives a radius of 200, which is passed as 100 and 300.
      var clusterRadius = PinsScreenRatio * routeLength;
      ridersClustering = new RidersClustering(clusterRadius * 0.5, clusterRadius * 1.5);
    }

    public IReadOnlyList<IRouteRider> SortedRiders => sortedRiders;

    /// <summary>
    /// Null until the first Update.
    /// </summary>
    public IReadOnlyList<RidersCluster> SortedCluster { get; private set; }

    public void AddRider(IRouteRider rider)
    {
      // A rider whose Id is already present is ignored, and no RiderAdded event is raised.
      if (ContainsRider(rider.Id)) return;
      sortedRiders.Add(rider);
      RiderAdded(rider);
    }

    public void RemoveRider(int riderId)
    {
      var index = sortedRiders.FindIndex(r => r.Id == riderId);
      if (index == -1) return;
      sortedRiders.RemoveAt(index);
      RiderRemoved(riderId);
    }

    public IRouteRider GetRider(int riderId)
    {
      return sortedRiders.Find(r => r.Id == riderId);
    }

    public IRouteRider GetRiderWithUserId(int userId)
    {
      return sortedRiders.Find(r => r.UserId == userId);
    }

    public bool ContainsRider(int riderId)
    {
      return GetRider(riderId) != null;
    }

    public void Update(int mainRiderId, int groupRideLeaderId, bool excludeStravaRiders = false)
    {
      MainRiderId = mainRiderId;
      GroupRideLeaderId = groupRideLeaderId;
      SortRiders();
      CalculateNetRank();
      // The exclusion set is rebuilt on every update, so ids excluded in earlier updates do not
      // carry over.
      clusteringExcludedId.Clear();
      clusteringExcludedId.Add(mainRiderId);
      clusteringExcludedId.Add(groupRideLeaderId);

      if (excludeStravaRiders) ExcludeStravaRiders(sortedRiders);

      SortedCluster = ridersClustering.Cluster(sortedRiders, clusteringExcludedId);
    }

    private void ExcludeStravaRiders(List<IRouteRider> riders)
    {
      foreach (var rider in riders)
        if (rider is StravaRider)
          clusteringExcludedId.Add(rider.Id);
    }

    private void SortRiders()
    {
      // Insertion sort: each rider shifts back past those that ShouldSwapRiders ranks ahead of it.
      for (var i = 1; i <= sortedRiders.Count - 1; i++)
      {
        var current = sortedRiders[i];
        var j = i - 1;
        while (j >= 0 && ShouldSwapRiders(sortedRiders[j], current))
        {
          sortedRiders[j + 1] = sortedRiders[j];
          --j;
        }

        sortedRiders[j + 1] = current;
      }
    }

    private void CalculateNetRank()
    {
      var netRank = 0;
      // Only NetRider and RealRider get ranks, numbered 0 upward in sorted order. Other riders
      // keep whatever NetRank they had.
      foreach (var r in sortedRiders)
        if (r is NetRider or RealRider)
        {
          r.NetRank = netRank;
          ++netRank;
        }
    }

    private static bool ShouldSwapRiders(IRouteRider first, IRouteRider second)
    {
      // If either rider has finished, the one with the later FinishTime goes behind. Otherwise the
      // rider with less route distance goes behind, so the order runs from furthest to shortest
      // distance.
      if (first.IsAtFinish || second.IsAtFinish) return first.FinishTime > second.FinishTime;
      return first.RouteDistance < second.RouteDistance;
    }
  }
}
