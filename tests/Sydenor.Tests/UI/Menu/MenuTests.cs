/*
 * Opens every menu entry of a signed-in rider in turn and checks the screen each one shows, ending
 * with logout. It then checks the analytics the Player posted to the test server. Count sums one
 * named counter over every menu_screen event sent for the rider, so each entry must have been
 * counted exactly once.
 */
using System.Linq;
using System.Text.Json.Nodes;
using Xunit;

namespace Sydenor.Tests.UI.Menu
{
    [Collection(ServerCollection.Name)]
    public class MenuTests : MenuPlayerTest
    {
        public MenuTests(ServerFixture server)
            : base(server)
        {
        }

        [Fact]
        public void EachEntryOpensItsScreenLogoutGoesToTheLoginScreenAndTheCountsReachTheCollectEndpoint()
        {
            JsonObject rider = NewRider();
            SignIn(rider);
            OpenMenu("sensorsButtonView", "Cycling devices");
            Click("CloseButton");
            // Each pair is the entry to click and a text that proves its screen opened.
            // CloseButton returns to the menu before the next entry.
            foreach (var (entry, shows) in new[] { ("inRideSettingsButtonView", "Graphics quality"), ("videoButtonView", "noVideosLabel"),
                ("lastActivitiesButtonView", "All activities are uploaded."), ("aboutButtonView", "Customer care") })
            {
                Click(entry);
                WaitForScreen(shows);
                Click("CloseButton");
            }
            // The tutorial is left through SkipButton, not CloseButton.
            Click("tutorialButtonView");
            WaitForScreen("Your profile");
            Click("SkipButton");

            OpenMenu("logoutButtonView", "LoginButton");

            string[] counts = { "sensors_count", "in_ride_settings_count", "video_count", "last_activities_count", "about_count", "start_tutorial_count", "logout_count" };
            // The counts arrive only after the Player sends its analytics, so they are polled. A
            // second click on any entry would bring its sum to 2 and fail the check.
            Until(() => counts.All(c => Count((int)rider["id"], c) == 1), "the menu_screen events");
        }

        private int Count(int userId, string count)
        {
            lock (server.Host.Data.Sync)
            {
                // Events without the counter add 0 through the null fallback. For example, an
                // event carrying only about_count = 1 adds 1 to about_count and nothing to the
                // others.
                return server.Host.Data.AnalyticsCollected
                    .Where(body => (string)body["user_id"] == userId.ToString())
                    .SelectMany(body => body["events"].AsArray())
                    .Where(e => (string)e["name"] == "menu_screen")
                    .Sum(e => (int?)e["params"][count] ?? 0);
            }
        }
    }
}
