/*
 * Event training that ties the session clock to an event's scheduled start. Start refuses to run
 * until the EventManager has a server time sync. Once started, it records the gap between the
 * actual start and the event start and pushes it to every rider; riders added later get it through
 * AddRider. That gap drives EventTime, which then feeds the activity race time and the analytics
 * DelayedStart.
 */
using System;
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using Caliburn.Micro;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Event;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Training
{
  public abstract class EventTraining : RouteTraining
  {
    private static readonly NLogger log = SydenorLogger.GetLogger();

    protected readonly EventData eventData;
    private readonly EventManager eventManager;

    private double StartTimeOffset { get; set; }

    protected EventTraining(RouteRider rider, Guid trainingSessionId, RouteDetailData route, EventData eventData)
      : base(rider, trainingSessionId, route, true)
    {
      this.eventData = eventData ?? throw new ArgumentNullException(nameof(eventData));

      if (eventData.IsMultiLap)
      {
        SetMultiLap(eventData.Laps);
      }

      eventManager = IoC.Get<EventManager>();
    }

    /// <summary>
    /// Seconds on the event clock, held at 0 while prepared and never negative. For example,
    /// starting 30 s after the event start gives an offset of 30, so at Time 10 this is 40.
    /// Starting 20 s early gives -20, so it stays 0 until Time reaches 20.
    /// </summary>
    public double EventTime => IsPrepared ? 0 : Math.Max(0, StartTimeOffset + Time);
    
    public override bool Start() {
      // DateTime.MinValue means no sync has happened yet. The call asks for one and returns false,
      // so the caller has to call Start again later.
      if (eventManager.SynchronizationDateTimeUtc == DateTime.MinValue) {
        log.Once(this)?.Error("Cannot start training without NTP sync, trying to synchronize");
        eventManager.StartServerTimeSynchronization();
        return false;
      }
      var started = base.Start();
      if (started)
      {
        StartTimeUtc = eventManager.ServerTimeUtc;

        // Positive when the rider joins after the scheduled start and negative when joining early.
        StartTimeOffset = (StartTimeUtc - eventData.StartTimeUtc).TotalSeconds;
        foreach (var rider in AllRiders)
          rider.StartTimeOffset = StartTimeOffset;
      }

      return started;
    }

    protected override void AddRider(IRouteRider rider)
    {
      base.AddRider(rider);
      // Before Start this passes the default offset of 0. Start then overwrites it for all riders.
      rider.StartTimeOffset = StartTimeOffset;
    }

    public override ActivityData? CreateActivity()
    {
      var activity = base.CreateActivity();
      // A null base activity is passed through without adding the event id.
      if (activity == null) return null;
      activity.EventId = eventData.Id;
      return activity;
    }

    protected override ActivityDataBuilder? SetUpActivityDataBuilder()
    {
      var baseActivity = base.SetUpActivityDataBuilder();
      if (baseActivity == null) return null;

      baseActivity
        .SetActivityType(eventData.Type.ToActivityTrainingType())
        .SetDrafting(eventData.Drafting)
        .SetEventId(eventData.Id)
        .SetRaceTime(EventTime);

      return baseActivity;
    }

    public override MainTrainingActivityAnalyticsData GetAnalyticsData()
    {
      var analyticsData = base.GetAnalyticsData();
      analyticsData.DelayedStart = StartTimeOffset;
      return analyticsData;
    }
  }
}
