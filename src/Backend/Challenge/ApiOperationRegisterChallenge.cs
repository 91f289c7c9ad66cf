/*
 * Registers the user for one challenge by sending its id as the "challengeid" parameter in a POST
 * to "/challenge/register".
 */
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using Sydenor.Backend.Api;

namespace Sydenor.Backend.Challenge
{
    /// <summary>
    /// Registers the user for a challenge: POST with challengeid.
    /// </summary>
    public class ApiOperationRegisterChallenge : ApiOperation
    {
        private readonly int challengeId;

        public ApiOperationRegisterChallenge(int challengeId)
        {
            this.challengeId = challengeId;
        }

        protected override string Uri => "/challenge/register";

        protected override HttpMethod HttpMethod => HttpMethod.Post;

        protected override void SetUpParameters(IDictionary<string, string> p)
        {
            // Invariant culture keeps the id as plain ASCII digits whatever the user's locale is.
            p["challengeid"] = challengeId.ToString(CultureInfo.InvariantCulture);
        }
    }
}
