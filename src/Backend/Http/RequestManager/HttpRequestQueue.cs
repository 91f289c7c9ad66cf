/*
 * Limits how many operations run at once on one HttpClient. AddOperation puts a handle in a FIFO
 * queue and waits on its DequeueEvent. Check runs after every enqueue and every finish, and while
 * the running count is below ConcurrentRequestLimit it moves at most one waiting handle into
 * runningRequests and signals it. The woken caller sends the request, then RemoveAndCheck frees
 * its slot and lets the next one start. runningRequests doubles as the lock guarding both the
 * count and the dequeue.
 */
using AiUnity.NLog.Core;
using JetBrains.Annotations;
using PeldaRia.Logging;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Utils.Threading;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Sydenor.Backend.Http.RequestManager
{
    /// <summary>
    /// Queue to API operations. Operate operation, prioritize etc.
    /// </summary>
    public class HttpRequestQueue
    {
        private static readonly NLogger log = SydenorLogger.GetLogger();

        private static bool Debug => log.IsDebugEnabled && AppConfig.DebugWebRequestManagerOperations;

        private readonly ConcurrentQueue<RequestOperationHandle> queue = new ConcurrentQueue<RequestOperationHandle>();

        private readonly List<RequestOperationHandle> runningRequests = new List<RequestOperationHandle>();

        public HttpRequestQueue(QueueId queueId, int concurrentRequestLimit, HttpClient client)
        {
            QueueId = queueId;
            ConcurrentRequestLimit = concurrentRequestLimit;
            HttpClient = client;
        }

        public QueueId QueueId { get; }

        public int ConcurrentRequestLimit { get; }

        public HttpClient HttpClient { get; }

        public async Task<HttpResponseMessage> AddOperation(IHttpApiOperation operation)
        {
            // With a retry policy, each attempt builds a new request operation through
            // CreateOperation and queues it separately, since a sent request message cannot be
            // sent again.
            if (operation.RetryPolicy.IsNeed)
            {
                return await operation.RetryPolicy.SendRequest(async token =>
                {
                    var newOperation = operation.CreateOperation();
                    return await AddOperation(newOperation);
                });
            }

            return await AddOperation(operation.CreateOperation());
        }

        public async Task<HttpResponseMessage> AddOperation(IHttpRequestOperation operation)
        {
            var handle = new RequestOperationHandle(operation);
            try
            {
                CheckedOperationCancelled(operation);

                if (Debug)
                {
                    log.Debug($"ENQUEUED (queue: {QueueId}): {operation.GetRequestId()}");
                }

                Enqueue(handle);

                // The wait also ends when the operation's token is cancelled, because the handle
                // registers DequeueEvent.Set on it; the check below then throws.
                await handle.DequeueEvent.WaitAsync().ConfigureAwait(false);

                CheckedOperationCancelled(operation);

                if (Debug)
                {
                    log.Debug($"STARTED (queue: {QueueId}): {operation.GetRequestId()}");
                }
                
                var result = await operation.SendAsync(HttpClient).ConfigureAwait(false);

                // Cancellation noticed after the response arrives still throws, so the caller gets
                // OperationCanceledException instead of the result.
                CheckedOperationCancelled(operation);

                RemoveAndCheck(handle);

                return result;
            }
            catch
            {
                // The handle may never have reached runningRequests, e.g. when it was cancelled
                // while waiting. List.Remove then does nothing, and Check still runs to fill any
                // free slot.
                RemoveAndCheck(handle);
                throw;
            }
        }

        private void RemoveAndCheck(RequestOperationHandle operation)
        {
            lock (runningRequests)
            {
                runningRequests.Remove(operation);
            }

            if (Debug)
            {
                log.Debug($"FINISHED (queue: {QueueId}): {operation}");
            }

            Check();
        }

        private void Enqueue(RequestOperationHandle operation)
        {
            queue.Enqueue(operation);

            Check();
        }

        private void Check()
        {
            lock (runningRequests)
            {
                // Example with limit 2: while two are running, a third caller that is enqueued
                // returns here and keeps waiting. When one finishes, RemoveAndCheck drops the
                // count to 1 and that call starts the third.
                if (runningRequests.Count >= ConcurrentRequestLimit)
                {
                    return;
                }

                RequestOperationHandle handle;

                // Cancelled handles are dropped from the queue here without being signalled by
                // Check; their callers were already woken by the token registration.
                do
                {
                    if (!queue.TryDequeue(out handle))
                    {
                        return;
                    }
                }
                while (handle.Operation.IsCancelled);

                runningRequests.Add(handle);

                handle.DequeueEvent.Set();
            }
        }

        private void CheckedOperationCancelled(IRequestOperation operation)
        {
            if (operation.IsCancelled)
            {
                if (Debug)
                {
                    log.Debug($"CANCELLED (queue: {QueueId}): {operation}");
                }

                throw new OperationCanceledException(operation.CancellationToken);
            }
        }

        private class RequestOperationHandle
        {
            public AsyncManualResetEvent DequeueEvent { get; }

            [NotNull]
            public IRequestOperation Operation { get; }

            public RequestOperationHandle([NotNull] IRequestOperation operation)
            {
                Operation = operation;
                DequeueEvent = new AsyncManualResetEvent(false);
                // If the token is already cancelled, Register runs Set at once, so the event
                // starts signalled.
                operation.CancellationToken.Register(DequeueEvent.Set);
            }
        }
    }
}
