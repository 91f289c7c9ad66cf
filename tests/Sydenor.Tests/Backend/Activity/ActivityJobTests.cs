using System;
using System.Diagnostics;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Activity;
using Sydenor.Backend.Activity.Upload;
using Sydenor.Backend.Career;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Feature;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Training;
using Sydenor.Backend.Training.Route;
using Sydenor.Backend.User.Settings;
using Sydenor.Tests.Backend.DeviceSet;
using Sydenor.UI.Device;
using UnityEngine;
using Xunit;

namespace Sydenor.Tests.Backend.Activity
{
    /// <summary>
    /// Rides of a fresh user on a trainer at 250 W, with the engine's time run fast: the training
    /// saves its activity, and the activity managers of the signed-in user send it to the servers'
    /// stand-in, which keeps it in the user's "activities".
    /// </summary>
    [Collection(ServerCollection.Name)]
    public class ActivityJobTests
    {
        /// <summary>
        /// Shared by every user NewUser creates, so SignInAsync needs only a user's JSON to sign it
        /// in.
        /// </summary>
        private const string Password = "Rides-fast-1";
        /// <summary>
        /// A plain SynchronizationContext, whose Post queues work to the thread pool. Ride installs
        /// it on the calling thread so frame code that reads SynchronizationContext.Current finds
        /// one.
        /// </summary>
        private static readonly SynchronizationContext FrameContext = new SynchronizationContext();

        private readonly ServerFixture server;
        /// <summary>
        /// xUnit makes a new class instance per test, so each test gets its own fake trainer, and
        /// it reports cycling power only.
        /// </summary>
        private readonly TestDevice trainer = new TestDevice("trainer", DeviceSourceType.CyclingPower, SydenorAttribute.Power);

        public ActivityJobTests(ServerFixture server)
        {
            this.server = server;
            // With no arguments this puts back the default server settings, so each test starts
            // from them.
            server.UseServerIni();
        }

        [Fact]
        public async Task APausedRideKeepsItsPauseAndItsBackupIsSentAtTheNextStart()
        {
            JsonObject user = NewUser();
            var training = StartRide(await SignInAsync(user));
            // Trace: 20 s of riding, 10 s of frames while paused, then 15 s more, so the pause
            // should span about those 10 s.
            Ride(training, 20);
            Assert.True(training.Pause());
            Ride(training, 10);
            Assert.True(training.Resume());
            Ride(training, 15);

            var backup = (ActivityData)await training.GetSavedActivity();
            Assert.True(backup.Pauses.Single().Duration >= 10);
            // TotalTime counts the paused seconds and Time does not, so their difference must
            // equal the recorded pause to three decimals.
            Assert.Equal(training.TotalTime - training.Time, backup.Pauses.Single().Duration, 3);

            // The app stops without finishing the ride: the next start sends the backup.
            var activities = (await SignInAsync(user)).GetInstance<IActivityManager>();
            // Each refresh gives the new container's manager a chance to send the backup, and the
            // list empties once it is imported.
            await RefreshUntil(activities, () => activities.GetAllNotImported().Count == 0);
            // The server must hold exactly one activity, and its power series must equal the
            // backup's.
            Assert.Equal(backup.Timeseries[SydenorAttribute.Power], Series(Activities(user).Single()));
        }

        [Fact]
        public async Task AFinishedRideIsImportedAndItsPointsAreCredited()
        {
            JsonObject user = NewUser();
            var container = await SignInAsync(user);
            var training = StartRide(container);
            // 120 s is 240 frames at 250 W, well past the 30 s that the short-ride test shows is
            // too little to save.
            Ride(training, 120);
            Assert.True(training.Finish());

            var activities = container.GetInstance<IActivityManager>();
            // ActivityImport can be null until an import starts, hence the null-conditional check.
            await RefreshUntil(activities, () => training.ActivityImport?.State == ActivityImportState.Success);
            var activity = (ActivityData)await training.GetSavedActivity();
            Assert.Empty(activities.GetAllNotImported());
            // Reads the activity back through the API by the id the server stored, so the
            // comparison covers the round trip.
            var imported = await activities.GetActivityFromApi((int)Activities(user).Single()["id"], CancellationToken.None);
            Assert.Equal(activity.Timeseries[SydenorAttribute.Power], imported.Timeseries[SydenorAttribute.Power]);
            Assert.True(activity.CareerInfo.SydenorPoints > 0);
            // A fresh user has no other rides, so the career's overall points must equal this
            // ride's points.
            Assert.Equal(activity.CareerInfo.SydenorPoints, (await container.GetInstance<CareerManager>().GetFreshCareerInfoAsync()).SydenorPointsOverall);
        }

