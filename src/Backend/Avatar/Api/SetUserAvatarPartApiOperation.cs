/*
 * Defines a POST to one part's path, sending the colour string as the JSON body, with the reply
 * parsed as a UserAvatarSetup. The body is set in the constructor, so each instance is bound to
 * one part and colour.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Avatar.Api
{
    public class SetUserAvatarPartApiOperation : BaseAuthApiGatewayOperation<UserAvatarSetup>
    {
        private const string Path = "/avatars/parts/{0}";

        public SetUserAvatarPartApiOperation(string partId, string colorHex, CancellationToken cancellationToken = default): base(HttpMethod.Post, string.Format(Path, partId), cancellationToken)
        {
            SetJsonPayloadBody(colorHex);
        }
    }
}
