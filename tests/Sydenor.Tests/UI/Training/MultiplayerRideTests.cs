using System;
using System.Linq;
using System.Text.Json.Nodes;
using PeldaRia.AR.Objects;
using Sydenor.Backend.Training;
using Sydenor.Server;
using Sydenor.Tests.Start;
using Sydenor.UI.AR;
using Sydenor.UI.Common.AltitudeChart;
using Sydenor.UI.Menu;
using UnityEngine.EventSystems;
using Xunit;

namespace Sydenor.Tests.UI.Training
{
    /// <summary>
    /// Tomas, subscribed, rides online with a second rider: a plain client of the multiplayer
    /// stand-in's protocol, riding as Anna.
    /// </summary>
    [Collection(ServerCollection.Name)]
    public class MultiplayerRideTests : PlayerTest
    {
        public MultiplayerRideTests(ServerFixture server)
            : base(server)
        {
        }

        [Fact]
        public void ARaceShowsTheOtherRiderInTheListAndOnTheChartAndTheSplitResults()
        {
            InMorningRace(anna =>
            {
                EnterEvent("Morning");
                WaitForScreen("riderNameLabel \"A. Novak\"\ntext   RiderRankLabel \"2.\"");
                Assert.Contains(player.Canvas.GetComponentsInChildren<RiderPinView>(), p => p.Active && p.name == "RiderPinView #0");
                anna.PassSplit(0, 60000);
                string results = WaitForScreen("positionLabel \"2.\"");
                Assert.Contains("userNameLabel \"A. Novak\"\ntext   userTimeLabel \"1:00.0\"", results);
                Assert.Matches("infoLabel \"2\\. ", results);
            });
        }

        [Fact]
        public void AGroupRideShowsTheMagnetViewTellsWhenTheLeaderLeavesAndItsSummaryTheGroupRidePerformance()
        {
            JsonObject ride = server.Host.Data.FindEvent(102);
            StartNow(ride);
            ride["allowedLateStartSeconds"] = 3600;
            ride["racers"] = new JsonArray(1, 2);
            ride["leaderid"] = 1;
            ride["virtualleader"] = false;
            var anna = new OtherRider(server, 12, 102);
            try
            {
                anna.Distance = 1000;
                EnterEvent("group");
                Assert.Matches("UILabel \"[1-9][0-9]?% Power savings\"", WaitForScreen("Behind leader"));
                // The ride starts once the multiplayer server has answered.
                WaitForScreen("riderValueLabel \"3.2\"");
                anna.Dispose();
                WaitForScreen("The leader of the group ride has disconnected.");
                // The screen's clock is the event's; the 30 s of samples an activity needs count
                // from Tomas's entry.
                Poll(() => Service<TrainingManager>().Trainings.Any(t => t.Time > 31));
                Click("menuButton");
                Click("EndRideButtonView");
                Click("RightButton");
                WaitForScreen("Cool-down");
                Click("MainButton");
                WaitForScreen("Group ride performance");
            }
            finally
            {
                anna.Dispose();
                ride["startInMinutes"] = 180;
                ride.Remove("allowedLateStartSeconds");
                ride["racers"] = new JsonArray();
                ride["leaderid"] = 2;
                ride["virtualleader"] = true;
                server.Host.Data.SetSubscription(2, null, TimeSpan.Zero);
            }
        }

        [Fact]
        public void ASpectatorWatchesTheRouteFollowingItsRider()
        {
            using var anna = new OtherRider(server, 11, 0);
            anna.Distance = 10;
            try
            {
                server.Host.Data.SetSubscription(2, "STANDARD", TimeSpan.FromDays(30));
                ForgetRememberedUser();
                LogIn("tomas.berg@example.com", "Tomas-rides-2");
                player.Execute("click Cycling");
                WaitForScreen("WatchButton");
                Assert.Equal("", player.Execute("click WatchButton"));
                WaitForScreen("gainedDistanceLabel \"10 m\"");
                // The models of the route's AR data stand in the scene, hidden until the camera nears
                // them; Anna rides as a rider model, moved onto the road.
                TrainingARController ar = null;
                Poll(() => (ar = UnityEngine.Object.FindObjectOfType<TrainingARController>())?.GetComponentsInChildren<SimpleRendererObject>(true).Count(o => o.CustomUrl != null) == 3);
                Poll(() => ar.GetComponentsInChildren<RiderRenderer>().Any(r => r.name == "RiderFemale 1" && r.transform.position != new UnityEngine.Vector3(0, 1000, 0)));
                // She stops at 1.5 km, so that the app has no speed to carry her on from there.
                anna.Speed = 0;
                anna.Distance = 1500;
                WaitForScreen("gainedDistanceLabel \"1.50 km\"");
                // The camera follows her there: her model and the tree at 1.5 km are placed.
                Poll(() => ar.GetComponentsInChildren<RiderRenderer>().Any(r => r.name == "RiderFemale 1" && r.Distance == 1500 && r.transform.position.y < 1000)
                    && ar.GetComponentsInChildren<SimpleRendererObject>().Any(o => o.Distance == 1500));
            }
            finally
            {
                server.Host.Data.SetSubscription(2, null, TimeSpan.Zero);
            }
        }

        [Fact]
        public void ASpectatorOfARaceSeesItsSplitResults()
        {
            InMorningRace(anna =>
            {
                FindEvent("Morning");
                Click("Watch");
                WaitForScreen("gainedDistanceLabel \"10");
                anna.PassSplit(0, 60000);
                Click("menuButton");
                WaitForScreen("Splits");
                // The menu's buttons are named by the views that hold them.
                var splits = player.Canvas.GetComponentsInChildren<MenuToggleButtonView>().Single(view => view.name == "SplitsButton");
                ExecuteEvents.Execute(splits.Button.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
                WaitForScreen("nameLabel \"Anna Novak\"\ntext   timeGapLabel \"1:00.0\"");
            });
        }

        // The Morning Race starts now for Tomas and Anna, who rides it on the multiplayer stand-in.
        private void InMorningRace(Action<OtherRider> race)
        {
            JsonObject morning = server.Host.Data.FindEvent(101);
            StartNow(morning);
            morning["racers"] = new JsonArray(1, 2);
            using var anna = new OtherRider(server, 11, 101);
            try
            {
                race(anna);
            }
            finally
            {
                morning["startInMinutes"] = 60;
                morning["racers"] = new JsonArray();
                server.Host.Data.SetSubscription(2, null, TimeSpan.Zero);
            }
        }

        // The event started in the last minute: its time, and a group ride's end, count from then.
        private static void StartNow(JsonObject e)
        {
            e["startInMinutes"] = (int)(DateTime.UtcNow - EventEndpoints.Started).TotalMinutes;
        }

        // Tomas, subscribed, with the trainer at 250 W, enters the event the search finds.
        private void EnterEvent(string search)
        {
            FindEvent(search);
            Assert.Equal("", player.Execute("click ActionButton"));
        }

        // Tomas, subscribed, with the trainer at 250 W, has the event the search finds on the dashboard.
        private void FindEvent(string search)
        {
            server.Host.Data.SetSubscription(2, "STANDARD", TimeSpan.FromDays(30));
            ForgetRememberedUser();
            LogIn("tomas.berg@example.com", "Tomas-rides-2");
            player.Execute("trainer 250 90 140");
            player.Execute("click Cycling");
            WaitForScreen("CurrentValuesViewCycling");
            player.Execute("click Events");
            WaitForScreen("raceNameLabel");
            player.Execute("type SearchInput " + search);
            player.Execute("click SearchButton");
        }
    }
}
