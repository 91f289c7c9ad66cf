using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using ANT_Managed_Library;
using Caliburn.Micro;
using Sydenor.Backend;
using Sydenor.Backend.Device;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Feature;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.UI.Device;
using Xunit;

namespace Sydenor.Tests.Backend.DeviceSet
{
    /// <summary>
    /// A start of the app's backend with the ANT stick's stand-in (reset, sending every 20 ms):
    /// DeviceSetManagers as UserContainer creates them; Restart closes the stick and starts again
    /// over the same storage. The derived classes belong to the ServerCollection, as the stand-in
    /// and AppConfig are static.
    /// </summary>
    public abstract class DeviceJobTest : IDisposable
    {
        protected const string TrainerMaker = "Elite";
        protected const string StrapMaker = "Wahoo Fitness";

        private readonly List<DeviceSetManager> managers = new List<DeviceSetManager>();
        private SimpleContainer container;

        protected DeviceJobTest(ServerFixture server)
        {
            server.UseServerIni();
            AntStandIn.Reset();
            AntStandIn.MessagePeriod = TimeSpan.FromMilliseconds(20);
            StartBackend();
        }

        protected DeviceSetManager Start(UserData user)
        {
            container.GetInstance<UserContainer>().Configure(user, true, container.GetInstance<FeatureManager>());
            var manager = container.GetInstance<DeviceSetManager>();
            managers.Add(manager);
            return manager;
        }

        protected void Restart()
        {
            Stop();
            StartBackend();
        }

        /// <summary>
        /// Scans until both devices told their makers, then sets the trainer as power, cadence and
        /// resistance source and the strap as heart-rate source of the bike set.
        /// </summary>
        protected static (BaseDevice trainer, BaseDevice strap) PairTrainerAndStrap(DeviceSetManager manager)
        {
            var adapter = manager.DeviceAdapter;
            Assert.True(adapter.StartScan());
            DeviceInfo trainerInfo = null, strapInfo = null;
            WaitUntil(() =>
            {
                trainerInfo = adapter.FoundDevices.FirstOrDefault(d => d.Manufacturer == TrainerMaker);
                strapInfo = adapter.FoundDevices.FirstOrDefault(d => d.Manufacturer == StrapMaker);
                return trainerInfo != null && strapInfo != null;
            }, "the scan to find the trainer and the strap");
            adapter.StopScan();

            var trainer = adapter.CreateDevice(trainerInfo);
            var strap = adapter.CreateDevice(strapInfo);
            manager.SetSource(DeviceSourceType.CyclingPower, trainer);
            manager.SetSource(DeviceSourceType.CyclingCadence, trainer);
            manager.SetSource(DeviceSourceType.CyclingControllable, trainer);
            manager.SetSource(DeviceSourceType.HeartRate, strap);
            return (trainer, strap);
        }

        protected static void WaitUntil(Func<bool> condition, string what, double seconds = 5)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed.TotalSeconds < seconds, "Timed out waiting for " + what);
                Thread.Sleep(10);
            }
        }

        public void Dispose()
        {
            Stop();
            AntStandIn.Reset();
        }

        private void StartBackend()
        {
            container = TestBackend.Start();
        }

        private void Stop()
        {
            managers.ForEach(m => m.Dispose());
            managers.Clear();
            container.GetInstance<MainDeviceAdapter>().Dispose();
        }
    }
}
