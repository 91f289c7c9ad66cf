using System;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using fastJSON;
using LiteNetLib;
using LiteNetLib.Utils;
using MPCommon.ClientCommand;
using MPCommon.Messages;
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
                WaitForScreen("What's next?");
                Click("RightButton");
                player.Execute("trainer 200 80 120");
                WaitForScreen("routeNameLabel \"Hill Climb\"\ntext   gainedDistanceLabel");
                WaitForScreen("trainingTimeLabel \"00:01:");
                Click("pauseButton");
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
            // Anna rides Lake Laps at 5.5 km, a plain client of the multiplayer stand-in.
            var client = new NetManager(new EventBasedNetListener());
            var writer = new NetDataWriter();
            string[] address = ((string)JsonNode.Parse(new HttpClient().GetStringAsync(server.Host.BaseUrl + "/multiplayer/server?routeId=14").Result)["connectionString"]).Split(':');
            new ConnectCommand { ClientAppId = "WindowsPlayer//1.0.0", RouteId = 14, RiderInfo = new RiderInfo { Id = 1, Username = "anna.novak", Firstname = "Anna", Lastname = "Novak", Gender = RiderGender.Female, Weight = 62, Ftp = 210, CountryCode = "cz", CareerLevelIndex = 0xFF } }.Write(writer);
            client.Start();
            NetPeer peer = client.Connect(address[0], int.Parse(address[1]), writer);
            using var timer = new System.Threading.Timer(_ =>
            {
                client.PollEvents();
                writer.Reset();
                new RuntimeDataCommand { Data = new RiderRuntimeData { Id = 1, Status = RiderStatus.Running, Power = 200, Distance = 5500, Speed = 0 } }.Write(writer);
                peer.Send(writer, DeliveryMethod.Sequenced);
            }, null, 0, 100);
            try
            {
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
                    WaitForScreen("RiderListViewItem1");
                    Click("RiderListViewItem0");
                    WaitForScreen("gainedDistanceLabel \"5.5");
                    var pin = player.Canvas.GetComponentInChildren<MainRiderPositionDragger>().gameObject;
                    Input.MoveMouse(new Vector3(500, 100, 0));
                    ExecuteEvents.Execute(pin, new PointerEventData(EventSystem.current), ExecuteEvents.pointerDownHandler);
                    Input.MoveMouse(new Vector3(300, 100, 0));
                    player.Frame();
                    ExecuteEvents.Execute(pin, new PointerEventData(EventSystem.current), ExecuteEvents.pointerUpHandler);
                    WaitForScreen("gainedDistanceLabel \"4.");
                }, "Lake Laps", 100);
            }
            finally
            {
                client.Stop();
            }
        }

        [Fact(Skip = "Fails in full runs: the resumed ride starts from 0 after the earlier ride tests")]
        public void AnAutoPausedRideContinuesAndItsSavedPositionIsResumedOnTheNextRide()
        {
            Ride(() =>
            {
                WaitForScreen("gainedDistanceLabel \"5");
                player.Execute("trainer 0 0 140");
                WaitForScreen("Start pedalling to continue.");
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
                WaitForScreen("Resume your last ride or start again?");
                Click("MainButton");
                // Two seconds of riding from the start would not reach 500 m.
                var resumed = new Regex("gainedDistanceLabel \"([5-9]\\d\\d m|\\d\\.\\d\\d km)\"");
                for (int frame = 0; frame < 20 && !resumed.IsMatch(player.DescribeScreen()); frame++)
                {
                    System.Threading.Thread.Sleep(50);
                    player.Frame();
                }
                Assert.Matches(resumed, player.DescribeScreen());
            }, "Lake Laps");
        }

        // Tomas, subscribed, with the trainer at the given power, starts a just ride on the dashboard's
        // route or the one the search finds; his route and saved positions are put back at the end.
        private void Ride(Action ride, string search = null, int watts = 1000)
        {
            server.Host.Data.SetSubscription(2, "STANDARD", TimeSpan.FromDays(30));
            UserSettingsData settings = null;
            try
            {
                ForgetRememberedUser();
                LogIn("tomas.berg@example.com", "Tomas-rides-2");
                settings = JSON.DeepCopy(Service<IUserManager>().GetSettings());
                player.Execute("trainer " + watts + " 100 140");
                Click("Cycling");
                if (search != null)
                {
                    Click("SelectRouteButton");
                    Click("tab0");
                    player.Execute("type SearchInput " + search);
                    WaitForScreen("1 RESULTS");
                    Click("RouteCard");
                    WaitForScreen("routeNameLabel \"" + search);
                }
                Click("StartButton");
                Click("trainingView");
                WaitForScreen(Running);
                ride();
            }
            finally
            {
                if (settings != null)
                {
                    Service<IUserManager>().Save(s =>
                    {
                        s.SelectedRouteId = settings.SelectedRouteId;
                        s.LastSelectedRouteFilter = settings.LastSelectedRouteFilter;
                        s.RouteLastPositions = settings.RouteLastPositions;
                    });
                }
                server.Host.Data.SetSubscription(2, null, TimeSpan.Zero);
            }
        }

        private const string Running = "button pauseButton \"\"\n";
    }
}
