using System;
using System.Linq;
using PeldaRia.UI;
using Sydenor.Backend.Http.DeepLink;
using Sydenor.Backend.Route;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Tests.Start;
using Sydenor.UI.Dashboard.Event;
using Sydenor.UI.Dashboard.User;
using Xunit;

namespace Sydenor.Tests.UI.Dashboard
{
    [Collection(ServerCollection.Name)]
    public class DashboardTests : PlayerTest
    {
        public DashboardTests(ServerFixture server)
            : base(server)
        {
        }

        [Fact]
        public void HomeShowsUserAndUpgradeAndSportToggleSwitchesRoutes()
        {
            OpenDashboard();
            WaitForScreen("button SubscriptionButton \"Upgrade\"");
            Assert.Equal("|anna.novak|3 Rookie", string.Join("|", player.Canvas.GetComponentInChildren<UserView>().GetComponentsInChildren<UILabel>().Select(l => l.Text)));

            player.Execute("click Running");
            Assert.DoesNotContain("DetailButton", WaitForScreen("CurrentValuesViewRunning"));
            Assert.Equal(SportProfile.Running, Service<IUserManager>().GetSettings().SelectedSportProfile);
            player.Execute("click Cycling");
            WaitForScreen("CurrentValuesViewCycling");
            Assert.Equal(SportProfile.Cycling, Service<RouteManager>().ActiveSportProfile);
        }

        [Fact]
        public void EventsAreFilteredAndAPasswordRaceAsksForItsPasswordAndShowsItsStartList()
        {
            OpenDashboard();
            player.Execute("click Events");
            WaitForScreen("raceNameLabel \"Morning Race\"");
            player.Execute("type SearchInput group");
            player.Execute("click SearchButton");
            Assert.Equal(new[] { "Evening Group Ride" }, player.Canvas.GetComponentsInChildren<OnlineRacesListView>().SelectMany(l => l.Events).Select(e => e.Name).Distinct());

            player.Execute("click ActionButton");
            WaitForScreen("Enter race password");
            player.Execute("type PasswordInput tempo");
            player.Execute("click MainButton");
            WaitForScreen("raceRidersLabel \"1 rider\"");
            player.Execute("click ActionButton");
            WaitForScreen("raceRidersLabel \"0 riders\"");
            player.Execute("click StartListButton");
            WaitForScreen("Start list");
        }

        [Fact]
        public void DeepLinksSetTheCategoryAndStartARoute()
        {
            OpenDashboard();
            Service<DeepLinkProcessor>().ProcessDeepLink(new Uri("com.sydenor://set-route-category?category-id=2"));
            WaitForScreen("6 RESULTS");
            player.Execute("click CloseButton");
            Service<DeepLinkProcessor>().ProcessDeepLink(new Uri("com.sydenor://start-route?route-id=12"));
            WaitForScreen("timeTrialView");
            player.Execute("click CloseButton");
        }

        private void OpenDashboard()
        {
            ForgetRememberedUser();
            LogIn("anna.novak@example.com", "Anna-rides-1");
            player.Execute("click Cycling");
            WaitForScreen("CurrentValuesViewCycling");
        }
    }
}
