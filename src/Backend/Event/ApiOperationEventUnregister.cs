/*
 * Builds the request that cancels the user's registration for one event. The event id, fixed at
 * construction, is sent as the eventid parameter of a POST to the unregister path; the operation
 * returns no parsed result.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Event
{
    /// <summary>
    /// Cancels the user's registration for an event: POST with eventid.
    /// </summary>
    public class ApiOperationEventUnregister : ApiOperation
    {
        private readonly int eventId;

        public ApiOperationEventUnregister(int eventId)
        {
            this.eventId = eventId;
        }

        protected override string Uri => "/event/unregister";

        protected override HttpMethod HttpMethod => HttpMethod.Post;

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            // The invariant culture keeps the number's format the same whatever the user's locale.
            p["eventid"] = eventId.ToString(CultureInfo.InvariantCulture);
        }
    }
}
