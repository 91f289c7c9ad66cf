/*
 * Runs a real autoscan against the test server's devices and checks the order of its phases, the
 * devices it assigns to the bike set, and that its analytics event reaches the collect endpoint.
 * It also drives the analytics object alone with a run set to check that a treadmill's scan is
 * reported as successful. The static ScanTime is shortened for the test and restored in the
 * finally block, because every controller reads that one shared value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Autoscan;
using Sydenor.Backend.Device.Autoscan.Model;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.User;
using Sydenor.Tests.Backend.DeviceSet;
using Sydenor.UI.Device;
using Xunit;

namespace Sydenor.Tests.Backend.Device.Autoscan
{
    [Collection(ServerCollection.Name)]
    public class AutoscanControllerTests : DeviceJobTest
    {
        private readonly ServerFixture server;

        public AutoscanControllerTests(ServerFixture server) : base(server)
        {
            this.server = server;
        }

        /// <summary>
        /// The autoscan analytics is the container's, as the parameterless start takes it.
        /// </summary>
        [Fact]
        public void AutoscanGoesThroughItsPhasesSetsTheTrainerAndTheStrapAndSendsItsAnalyticsEvent()
        {
            var scanTime = AutoscanController.ScanTime;
            // One second of scanning keeps the whole run well inside the 10 s wait below.
            AutoscanController.ScanTime = TimeSpan.FromSeconds(1);
            try
            {
                var manager = Start(new UserData { Id = 7501 });
                var done = new ManualResetEventSlim();
                var phases = new List<AutoscanProgress>();

                // The controller calls done.Set when it finishes, which ends the polling loop
                // below.
                var autoscan = new AutoscanController(done.Set, AutoscanStartFromType.ConnectSensor, manager, IoC.Get<IAutoscanAnalytics>());
                WaitUntil(() =>
                {
                    // Consecutive equal readings collapse into one entry, so the list holds the
                    // distinct phases in the order they were seen.
                    if (phases.LastOrDefault() != autoscan.Progress)
                    {
                        phases.Add(autoscan.Progress);
                    }

                    return done.IsSet;
                }, "the autoscan to finish", 10);

                Assert.Equal(new[] { AutoscanProgress.Scan, AutoscanProgress.ConnectPower, AutoscanProgress.ConnectOther }, phases);
                var set = manager.BikeDeviceSet;
                Assert.Equal(TrainerMaker, set.PowerSource.SourceDevices.Single().DeviceHwData.Manufacturer);
                // One trainer serves as the power, cadence and resistance device, so all three
                // roles must be the very same object.
                Assert.Same(set.PowerSource, set.CadenceSource);
                Assert.Same(set.PowerSource, set.ResistanceController.Device);
                Assert.Equal(StrapMaker, set.HeartRateSource.SourceDevices.Single().DeviceHwData.Manufacturer);
                WaitUntil(() =>
                {
                    // The collected bodies are read under the host data's Sync lock, so the read
                    // does not race with entries being added.
                    lock (server.Host.Data.Sync)
                    {
                        return server.Host.Data.AnalyticsCollected.Any(b => b["events"][0]["name"].ToString() == AutoscanAnalytics.EventName);
                    }
                }, "the autoscan event at the collect endpoint");

                // A treadmill's scan ends successful with the run set's speed source.
                var run = new RunDeviceSet();
                run.SetSource(DeviceSourceType.RunningSpeed, new TestDevice("treadmill", DeviceSourceType.RunningSpeed, SydenorAttribute.Speed));
                var analytics = IoC.Get<IAutoscanAnalytics>();
                // An empty interface array is enough here; only the end of the scan and its run
                // set are under test.
                analytics.StartDeviceScan(AutoscanStartFromType.ConnectSensor, new ConnectionInterface[0]);
                // Done with a run set whose speed source is the treadmill should report it as the
                // final assigned device and mark the scan successful.
                analytics.Done(run);
                WaitUntil(() =>
                {
                    lock (server.Host.Data.Sync)
                    {
                        return server.Host.Data.AnalyticsCollected.Select(b => b["events"][0]["params"])
                            .Any(p => (string)p["final_assigned_device"] == "treadmill" && p["successful"].ToString() == "true");
                    }
                }, "the treadmill's successful autoscan event");
            }
            finally
            {
                // Restoring the shared value keeps other tests from running with a one-second
                // scan.
                AutoscanController.ScanTime = scanTime;
            }
        }
    }
}
