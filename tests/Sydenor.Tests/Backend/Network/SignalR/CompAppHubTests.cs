/*
 * Tests the companion-app hub in three ways. The first signs a full app in against the server's
 * phone side and follows a handshake, connection info, the phone's actions, ride data and a
 * reconnect after the phone side restarts. The second builds a hub that never connects, feeds
 * messages straight into ProcessMessage, and moves a test clock by hand to check how actions are
 * filtered by ride state, how ride data is throttled and which reconnect delays the retry policy
 * gives. The third uses a provider whose sends stay pending until released, to show that state
 * sends are serialized in order. Until polls for a non-null value in all the async checks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BestHTTP.SignalRCore;
using Caliburn.Micro;
using Sydenor.Backend;
using Newtonsoft.Json.Linq;
using PeldaRia.Configurations;
using Sydenor.Backend.Network.SignalR;
using Sydenor.Backend.Network.SignalR.AppState;
using Sydenor.Backend.NetworkChecking;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Messages;
using Sydenor.Backend.Network.SignalR.Hubs.CompApp.Models.IncomingAction;
using Sydenor.Backend.Network.SignalR.SignalRProvider;
using Sydenor.Backend.Training;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.Backend.Utils.Training;
using CompAppHubPhone = Sydenor.Server.CompAppHubPhone;
using Xunit;

namespace Sydenor.Tests.Backend.Network.SignalR
{
    [Collection(ServerCollection.Name)]
    public class CompAppHubTests
    {
        private readonly ServerFixture server;

        public CompAppHubTests(ServerFixture server)
        {
            this.server = server;
            server.UseServerIni();
        }

        /// <summary>
        /// The phone's side of the hub is the stand-in's CompAppHubPhone.
        /// </summary>
        [Fact]
        public async Task TheSignedInAppJoinsTheHubTalksWithThePhoneSendsItsRideAndRejoinsAfterARestart()
        {
            SimpleContainer container = TestBackend.Start(out AppBootstrapper bootstrapper);
            var messages = new MessageRecorder(container);
            // The first refresh tick (UIController starts the refresh) finds the network.
            await container.GetInstance<INetworkCheckingManager>().RefreshAsync();
            UserData user = await TestBackend.SignInAsync(container, "anna.novak@example.com", "Anna-rides-1");
            CompAppHubPhone phone = server.Host.CompApp;

            // The handshake is the first thing the phone side receives for this user; its protocol
            // must be 1 and its device name the engine's.
            JObject handshake = JObject.Parse(await Until(() => phone.Received(user.Id, "Handshake").FirstOrDefault()));
            Assert.Equal(1, (int)handshake["protocol"]);
            Assert.Equal(UnityEngine.SystemInfo.deviceName, (string)handshake["deviceName"]);
            // Once the phone sends its connection info, the app answers with its state; with no
            // training running that state is "noRide".
            await phone.SendConnectionInfo(user.Id, "Anna's phone", "3.1", 1);
            Assert.Equal("noRide", (string)JObject.Parse(await Until(() => phone.LastState(user.Id)))["state"]);
            Assert.Equal(CompAppState.Connected, container.GetInstance<CompAppHub>().CompAppConnectionState);

            await phone.SendAction(user.Id, "startTraining", "{\"itemId\":11,\"recommId\":\"r-1\"}");
            // The cast also checks the type: a different action message would make it throw.
            var start = (CompAppActionMessage<CompAppStartTrainingSessionAction>)await Until(() => messages.Of<CompAppActionMessage>().FirstOrDefault());
            Assert.Equal(CompAppIncomingActionType.StartTraining, start.Action);
            Assert.Equal(11, start.Data.ItemId);

            var appState = container.GetInstance<ISignalRAppStateProvider>();
            // Entering the training session state starts a ride, which is what lets ride data be
            // sent at all.
            appState.StartTrainingSessionState(new TrainingPrepareSettingsData { RouteId = 11 });
            var training = container.GetInstance<TrainingManager>().CreateWarmUpTraining(SportProfile.Cycling, BikeType.Road, "Warm-up", Guid.NewGuid());
            training.Start();
            // A few updates after the start are enough for the app to produce ride data; its state
            // then reports the warm-up phase.
            for (var frame = 0; frame < 5; frame++)
            {
                training.Update();
            }
            await Until(() => phone.Received(user.Id, "RideData").FirstOrDefault());
            Assert.Equal("warmup", (string)JObject.Parse(phone.LastState(user.Id))["phase"]);
            appState.EndTrainingSessionState();

            // After the restart the app must reconnect by itself; startRace is then accepted
            // because the session state was ended, so the app is out of a ride again.
            phone.Restart();
            await Until(() => phone.IsConnected(user.Id) ? "rejoined" : null);
            await phone.SendAction(user.Id, "startRace", "{\"itemId\":12}");
            // Skip(1) waits for a second action message, the one sent after the reconnect.
            await Until(() => messages.Of<CompAppActionMessage>().Skip(1).FirstOrDefault());
            bootstrapper.Quitting(container);
        }

        /// <summary>
        /// A ride's data goes out in a ride only, at most every 500 ms; the phone's starts are taken
        /// only out of a ride and its other actions only in one; reconnects wait 0 to 4.5 s, ten
        /// times.
        /// </summary>
        [Fact]
        public void RideDataThrottleActionsByRideStateAndReconnectDelays()
        {
            var clock = new TestClock();
            var appState = new SignalRAppStateProvider(clock);
            var sent = 0;
            // Counts how often ride data is actually released, which is what the throttle
            // controls.
            appState.RideDataChanged += (_, _) => sent++;
            var container = new SimpleContainer();
            container.Instance<IEventAggregator>(new EventAggregator());
            var messages = new MessageRecorder(container);
            // No connection is ever made; every message is fed straight into ProcessMessage.
            var hub = new CompAppHub(new SignalRBestHttp(new Uri("http://127.0.0.1:9/hub"), null), appState,
                container.GetInstance<IEventAggregator>(), BuildConfig.GetInstance(), "1.0");

            // Out of a ride, this update is not counted: sent is still 0 when the ride starts
            // below.
            appState.UpdateTrainingRideData(null, null);
            // Out of a ride, pause is dropped and startWorkout is taken; once the session starts,
            // startRace is dropped and pause is taken, which gives the two recorded actions.
            hub.ProcessMessage(CompAppIncomingDataFactory.CreateMessage("pause", null));
            hub.ProcessMessage(CompAppIncomingDataFactory.CreateMessage("startWorkout", "{\"itemId\":5,\"routeId\":11}"));
            appState.StartTrainingSessionState(new TrainingPrepareSettingsData { WorkoutId = 5 });
            hub.ProcessMessage(CompAppIncomingDataFactory.CreateMessage("startRace", "{}"));
            hub.ProcessMessage(CompAppIncomingDataFactory.CreateMessage("pause", null));
            Assert.Equal(new[] { CompAppIncomingActionType.StartWorkout, CompAppIncomingActionType.Pause },
                messages.Of<CompAppActionMessage>().Select(m => m.Action));
            // Action names are matched case-sensitively, so "Pause" is rejected with an
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => CompAppIncomingDataFactory.CreateMessage("Pause", null));

            // The first update in a ride goes out (sent 1); at +499 ms it is held back; at +500 ms
            // a second one goes out (sent 2), so the interval is at least 500 ms, boundary
            // included.
            appState.UpdateTrainingRideData(null, null);
            clock.Now += TimeSpan.FromMilliseconds(499);
            appState.UpdateTrainingRideData(null, null);
            Assert.Equal(1, sent);
            clock.Now += TimeSpan.FromMilliseconds(1);
            appState.UpdateTrainingRideData(null, null);
            Assert.Equal(2, sent);

            var retry = new CompAppRetryPolicy();
            // Eleven calls give 0, 500, … 4500 ms for the first ten, then null, which ends
            // reconnecting.
            var delays = Enumerable.Range(0, 11).Select(_ => retry.GetNextRetryDelay(default)?.TotalMilliseconds).ToList();
            Assert.Equal(Enumerable.Range(0, 10).Select(i => (double?)(500 * i)).Append(null), delays);
        }

        /// <summary>
        /// A state change made while the previous state is being sent waits for that send.
        /// </summary>
        [Fact]
        public async Task StateUpdatesGoOutOneAtATimeInTheirOrder()
        {
            var appState = new SignalRAppStateProvider(new TestClock());
            var provider = new HeldSendsProvider();
            var hub = new CompAppHub(provider, appState, new EventAggregator(), BuildConfig.GetInstance(), "1.0");

            // Connection info starts the first send ("noRide"). Starting and ending the session
            // queue "ride" and "noRide", but they wait behind that held send, so only one send
            // exists.
            hub.CompAppConnectionInfo("Anna's phone", "3.1", 1);
            appState.StartTrainingSessionState(new TrainingPrepareSettingsData { RouteId = 11 });
            appState.EndTrainingSessionState();
            Assert.Single(provider.Sends);
            // Releasing send i-1 lets the next state go out; two rounds bring the count from one
            // to three.
            for (var i = 1; i < 3; i++)
            {
                provider.Sends[i - 1].held.SetResult(null);
                await Until(() => provider.Sends.Count > i ? "sent" : null);
                Assert.Equal(i + 1, provider.Sends.Count);
            }

            Assert.Equal(new[] { "noRide", "ride", "noRide" },
                provider.Sends.Select(send => (string)JObject.Parse(send.data)["state"]));
        }

        /// <summary>
        /// Polls every 20 ms for up to 10 s. The value is read once more after the loop, so a value
        /// that arrives right at the deadline still counts; otherwise a TimeoutException is thrown.
        /// </summary>
        private static async Task<T> Until<T>(Func<T> value) where T : class
        {
            var clock = Stopwatch.StartNew();
            while (value() == null && clock.Elapsed < TimeSpan.FromSeconds(10))
            {
                await Task.Delay(20);
            }
            return value() ?? throw new TimeoutException("Nothing arrived in 10 s");
        }

        /// <summary>
        /// A connected hub whose sends complete when the test says so.
        /// </summary>
        private sealed class HeldSendsProvider : ISignalRProvider
        {
            /// <summary>
            /// Each entry pairs the state payload with the source whose task SendAsync returns, so
            /// the hub's send stays pending until the test calls SetResult.
            /// </summary>
            public readonly List<(string data, TaskCompletionSource<object> held)> Sends = new List<(string, TaskCompletionSource<object>)>();

            public event Action OnConnectionStateChange;
            public event Action<string> OnError;

            /// <summary>
            /// Always reporting Connected lets the hub send without ever connecting.
            /// </summary>
            public SignalRStateType State => SignalRStateType.Connected;
            public IAuthenticationProvider AuthenticationProvider => null;
            public IRetryPolicy ReconnectPolicy { get; set; }

            public Task<object> SendAsync(string target, params object[] args)
            {
                var held = new TaskCompletionSource<object>();
                lock (Sends)
                {
                    Sends.Add(((string)args[0], held));
                }
                return held.Task;
            }

            /// <summary>
            /// The token is ignored; this overload forwards to the held send above.
            /// </summary>
            public Task<object> SendAsync(string target, CancellationToken cancellationToken = default, params object[] args) => SendAsync(target, args);
            public Task ConnectAsync() => Task.CompletedTask;
            public Task DisconnectAsync() => Task.CompletedTask;
            /// <summary>
            /// Handler registrations are dropped, so no incoming calls ever reach the hub.
            /// </summary>
            public void On(string methodName, Action callback) { }
            public void On<T1>(string methodName, Action<T1> callback) { }
            public void On<T1, T2>(string methodName, Action<T1, T2> callback) { }
            public void On<T1, T2, T3>(string methodName, Action<T1, T2, T3> callback) { }
        }

        private sealed class TestClock : ICurrentDateTimeProvider
        {
            /// <summary>
            /// A public field the tests move forward by hand; every reading of the clock returns
            /// it.
            /// </summary>
            public DateTime Now = DateTime.UtcNow;

            public DateTime GetNow()
            {
                return Now;
            }

            public long UnixTimeMilliseconds()
            {
                // Now is taken from UtcNow, so the offset is zero and the milliseconds count from
                // the Unix epoch in UTC.
                return new DateTimeOffset(Now).ToUnixTimeMilliseconds();
            }
        }
    }
}
