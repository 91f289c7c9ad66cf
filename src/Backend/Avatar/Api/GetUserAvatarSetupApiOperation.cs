/*
 * Defines a GET for one user's avatar setup. string.Format puts the uid into the path, so "abc"
 * yields /avatars/abc, and the reply is parsed as a UserAvatarSetup.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Avatar.Model;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Avatar.Api
{
    public class GetUserAvatarSetupApiOperation : BaseAuthApiGatewayOperation<UserAvatarSetup>
    {
        private const string RequestPath = "/avatars/{0}";
        public GetUserAvatarSetupApiOperation(string firebaseUid, CancellationToken cancellationToken = default): base(HttpMethod.Get, string.Format(RequestPath, firebaseUid), cancellationToken)
        {
        }
    }
}
