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
