/*
 * Saves two rides through the signed-in rider's activity manager, then works the Last activities
 * screen: one ride is deleted and the other uploaded again. The manager's not-imported count and
 * the activities array the test server keeps for the rider show that each step took effect.
 * Reopening the screen then shows the all-uploaded message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using Sydenor.Backend.Activity;
using Sydenor.Backend;
using Xunit;

namespace Sydenor.Tests.UI.Menu
{
    [Collection(ServerCollection.Name)]
    public class LastActivitiesTests : MenuPlayerTest
    {
        public LastActivitiesTests(ServerFixture server)
            : base(server)
        {
        }

        [Fact]
        public void NotUploadedRidesAreListedOneDeletedOneUploadedAgainUntilAllAreUploaded()
        {
            JsonObject rider = NewRider();
            SignIn(rider);
            var activities = Service<IActivityManager>();
            activities.Save(Ride(1, "Morning ride"));
            activities.Save(Ride(2, "Evening ride"));

            OpenMenu("lastActivitiesButtonView", "Evening ride");
            Assert.Contains("Morning ride", player.DescribeScreen());
            Click("Delete");
            // Delete removes one of the two saved rides, so exactly one remains not imported.
            Until(() => activities.GetAllNotImported().Count == 1, "the delete");
            Click("Upload again");

            WaitForScreen("Uploaded");
            Until(() => activities.GetAllNotImported().Count == 0, "the import");
            Click("CloseButton");
            Click("lastActivitiesButtonView");
            WaitForScreen("All activities are uploaded.");
            // The server data is also used by the request handlers, so it is read under its Sync
            // lock. A single activity shows that only the re-uploaded ride reached the server.
            lock (server.Host.Data.Sync)
            {
                Assert.Single(rider["activities"].AsArray());
            }
        }

        private static ActivityData Ride(int localId, string name)
        {
            // Sixty power samples of 200 match the TotalTime of 60, and the LocalId keeps the two
            // rides apart.
            return new ActivityData
            {
                LocalId = localId,
                Name = name,
                StartTimeUtc = DateTime.UtcNow,
                TotalTime = 60,
                Distance = 500,
                Timeseries = new Dictionary<SydenorAttribute, List<double>> { [SydenorAttribute.Power] = Enumerable.Repeat(200.0, 60).ToList() }
            };
        }
    }
}
