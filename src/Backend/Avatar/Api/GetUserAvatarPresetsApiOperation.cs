/*
 * Defines a GET to the presets path, with the reply parsed as a UserAvatarPresetData array; only
 * the method and path are set here.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Avatar.Api
{
    public class GetUserAvatarPresetsApiOperation : BaseAuthApiGatewayOperation<UserAvatarPresetData[]>
    {
        private const string EndpointPath = "/avatars/presets";
        public GetUserAvatarPresetsApiOperation(CancellationToken cancellationToken = default): base(HttpMethod.Get, EndpointPath, cancellationToken)
        {
        } 
    }
}
