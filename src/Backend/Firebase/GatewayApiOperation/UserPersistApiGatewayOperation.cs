/*
 * Sends a POST to /auth/persist through the auth gateway base, with an exponential-delay retry
 * policy, and reads the reply into UserPersistResult.
 */
using System.Net.Http;
using System.Threading;
using JetBrains.Annotations;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;

namespace Sydenor.Backend.Firebase.GatewayApiOperation
{
    public class UserPersistApiGatewayOperation : BaseAuthApiGatewayOperation<UserPersistResult>
    {
        private const string Path = "/auth/persist";

        public UserPersistApiGatewayOperation(CancellationToken ct = default)
            : base(HttpMethod.Post,
                   Path,
                   HttpCompletionOption.ResponseContentRead,
                   new RetryHttpRequestAsyncPolicy.Builder()
                       .WithExponentialDelay(3, 2)
                       .Build(),
                   ct)
        { }
    }

    [UsedImplicitly]
    public class UserPersistResult
    {
        /// <summary>
        /// The JSON key "persistenceToken" fills PersistentToken.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "persistenceToken")]
        public string PersistentToken { get; set; }
    }
}
