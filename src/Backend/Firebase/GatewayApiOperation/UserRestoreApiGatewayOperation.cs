/*
 * Sends a GET to /auth/restore with the persisted token as the "token" query parameter. The
 * resulting CustomToken is what FirebaseUserPersistService uses to sign in to Firebase. Unlike the
 * persist operation, this one uses the plain gateway base and passes null where the persist
 * operation passes a retry policy.
 */
using System.Net.Http;
using System.Threading;
using JetBrains.Annotations;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Firebase.GatewayApiOperation
{
    public class UserRestoreApiGatewayOperation : BaseApiGatewayOperation<UserRestoreResult>
    {
        private const string TokenParamName = "token";

        public UserRestoreApiGatewayOperation(string persistedToken) : base(HttpMethod.Get, "/auth/restore", HttpCompletionOption.ResponseContentRead, null, default(CancellationToken))
        {
            AppendQueryParam(TokenParamName, persistedToken);
        }
    }

    [UsedImplicitly]
    public class UserRestoreResult
    {
        public string CustomToken { get; set; }
    }
}
