/*
 * UI tests of the end-of-ride summary for user 2: a workout summary that saves, and a route
 * summary that rates and favourites the route, retries a failed upload and opens the diary.
 * StartSubscribedRide grants the subscription, logs in, sets the trainer and counts the user's
 * activities before running the start action. It returns that count, so each test can poll for
 * exactly one more. Each test removes the subscription in finally, and the route test also puts
 * back the route's rating fields and the user's ride settings.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using fastJSON;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Tests.Start;
using UnityEngine;
using Xunit;

namespace Sydenor.Tests.UI.Workout
{
    /// <summary>
    /// The summary at the end of real rides of a subscribed rider, a workout ride forty seconds
    /// long and a just ride of a minute on Hill Climb (FixedStep makes them fast).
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
                // Matches any time from 40 to 49 seconds, which ends the workout at about forty
                // seconds.
                WaitForScreen("timeLabel \"00:00:4");
                Click("endButton");
                Click("RightButton");

                string summary = WaitForScreen("WORKOUT SUMMARY");
                // The maximum equals the 250 W set on the trainer.
                Assert.Contains("footnoteLabel \"Max 250 W\"", summary);
                Click("saveButton");
                // Exactly one new activity proves the save uploaded it once.
                Poll(() => Rides() == rides + 1);
            }
            finally
            {
                server.Host.Data.SetSubscription(2, null, TimeSpan.Zero);
            }
        }

        [Fact]
        public void RouteRideSummaryRatesAndFavouritesTheRouteUploadsAgainAndOpensTheDiary()
        {
            UserSettingsData settings = null;
            // A live reference to route 12's record, so the polls below see what the server writes
            // into it.
            JsonObject hillClimb = server.Host.Data.FindRoute(12);
            // A detached copy kept for finally, since hillClimb itself is changed by the test.
            JsonNode before = hillClimb.DeepClone();
            int rides = StartSubscribedRide(() =>
            {
                // Captured inside the start action because StartSubscribedRide logs in first, and
                // the settings belong to the logged-in user.
                settings = JSON.DeepCopy(Service<IUserManager>().GetSettings());
                ChooseRoute("Hill Climb");
                Click("StartButton");
                WaitForScreen("Compare with PR");
                Click("trainingView");
            });
            try
            {
                // Set after the ride has started, so only the upload at the end fails and the
                // retry is offered.
                server.Host.Data.ImportsFail = true;
                WaitForScreen("trainingTimeLabel \"00:01:");
                Click("menuButton");
                Click("EndRideButtonView");
                Click("RightButton");
                // The route's record is its fastest, Tomas's seeded ride of 6:00.
                Assert.Contains("recordLabel \"00:06:00\"", WaitForScreen("How did you like the route?"));
                Click("StarButton4");
                Click("FavouriteButton");
                // Ratings are keyed by the user id as a string; favouriteOf must contain user 2.
                Poll(() => (int?)hillClimb["ratings"]["2"] == 4 && hillClimb["favouriteOf"] is JsonArray users && users.Any(u => (int)u == 2));

                WaitForScreen("The activity could not be uploaded.");
                server.Host.Data.ImportsFail = false;
                Click("Upload again");
                // The retried upload adds exactly one activity once imports succeed again.
                Poll(() => Rides() == rides + 1);
                Click("Training diary");
                // The diary link carries the activities path, URL-encoded, as its redirect.
                Assert.Contains("redirect=%2Factivities%2F", Application.LastOpenedUrl);
            }
            finally
            {
                server.Host.Data.ImportsFail = false;
                lock (server.Host.Data.Sync)
                {
                    foreach (string key in new[] { "rating", "ratings", "favouriteOf" })
                    {
                        // Cloned because a JsonNode already held by before cannot get a second
                        // parent; a key absent before is set back to null.
                        hillClimb[key] = before[key]?.DeepClone();
                    }
                }
                RestoreRideSettings(settings);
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
            // Counted after login and before start, so only the test's ride can raise it.
            int rides = Rides();
            start();
            return rides;
        }

        private int Rides()
        {
            lock (server.Host.Data.Sync)
            {
                // A user with no activities array counts as 0.
                return (server.Host.Data.FindUser(2)["activities"] as JsonArray)?.Count ?? 0;
            }
        }
    }
}
