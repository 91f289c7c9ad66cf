/*
 * UI tests that log a subscribed user in, start a just ride and drive the game by clicking named
 * controls and waiting for text in the screen description. Ride wraps each test. It grants user 2
 * a subscription, keeps a deep copy of the user's settings, sets the trainer power, starts the
 * ride and waits for the running screen. Its finally block restores the settings and removes the
 * subscription, whether the body passed or threw.
 */
using System;
using System.Text.RegularExpressions;
using fastJSON;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Tests.Start;
using Sydenor.UI.Training.AltitudeChart;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Sydenor.Tests.UI.Training
{
    /// <summary>
    /// Just-ride rides of a subscribed rider on the dashboard's route (River Loop, 4 km; 1000 W and
    /// FixedStep make it fast).
    /// </summary>
    [Collection(ServerCollection.Name)]
    public class RouteRideTests : PlayerTest
    {
        public RouteRideTests(ServerFixture server)
            : base(server)
        {
        }

        [Fact]
        public void RideToTheEndRidesNextAndEndingTheRideShowsItsSummary()
        {
            Ride(() =>
            {
                // At 1000 W the route ends quickly and its end dialog appears; RightButton takes
                // the next route.
                WaitForScreen("What's next?");
                Click("RightButton");
                // The first trainer argument is the power, as in Ride; dropping to 200 W slows the
                // rider on the next route.
                player.Execute("trainer 200 80 120");
                // The next route is Hill Climb, with its distance label following the route name
                // in the description.
                WaitForScreen("routeNameLabel \"Hill Climb\"\ntext   gainedDistanceLabel");
                // Waits for a full minute of training time on the new route.
                WaitForScreen("trainingTimeLabel \"00:01:");
                Click("pauseButton");
                // MainButton resumes from pause, and the running marker confirms the ride is going
                // again.
                Click("MainButton");
                WaitForScreen(Running);
                Click("menuButton");
                Click("EndRideButtonView");
                WaitForScreen("End the training?");
                Click("RightButton");
                string summary = WaitForScreen("The activity is saved in your training diary.");
                Assert.Contains("label \"Hill Climb\"", summary);
                Assert.Contains("How did you like the route?", summary);
            });
        }

        [Fact]
        public void ALapTheStatisticsAJumpToAFoundRiderAndADragOfThePinOnLakeLaps()
        {
            // Anna rides Lake Laps at 5.5 km.
            using var anna = new OtherRider(server, 14, 0) { Distance = 5500 };
            Ride(() =>
            {
                Click("menuButton");
                Click("LapButtonView");
                WaitForScreen("MessageLabel \"Lap created\"");
                Click("menuButton");
                Click("StatisticsButtonView");
                WaitForScreen("UILabel \"Activity statistics\"");
                Click("menuButton");
                Click("FindRiderButtonView");
                // A second list item means both riders are listed; item 0 is the one whose
                // distance, 5.5 km, the view then jumps to.
                WaitForScreen("RiderListViewItem1");
                Click("RiderListViewItem0");
                WaitForScreen("gainedDistanceLabel \"5.5");
                var pin = player.Canvas.GetComponentInChildren<MainRiderPositionDragger>().gameObject;
                // The mouse is placed before pointer down, so the drag starts at x 500 and moves
                // 200 pixels left.
                Input.MoveMouse(new Vector3(500, 100, 0));
                ExecuteEvents.Execute(pin, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
                Input.MoveMouse(new Vector3(300, 100, 0));
                // One frame between the move and pointer up lets the dragger take the new mouse
                // position.
                player.Frame();
                ExecuteEvents.Execute(pin, new PointerEventData(EventSystem.current), ExecuteEvents.pointerUpHandler);
                // Dragging the pin left moves the view back from 5.5 km into the 4 km range.
                WaitForScreen("gainedDistanceLabel \"4.");
            }, "Lake Laps", 100);
        }

        [Fact]
        public void AnAutoPausedRideContinuesAndItsSavedPositionIsResumedOnTheNextRide()
        {
            Ride(() =>
            {
                // Past 500 m, which two seconds of riding from the start would not reach.
                var resumed = new Regex("gainedDistanceLabel \"([5-9]\\d\\d m|\\d\\.\\d\\d km)\"");
                Poll(() => resumed.IsMatch(player.DescribeScreen()));
                // Zero power makes the ride auto-pause and ask for pedalling.
                player.Execute("trainer 0 0 140");
                WaitForScreen("Start pedalling to continue.");
                // Power is restored before MainButton, so the ride continues instead of pausing
                // again at once.
                player.Execute("trainer 1000 100 140");
                Click("MainButton");
                WaitForScreen(Running);
                Click("menuButton");
                Click("EndRideButtonView");
                Click("RightButton");
                WaitForScreen("The activity is saved in your training diary.");
                Click("CloseButton");
                Click("StartButton");
                Click("trainingView");
                // The ride that was just ended left a saved position, so starting again asks
                // whether to resume.
                WaitForScreen("Resume your last ride or start again?");
                Click("MainButton");
                // Gives the resumed position up to 20 frames, 50 ms apart, to show past 500 m
                // before the assertion.
                for (int frame = 0; frame < 20 && !resumed.IsMatch(player.DescribeScreen()); frame++)
                {
                    System.Threading.Thread.Sleep(50);
                    player.Frame();
                }
                string screen = player.DescribeScreen();
                // The screen is passed as the message, so a failure shows what was displayed.
                Assert.True(resumed.IsMatch(screen), screen);
            }, "Lake Laps");
        }

        // Tomas, subscribed, with the trainer at the given power, starts a just ride on the dashboard's
        // route or the one the search finds; his route and saved positions are put back at the end.
        private void Ride(Action ride, string search = null, int watts = 1000)
        {
            // User 2 gets the STANDARD subscription for 30 days; finally sets it back to none.
            server.Host.Data.SetSubscription(2, "STANDARD", TimeSpan.FromDays(30));
            UserSettingsData settings = null;
            try
            {
                ForgetRememberedUser();
                LogIn("tomas.berg@example.com", "Tomas-rides-2");
                // A deep copy, so changes made by the ride cannot alter the snapshot that finally
                // restores; it stays null if login throws first.
                settings = JSON.DeepCopy(Service<IUserManager>().GetSettings());
                player.Execute("trainer " + watts + " 100 140");
                Click("Cycling");
                if (search != null)
                {
                    // A search picks the route from the first tab; without one the dashboard's
                    // route is ridden.
                    ChooseRoute(search, "tab0");
                }
                Click("StartButton");
                Click("trainingView");
                WaitForScreen(Running);
                // The body starts with the ride already running.
                ride();
            }
            finally
            {
                RestoreRideSettings(settings);
                server.Host.Data.SetSubscription(2, null, TimeSpan.Zero);
            }
        }

        /// <summary>
        /// The pause button with empty text appears only on the running ride screen.
        /// </summary>
        private const string Running = "button pauseButton \"\"\n";
    }
}
