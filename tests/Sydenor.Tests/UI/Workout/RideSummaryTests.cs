using System;
using System.Diagnostics;
using System.Text.Json.Nodes;
using System.Threading;
using Sydenor.Tests.Start;
using Xunit;

namespace Sydenor.Tests.UI.Workout
{
    /// <summary>
    /// The summary at the end of a real workout ride of a subscribed rider, forty seconds long
    /// (FixedStep makes it fast).
    /// </summary>
    [Collection(ServerCollection.Name)]
    public class RideSummaryTests : PlayerTest
    {
        public RideSummaryTests(ServerFixture server)
            : base(server)
        {
        }

        [Fact]
        public void WorkoutRideSummarySavesAndUploadsTheActivity()
        {
            int rides = StartSubscribedRide(() =>
            {
                Click("Cycling");
                WaitForScreen("WorkoutButton");
                Click("WorkoutButton");
                WaitForScreen("1 RESULTS");
                Click("WorkoutCardSmall");
                WaitForScreen("selectedWorkoutCard");
                Click("selectedWorkoutCard");
                WaitForScreen("startWorkoutButton");
                Click("startWorkoutButton");
            });
            try
            {
                WaitForScreen("timeLabel \"00:00:4");
                Click("endButton");
                Click("RightButton");

                string summary = WaitForScreen("WORKOUT SUMMARY");
                Assert.Contains("footnoteLabel \"Max 250 W\"", summary);
                Click("saveButton");
                Poll(() => Rides() == rides + 1);
            }
            finally
            {
                server.Host.Data.SetSubscription(2, null, TimeSpan.Zero);
            }
        }

        // Tomas, subscribed, with the trainer at 250 W, starts a ride; returns his rides so far.
        private int StartSubscribedRide(Action start)
        {
            server.Host.Data.SetSubscription(2, "STANDARD", TimeSpan.FromDays(30));
            ForgetRememberedUser();
            LogIn("tomas.berg@example.com", "Tomas-rides-2");
            player.Execute("trainer 250 90 140");
            int rides = Rides();
            start();
            return rides;
        }

        private int Rides()
        {
            lock (server.Host.Data.Sync)
            {
                return (server.Host.Data.FindUser(2)["activities"] as JsonArray)?.Count ?? 0;
            }
        }

        private void Click(string name)
        {
            Assert.Equal("", player.Execute("click " + name));
        }

        private void Poll(Func<bool> condition)
        {
            var clock = Stopwatch.StartNew();
            while (!condition() && clock.Elapsed < TimeSpan.FromSeconds(30))
            {
                player.Frame();
                Thread.Sleep(5);
            }
            Assert.True(condition());
        }
    }
}
