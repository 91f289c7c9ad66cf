// Wire format of the legacy API's OAuth2 token endpoint; the servers' stand-in keeps to the same.
// - POST to Config.ServerUri + Config.AccessTokenUri, i.e. AppConfig.ApiUrl + "oauth2/access-token",
//   with an application/x-www-form-urlencoded body (UTF-8, percent-encoded), Accept: application/json.
//   Password grant: grant_type=password, username, password, client_id, client_secret, scope=login.
//   Refresh grant: grant_type=refresh_token, refresh_token, client_id, client_secret, scope=login.
//   client_id/client_secret are ApiManager's (password grant with a config, sign-up) or
//   BaseTokenOperation's (refresh grant, password grant without a config): the server takes both.
// - Success: 200 with {"access_token": "...", "refresh_token": "...", "expires_in": 3600,
//   "token_type": "Bearer"}. Another token_type or no access_token gives no token (null).
//   expires_in is not read: a token counts as valid for one hour after it arrives (one minute with
//   AppConfig.AlwaysRefreshToken), so the server gives at least 3600.
// - Failure: 400 or 401 with {"error": "...", "error_description": "..."} (OAuth2Error), turned
//   into exceptions by BaseHttpApiOperation: invalid_client -> OAuth2InvalidClientException (this app
//   version is refused: forced logout); invalid_grant -> OAuth2InvalidGrantException (sign in
//   again), with PasswordResetRequired when the description is PASSWORD_RESET_REQUIRED; an
//   invalid_grant described EMAIL_NOT_FOUND, INVALID_PASSWORD, USER_DISABLED or
//   TOO_MANY_ATTEMPTS_TRY_LATER -> OAuth2ErrorException with that description as its code (wrong
//   credentials, no renewal); any other error -> OAuth2ErrorException. A 401 without such a body is
//   an invalid grant; other failures ApiWrongResponseException.
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Login;
using Sydenor.Backend.Login.ApiOperations;

namespace Sydenor.Backend.Api.OAuth2
{
    /// <summary>
    /// Asks the token endpoint for the app's OAuth2 tokens. A token it gets is kept by the token
    /// service, which refreshes it through this client before it expires.
    /// </summary>
    public class OAuth2Client : IUserRefreshService
    {
        private readonly HttpClient httpClient;
        private readonly IUserRefreshService userRefreshService;

        /// <param name="userRefreshService">null refreshes with the refresh grant of the token endpoint</param>
        public OAuth2Client(HttpClient httpClient, OAuth2Config config, IUserRefreshService userRefreshService,
            IOAuthTokenService oAuthTokenService)
        {
            this.httpClient = httpClient ?? throw new ArgumentNullException(nameof(httpClient));
            Config = config ?? throw new ArgumentNullException(nameof(config));
            this.userRefreshService = userRefreshService;
        }

        public OAuth2Config Config { get; }

        /// <summary>
        /// New tokens for the refresh token, from the refresh service given at construction, else
        /// from the refresh grant. The caller keeps the result.
        /// </summary>
        public async Task<OAuth2Token> Refresh(string refreshToken, CancellationToken ct = default)
        {
            if (userRefreshService != null)
            {
                return await userRefreshService.Refresh(refreshToken, ct).ConfigureAwait(false);
            }

            if (string.IsNullOrEmpty(refreshToken))
            {
                throw new OAuth2InvalidGrantException("No refresh token.");
            }

            return await new ApiRefreshTokenOperation(refreshToken, ct).SendDirectlyAsync(httpClient).ConfigureAwait(false);
        }
    }
}
