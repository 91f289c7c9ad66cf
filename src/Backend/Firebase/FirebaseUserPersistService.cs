/*
 * Keeps a user signed in across sessions through the backend. GetPersistToken asks the backend for
 * a persistence token. GetRestoredUser later exchanges that token for a Firebase custom token and
 * signs in with it through FirebaseAuthAdapter. Refresh delegates to the adapter's Refresh.
 * Persist and restore failures are logged and returned as null, while refresh failures are
 * rethrown as OAuth2InvalidGrantException.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using Sydenor.Backend.Api.OAuth2;
using Sydenor.Backend.Firebase.GatewayApiOperation;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Login;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;

namespace Sydenor.Backend.Firebase
{
    public class FirebaseUserPersistService : IUserPersistService, IUserRefreshService
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();
        private readonly HttpRequestManager requestManager;
        private readonly FirebaseAuthAdapter authAdapter;
        private static bool IsDebugLoggingEnabled => log.IsDebugEnabled && AppConfig.DebugUserAuth;

        public FirebaseUserPersistService(FirebaseAuthAdapter authAdapter)
        {
            // Resolved from the IoC container, so HttpRequestManager must already be registered
            // when this service is constructed.
            requestManager = IoC.Get<HttpRequestManager>();
            this.authAdapter = authAdapter;
        }

        /// <summary>
        /// Returns null when the request throws or the response has no token, so callers treat null
        /// as "no persistence token".
        /// </summary>
        public async Task<string> GetPersistToken(OAuth2Token token)
        {
            if (IsDebugLoggingEnabled)
                log.Debug("Try to persist user access token");

            try {
                var persistOperation = new UserPersistApiGatewayOperation();

                var result = await persistOperation.SendAsync(requestManager, QueueId.ServiceRequests);

                if (IsDebugLoggingEnabled)
                    log.Debug("User access token was persisted");

                return result?.PersistentToken;
            }
            catch (Exception ex) {
                log.Warn(ex, "Persist token cannot be loaded, cause: " + ex.Message);
                return null; // opertaion failed
            }
        }
        
        /// <summary>
        /// Returns null on any failure, or when the response has no custom token.
        /// </summary>
        private async Task<string> RestoreUser(string persistToken)
        {
            if (IsDebugLoggingEnabled)
                log.Debug("Try to restore user persist token");

            try {
                var getOperation = new UserRestoreApiGatewayOperation(persistToken);

                var apiResult = await getOperation.SendAsync(requestManager, QueueId.ServiceRequests);

                if (IsDebugLoggingEnabled)
                    log.Debug($"User persist token was restored {!string.IsNullOrEmpty(apiResult?.CustomToken)}");

                return apiResult?.CustomToken;
            }
            catch (Exception ex) {
                log.Warn(ex, "User restore failed, cause: " + ex.Message);
                return null; // opertaion failed
            }
        }

        /// <summary>
        /// Takes two steps: restore the custom token, then sign in with it. An empty restore result
        /// or a failed sign-in both end in null instead of an exception.
        /// </summary>
        public async Task<OAuth2Token> GetRestoredUser(string persistToken)
        {
            string customToken = await RestoreUser(persistToken);

            if (String.IsNullOrEmpty(customToken))
                return null;
            
            if (IsDebugLoggingEnabled)
                log.Debug("Try to login user by firebase");

            try {
                var token = await authAdapter.LoginByCustomTokenAsync(customToken);

                if (IsDebugLoggingEnabled)
                    log.Debug("User was logged by firebase");

                return token;
            }
            catch (Exception ex) {
                log.Warn(ex, "User logging by firebase failed, cause: " + ex.Message);
                return null; // opertaion failed
            }
        }
        
        /// <summary>
        /// Delegates to the adapter's Refresh. If no user is stored, the adapter returns an empty
        /// token rather than throwing, and that token is passed on unchanged. Exceptions are
        /// rethrown as OAuth2InvalidGrantException carrying the original message.
        /// </summary>
        public async Task<OAuth2Token> Refresh(string refreshToken, CancellationToken ct)
        {
            if (IsDebugLoggingEnabled)
                log.Debug("Try to refresh firebase login token.");

            try {
                return await authAdapter.Refresh();
            }
            catch (Exception ex) {
                log.Warn(ex, $"Firebase refresh token failed, cause: " + ex.Message);
                throw new OAuth2InvalidGrantException(ex.Message, false);
            }
        }
    }
}
