using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.Common.Extensions;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Event;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Training.GroupRide;
using Sydenor.Backend.Training.Riders;
using UnityEngine;
using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Training
{
  /// <summary>
  /// Group-ride event training with an optional magnet mode that keeps a non-leader rider near the
  /// leader. Update fires TrainingCompleted once, when the distance or duration target is first
  /// met. In magnet mode, Start builds a MagnetRealityCalculator against the virtual leader if one
  /// exists, or else the leader's user id. Update then recomputes the rider's ride reality at most
  /// every RideRealitySamplingGap seconds, and may teleport a lagging rider forward. Riders are
  /// looked up by user id through IRouteRiderProvider.
  /// </summary>
  public class GroupRideTraining : EventTraining, IRouteRiderProvider
  {
    private const double RideRealitySamplingGap = 0.5;
    private const int TeleportPowerThreshold = 10;

    /// <summary>
    /// Starting at double.MinValue makes the first magnet check after Start pass at once.
    /// </summary>
    private double lastRideRealityUpdateTimestamp = double.MinValue;
    private MagnetRealityCalculator? magnetCalculator;

    private WeakEvent<EventHandler>? trainingCompleted;
    private bool targetValueReached;
    private bool useTeleport;

    public GroupRideTraining(RouteRider rider, Guid trainingSessionId, RouteDetailData? route,
      GroupRideData eventData) : base(rider, trainingSessionId, route, eventData)
    {
      GroupRide = eventData;
      if (GroupRide.Mode == GroupRideMode.Magnet)
      {
        MainRider.RideReality = GroupRideReality.CreateDefault();
        MainRider.AddAttributeBuffer(SydenorAttribute.RealityLevel);
      }
    }

    private bool UpdateMagnet => magnetCalculator != null
                                 && State == TrainingState.Running
                                 && Time - lastRideRealityUpdateTimestamp > RideRealitySamplingGap;

    /// <summary>
    /// Teleport applies only when Start enabled it, the current time gap exceeds the event's
    /// teleport gap, and the rider is producing more than 10 power.
    /// </summary>
    private bool UseTeleport => useTeleport
                                && RideReality.TimeGap > GroupRide.MagnetModeTeleportGap
                                && MainRider.GetCurrentValue(SydenorAttribute.Power) > TeleportPowerThreshold;

    public double MaxMagnetTimeGap => magnetCalculator?.MaxMagnetTimeGap ?? 0;
    
    public GroupRideData GroupRide { get; }
    
    /// <summary>
    /// A virtual leader takes precedence over the networked leader, and the result is null if
    /// neither exists.
    /// </summary>
    public Rider? Leader => VirtualLeader ?? (Rider?)NetLeader;

    public double LeaderRouteDistance()
    {
      var vLeader = VirtualLeader;
      // Same precedence as Leader, falling back to 0 when there is no leader.
      return vLeader?.GetCurrentValue(SydenorAttribute.Distance) ?? NetLeader?.RouteDistance ?? 0;
    }

    private VirtualRider? VirtualLeader
    {
      get
      {
        // Returns the first virtual rider that is a VirtualGroupRider.
        foreach (var virtualRider in VirtualRiders)
          if (virtualRider.Value is VirtualGroupRider leader)
            return leader;
        return null;
      }
    }

    private NetRider? NetLeader => GetNetRiderByUserId(GroupRide.LeaderId);

    /// <summary>
    /// A duration of 0 means the event has no duration target. DistanceCompleted treats a distance
    /// of 0 the same way.
    /// </summary>
    private bool DurationCompleted => GroupRide.DurationSeconds != 0 && EventTime >= GroupRide.DurationSeconds;

    private bool DistanceCompleted => GroupRide.DistanceMeters != 0 && MainRider.RouteDistance >= GroupRide.DistanceMeters;

    public bool LeaderFinished { get; set; }

    public GroupRideReality RideReality => MainRider.RideReality;

    /// <summary>
    /// Only networked riders listed in RacerIds are included. The result is materialized into a new
    /// list on each read.
    /// </summary>
    public IEnumerable<IRouteRider> GroupRiders => NetRiders.Values
      .Where(r => GroupRide.RacerIds.Contains(r.UserId))
      .Cast<IRouteRider>()
      .ToList();

    /// <summary>
    /// Unlike the completion event, this also counts reaching the route finish.
    /// </summary>
    public bool IsCompleted => (MainRider.IsAtFinish || DistanceCompleted || DurationCompleted);

    IRouteRider? IRouteRiderProvider.GetRider(int userId)
    {
      if (userId == MainRider.UserId) return MainRider;
      return GetNetRiderByUserId(userId);
    }

    public event EventHandler? TrainingCompleted
    {
      add => trainingCompleted += value;
      remove => trainingCompleted -= value;
    }

    public bool IsLeader(NetRider? rider) => GroupRide.LeaderId.Equals(rider?.UserId);

    public override void Update()
    {
      base.Update();

      // The latch ensures TrainingCompleted fires only once, even though the condition stays true
      // on later updates.
      if (!targetValueReached) {
        if (DistanceCompleted || DurationCompleted)
        {
          targetValueReached = true;
          SafeInvoke(trainingCompleted);
        }
      }

      if (UpdateMagnet)
      {
        // The timestamp is recorded before computing, so the next update comes no sooner than 0.5
        // s of Time later.
        lastRideRealityUpdateTimestamp = Time;
        if (UseTeleport)
        {
          // Moves the rider to the distance that matches the maximum magnet gap. A NaN result
          // leaves the distance unchanged.
          var distanceAtGap = magnetCalculator?.GetDistanceAtGap(magnetCalculator.MaxMagnetTimeGap) ?? double.NaN;
          if (!double.IsNaN(distanceAtGap)) MainRider.RouteDistance = distanceAtGap;
        }
        // UpdateMagnet already required a non-null calculator.
        MainRider.RideReality = magnetCalculator!.ComputeRideReality();
      }
    }

    public override bool Start()
    {
      var started = base.Start();
      if (started && GroupRide.Mode == GroupRideMode.Magnet && MainRider.UserId != GroupRide.LeaderId)
      {
        // Removes the training clock and leaves how far the event clock is ahead of it. For
        // example, EventTime 40 at Time 10 gives 30.
        var eventTime = EventTime - Time;
        PeldaRia.Maths.Spline.LinearSpline spline;
        // With no spline in the event data, the calculator's default spline is used. Otherwise the
        // spline is rebuilt point by point from the event's key/value pairs.
        if (GroupRide.MagnetModeSpline.IsNullOrEmpty())
        {
          spline = MagnetRealityCalculator.GetDefaultFrcSpline();
        }
        else
        {
          spline = new PeldaRia.Maths.Spline.LinearSpline();
          foreach (var point in GroupRide.MagnetModeSpline)
            spline.AddPoint(point.Key, point.Value);
        }
        if (VirtualLeader != null)
          magnetCalculator = new MagnetRealityCalculator(
            MainRider.UserId,
            VirtualLeader!,
            this,
            eventTime,
            spline);
        else
          magnetCalculator = new MagnetRealityCalculator(
            MainRider.UserId,
            GroupRide.LeaderId,
            this,
            eventTime,
            spline);
        // Teleport is enabled only if the teleport gap is larger than a positive maximum magnet
        // gap. For example, a max gap of 5 and a teleport gap of 10 enable it. A later update with
        // a 12 s gap and power above 10 then places the rider at the 5 s gap distance.
        useTeleport = GroupRide.MagnetModeTeleportGap > magnetCalculator?.MaxMagnetTimeGap
                      && magnetCalculator is { MaxMagnetTimeGap: > 0 };
      }
      return started;
    }

    public override ActivityData? CreateActivity()
    {
      var activity = base.CreateActivity();
      if (activity == null) return null;

      // Group rides are recorded as non-race activities.
      activity.Race = false;
      return activity;
    }

    private void SafeInvoke(WeakEvent<EventHandler> callback)
    {
      // Raises the event through ExceptionUtils.SafeInvoke, with this training as the sender and
      // empty args.
      PeldaRia.Utils.ExceptionUtils.SafeInvoke(callback, new object[] { this, EventArgs.Empty });
    }

    public override MainTrainingActivityAnalyticsData GetAnalyticsData()
    {
      var data = base.GetAnalyticsData();
      data.EventId = GroupRide?.Id;
      data.TrainingType = AnalyticTrainingType.GroupRide;
      return data;
    }
  }
}
