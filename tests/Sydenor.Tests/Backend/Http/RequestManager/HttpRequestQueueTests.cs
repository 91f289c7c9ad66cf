/*
 * Checks that an HttpRequestQueue with one slot does not lose the slot to a cancelled request.
 * Three HeldOperations are queued; the first holds the slot until the test gives it an answer. The
 * second is cancelled while it waits, so its task fails without it ever being sent, and once the
 * first is answered the third gets the slot.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Login;
using Xunit;

namespace Sydenor.Tests.Backend.Http.RequestManager
{
    /// <summary>
    /// How a queue with one free slot hands the slot on.
    /// </summary>
    public class HttpRequestQueueTests
    {
        [Fact]
        public async Task ACancelledWaitingRequestGivesItsTurnToTheOneBehindIt()
        {
            // The queue has room for one running request, so the other two must wait.
            var queue = new HttpRequestQueue(QueueId.NetworkChecking, 1, new HttpClient());
            var cancels = new CancellationTokenSource();
            var running = new HeldOperation(CancellationToken.None);
            var cancelled = new HeldOperation(cancels.Token);
            var behind = new HeldOperation(CancellationToken.None);

            Task<HttpResponseMessage> first = queue.AddOperation(running);
            Task<HttpResponseMessage> second = queue.AddOperation(cancelled);
            Task<HttpResponseMessage> third = queue.AddOperation(behind);
            cancels.Cancel();
            // The cancelled request fails while still waiting, before the running one is answered.
            await Assert.ThrowsAsync<OperationCanceledException>(() => second);

            running.Answer.SetResult(new HttpResponseMessage());
            await first;
            behind.Answer.SetResult(new HttpResponseMessage());
            // The timeout keeps the test from hanging if the slot is never handed on to the third
            // request.
            await third.WaitAsync(TimeSpan.FromSeconds(5));
            // The cancelled request never reached SendAsync.
            Assert.False(cancelled.Sent);
        }

        /// <summary>
        /// A request whose answer comes when the test gives it.
        /// </summary>
        private sealed class HeldOperation : IHttpRequestOperation
        {
            public HeldOperation(CancellationToken token)
            {
                CancellationToken = token;
            }

            /// <summary>
            /// Continuations run asynchronously, so SetResult returns to the test instead of
            /// running the queue's follow-up work inline.
            /// </summary>
            public TaskCompletionSource<HttpResponseMessage> Answer { get; } = new TaskCompletionSource<HttpResponseMessage>(TaskCreationOptions.RunContinuationsAsynchronously);

            /// <summary>
            /// Set by SendAsync, so it shows whether the queue ever sent this request.
            /// </summary>
            public bool Sent { get; private set; }

            public CancellationToken CancellationToken { get; }

            public bool IsCancelled => CancellationToken.IsCancellationRequested;

            public IOAuthTokenContainer TokenContainer { get; set; }

            public string GetRequestId()
            {
                return "held";
            }

            /// <summary>
            /// The task completes only when the test sets Answer.
            /// </summary>
            public Task<HttpResponseMessage> SendAsync(HttpClient httpClient)
            {
                Sent = true;
                return Answer.Task;
            }
        }
    }
}
