/*
 * Builds HttpClients whose handler chain is TimeoutHandler, then the given handler or a new
 * HttpClientHandler with gzip and deflate decompression, and keeps each client it builds. Dispose
 * cancels pending requests on every client handed out and disposes them; after that, creating a
 * client throws ObjectDisposedException.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using Sydenor.Backend.Settings;
using UnityEngine;

namespace Sydenor.Backend.Http
{
    /// <summary>
    /// Creates the app's HttpClients and disposes them all on Dispose.
    /// </summary>
    public class HttpClientFactory : IHttpClientFactory
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(HttpClientFactory));

        private readonly List<HttpClient> clients = new List<HttpClient>();
        /// <summary>
        /// Read and written only under the clients lock, so creating and disposing clients cannot
        /// interleave.
        /// </summary>
        private bool disposed;

        public HttpClient CreateWithUA(HttpMessageHandler handler = null)
        {
            // A handler passed in is wrapped, not replaced; null means a plain network handler.
            var networkHandler = handler ?? CreateNetworkHandler();
            // A delegating handler given without its inner handler gets the network one.
            if (networkHandler is DelegatingHandler delegating && delegating.InnerHandler == null)
            {
                delegating.InnerHandler = CreateNetworkHandler();
            }

            // Timeouts are per request (TimeoutHandler), so the client itself never times out.
            var client = new HttpClient(new TimeoutHandler(networkHandler))
            {
                Timeout = Timeout.InfiniteTimeSpan
            };

            var userAgent = CreateUserAgent();
            // A value the header parser rejects is logged, and the client is returned without a
            // User-Agent.
            if (!client.DefaultRequestHeaders.UserAgent.TryParseAdd(userAgent))
            {
                log.Warn("Invalid User-Agent: " + userAgent);
            }

            lock (clients)
            {
                // The client is built before this check, so a call that loses the race with
                // Dispose still disposes what it built before throwing.
                if (disposed)
                {
                    client.Dispose();
                    throw new ObjectDisposedException(nameof(HttpClientFactory));
                }

                clients.Add(client);
            }

            return client;
        }

        public void Dispose()
        {
            lock (clients)
            {
                disposed = true;
                foreach (var client in clients)
                {
                    client.CancelPendingRequests();
                    client.Dispose();
                }

                clients.Clear();
            }
        }

        private static HttpMessageHandler CreateNetworkHandler()
        {
            return new HttpClientHandler
            {
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate
            };
        }

        private static string CreateUserAgent()
        {
            // e.g. "Sydenor/1.0.0 (WindowsPlayer)"
            return $"Sydenor/{AppConfig.Version} ({Application.platform})";
        }
    }
}
