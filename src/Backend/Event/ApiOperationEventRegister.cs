using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Event
{
    /// <summary>
    /// Registers the user for an event: POST with eventid and, when set, password.
    /// </summary>
    public class ApiOperationEventRegister : ApiOperation
    {
        private readonly int eventId;

        public ApiOperationEventRegister(int eventId)
        {
            this.eventId = eventId;
        }

        /// <summary>
        /// Password of a protected event; null or empty sends none.
        /// </summary>
        public string Password { get; set; }

        protected override string Uri => "/event/register";

        protected override HttpMethod HttpMethod => HttpMethod.Post;

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            p["eventid"] = eventId.ToString(CultureInfo.InvariantCulture);
            if (!string.IsNullOrEmpty(Password))
            {
                p["password"] = Password;
            }
        }
    }
}
