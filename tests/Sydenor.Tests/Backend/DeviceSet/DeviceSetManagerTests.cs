/*
 * Runs the device set manager against the test server and the fake ANT devices. It checks that
 * pairings are saved and restored after a restart, that live device values reach the bike set, and
 * that the simulator works only for users whose role allows it. Start, Restart,
 * PairTrainerAndStrap and WaitUntil come from DeviceJobTest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ANT_Managed_Library;
using Sydenor.Backend;
using Sydenor.Backend.Device;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.User;
using Xunit;

namespace Sydenor.Tests.Backend.DeviceSet
{
    [Collection(ServerCollection.Name)]
    public class DeviceSetManagerTests : DeviceJobTest
    {
        public DeviceSetManagerTests(ServerFixture server) : base(server)
        {
        }

        [Fact]
        public void PairedSourcesAreSavedAndRestoredOnTheNextStart()
        {
            var user = new UserData { Id = 7201 };
            var (trainer, strap) = PairTrainerAndStrap(Start(user));

            // Restart drops the running backend, so the next Start must read the saved pairing
            // back rather than reuse the objects in memory.
            Restart();
            var set = Start(user).BikeDeviceSet;

            Assert.Equal(trainer.Address, set.PowerSource.SourceDevices.Single().Address);
            Assert.Equal(trainer.Address, set.CadenceSource.SourceDevices.Single().Address);
            Assert.Equal(trainer.Address, set.ResistanceController.Device.Address);
            Assert.Equal(strap.Address, set.HeartRateSource.SourceDevices.Single().Address);
            // The restored power source carries the device name stored at pairing, not just its
            // address.
            Assert.Equal("Elite Direto 12345", set.PowerSource.Name);
        }

        [Fact]
        public void LiveValuesReachTheDeviceSetAsTheDevicesSendThem()
        {
            // The values are set before Start so the first samples already carry them.
            AntStandIn.Trainer.Power = 200;
            AntStandIn.Trainer.Cadence = 90;
            AntStandIn.HeartRate = 140;
            var manager = Start(new UserData { Id = 7301 });
            PairTrainerAndStrap(manager);
            var set = manager.BikeDeviceSet;

            WaitUntil(() => set.CurrentValue(SydenorAttribute.Power)?.Value == 200 &&
                            set.CurrentValue(SydenorAttribute.Cadence)?.Value == 90 &&
                            set.CurrentValue(SydenorAttribute.HeartRate)?.Value == 140 &&
                            set.CurrentValue(SydenorAttribute.Speed)?.Value > 1, "power, cadence, heart rate and speed");

            AntStandIn.Trainer.Power = 300;
            AntStandIn.HeartRate = 150;
            WaitUntil(() => set.CurrentValue(SydenorAttribute.Power)?.Value == 300 &&
                            set.CurrentValue(SydenorAttribute.HeartRate)?.Value == 150, "the new power and heart rate");
        }

        [Fact]
        public void SimulatorGivesPowerSamplesToUsersAllowedToUseIt()
        {
            var plain = Start(new UserData { Id = 7601 });
            // A user without the advanced role cannot turn the simulator on, so the setter leaves
            // the flag false.
            plain.UseSimulators = true;
            Assert.False(plain.UseSimulators);

            var manager = Start(new UserData { Id = 7602, Roles = new List<string> { "advanced" } });
            manager.UseSimulators = true;

            var set = manager.BikeDeviceSet;
            // The simulated power may drift a little around the default, so the check allows up to
            // 3 either way.
            WaitUntil(() => set.CurrentValue(SydenorAttribute.Power)?.Value is double power &&
                            Math.Abs(power - DeviceSetData.DefaultSimulatorPower) <= 3, "simulated power");
        }
    }
}
