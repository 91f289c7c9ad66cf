/*
 * Turns the debug bar on through the server ini, then reads the bar's labels and presses its
 * buttons on a signed-in Player. Each test resets the ini in finally, so later tests in the shared
 * server collection start without the bar. Label and View find views by object name among all
 * canvas children, inactive ones included, so a hidden label can still be read.
 */
using System.Linq;
using PeldaRia.UI;
using Sydenor.Backend.Route;
using Xunit;

namespace Sydenor.Tests.UI.Menu
{
    [Collection(ServerCollection.Name)]
    public class DebugBarTests : MenuPlayerTest
    {
        public DebugBarTests(ServerFixture server)
            : base(server)
        {
        }

        [Fact]
        public void TheBarShowsFpsQualityAndMemoryAndItsButtonsAct()
        {
            server.UseServerIni("ShowDebugBar = true");
            try
            {
                SignIn(NewRider());
                WaitForScreen("debugBarView");
                // The fps and memory labels fill in only after frames have run, hence the wait.
                // The quality label is then matched as Q, an optional minus, one digit, a space, V
                // and digits, for example Q-1 V3.
                Until(() => Label("fpsLabel").EndsWith(" fps") && Label("memoryLabel").Length > 0, "the fps and memory");
                Assert.Matches("^Q-?[0-9] V[0-9]+$", Label("qualityLabel"));

                // The bar's buttons sit inside the bar, which the screen lists as one button.
                Click("debugBarView");
                // The inner button is pressed through Execute once the bar is open, and an empty
                // reply is what the assertion expects.
                Assert.Equal("", player.Execute("click notificationButton"));
                WaitForScreen("Test notification");
                Click("debugBarView");
                Assert.Equal("", player.Execute("click simLmwButton"));
                Until(() => View<UIView>("lowMemoryWarningView").Alpha > 0, "the low memory warning");

                // The cache button drops the stored routes (among the user's cached data).
                WaitForScreen("routeNameLabel \"River Loop\"");
                Click("debugBarView");
                Assert.Equal("", player.Execute("click cacheButton"));
                Assert.Null(Service<RouteManager>().GetRouteInfo(11));
            }
            finally
            {
                server.UseServerIni();
            }
        }

        [Fact]
        public void TheBarFlagsAChangedRealityLevel()
        {
            server.UseServerIni("ShowDebugBar = true");
            try
            {
                SignIn(NewRider());
                WaitForScreen("routeNameLabel");
                Click("StartButton");
                Click("MinusButton");
                // StartButton followed by MinusButton changes the reality level, and the flag
                // label is polled until it leaves the hidden state.
                Until(() => !View<UILabel>("realityLevelModifiedLabel").HiddenInHierarchy, "the reality level flag");
                Assert.Equal("Reality level!", Label("realityLevelModifiedLabel"));
            }
            finally
            {
                server.UseServerIni();
            }
        }

        private string Label(string name)
        {
            // A null Text reads as empty, so callers can use EndsWith and Length without a null
            // check.
            return View<UILabel>(name).Text ?? "";
        }

        private T View<T>(string name) where T : UIRect
        {
            // Passing true includes inactive children. First throws if no view of type T has that
            // name, which fails the test.
            return player.Canvas.GetComponentsInChildren<T>(true).First(v => v.name == name);
        }
    }
}
