/*
 * Defines a PUT to one preset's path that sends the colour as the JSON body and reports the
 * outcome as a bool instead of parsing a reply body.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Avatar.Api
{
    public class SetUserPresetApiOperation : BaseAuthApiGatewayOperation<bool>
    {
        private const string EndpointPath = "/avatars/presets/{0}";
        public SetUserPresetApiOperation(string presetId, string color, CancellationToken cancellationToken = default): base(HttpMethod.Put, string.Format(EndpointPath, presetId), cancellationToken)
        {
            SetJsonPayloadBody(color);
        }

        protected override Task<bool> ParseResponseAsync(HttpResponseMessage response)
        {
            // A null response or a non-success status gives false, and the response body is never
            // read.
            return Task.FromResult(response is {IsSuccessStatusCode: true});
        }
    }
}
