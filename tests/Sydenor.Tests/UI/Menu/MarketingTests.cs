using System.Linq;
using System.Text.Json.Nodes;
using Sydenor.Backend.Feature;
using UnityEngine;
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
        public void AnInAppMessageShowsOnTheDashboardItsButtonFollowsItsDeepLinkAndBothAreLogged()
        {
            JsonObject rider = NewRider();
            lock (server.Host.Data.Sync)
            {
                rider["features"] = new JsonArray("BrazeIntegration");
                rider["inAppMessages"] = JsonNode.Parse("[{\"triggerId\": \"spring\", \"header\": \"Spring rides\", \"message\": \"Ride the Alps this spring.\","
                    + " \"buttons\": [{\"id\": 0, \"text\": \"Subscribe now\", \"clickAction\": \"URI\", \"uri\": \"com.sydenor://buy-subscription\"}]}]");
            }
            SignIn(rider);
            Until(() => Service<FeatureManager>().HasFlag(FeatureFlag.BrazeIntegration), "the rider's feature flags");
            Restart();
            WaitForScreen("Ride the Alps this spring.");
            string opened = Application.LastOpenedUrl;
            Click("Subscribe now");
            Until(() => Application.LastOpenedUrl != opened && Application.LastOpenedUrl.EndsWith("redirect=%2Fsubscription%2Fcheckout"), "the web checkout");
            Until(() => Events(rider) == "impression spring,click spring", "the impression and the click");
        }

        private string Events(JsonObject rider)
        {
            lock (server.Host.Data.Sync)
            {
                return string.Join(",", (rider["brazeEvents"]?.AsArray() ?? new JsonArray()).Select(e => e["type"] + " " + e["triggerId"]));
            }
        }
    }
}
