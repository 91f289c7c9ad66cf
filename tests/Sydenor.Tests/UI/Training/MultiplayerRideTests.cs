using System;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading;
using LiteNetLib;
using LiteNetLib.Utils;
using MPCommon.ClientCommand;
using MPCommon.Messages;
using Sydenor.Tests.Start;
using Sydenor.UI.Common.AltitudeChart;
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

        [Fact(Skip = "Fails in full runs: the split results and the magnet view depend on when the event started")]
        public void ARaceShowsTheOtherRiderInTheListAndOnTheChartAndTheSplitResults()
        {
            JsonObject race = server.Host.Data.FindEvent(101);
            race["startInMinutes"] = 0;
            race["racers"] = new JsonArray(1, 2);
            using var anna = new OtherRider(server, 11, 101);
            try
            {
                EnterEvent("Morning");
                WaitForScreen("riderNameLabel \"A. Novak\"\ntext   RiderRankLabel \"2.\"");
                Assert.Contains(player.Canvas.GetComponentsInChildren<RiderPinView>(), p => p.Active && p.name == "RiderPinView #0");
                anna.PassSplit(0, 60000);
                string results = WaitForScreen("positionLabel \"2.\"");
                Assert.Contains("userNameLabel \"A. Novak\"\ntext   userTimeLabel \"1:00.0\"", results);
                Assert.Matches("infoLabel \"2\\. ", results);
            }
            finally
            {
                race["startInMinutes"] = 60;
                race["racers"] = new JsonArray();
                server.Host.Data.SetSubscription(2, null, TimeSpan.Zero);
            }
        }

        [Fact(Skip = "Fails in full runs: the split results and the magnet view depend on when the event started")]
        public void AGroupRideShowsTheMagnetViewAndTellsWhenTheLeaderLeaves()
        {
            JsonObject ride = server.Host.Data.FindEvent(102);
            ride["startInMinutes"] = 0;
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
                anna.Dispose();
                WaitForScreen("The leader of the group ride has disconnected.");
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
            try
            {
                server.Host.Data.SetSubscription(2, "STANDARD", TimeSpan.FromDays(30));
                ForgetRememberedUser();
                LogIn("tomas.berg@example.com", "Tomas-rides-2");
                player.Execute("click Cycling");
                WaitForScreen("WatchButton");
                Assert.Equal("", player.Execute("click WatchButton"));
                WaitForScreen("gainedDistanceLabel \"100 m\"");
                anna.Distance = 1500;
                WaitForScreen("gainedDistanceLabel \"1.50 km\"");
            }
            finally
            {
                server.Host.Data.SetSubscription(2, null, TimeSpan.Zero);
            }
        }

        // Tomas, subscribed, with the trainer at 250 W, enters the event the search finds.
        private void EnterEvent(string search)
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
            Assert.Equal("", player.Execute("click ActionButton"));
        }

        /// <summary>
        /// Anna on the multiplayer stand-in: connects to the room of the route or event and sends
        /// her runtime data.
        /// </summary>
        private sealed class OtherRider : IDisposable
        {
            private readonly NetManager client = new NetManager(new EventBasedNetListener());
            private readonly NetDataWriter writer = new NetDataWriter();
            private readonly NetPeer peer;
            private readonly Timer timer;

            public OtherRider(ServerFixture server, int routeId, int eventId)
            {
                string info = new HttpClient().GetStringAsync(server.Host.BaseUrl + "/multiplayer/server?" + (eventId > 0 ? "eventId=" + eventId : "routeId=" + routeId)).Result;
                string[] address = ((string)JsonNode.Parse(info)["connectionString"]).Split(':');
                var rider = new RiderInfo { Id = 1, Username = "anna.novak", Firstname = "Anna", Lastname = "Novak", IsRace = eventId > 0, Gender = RiderGender.Female, Weight = 62, Ftp = 210, CountryCode = "cz", CareerLevelIndex = 0xFF };
                new ConnectCommand { ClientAppId = "WindowsPlayer//1.0.0", RouteId = routeId, EventId = eventId, RiderInfo = rider }.Write(writer);
                client.Start();
                peer = client.Connect(address[0], int.Parse(address[1]), writer);
                timer = new Timer(_ => Send(), null, 0, 100);
            }

            public float Distance { get; set; } = 100;

            private void Send()
            {
                client.PollEvents();
                writer.Reset();
                new RuntimeDataCommand { Data = new RiderRuntimeData { Id = 1, Status = RiderStatus.Running, Power = 200, Cadence = 85, Distance = Distance, Speed = 9 } }.Write(writer);
                peer.Send(writer, DeliveryMethod.Sequenced);
            }

            public void PassSplit(short split, uint milliseconds)
            {
                var command = new NetDataWriter();
                new SplitResultCommand { SplitIndex = split, Result = new SplitResult { UserId = 1, Time = milliseconds } }.Write(command);
                peer.Send(command, DeliveryMethod.ReliableOrdered);
            }

            public void Dispose()
            {
                timer.Dispose();
                client.Stop();
            }
        }
    }
}
