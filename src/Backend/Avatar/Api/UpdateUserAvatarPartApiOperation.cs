/*
 * Defines a PUT to the same part path that the POST operation uses, with the colour as the JSON
 * body; success is reported as a bool, not a parsed setup.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Avatar.Api
{
    public class UpdateUserAvatarPartApiOperation : BaseAuthApiGatewayOperation<bool>
    {
        private const string Path = "/avatars/parts/{0}";

        public UpdateUserAvatarPartApiOperation(string partId, string colorHex, CancellationToken cancellationToken = default): base(HttpMethod.Put, string.Format(Path, partId), cancellationToken)
        {
            SetJsonPayloadBody(colorHex);
        }
        
        protected override Task<bool> ParseResponseAsync(HttpResponseMessage response)
        {
            // True only for a non-null response with a success status; the content is ignored.
            return Task.FromResult(response is {IsSuccessStatusCode: true});
        }
    }
}
