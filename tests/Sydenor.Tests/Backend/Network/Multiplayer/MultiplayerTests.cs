/*
 * Drives NetworkControllerRide and NetworkControllerRaceRide against the server fixture's
 * multiplayer server, each in its own backend container signed in as a seeded rider. RideAsync and
 * RaceAsync build a training and a controller as the training screen would. Track keeps every
 * controller so that Dispose ends their clients. RunUntil plays the frame loop: every 10 ms it
 * runs the queued power samples and then each controller's Update, until a condition holds or 10 s
 * pass. The tests compare what each rider sees of the others, the split results, the refusals of
 * duplicate and old clients, and the packet sizing of NetworkRuntimeDataUpdatePeriod.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using MPCommon;
using Sydenor.Backend;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Event;
using Sydenor.Backend.Network;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Route;
using Sydenor.Backend.Route.Detail;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User.Settings;
using Sydenor.Tests.Backend.DeviceSet;
using Sydenor.UI.Device;
using UnityEngine;
using Xunit;

namespace Sydenor.Tests.Backend.Network.Multiplayer
{
    /// <summary>
    /// Riders signed in to fresh starts of the backend, with trainings and network controllers
    /// made as the training screen makes them, against the servers' stand-in's multiplayer server.
    /// </summary>
    [Collection(ServerCollection.Name)]
    public class MultiplayerTests : IDisposable
    {
        /// <summary>
        /// Every controller made through Track. RunUntil updates them all, and Dispose ends their
        /// clients even when a test fails.
        /// </summary>
        private readonly List<NetworkController> controllers = new List<NetworkController>();
        /// <summary>
        /// What each frame brings besides the controllers' Update: the power meters' samples.
        /// </summary>
        private readonly List<Action> frames = new List<Action>();

        public MultiplayerTests(ServerFixture server)
        {
            server.UseServerIni();
        }

        [Fact]
        public async Task RidersOfARouteSeeEachOthersPositionAndPowerAsNetRidersUntilOneLeaves()
        {
            // Both riders are on route 11; the discarded tuple parts are the training and the
            // settings.
            var (anna, _, _) = await RideAsync("anna.novak@example.com", "Anna-rides-1", 120, 250);
            var (tomas, tomasRide, _) = await RideAsync("tomas.berg@example.com", "Tomas-rides-2", 80, 180);

            // Waits until each side has runtime data from the other, not merely a join, before
            // reading distance and power.
            RunUntil(() => anna.NetRiders.Values.Any(r => r.ReceivedRuntimeData) && tomas.NetRiders.Values.Any(r => r.ReceivedRuntimeData));
            NetRider seenByAnna = anna.NetRiders.Values.Single();
            // Weight is cast to float so the tuple compares with the float literal.
            Assert.Equal(("tomas.berg", 2, 78f), (seenByAnna.Username, seenByAnna.UserId, (float)seenByAnna.Weight));
            // The distance set on MainRider and the power fed by the meter's frame action arrive
            // unchanged: 80 and 180.
            Assert.Equal((80d, 180d), (seenByAnna.RouteDistance, seenByAnna.GetCurrentValue(SydenorAttribute.Power)));
            NetRider seenByTomas = tomas.NetRiders.Values.Single();
            Assert.Equal(("anna.novak", 120d, 250d), (seenByTomas.Username, seenByTomas.RouteDistance, seenByTomas.GetCurrentValue(SydenorAttribute.Power)));

            // Ending one client removes its rider from the other's NetRiders, through the
            // RiderDisconnected handler wired in RideAsync.
            tomasRide.EndClient();
            RunUntil(() => anna.NetRiders.Count == 0);
        }

        [Fact]
        public async Task RacersOfAnOnlineRaceGetEachSplitsResultsFastestFirstAndTheFinishIsConfirmed()
        {
            // Both race the seeded race 101 from separate containers; only the second rider's
            // finish index is kept.
            var (anna, _) = await RaceAsync("anna.novak@example.com", "Anna-rides-1");
            var (tomas, finish) = await RaceAsync("tomas.berg@example.com", "Tomas-rides-2");
            var results = new List<UserSplitResultData>();
            // Keeps only the latest result list of split 0; lists for other splits leave it
            // unchanged.
            anna.SplitDataChanged += (split, data) => results = split == 0 ? data : results;
            RunUntil(() => anna.DataReceived && tomas.DataReceived);

            // The middle argument matches each rider's user id in the results, not the position.
            anna.SetSplitResult(0, 1, TimeSpan.FromSeconds(95));
            tomas.SetSplitResult(0, 2, TimeSpan.FromSeconds(90.5));
            RunUntil(() => results.Count == 2);
            // Results are ordered by time: 90.5 s beats 95 s, so user 2 is first with position 1
            // and user 1 follows with position 2.
            Assert.Equal(new[] { (2, 1, 90.5, "tomas.berg"), (1, 2, 95d, "anna.novak") },
                results.Select(r => (r.UserId, r.Position, r.Time.TotalSeconds, r.NameShort)));

            // finish is the last split's index. Only the rider who sent it gets
            // IsFinishStatusConfirmed.
            tomas.SetSplitResult(finish, 2, TimeSpan.FromSeconds(400));
            RunUntil(() => tomas.IsFinishStatusConfirmed);
            Assert.False(anna.IsFinishStatusConfirmed);
        }

        [Fact]
        public async Task AnOldClientAndTheOlderConnectionOfAUserAreRefusedForGoodWhileTheNewerRides()
        {
            // Distance and power are 0 because this test only looks at connection states.
            var (training, older, setting) = await RideAsync("anna.novak@example.com", "Anna-rides-1", 0, 0);
            var states = new List<ClientState>();
            older.ClientConnectionStateChanged += states.Add;
            RunUntil(() => older.DataReceived);
            // Using the same training and setting, the server sees the same user connect a second
            // time. The old-protocol ride joins as well.
            var newer = Track(new NetworkControllerRide(training, setting, IoC.Get<IEventAggregator>()));
            var oldClient = Track(new OldClientRide(training, setting, IoC.Get<IEventAggregator>()));
            var oldStates = new List<ClientState>();
            oldClient.ClientConnectionStateChanged += oldStates.Add;

            // Waits for both refusals and for the newer connection's data before checking that no
            // further state follows.
            RunUntil(() => states.Count == 3 && oldStates.Count == 2 && newer.DataReceived);
            // Past the reconnect delay, an Update would connect again.
            Thread.Sleep(2100);
            // One more frame of updates. If a refused controller tried to reconnect, a new
            // Connecting state would break the assertions below.
            RunUntil(() => true);
            Assert.Equal(new[] { ClientState.Connecting, ClientState.Connected, ClientState.ServerRefusedRiderAlreadyConnected }, states);
            Assert.Equal(new[] { ClientState.Connecting, ClientState.ServerRefusedOldClient }, oldStates);
        }

        [Fact]
        public void RecordsFillAPacketAfterTheHeadersAndTheRidersBeyondTheHighRatePacketsShareTheLowRateTicks()
        {
            // Pure computation with no server, sizing the packets of riders' runtime records.
            var period = new NetworkRuntimeDataUpdatePeriod();
            var cases = new[] { (300, 3), (240, 1), (10, 1) };
            foreach (var (riders, lowRatePeriod) in cases)
            {
                // Only the rider count changes between cases. Records per packet stay at 40 and
                // the high-rate period stays at 1, while the low-rate period is 3 at 300 riders
                // and 1 at 240 or 10.
                period.UpdateLowRatePeriod(723, riders, NetworkRuntimeDataUpdatePeriod.HighRatePacketCount);
                Assert.Equal((40, lowRatePeriod, 1), (period.DataCountPerPacket, period.LowRatePeriod, period.HighRatePeriod));
            }
        }

        public void Dispose()
        {
            // Ends every tracked client, so no connection outlives the test.
            controllers.ForEach(c => c.EndClient());
        }

        /// <summary>
        /// Signs in, and rides route 11 at the given position and power, its net
        /// riders added to and removed from the training as the training screen does.
        /// </summary>
        private async Task<(RouteTraining, NetworkControllerRide, NetworkControllerSetting)> RideAsync(string email, string password, double distance, double power)
        {
            SimpleContainer container = TestBackend.Start();
            await TestBackend.SignInAsync(container, email, password);
            RouteDetailData route = await container.GetInstance<RouteManager>().GetFreshRouteDetailAsync(11);
            RouteTraining training = container.GetInstance<TrainingManager>().CreateRouteTraining(route, SportProfile.Cycling, BikeType.Road, false, Guid.NewGuid());
            // MainRider's distance is what the controller sends as this rider's position.
            training.MainRider.RouteDistance = distance;
            var meter = new TestDevice("meter-" + email, DeviceSourceType.CyclingPower, SydenorAttribute.Power);
            // The device set takes the meter as its power source. The frame action below then
            // makes the meter report the given power every frame.
            container.GetInstance<DeviceSetManager>().SetSource(DeviceSourceType.CyclingPower, meter);
            frames.Add(() => meter.Send(SydenorAttribute.Power, power));
            // The downloaded info supplies the connection string and connection limit that Setting
            // copies.
            MultiplayerServerInfo info = await MultiplayerServerInfoDownloader.GetRoute(SportProfile.Cycling, route.Id, CancellationToken.None);
            NetworkControllerSetting setting = Setting(route, info);
            var ride = Track(new NetworkControllerRide(training, setting, container.GetInstance<IEventAggregator>()));
            // Net riders are added to the training on connect and removed on disconnect.
            ride.RiderConnected += training.AddNetRider;
            ride.RiderDisconnected += training.RemoveNetRider;
            return (training, ride, setting);
        }

        /// <summary>
        /// Signs in and races the seeded race; gives the index of its finish split too.
        /// </summary>
        private async Task<(NetworkControllerRaceRide, int)> RaceAsync(string email, string password)
        {
            SimpleContainer container = TestBackend.Start();
            await TestBackend.SignInAsync(container, email, password);
            EventData race = await container.GetInstance<EventManager>().GetOnlineRaceDetailFromApi(101, SportProfile.Cycling, CancellationToken.None);
            RouteDetailData route = await container.GetInstance<RouteManager>().GetFreshRouteDetailAsync(race.RouteId);
            RaceTraining training = container.GetInstance<TrainingManager>().CreateOnlineRaceTraining(route, race, SportProfile.Cycling, BikeType.Road, Guid.NewGuid());
            MultiplayerServerInfo info = await MultiplayerServerInfoDownloader.GetOnlineRace(SportProfile.Cycling, race.Id, CancellationToken.None);
            var splits = RouteUtils.InitSplitsFromRoute(route).ToArray();
            // The finish split is the last one, at index Length - 1.
            return (Track(new NetworkControllerRaceRide(training, splits, Setting(route, info), container.GetInstance<IEventAggregator>())), splits.Length - 1);
        }

        /// <summary>
        /// As BaseRouteTrainingScreenController.GetNetworkControllerSettings.
        /// </summary>
        private static NetworkControllerSetting Setting(RouteDetailData route, MultiplayerServerInfo info)
        {
            // MpClientAppId joins the platform name and the Unity application version with a
            // double slash.
            return new NetworkControllerSetting
            {
                Trajectory = RouteUtils.TrajectoryForRoute(route),
                RouteId = route.Id,
                Sport = SportProfile.Cycling,
                MpClientAppId = PlatformMethods.GetPlatform() + "//" + Application.version,
                MpEndPointUrl = info.ConnectionString,
                ConnectionLimitation = info.ConnectionLimitation
            };
        }

        /// <summary>
        /// Returns its argument, so creating and tracking a controller fit in one expression.
        /// </summary>
        private T Track<T>(T controller) where T : NetworkController
        {
            controllers.Add(controller);
            return controller;
        }

        /// <summary>
        /// The training screen's frame loop: every controller's Update until the condition holds.
        /// </summary>
        private void RunUntil(Func<bool> condition)
        {
            // A do-while, so at least one frame runs even when the condition already holds; the
            // one-frame call in the refusal test relies on that.
            var watch = Stopwatch.StartNew();
            do
            {
                frames.ForEach(f => f());
                controllers.ForEach(c => c.Update());
                // Checked after each frame, so a hang fails the test through Assert instead of
                // looping forever.
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(10), "Timed out");
                // Sleeps 10 ms between frames to give network callbacks time to arrive.
                Thread.Sleep(10);
            }
            while (!condition());
        }
    }
}
