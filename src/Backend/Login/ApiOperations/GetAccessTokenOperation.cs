/*
 * Builds an OAuth2 password-grant token request, posting the username and password with client
 * credentials and scope to the base class's access-token endpoint. One constructor uses the
 * built-in client id, the client secret decrypted with SimpleCryptor and the login scope. The
 * other takes all three values from an OAuth2Config.
 */
using System.Collections.Generic;
using System.Threading;

using PeldaRia.Utils.Security;
using Sydenor.Backend.Api.OAuth2;

namespace Sydenor.Backend.Login.ApiOperations {

    public class GetAccessTokenOperation : BaseTokenOperation {

        public GetAccessTokenOperation(string username, string password, CancellationToken cancellationToken = default) :
                base(cancellationToken) {

            Dictionary<string, string> requestData = new Dictionary<string, string> {
                ["grant_type"] = "password",
                ["username"] = username,
                ["password"] = password,
                ["client_id"] = "CLIENT_ID_PLACEHOLDER",
                ["client_secret"] = SimpleCryptor.DecryptAscii(ClientSecret),
                ["scope"] = Scope
            };
            SetUrlFormBody(requestData);
        }

        /// <summary>
        /// The config values are used as given; the secret is not passed through SimpleCryptor as
        /// it is in the other constructor.
        /// </summary>
        public GetAccessTokenOperation(string username, string password, OAuth2Config config, CancellationToken cancellationToken = default) :
                base(cancellationToken) {

            Dictionary<string, string> requestData = new Dictionary<string, string> {
                ["grant_type"] = "password",
                ["username"] = username,
                ["password"] = password,
                ["client_id"] = config.ClientId,
                ["client_secret"] = config.ClientSecret,
                ["scope"] = config.Scope
            };
            SetUrlFormBody(requestData);
        }
    }
}
