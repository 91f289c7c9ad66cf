/*
 * Checks DeepLinkProcessor: which links it accepts, the message each host publishes, and when a
 * link becomes pending. xUnit builds a new instance per test, so each test gets its own backend,
 * processor and MessageRecorder. Links opened through Application set absoluteURL, which is
 * static, so every test that opens one clears it in a finally block. Collected searches the
 * analytics the server has received for an event carrying a given uuid.
 */
using System;
using System.Linq;
using System.Threading;
using Caliburn.Micro;
using Sydenor.Backend.Http.DeepLink;
using Sydenor.Backend.Http.DeepLink.Messages;
using Sydenor.Backend.User.Settings;
using UnityEngine;
using Xunit;

namespace Sydenor.Tests.Backend.Http.DeepLink
{
    [Collection(ServerCollection.Name)]
    public class DeepLinkProcessorTests
    {
        private readonly ServerFixture server;
        private readonly MessageRecorder messages;
        private readonly DeepLinkProcessor processor;

        public DeepLinkProcessorTests(ServerFixture server)
        {
            this.server = server;
            server.UseServerIni();
            SimpleContainer container = TestBackend.Start();
            // The recorder is created before any link is processed, so it sees every message
            // published.
            messages = new MessageRecorder(container);
            processor = container.GetInstance<DeepLinkProcessor>();
        }

        [Fact]
        public void OpenedLinksArePublishedAsTheMessagesOfTheirHosts()
        {
            try
            {
                // Opening the link makes it pending; it is processed below through
                // ProcessPendingDeepLink.
                Application.OpenDeepLink("com.sydenor://start-route?route-id=11&mode=timetrial&uuid=u-1");
            }
            finally
            {
                Application.absoluteURL = "";
            }
            // Processing the pending link also clears it.
            Assert.True(processor.ProcessPendingDeepLink());
            Assert.False(processor.HasPendingDeepLink);
            // A workout link carries both ids; the same link without route-id is refused in the
            // theory below.
            Assert.True(processor.ProcessDeepLink(new Uri("com.sydenor://start-workout?workout-id=301&route-id=12")));
            Assert.True(processor.ProcessDeepLink(new Uri("com.sydenor://set-route-category?category-id=5")));
            Assert.True(processor.ProcessDeepLink(new Uri("com.sydenor://set-event?event-id=101")));
            Assert.True(processor.ProcessDeepLink(new Uri("com.sydenor://extend-trial?campaign-id=spring")));
            Assert.True(processor.ProcessDeepLink(new Uri("com.sydenor://buy-subscription")));
            Assert.True(processor.ProcessDeepLink(new Uri("com.sydenor://open-app")));

            StartRouteDeepLinkMessage route = Assert.Single(messages.Of<StartRouteDeepLinkMessage>());
            Assert.Equal(11, route.RouteId);
            // The query value timetrial maps to RideMode.TimeTrial.
            Assert.Equal(RideMode.TimeTrial, route.Mode);
            StartWorkoutDeepLinkMessage workout = Assert.Single(messages.Of<StartWorkoutDeepLinkMessage>());
            Assert.Equal(301, workout.WorkoutId);
            Assert.Equal(12, workout.RouteId);
            Assert.Equal(5, Assert.Single(messages.Of<SetRouteCategoryDeepLinkMessage>()).CategoryId);
            Assert.Equal(101, Assert.Single(messages.Of<SetEventDeepLinkMessage>()).EventId);
            Assert.Equal("spring", Assert.Single(messages.Of<ExtendTrialDeepLinkMessage>()).CampaignId);
            Assert.Single(messages.Of<BuySubscriptionDeepLinkMessage>());
            Assert.Single(messages.Of<OpenAppDeepLinkMessage>());
            // The analytics event is sent asynchronously, so the check polls for up to ten seconds
            // for the uuid given in the first link.
            Assert.True(SpinWait.SpinUntil(() => Collected("u-1"), TimeSpan.FromSeconds(10)), "the link's event at the collect endpoint");
        }

        [Theory]
        [InlineData("com.sydenor://no-such-action?route-id=11")]
        [InlineData("com.sydenor://start-route?route-id=eleven")]
        [InlineData("com.sydenor://start-workout?workout-id=301")]
        [InlineData("com.sydenor://set-event?event-id=101&event-id=102")]
        [InlineData("https://sydenor.example/start-route?route-id=11")]
        public void UnknownOrIncompleteLinksAreRefusedAndPublishNothing(string link)
        {
            Assert.False(processor.ProcessDeepLink(new Uri(link)));

            // A refused link publishes no message of any deep link type.
            Assert.Empty(messages.Of<IDeepLinkMessage>());
        }

        [Fact]
        public void OnlyLinksOfTheAppsSchemeBecomePendingAndAreHandedOn()
        {
            Uri handedOn = null;
            // The handler records the last link handed on, so null means no link was handed on.
            processor.ExternalDeepLinkReceived += uri => handedOn = uri;
            try
            {
                // A link outside the app's scheme is neither kept pending nor handed on.
                Application.OpenDeepLink("https://sydenor.example/start-route?route-id=11");
                Assert.False(processor.HasPendingDeepLink);
                Assert.Null(handedOn);

                Application.OpenDeepLink("com.sydenor://open-app");
                Assert.Equal(new Uri("com.sydenor://open-app"), processor.PendingDeepLink);
                Assert.Equal(processor.PendingDeepLink, handedOn);
            }
            finally
            {
                Application.absoluteURL = "";
            }
        }

        /// <summary>
        /// Reads the server's collected data under its lock; the events of every body are searched,
        /// and an event without params gives null instead of throwing.
        /// </summary>
        private bool Collected(string uuid)
        {
            lock (server.Host.Data.Sync)
            {
                return server.Host.Data.AnalyticsCollected.SelectMany(body => body["events"].AsArray()).Any(e => (string)e["params"]?["uuid"] == uuid);
            }
        }
    }
}
