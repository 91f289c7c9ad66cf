/*
 * Checks that scanning through a started device job's adapter finds both the simulated trainer and
 * the heart-rate strap, with their names, makers and supported source types. Start, WaitUntil and
 * the expected makers come from DeviceJobTest.
 */
using System.Linq;
using Sydenor.Backend.Device;
using Sydenor.Backend.User;
using Sydenor.Tests.Backend.DeviceSet;
using Sydenor.UI.Device;
using Xunit;

namespace Sydenor.Tests.Backend.Device.Ant
{
    [Collection(ServerCollection.Name)]
    public class AntDeviceAdapterTests : DeviceJobTest
    {
        public AntDeviceAdapterTests(ServerFixture server) : base(server)
        {
        }

        [Fact]
        public void ScanFindsTheTrainerAndTheStrapWithNamesAndMakers()
        {
            // The adapter must already be On after Start, before a scan is asked for.
            var adapter = Start(new UserData { Id = 7101 }).DeviceAdapter;
            Assert.Equal(DeviceAdapterState.On, adapter.State);

            Assert.True(adapter.StartScan());
            DeviceInfo trainer = null, strap = null;
            // Devices are matched by full name, so the wait lasts until both names are known, not
            // just until two devices are found.
            WaitUntil(() =>
            {
                trainer = adapter.FoundDevices.FirstOrDefault(d => d.Name == "Elite Direto 12345");
                strap = adapter.FoundDevices.FirstOrDefault(d => d.Name == "Wahoo Fitness TICKR 54321");
                return trainer != null && strap != null;
            }, "both devices with their names");

            Assert.Equal(TrainerMaker, trainer.Manufacturer);
            // The trainer reports power, cadence and control as a single combined flags value.
            Assert.Equal(DeviceSourceType.CyclingPower | DeviceSourceType.CyclingCadence | DeviceSourceType.CyclingControllable,
                trainer.SupportedSourceTypes);
            Assert.Equal(StrapMaker, strap.Manufacturer);
            Assert.Equal(DeviceSourceType.HeartRate, strap.SupportedSourceTypes);
        }
    }
}
