/*
 * Gives a new rider a feature flag and one in-app message on the test server, then restarts the
 * Player. It checks that the message shows, that its button opens the event named in its URI, and
 * that the server logs an impression and a click for the message's trigger.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Sydenor.Backend.Feature;
using Xunit;

namespace Sydenor.Tests.UI.Menu
{
    [Collection(ServerCollection.Name)]
    public class MarketingTests : MenuPlayerTest
    {
        public MarketingTests(ServerFixture server)
            : base(server)
        {
        }

        [Fact]
        public void AnInAppMessageShowsOnTheDashboardAfterARestartItsButtonEntersItsEventAndBothAreLogged()
        {
            JsonObject rider = NewRider();
            // The rider's JSON belongs to the server data, so it is edited under its Sync lock.
            lock (server.Host.Data.Sync)
            {
                rider["features"] = new JsonArray("BrazeIntegration");
                rider["inAppMessages"] = JsonNode.Parse("[{\"triggerId\": \"ride\", \"header\": \"Open Social Ride\", \"message\": \"Ride with everyone today.\","
                    + " \"buttons\": [{\"id\": 0, \"text\": \"See the ride\", \"clickAction\": \"URI\", \"uri\": \"com.sydenor://set-event?event-id=103\"}]}]");
            }
            SignIn(rider);
            // This makes sure the rider's flags were fetched before the manager is switched to no
            // user below.
            Until(() => Service<FeatureManager>().HasFlag(FeatureFlag.BrazeIntegration), "the rider's feature flags");
            // A new run starts with the flags of no user.
            Service<FeatureManager>().SetUserId(-1);
            // Wait blocks until the no-user flags are fetched, so the restart begins from them.
            Service<FeatureManager>().RefreshAsync().Wait();
            Restart();
            player.Execute("trainer 200 90 140");
            Click("See the ride");
            WaitForScreen("gainedDistanceLabel");
            // Events joins the type and triggerId of every logged event, so the expected text is
            // an impression followed by a click for the ride trigger.
            Until(() => Events(rider).Contains("impression ride,click ride"), "the impression and the click");
        }

        private string Events(JsonObject rider)
        {
            lock (server.Host.Data.Sync)
            {
                // A rider with no logged events has no such array yet, which reads as an empty
                // list.
                return string.Join(",", (rider["brazeEvents"]?.AsArray() ?? new JsonArray()).Select(e => e["type"] + " " + e["triggerId"]));
            }
        }
    }
}
