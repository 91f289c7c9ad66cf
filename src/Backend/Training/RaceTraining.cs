/*
 * Event training for a race. It shows the main rider's real name when the race is external,
 * exposes the event data as OnlineRace, and tags analytics with the event id and the Race type.
 */
using System;
using Sydenor.Backend.Event;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training.Analytics;
using Sydenor.Backend.Training.Riders;

namespace Sydenor.Backend.Training
{
  public class RaceTraining : EventTraining
  {
    public RaceTraining(RouteRider rider, Guid trainingSessionId, RouteDetailData? route, EventData eventData)
      : base(rider, trainingSessionId, route, eventData)
    {
      MainRider.UseRealName = OnlineRace.IsExternal();
    }

    public EventData OnlineRace => eventData;

    public override MainTrainingActivityAnalyticsData GetAnalyticsData()
    {
      var data = base.GetAnalyticsData();
      data.EventId = OnlineRace?.Id;
      data.TrainingType = AnalyticTrainingType.Race;
      return data;
    }
  }
}
