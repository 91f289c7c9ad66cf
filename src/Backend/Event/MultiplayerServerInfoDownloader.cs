/*
 * Fetches the multiplayer server for a route or an online race. Both public methods build the same
 * gateway operation, with only the route id or only the event id, and hand it to Download.
 * Download sends it on the service-request queue and returns null on an empty answer or on any
 * exception. In a config that sets it, the connection limitation is overridden.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using PeldaRia.Logging;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User.Settings;

namespace Sydenor.Backend.Event
{
    /// <summary>
    /// Downloads the multiplayer server of a route or an online race. Any failure gives null.
    /// </summary>
    public static class MultiplayerServerInfoDownloader
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(MultiplayerServerInfoDownloader));

        public static Task<MultiplayerServerInfo> GetRoute(SportProfile sport, int routeId, CancellationToken token)
        {
            // The event id stays null for a route; GetOnlineRace does the reverse.
            return Download(new ApiGatewayOperationGetMultiplayerServer(sport, routeId, null, token), $"route {routeId}");
        }

        public static Task<MultiplayerServerInfo> GetOnlineRace(SportProfile sport, int eventId, CancellationToken token)
        {
            return Download(new ApiGatewayOperationGetMultiplayerServer(sport, null, eventId, token), $"online race {eventId}");
        }

        /// <summary>
        /// A debug build may fake the connection limitation from the config.
        /// </summary>
        private static async Task<MultiplayerServerInfo> Download(ApiGatewayOperationGetMultiplayerServer operation, string what)
        {
            try
            {
                var requestManager = IoC.Get<HttpRequestManager>();
                // ConfigureAwait(false) lets the rest run without returning to the caller's
                // context.
                var info = await operation.SendAsync(requestManager, QueueId.ServiceRequests).ConfigureAwait(false);
                // An answer without a connection string counts as no server.
                if (info == null || string.IsNullOrEmpty(info.ConnectionString))
                {
                    log.Warn($"Multiplayer server info of {what} is empty");
                    return null;
                }

                var fakeLimitation = AppConfig.FakeMultiplayerConnectionLimitation;
                if (fakeLimitation.HasValue)
                {
                    // A configured value replaces the limitation the server sent.
                    info.ConnectionLimitation = fakeLimitation.Value;
                }

                return info;
            }
            catch (Exception e)
            {
                log.Warn(e, $"Multiplayer server info of {what} can not be downloaded: {e.Message}");
                return null;
            }
        }
    }
}