        [Fact]
        public async Task AFinishedRideIsUploadedThroughTheGatewayAndItsPointsAreCredited()
        {
            JsonObject user = NewUser();
            lock (server.Host.Data.Sync)
            {
                user["features"] = new JsonArray("NewActivityUploadV2");
            }
            var container = TestBackend.Start();
            var features = container.GetInstance<FeatureManager>();
            // The user's feature flags are fetched before sign-in, so the container signs in
            // already on the gateway upload path, and IActivityManager then resolves to null.
            features.SetUserId((int)user["id"]);
            await features.RefreshAsync();
            await TestBackend.SignInAsync(container, (string)user["email"], Password);
            Assert.Null(container.GetInstance<IActivityManager>());

            var training = StartRide(container);
            Ride(training, 120);
            Assert.True(training.Finish());

            // There is no RefreshUntil here: the gateway path is expected to upload without
            // refresh calls, so the test only polls.
            await Until(() => training.ActivityImport?.State == ActivityImportState.Success, "the upload");
            // The new path's activity keys its timeseries by the attribute's number as a string.
            var activity = (ActivityDataNew)await training.GetSavedActivity();
            Assert.Empty(container.GetInstance<ActivityManagerNew>().GetLocalActivities());
            Assert.Equal(activity.Timeseries[((int)SydenorAttribute.Power).ToString()], Series(Activities(user).Single()));
            Assert.True(activity.CareerInfo.SydenorPoints > 0);
            Assert.Equal(activity.CareerInfo.SydenorPoints, (await container.GetInstance<CareerManager>().GetFreshCareerInfoAsync()).SydenorPointsOverall);

            // An answer without an activity id leaves the ride stored for a later upload.
            var messages = new MessageRecorder(container);
            training = StartRide(container);
            Ride(training, 40);
            // The override lasts only while Finish and the wait run. The finally block restores
            // the default even if either fails, and the endpoint is disposed after that.
            using (var endpoint = new LocalEndpoint())
            {
                try
                {
                    server.UseServerIni("ApiGatewayUrl = " + endpoint.Url);
                    Assert.True(training.Finish());
                    await Until(() => messages.Of<ActivityUploadStatusMessage>().Any(m => m.State == ActivitySendState.Error), "the upload without an id");
                }
                finally
                {
                    server.UseServerIni();
                }
            }
            // The failed upload keeps the ride in local storage, and the server still holds only
            // the first ride.
            Assert.Single(container.GetInstance<ActivityManagerNew>().GetLocalActivities());
            Assert.Single(Activities(user));
        }

        [Fact]
        public async Task RidesShorterThan30SecondsAndRidesOnSimulatorsAreNotSaved()
        {
            JsonObject user = NewUser();
            lock (server.Host.Data.Sync)
            {
                user["roles"] = new JsonArray("advanced");
            }
            var container = await SignInAsync(user);

            var training = StartRide(container);
            // 20 s of frames is under 30 s, so Finish still succeeds but no activity is saved.
            Ride(training, 20);
            Assert.True(training.Finish());
            Assert.Null(await training.GetSavedActivity());

            // With simulators as the source, even a 40 s ride is not saved, and nothing is left
            // pending for import.
            container.GetInstance<DeviceSetManager>().UseSimulators = true;
            training = StartRide(container);
            Ride(training, 40);
            Assert.True(training.Finish());
            Assert.Null(await training.GetSavedActivity());
            Assert.Empty(container.GetInstance<IActivityManager>().GetAllNotImported());
        }

