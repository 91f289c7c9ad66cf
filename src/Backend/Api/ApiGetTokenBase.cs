/*
 * Runs one OAuth2 token request through the ApiManager's current client and turns its failures
 * into the API exception family. A subclass supplies only GetTokenAsync, and SendAsync fetches the
 * client, awaits that call and logs each failure. Invalid-client and invalid-grant errors are
 * rethrown unchanged. Network errors become ApiNetworkException, and cancellation, timeouts and
 * anything else become ApiException, so callers catch only these plus the two OAuth2 types.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Sydenor.Backend.Api.OAuth2;
using PeldaRia.Logging;

namespace Sydenor.Backend.Api
{
    internal abstract class ApiGetTokenBase
    {
        private static NLogger log = SydenorLogger.GetLogger();
        private readonly ApiManager apiManager;

        protected abstract Task<OAuth2Token> GetTokenAsync(OAuth2Client client);

        public ApiGetTokenBase()
        {
            // Resolves ApiManager from the Caliburn.Micro container, so it must be registered
            // before any subclass is constructed.
            apiManager = Caliburn.Micro.IoC.Get<ApiManager>();
        }

        public async Task<OAuth2Token> SendAsync()
        {
            // Read once, so a client swapped by ApiManager during the await does not affect this
            // request or its log lines.
            var client = apiManager.GetOAuthClient();

            OAuth2Token result;
            try
            {
                result = await GetTokenAsync(client);
            }
            catch(OAuth2InvalidClientException e)
            {
                if (log.IsDebugEnabled)
                    log.Debug(e, $"API: {GetLogString(client)} failed to get OAuth token: {e.Message}");
                throw;
            }
            catch(OAuth2InvalidGrantException e)
            {
                if (log.IsDebugEnabled)
                    log.Debug(e, $"API: {GetLogString(client)} failed to get OAuth token: {e.Message}");
                throw;
            }
            catch (HttpRequestException e)
            {
                if (log.IsDebugEnabled)
                    log.Debug(e, $"API: {GetLogString(client)} operation network disconnected error: {e.Message}");
                throw new ApiNetworkException(e.Message, e);
            }
            catch (OperationCanceledException ex)
            {
                // HttpClient reports its own timeout as TaskCanceledException, which derives from
                // OperationCanceledException and so lands here, not in the TimeoutException
                // branch.
                if (log.IsDebugEnabled)
                    log.Debug(ex, $"API: {GetLogString(client)} operation cancelled.");
                throw new ApiException(ex.Message, ex);
            }
            catch (TimeoutException te)
            {
                log.Warn($"API: {GetLogString(client)} operation timeout.");
                throw new ApiException(te.Message, te);
            }
            catch (Exception ex)
            {
                log.Warn(ex, $"API {GetLogString(client)} unknown network error.");
                throw new ApiException("Unknown network error.", ex);
            }

            // A null token with no exception counts as a bad response rather than being returned.
            if (result == null)
            {
                throw new ApiException("Wrong server response or network error.");
            }
            return result;
        }

        private string GetLogString(OAuth2Client client)
        {
            return $"Client - GetType().Name - URI {new Uri(client.Config.ServerUri, client.Config.AccessTokenUri)}";
        }
        
    }
}
