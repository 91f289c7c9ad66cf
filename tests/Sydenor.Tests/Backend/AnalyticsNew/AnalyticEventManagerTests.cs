/*
 * Checks end to end that analytics events reach the fake server's collect endpoint, and that
 * events which fail while the endpoint is down are kept in local storage and sent later. The first
 * test drives the container's manager through a sign-in, an outage and an app restart. The second
 * builds its own persisting publisher on a hand-set clock, so it can step a stored batch through
 * its age and size limits. Both read what arrived through Collected, which takes the server data's
 * lock and returns a copy of the last matching body. The outage flag lives on the shared fixture,
 * so every test clears it in a finally block.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.AnalyticsNew.Common;
using Sydenor.Backend.AnalyticsNew.Google;
using Sydenor.Backend.AnalyticsNew.Model;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.NetworkChecking;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.User;
using Sydenor.Backend.Utils.DateTimeHelper;
using Xunit;

namespace Sydenor.Tests.Backend.AnalyticsNew
{
    /// <summary>
    /// Classes in the same xUnit collection share one ServerFixture and never run in parallel,
    /// which matters because these tests switch shared server state such as AnalyticsDown.
    /// </summary>
    [Collection(ServerCollection.Name)]
    public class AnalyticEventManagerTests
    {
        private readonly ServerFixture server;

        public AnalyticEventManagerTests(ServerFixture server)
        {
            this.server = server;
            server.UseServerIni();
        }

        [Fact]
        public async Task EventsReachTheCollectEndpointWithTheUserAndWaitInStorageWhileItIsDown()
        {
            SimpleContainer container = TestBackend.Start();
            // Signing in first gives the events a user, so the user id and user properties below
            // can be checked.
            UserData user = await TestBackend.SignInAsync(container, "anna.novak@example.com", "Anna-rides-1");
            var analytics = container.GetInstance<IAnalyticEventManager>();

            await analytics.CreateAppStartEvent().SendAsync();
            JsonObject started = Collected("app_started");
            Assert.Equal(container.GetInstance<IAnalyticConfig>().ClientId, (string)started["client_id"]);
            // Without this check the assert above would also pass when both client ids are empty.
            Assert.False(string.IsNullOrEmpty((string)started["client_id"]));
            Assert.Equal(user.Id.ToString(), (string)started["user_id"]);
            Assert.Equal(user.Id.ToString(), (string)started["user_properties"]["user_sydenor_id"]["value"]);
            Assert.NotNull((string)started["user_properties"]["user_type"]["value"]);
            // The device name parameter is expected to be Unity's SystemInfo.deviceName,
            // unchanged.
            Assert.Equal(UnityEngine.SystemInfo.deviceName, (string)started["events"][0]["params"]["device_name"]);

            // While this flag is set the fake collect endpoint does not take events, so publishing
            // falls back to storage.
            server.Host.Data.AnalyticsDown = true;
            try
            {
                await analytics.CreatePanoramaUsedEvent(11, true, AnalyticPanoramaModeType.Training).SendAsync();
                // With required false, Collected returns null instead of failing, which is how
                // "not sent yet" is asserted.
                Assert.Null(Collected("panorama_used_event", false));
                // The app quits while the endpoint is down, and starts again once it is back.
                container.GetInstance<PersistAnalyticEventPublisher>().Dispose();
            }
            finally
            {
                // Clearing the flag in finally keeps a failed assert from leaving the endpoint
                // down for later tests in the collection.
                server.Host.Data.AnalyticsDown = false;
            }
            // A second container has only the stored events to go on, so the event reaching the
            // server proves it survived the first container's disposal.
            SimpleContainer restarted = TestBackend.Start(out AppBootstrapper bootstrapper);
            // As UIController does: the refresh ticks check the network and send what was saved.
            restarted.GetInstance<RefreshManager>().Start();
            // Sending happens on background refresh ticks, so the test polls every 50 ms and gives
            // up after 15 s.
            var clock = Stopwatch.StartNew();
            while (Collected("panorama_used_event", false) == null && clock.Elapsed < TimeSpan.FromSeconds(15))
            {
                await Task.Delay(50);
            }
            // Quitting comes before the final assert, so the restarted services are shut down even
            // when the event never arrived.
            bootstrapper.Quitting(restarted);
            Assert.Equal(11, (int)Collected("panorama_used_event")["events"][0]["params"]["panorama_used_route_id"]);
        }

        /// <summary>
        /// A publisher like the container's, on a clock of the test's: what fails waits in one
        /// batch until it is 5 s old or holds 25 events, and a batch is sent again until it arrives.
        /// </summary>
        [Fact]
        public async Task FailedEventsWaitInABatchOfFiveSecondsOrTwentyFiveEventsAndAreResentUntilTheyArrive()
        {
            SimpleContainer container = TestBackend.Start();
            var network = container.GetInstance<INetworkCheckingManager>();
            // The publisher gets this network manager, so its state is refreshed once by hand, as
            // a refresh tick would do.
            await network.RefreshAsync();
            // Clearing storage keeps events left over from earlier tests or runs out of the
            // batches counted here.
            new AnalyticEventDao().RemoveAll();
            var factory = container.GetInstance<IAnalyticEventsContainerFactory>();
            var clock = new TestClock();
            // Only the clock is the test's own; the inner publisher shares the container's HTTP
            // manager, config and id generator.
            var publisher = new PersistAnalyticEventPublisher(factory, clock, network, new GoogleAnalyticEventPublisher(
                container.GetInstance<HttpRequestManager>(), factory, container.GetInstance<IAnalyticConfig>(),
                container.GetInstance<IAnalyticsEventIdGenerator>()));
            var data = server.Host.Data;
            try
            {
                data.AnalyticsDown = true;
                // PublishAsync reports success even while the endpoint is down, because the event
                // is stored instead of sent.
                Assert.True(await publisher.PublishAsync(new AnalyticEvent { Name = "batch_a" }));
                // The batch's age counts from its container's (real) time stamp.
                clock.Now = DateTime.UtcNow;
                await publisher.PublishAsync(new AnalyticEvent { Name = "batch_b" });
                // At 4 s the batch is younger than its 5 s limit, so the send attempt below leaves
                // it stored even with the endpoint up.
                clock.Now += TimeSpan.FromSeconds(4);
                data.AnalyticsDown = false;
                await publisher.TryToSendDaoAnalyticEvents(CancellationToken.None);
                Assert.Null(Collected("batch_a", false));

                // Now the batch is 5 s old, but the endpoint is down again, so this attempt fails
                // and the batch must stay stored.
                clock.Now += TimeSpan.FromSeconds(1);
                data.AnalyticsDown = true;
                await publisher.TryToSendDaoAnalyticEvents(CancellationToken.None);
                data.AnalyticsDown = false;
                Assert.Null(Collected("batch_a", false));
                // The retry sends the whole batch as one body, holding both events in the order
                // they were published.
                await publisher.TryToSendDaoAnalyticEvents(CancellationToken.None);
                Assert.Equal(new[] { "batch_a", "batch_b" }, Collected("batch_a")["events"].AsArray().Select(e => (string)e["name"]));

                // Resetting to real time makes the new batch's age about zero, so only its event
                // count can make it due.
                clock.Now = DateTime.UtcNow;
                data.AnalyticsDown = true;
                foreach (var i in Enumerable.Range(0, 25))
                {
                    await publisher.PublishAsync(new AnalyticEvent { Name = "burst_" + i });
                }
                data.AnalyticsDown = false;
                // The 25th event fills the batch, so this single attempt sends all of them in one
                // body without waiting 5 s.
                await publisher.TryToSendDaoAnalyticEvents(CancellationToken.None);
                Assert.Equal(25, Collected("burst_0")["events"].AsArray().Count);
            }
            finally
            {
                data.AnalyticsDown = false;
            }
        }

        /// <summary>
        /// The last body the collect endpoint took with an event of that name.
        /// </summary>
        private JsonObject Collected(string eventName, bool required = true)
        {
            // The fake server adds bodies from its own threads, so the list is read under the same
            // lock.
            lock (server.Host.Data.Sync)
            {
                // The match is cloned so the caller can read it after the lock is released, while
                // the server keeps appending.
                JsonObject found = server.Host.Data.AnalyticsCollected.OfType<JsonObject>()
                    .LastOrDefault(b => b["events"].AsArray().Any(e => (string)e["name"] == eventName))?.DeepClone().AsObject();
                Assert.True(found != null || !required, "Not collected: " + eventName);
                return found;
            }
        }

        /// <summary>
        /// Now is a public field the test sets directly, and both clock methods derive from it.
        /// </summary>
        private sealed class TestClock : ICurrentDateTimeProvider
        {
            public DateTime Now = DateTime.UtcNow;

            public DateTime GetNow()
            {
                return Now;
            }

            public long UnixTimeMilliseconds()
            {
                // Now always has Utc kind here, since it starts as UtcNow and only has spans
                // added, so the offset is zero and the milliseconds count from the Unix epoch in
                // UTC.
                return new DateTimeOffset(Now).ToUnixTimeMilliseconds();
            }
        }
    }
}
