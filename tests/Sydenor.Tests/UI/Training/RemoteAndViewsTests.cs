using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Tests.Start;
using Xunit;

namespace Sydenor.Tests.UI.Training
{
    /// <summary>
    /// Tomas, subscribed, rides Coast Road (a short 360 AR route with video): the companion app on
    /// the stand-in's hub steers the ride, hides and shows its views and gets its state and data,
    /// and the screen's camera modes and views switch.
    /// </summary>
    [Collection(ServerCollection.Name)]
    public class RemoteAndViewsTests : PlayerTest
    {
        public RemoteAndViewsTests(ServerFixture server)
            : base(server)
        {
        }

        [Fact]
        public void TheCompanionAppPausesResumesLapsHidesTheViewsStopsAndGetsTheRideData()
        {
            RideCoastRoad(() =>
            {
                Send("pause");
                WaitForScreen("dialogTitleLabel \"Paused\"");
                Send("resume");
                Poll(() => !player.DescribeScreen().Contains("Paused"));
                Send("createLap");
                WaitForScreen("Lap created");
                Send("setCameraModeAutoPanorama");
                PollState("appRideCameraMode", "autoPanorama");
                Assert.Equal(4, JObject.Parse(server.Host.CompApp.LastState(2))["connectedSensors"].Count());
                Poll(() => server.Host.CompApp.Received(2, "RideData").Count > 0);
                Send("toggleGui");
                PollState("guiVisible", "False");
                Assert.DoesNotContain("trainingTimeLabel", player.DescribeScreen());
                // Hidden views take no click.
                Assert.Equal("no button or toggle 'menuButton'", player.Execute("click menuButton"));
                Send("toggleGui");
                WaitForScreen("trainingTimeLabel");
                Click("menuButton");
                Click("LapButtonView");
                Send("toggleGui");
                PollState("guiVisible", "False");
                // Any phone state other than Connected shows the views again; the phone gets the
                // state when it connects again.
                server.Host.CompApp.SendConnectionState(2, "Disconnected").Wait();
                WaitForScreen("trainingTimeLabel");
                server.Host.CompApp.SendConnectionInfo(2, "Tomas's phone", "3.1", 1).Wait();
                PollState("guiVisible", "True");
                Send("stop");
                WaitForScreen("End the training?");
            });
        }

        /// <summary>
        /// The camera mode buttons of a 360 route switch the mode; the map view leaves the auto
        /// panorama for the front view.
        /// </summary>
        [Fact]
        public void TheCameraModeButtonsAndTheMapViewSwitchTheCamera()
        {
            RideCoastRoad(() =>
            {
                Click("videoModeFrontButton");
                PollState("appRideCameraMode", "front");
                Click("videoModeRearButton");
                PollState("appRideCameraMode", "rear");
                Click("videoModePanoButton");
                PollState("appRideCameraMode", "autoPanorama");
                Click("ChangeViewButton");
                PollState("appRideCameraMode", "front");
                Click("pauseButton");
            });
        }

        // With the phone connected and the trainer at 250 W, Tomas starts a ride of Coast Road; the
        // ride ends with its confirmation dialog.
        private void RideCoastRoad(Action ride)
        {
            server.Host.Data.SetSubscription(2, "STANDARD", TimeSpan.FromDays(30));
            int route = 0;
            try
            {
                int handshakes = server.Host.CompApp.Received(2, "Handshake").Count;
                ForgetRememberedUser();
                LogIn("tomas.berg@example.com", "Tomas-rides-2");
                Poll(() => server.Host.CompApp.Received(2, "Handshake").Count > handshakes);
                route = Service<IUserManager>().GetSettings().SelectedRouteId;
                server.Host.CompApp.SendConnectionInfo(2, "Tomas's phone", "3.1", 1).Wait();
                player.Execute("trainer 250 90 140");
                ChooseRoute("Coast Road");
                Click("StartButton");
                Click("trainingView");
                WaitForScreen("trainingTimeLabel \"00:00:05");
                ride();
                Click("RightButton");
                PollState("state", "noRide");
            }
            finally
            {
                // Other tests start from the route and filter Tomas had.
                Service<IUserManager>().Save(settings =>
                {
                    settings.SelectedRouteId = route;
                    settings.LastSelectedRouteFilter = new LastSelectedRouteFilters();
                });
                server.Host.Data.SetSubscription(2, null, TimeSpan.Zero);
            }
        }

        // Waits for a value in the app state that the phone got last.
        private void PollState(string key, string value)
        {
            Poll(() => (string)JObject.Parse(server.Host.CompApp.LastState(2))[key] == value);
        }

        private void Send(string action)
        {
            server.Host.CompApp.SendAction(2, action, null).Wait();
        }
    }
}