        [Fact]
        public async Task AnImportThatFailedStaysForUploadAgain()
        {
            JsonObject user = NewUser();
            var container = await SignInAsync(user);
            var activities = container.GetInstance<IActivityManager>();
            var messages = new MessageRecorder(container);
            var training = StartRide(container);
            Ride(training, 40);
            try
            {
                // Port 1 on loopback normally has no listener, so the import fails. The finally
                // block restores the default URL.
                server.UseServerIni("ApiUrl = http://127.0.0.1:1/");
                Assert.True(training.Finish());
                // Waits for the error message rather than for a state, because the failed import
                // leaves the activity pending.
                await Until(() => messages.Of<ActivitySendRefreshedMessage>().Any(m => m.State == ActivitySendState.Error), "the failed import");
            }
            finally
            {
                server.UseServerIni();
            }

            var failed = activities.GetAllNotImported().Single();
            // The failed activity stays in the not-imported list with no Import attached, and the
            // server has none.
            Assert.Null(failed.Import);
            Assert.Empty(Activities(user));
            // StartImport retries it by hand. With the default URL back, refreshing uploads it and
            // the list empties.
            activities.StartImport(failed);
            await RefreshUntil(activities, () => activities.GetAllNotImported().Count == 0);
            Assert.Single(Activities(user));
        }

        private JsonObject NewUser()
        {
            // A Guid in "N" format (32 hex digits, no dashes) makes each email unique, so tests
            // that share the server data never collide.
            return server.Host.Data.CreateUser("rider-" + Guid.NewGuid().ToString("N") + "@example.com", Password);
        }

        private static async Task<SimpleContainer> SignInAsync(JsonObject user)
        {
            // A new container on each call stands for a separate app start with its own managers.
            var container = TestBackend.Start();
            await TestBackend.SignInAsync(container, (string)user["email"], Password);
            return container;
        }

        private WarmupTraining StartRide(SimpleContainer container)
        {
            // The trainer must be the power source before the training is created, and Start must
            // succeed or the test stops here.
            container.GetInstance<DeviceSetManager>().SetSource(DeviceSourceType.CyclingPower, trainer);
            var training = container.GetInstance<TrainingManager>().CreateWarmUpTraining(SportProfile.Cycling, BikeType.Road, "Warm Up", Guid.NewGuid());
            Assert.True(training.Start());
            return training;
        }

        /// <summary>
        /// Runs the engine's frames for the given seconds, half a second a frame, with the trainer
        /// sending 250 W, on a thread with a context as the engine's main thread.
        /// </summary>
        private void Ride(WarmupTraining training, int seconds)
        {
            SynchronizationContext.SetSynchronizationContext(FrameContext);
            // Runs seconds * 2 frames of 0.5 s each, so 20 s gives 40 frames. Power is sent before
            // each Advance and Update so every frame reads a fresh 250 W.
            for (var i = 0; i < seconds * 2; i++)
            {
                trainer.Send(SydenorAttribute.Power, 250);
                Time.Advance(0.5f);
                training.Update();
            }
        }

        private JsonArray Activities(JsonObject user)
        {
            lock (server.Host.Data.Sync)
            {
                // Returns a deep clone taken under the lock, so the caller reads a snapshot that
                // the server's threads cannot change. A user without activities gives an empty
                // array.
                return (JsonArray)(user["activities"] ?? new JsonArray()).DeepClone();
            }
        }

        private static double[] Series(JsonNode activity)
        {
            return activity["timeseries"][((int)SydenorAttribute.Power).ToString()].AsArray().Select(v => (double)v).ToArray();
        }

        /// <summary>
        /// Refreshes the activity manager, as the app's refresh loop does, until the condition holds.
        /// </summary>
        private static async Task RefreshUntil(IActivityManager activities, Func<bool> condition)
        {
            await Until(() =>
            {
                ((IRefreshable)activities).RefreshAsync().GetAwaiter().GetResult();
                return condition();
            }, "the import");
        }

        private static async Task Until(Func<bool> condition, string what)
        {
            // Polls every 50 ms, and the timeout is asserted inside the loop, so the condition
            // gets no final check once 20 s have passed.
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed.TotalSeconds < 20, "Timed out waiting for " + what);
                await Task.Delay(50);
            }
        }
    }
}
