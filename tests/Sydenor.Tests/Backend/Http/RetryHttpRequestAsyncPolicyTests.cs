/*
 * Checks RetryHttpRequestAsyncPolicy: which failures are tried again, how many times, how long it
 * waits in between, and what is returned or thrown at the end. The first argument of each delay
 * setting is the number of retries, so 1 allows two tries; the second is the delay in seconds, 0
 * keeping the tests fast.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Sydenor.Backend.Http;
using Xunit;

namespace Sydenor.Tests.Backend.Http
{
    public class RetryHttpRequestAsyncPolicyTests
    {
        [Fact]
        public async Task NetworkErrorsAndTransientStatusesAreTriedAgainUpToTheCountAndTheLastAnswerReturned()
        {
            // One retry allows two tries in all.
            var policy = new RetryHttpRequestAsyncPolicy.Builder().WithConstDelay(1, 0).Build();
            var answers = new Queue<Func<HttpResponseMessage>>(new Func<HttpResponseMessage>[]
            {
                () => throw new HttpRequestException("down"),
                () => new HttpResponseMessage(HttpStatusCode.BadGateway),
                () => new HttpResponseMessage(HttpStatusCode.OK)
            });

            // The first try throws a network error, and the second gets a transient 502; no
            // retries are left, so the 502 is returned and the OK answer stays queued.
            HttpResponseMessage response = await policy.SendRequest(token => Task.FromResult(answers.Dequeue()()));

            Assert.Equal(HttpStatusCode.BadGateway, response.StatusCode);
            Assert.Single(answers);
        }

        [Theory]
        [InlineData(false, 1)]
        [InlineData(true, 3)]
        public async Task OtherStatusesAreAnsweredAtOnceUnlessMadeTransient(bool customTransient, int expectedTries)
        {
            // Two retries allow three tries in all.
            var builder = new RetryHttpRequestAsyncPolicy.Builder().WithConstDelay(2, 0);
            if (customTransient)
            {
                // NotFound is not retried by default; adding it as transient gives three tries
                // instead of one.
                builder.WithCustomTransientHttpStatus(HttpStatusCode.NotFound);
            }
            int tries = 0;

            HttpResponseMessage response = await builder.Build().SendRequest(token =>
            {
                tries++;
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.NotFound));
            });

            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
            Assert.Equal(expectedTries, tries);
        }

        [Theory]
        [InlineData(typeof(HttpRequestException), 2)]
        [InlineData(typeof(InvalidOperationException), 1)]
        public async Task ErrorOfTheLastTryAndAnyOtherErrorAreThrown(Type errorType, int expectedTries)
        {
            var policy = new RetryHttpRequestAsyncPolicy.Builder().WithConstDelay(1, 0).Build();
            int tries = 0;

            Exception error = await Record.ExceptionAsync(() => policy.SendRequest(token =>
            {
                tries++;
                // A network error is tried once more and then thrown; any other error is thrown
                // after the first try.
                throw (Exception)Activator.CreateInstance(errorType, "failed");
            }));

            Assert.IsType(errorType, error);
            Assert.Equal(expectedTries, tries);
        }

        [Fact]
        public async Task ExponentialDelayDoublesFromTheBaseDelay()
        {
            // Two retries with a base of one second: about 1 s before the second try and about 2 s
            // before the third.
            var policy = new RetryHttpRequestAsyncPolicy.Builder().WithExponentialDelay(2, 1).Build();
            var clock = Stopwatch.StartNew();
            var tries = new List<double>();

            await policy.SendRequest(token =>
            {
                tries.Add(clock.Elapsed.TotalSeconds);
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.ServiceUnavailable));
            });

            Assert.Equal(3, tries.Count);
            // The ranges leave room for scheduling delays around the 1 s and 2 s waits.
            Assert.InRange(tries[1] - tries[0], 0.95, 1.9);
            Assert.InRange(tries[2] - tries[1], 1.95, 3.5);
        }

        [Fact]
        public async Task CancellationWhileWaitingEndsTheRetries()
        {
            // The ten-second wait after the first try is cut short when the token cancels at 200
            // ms.
            var policy = new RetryHttpRequestAsyncPolicy.Builder().WithConstDelay(3, 10).Build();
            int tries = 0;
            var cancel = new CancellationTokenSource(TimeSpan.FromMilliseconds(200));

            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => policy.SendRequest(token =>
            {
                tries++;
                return Task.FromResult(new HttpResponseMessage(HttpStatusCode.ServiceUnavailable));
            }, cancel.Token));

            // Cancellation during the wait ends the retries, so only the first try was made.
            Assert.Equal(1, tries);
        }
    }
}
