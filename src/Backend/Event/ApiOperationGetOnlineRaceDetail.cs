using System.Collections.Generic;
using System.Globalization;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Event
{
    /// <summary>
    /// Fetches one race with its riders: parameter raceid; the result is an event object (see
    /// EventDataFactory).
    /// </summary>
    public class ApiOperationGetOnlineRaceDetail : ApiOperation<EventData>
    {
        private readonly int raceId;

        public ApiOperationGetOnlineRaceDetail(int raceId)
        {
            this.raceId = raceId;
        }

        protected override string Uri => "/event/race/detail";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["raceid"] = raceId.ToString(CultureInfo.InvariantCulture);
        }

        protected override EventData ParseResultObject(IDictionary<string, object> json)
        {
            return EventDataFactory.ParseEvent(json);
        }
    }
}
