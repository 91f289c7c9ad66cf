/*
 * Owns the shared HttpClient and the OAuth2 configuration, and holds the OAuth2 client that token
 * calls use. The client is rebuilt rather than changed: it is created without a refresh service at
 * construction and on Logout, and with one after SetOAuthClient. Every swap and read of it goes
 * through one lock. It also chooses the cancellation token an operation runs under.
 */
using System.Net.Http;
using System.Threading;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Common.Cancellation;
using Sydenor.Backend.Http;
using Sydenor.Backend.Login;
using Sydenor.Backend.Settings;
using PeldaRia.Utils.Security;
using Debug = UnityEngine.Debug;

namespace Sydenor.Backend.Api
{
    public class ApiManager
    {
        public const string ClientId = "YOUR_CLIENT_ID";
        /// <summary>
        /// Kept encrypted here and decrypted by SimpleCryptor only when the configuration is built.
        /// </summary>
        private const string ClientSecret = "YOUR_ENCRYPTED_CLIENT_SECRET";

        public OAuth2Config Config { get; private set; }

        private readonly IOAuthTokenService oAuthTokenService;
        private readonly ICancellationTokenProvider cancellationTokenProvider;
        private readonly HttpClient httpClient;
        private OAuth2Client oAuthClient;
        private readonly object oAuthLock = new object();

        public ApiManager(IHttpClientFactory factory, IOAuthTokenService oAuthTokenService,
            ICancellationTokenProvider cancellationTokenProvider)
        {
            this.oAuthTokenService = oAuthTokenService;
            this.cancellationTokenProvider = cancellationTokenProvider;
            
            // Config and httpClient must be assigned before CreateOAuthClient, which passes both
            // to the new client.
            Config = CreateConfig();
            httpClient = factory.CreateWithUA();
            CreateOAuthClient();
        }
        
        public OAuth2Client GetOAuthClient()
        {
            lock (oAuthLock)
            {
                return oAuthClient;
            }
        }

        public HttpClient GetHttpClient()
        {
            return httpClient;
        }
        
        public void SetOAuthClient(IUserRefreshService userRefreshService)
        {
            CreateOAuthClient(userRefreshService);
        }

        public void Logout()
        {
            // Requests already in flight on the shared HttpClient are cancelled before the client
            // is replaced by one without a refresh service.
            httpClient.CancelPendingRequests();
            CreateOAuthClient();
        }

        private OAuth2Client CreateOAuthClient(IUserRefreshService userRefreshService = null)
        {
            lock (oAuthLock)
            {
                oAuthClient = new OAuth2Client(httpClient, Config, userRefreshService, oAuthTokenService);
                return oAuthClient;
            }
        }

        /// <summary>
        /// An explicit token wins; CancellationToken.None, which equals default, falls through, so
        /// an operation built with default ct gets the provider's user-operation token for auth
        /// requests and its general operation token otherwise.
        /// </summary>
        public CancellationToken ProcessOperationCancellationToken(CancellationToken explicitToken, bool isAuthRequest)
        {
            if (explicitToken != CancellationToken.None)
                return explicitToken;

            if (isAuthRequest)
            {
                return cancellationTokenProvider.GetUserOperationToken();
            }
            return cancellationTokenProvider.GetOperationToken();
        }
        
        private static OAuth2Config CreateConfig()
        {
            OAuth2Config config = new OAuth2Config
            {
                ServerUri = AppConfig.ApiUrl,
                AccessTokenUri = "oauth2/access-token",
                ClientId = ClientId,
                ClientSecret = SimpleCryptor.DecryptAscii(ClientSecret),
                Scope = "login"
            };

            return config;
        }
    }
}
