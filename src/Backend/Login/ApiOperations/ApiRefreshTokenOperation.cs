/*
 * Trades a refresh token for a new OAuth2 token. It posts a form body with grant_type
 * refresh_token, the client credentials and the login scope to the access-token endpoint of
 * BaseTokenOperation, which also parses the reply.
 */
using System.Collections.Generic;
using System.Threading;

using PeldaRia.Utils.Security;

namespace Sydenor.Backend.Login.ApiOperations {

    public class ApiRefreshTokenOperation : BaseTokenOperation {

        public ApiRefreshTokenOperation(string refreshToken, CancellationToken cancellationToken = default) :
                base(cancellationToken) {

            Dictionary<string, string> requestData = new Dictionary<string, string> {
                ["grant_type"] = "refresh_token",
                ["refresh_token"] = refreshToken,
                ["client_id"] = "CLIENT_ID_PLACEHOLDER",
                ["client_secret"] = SimpleCryptor.DecryptAscii(ClientSecret),
                ["scope"] = Scope
            };
            SetUrlFormBody(requestData);
        }
    }
}
