/*
 * Saves a login as its refresh token and restores or renews it by sending an
 * ApiRefreshTokenOperation directly on an HttpClient that this service creates from the
 * IoC-provided factory. GetRestoredUser is a Refresh with no cancellation, so the persist token
 * from GetPersistToken is simply the refresh token.
 */
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using JetBrains.Annotations;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Http;
using Sydenor.Backend.Login.ApiOperations;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using PeldaRia.Logging;

namespace Sydenor.Backend.Login
{
    [UsedImplicitly]
    public class BasicUserPersistService : IUserPersistService,
        IUserRefreshService
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();
        private readonly HttpClient internalHttpClient;

        /// <summary>
        /// Debug output needs both the logger's debug level and the DebugUserAuth config flag.
        /// </summary>
        private static bool IsDebugLoggingEnabled => log.IsDebugEnabled && AppConfig.DebugUserAuth;

        public BasicUserPersistService()
        {
            var httpFactory = IoC.Get<IHttpClientFactory>();

            internalHttpClient = httpFactory.CreateWithUA(null);
        }

        public Task<string> GetPersistToken(OAuth2Token token)
        {
            // A null token gives a completed task with a null result, not an exception.
            return Task.FromResult(token?.RefreshToken);
        }

        public async Task<OAuth2Token> GetRestoredUser(string persistToken)
        {
            return await Refresh(persistToken, CancellationToken.None);
        }

        public async Task<OAuth2Token> Refresh(string refreshToken, CancellationToken ct)
        {
            if (IsDebugLoggingEnabled)
            {
                log.Debug("Try to refresh login token.");
            }
            
            var loginOperation = new ApiRefreshTokenOperation(refreshToken, ct);
            var result = await loginOperation.SendDirectlyAsync(internalHttpClient);

            return result;
        }
    }
}
