using System.Collections.Generic;
using System.Threading;
using Sydenor.Backend.Api.GraphQL;

namespace Sydenor.Backend.Event
{
    /// <summary>
    /// Asks the GraphQL API for the image URL of a race or a group ride; null when the event is
    /// not known.
    /// </summary>
    public class EventImageUrlGraphQLOperation : BaseGraphQLOperation<string>
    {
        private readonly string field;

        public EventImageUrlGraphQLOperation(EventType type, int eventId, CancellationToken token)
            : base(cancellationToken: token)
        {
            field = type == EventType.Race ? "race" : "groupRide";
            SetJsonBody(new Dictionary<string, object>
            {
                ["query"] = "query($id: Int!) { " + field + "(id: $id) { id imageUrl } }",
                ["variables"] = new Dictionary<string, object> { ["id"] = eventId }
            });
        }

        protected override string ParseResultObject(IDictionary<string, object> json)
        {
            return (json[field] as IDictionary<string, object>)?["imageUrl"] as string;
        }
    }
}
