/*
 * Routes HTTP operations to named queues, each with its own HttpClient from the factory and its
 * own limit on concurrent requests: Main is effectively unlimited at int.MaxValue, Videos allows 2
 * and NetworkChecking 1. Plain and authenticated traffic use separate queue sets, and Activities
 * exists only among the auth queues, which only the auth overload searches. The operation's type
 * picks the overload, and that decides what is attached. Auth operations get a token container and
 * cancellation tokens, API operations get the general operation token, and raw request operations
 * go straight to a plain queue.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using AiUnity.NLog.Core;
using JetBrains.Annotations;
using PeldaRia.Logging;
using PeldaRia.Utils;
using Sydenor.Backend.Common.Cancellation;
using Sydenor.Backend.Login;

namespace Sydenor.Backend.Http.RequestManager
{
    ///<summary>
    ///Manage request to API (based on enqueue operation)
    ///selects the right request queue, executes the operation depending on the given operation queues, are prioritized, for example:
    ///videos - 2, panoramas - 10 ...
    /// </summary>
    [UsedImplicitly]
    public class HttpRequestManager
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();
        
        private readonly Dictionary<QueueId, HttpRequestQueue> queues;
        private readonly Dictionary<QueueId, HttpRequestQueue> authQueues;
        private readonly IOAuthTokenProvider oAuthTokenProvider;
        private readonly ICancellationTokenProvider cancellationTokenProvider;

        public HttpRequestManager(IHttpClientFactory factory, IOAuthTokenProvider oAuthTokenProvider, ICancellationTokenProvider cancellationTokenProvider)
        {
            queues = new Dictionary<QueueId, HttpRequestQueue>();
            authQueues = new Dictionary<QueueId, HttpRequestQueue>();
            this.oAuthTokenProvider = oAuthTokenProvider;
            this.cancellationTokenProvider = cancellationTokenProvider;

            // Adding the same QueueId twice to one set throws ArgumentException.
            AddQueue(QueueId.Main, int.MaxValue, factory.CreateWithUA());
            AddQueue(QueueId.Videos, 2, factory.CreateWithUA());
            AddQueue(QueueId.Jerseys, 10, factory.CreateWithUA());
            AddQueue(QueueId.Models, 10, factory.CreateWithUA());
            AddQueue(QueueId.Panoramas, 10, factory.CreateWithUA());
            AddQueue(QueueId.ServiceRequests, 5, factory.CreateWithUA());
            AddQueue(QueueId.NetworkChecking, 1, factory.CreateWithUA());
            
            AddAuthQueue(QueueId.Main, int.MaxValue, factory.CreateWithUA());
            AddAuthQueue(QueueId.ServiceRequests, 5, factory.CreateWithUA());
            AddAuthQueue(QueueId.Activities, 5, factory.CreateWithUA());
        }

        public async Task<HttpResponseMessage> AddOperation(IAuthApiGatewayOperation operation, QueueId queueId)
        {
            // The operation receives the user-operation token here and then the general operation
            // token in AddOperationInternal.
            var userOperationToken = cancellationTokenProvider.GetUserOperationToken();
            operation.GetAuthHttpOperation(oAuthTokenProvider.GetTokenContainer(userOperationToken));
            operation.SetCancellationToken(userOperationToken);

            var queue = GetAuthQueue(queueId);
            // Without an auth queue for this id, the call only warns and falls back to the plain
            // queue of the same id; if that is missing too, GetQueue throws ArgumentException.
            if (queue == null)
            {
                log.Warn("Operation {0} is auth type and it should be added to auth queue", operation.GetRequestId());
            }
            
            return await AddOperationInternal(operation, queueId, queue);
        }

        public Task<HttpResponseMessage> AddOperation(IHttpApiOperation operation, QueueId queueId)
        {
            return AddOperationInternal(operation, queueId);
        }

        private Task<HttpResponseMessage> AddOperationInternal(IHttpApiOperation operation, QueueId queueId, HttpRequestQueue queue = null)
        {
            operation.SetCancellationToken(cancellationTokenProvider.GetOperationToken());
            // The explicit queue wins; a null queue means the plain queue for queueId is looked
            // up.
            return (queue ?? GetQueue(queueId)).AddOperation(operation);
        }

        /// <summary>
        /// Raw request operations keep whatever token they were built with, since this overload
        /// sets none.
        /// </summary>
        public Task<HttpResponseMessage> AddOperation(IHttpRequestOperation operation, QueueId queueId)
        {
            return GetQueue(queueId).AddOperation(operation);
        }

        private void AddQueue(QueueId queueId, int concurrentRequestLimit, HttpClient client)
        {
            if (queues.ContainsKey(queueId))
            {
                throw new ArgumentException($"Download queue {queueId} has already been added.", nameof(queueId));
            }

            queues.Add(queueId, new HttpRequestQueue(queueId, concurrentRequestLimit, client));
        }

        private void AddAuthQueue(QueueId queueId, int concurrentRequestLimit, HttpClient client)
        {
            if (authQueues.ContainsKey(queueId))
            {
                throw new ArgumentException($"Download queue {queueId} has already been added.", nameof(queueId));
            }

            authQueues.Add(queueId, new HttpRequestQueue(queueId, concurrentRequestLimit, client));
        }

        private HttpRequestQueue GetQueue(QueueId queueId)
        {
            if (!queues.ContainsKey(queueId))
            {
                // Unknown ids, including Activities, which has only an auth queue, throw
                // ArgumentException.
                throw new ArgumentException($"Queue {queueId} not found.", nameof(queueId));
            }

            return queues[queueId];
        }

        [CanBeNull]
        private HttpRequestQueue GetAuthQueue(QueueId queueId)
        {
            // Returns null for ids with no auth queue, such as Videos.
            return authQueues.GetValueOrDefault(queueId);
        }
    }
}
