using System;
using System.Collections.Generic;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Event
{
    /// <summary>
    /// Lists events by the filter's parameters (see ApiEventFilter); the result is a JSON array of
    /// events (see EventDataFactory).
    /// </summary>
    public class ApiOperationGetEventsList : ApiOperation<List<EventData>>
    {
        private readonly ApiEventFilter filter;

        public ApiOperationGetEventsList(ApiEventFilter filter)
        {
            this.filter = filter ?? throw new ArgumentNullException(nameof(filter));
        }

        protected override string Uri => "/event/list";

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            filter.SetUpParameters(p);
        }

        protected override List<EventData> ParseResultArray(IList<object> json)
        {
            return EventDataFactory.ParseEventList(json);
        }
    }
}
