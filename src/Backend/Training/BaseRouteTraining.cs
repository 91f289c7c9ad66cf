/*
 * Route-based training layer that keeps ghost and test riders alongside the main rider. Each added
 * rider gets a fresh id from GenerateRiderId, is stored in its own dictionary and is also
 * registered with the base through AddRider, so removal has to go through the matching Remove
 * method to clear both places. UpdateRiders runs the base update first and then advances every
 * ghost and test rider. GetAnalyticsData packs session, time, route and distance figures into one
 * analytics record.
 */
using System;
using System.Collections.Generic;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Training.Riders;
using PeldaRia.Trajectories;
using PeldaRia.Utils;

namespace Sydenor.Backend.Training
{
  public abstract class BaseRouteTraining<TMainRider> : BaseTraining<TMainRider, IRouteRider>,
    IAnalyticTraining where TMainRider : BaseRouteRider
  {
    private readonly Dictionary<int, GhostRider> ghostRiders = new Dictionary<int, GhostRider>();
    private readonly Dictionary<int, TestRider> testRiders = new Dictionary<int, TestRider>();
    
    protected BaseRouteTraining(TMainRider rider, Guid trainingSessionId)
      : base(rider, trainingSessionId)
    {
    }

    public Trajectory? Route => MainRider.Route;

    public IReadOnlyDictionary<int, GhostRider> GhostRiders => ghostRiders;

    public virtual void AddGhostRider(GhostRider rider)
    {
      // The id is assigned before Dictionary.Add, which throws if that id is already a key.
      rider.Id = GenerateRiderId();
      ghostRiders.Add(rider.Id, rider);
      AddRider(rider);
    }

    public void RemoveGhostRider(int riderId)
    {
      // Dictionary.Remove does nothing for an unknown id, and RemoveRider is still called.
      ghostRiders.Remove(riderId);
      RemoveRider(riderId);
    }

    public virtual void AddTestRider(TestRider rider)
    {
      rider.Id = GenerateRiderId();
      testRiders.Add(rider.Id, rider);
      AddRider(rider);
    }

    public void RemoveTestRider(int riderId)
    {
      testRiders.Remove(riderId);
      RemoveRider(riderId);
    }

    protected override void UpdateRiders()
    {
      base.UpdateRiders();
      // Time is read once, so every ghost and test rider in this pass sees the same value.
      var time = Time;
      foreach (var r in ghostRiders.Values)
        r.Update(time);

      foreach (var r in testRiders.Values)
        r.Update(time);
    }

    public virtual MainTrainingActivityAnalyticsData GetAnalyticsData()
    {
      // A missing route, rider or ghost dictionary is reported as 0 rather than null.
      return new MainTrainingActivityAnalyticsData
      {
        AnalyticActivityId = SessionId,
        UserRider = MainRider,
        Time = Time,
        TotalPauseTime = TotalPauseTime,
        RouteLength = Route?.Length ?? 0,
        Distance = MainRider?.GetCurrentValue(SydenorAttribute.Distance) ?? 0,
        GhostRiderCount = GhostRiders?.Count ?? 0
      };
    }
  }
}
