using System.Threading.Tasks;

namespace Sydenor.Backend.AnalyticsNew
{
    /// <summary>
    /// The ride_next_interaction event: what the rider did with the offer to ride the next route.
    /// </summary>
    public class RideNextAnalytics : SimpleAnalyticsBase
    {
        public enum ActionType
        {
            FailedToShowDialog,
            DeclineViaClick,
            AcceptViaClick,
            AcceptViaPedalling
        }

        public RideNextAnalytics(IAnalyticEventManager analyticEventManager)
            : base(analyticEventManager, AnalyticConstants.RideNext.EventName)
        {
        }

        public RideNextAnalytics SetActionType(ActionType actionType, bool confirmed, int routeId)
        {
            eventDataCollector.WithParameterValue(AnalyticConstants.RideNext.ActionTypeParameterName, actionType.ToString());
            eventDataCollector.WithParameterValue(AnalyticConstants.RideNext.ConfirmedParameterName, confirmed);
            eventDataCollector.WithParameterValue(AnalyticConstants.RideNext.RouteIdParameterName, routeId);
            return this;
        }

        /// <summary>
        /// Sends only after SetActionType has given the action.
        /// </summary>
        public override async Task Send()
        {
            if (eventDataCollector.ContainParams(AnalyticConstants.RideNext.ActionTypeParameterName))
            {
                await eventDataCollector.SendAsync();
            }
        }
    }
}
