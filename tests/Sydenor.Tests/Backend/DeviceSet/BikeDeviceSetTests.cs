/*
 * Checks how BikeDeviceSet routes samples: a value is recorded only when it comes from the device
 * set as the source for that value. Four fake devices offer overlapping attributes, so each test
 * can send the same attribute from several devices and see which one gets through. RecordedValues
 * subscribes to the set for one attribute and collects what it passes on. The tests also cover
 * speed-derived power excluding a power source, and what SetMultipleSources fills in.
 */
using Sydenor.Backend;
using Sydenor.Backend.Device.Trainers;
using Sydenor.Backend.DeviceSet;
using Sydenor.Tests.Backend.Device;
using Sydenor.UI.Device;
using Xunit;

namespace Sydenor.Tests.Backend.DeviceSet
{
    /// <summary>
    /// Which device each value of the bike set comes from.
    /// </summary>
    public class BikeDeviceSetTests
    {
        /// <summary>
        /// Offers power, cadence and control, and also sends speed and heart rate, so it can
        /// compete with every other device.
        /// </summary>
        private readonly TestDevice trainer = new TestDevice("trainer",
            DeviceSourceType.CyclingPower | DeviceSourceType.CyclingCadence | DeviceSourceType.CyclingControllable,
            SydenorAttribute.Power, SydenorAttribute.Cadence, SydenorAttribute.Speed, SydenorAttribute.HeartRate);

        private readonly TestDevice meter = new TestDevice("meter", DeviceSourceType.CyclingPower | DeviceSourceType.CyclingCadence,
            SydenorAttribute.Power, SydenorAttribute.Cadence);

        private readonly TestDevice strap = new TestDevice("strap", DeviceSourceType.HeartRate, SydenorAttribute.HeartRate);

        private readonly TestDevice speedSensor = new TestDevice("speed", DeviceSourceType.CyclingSpeedToPower, SydenorAttribute.Speed);

        [Fact]
        public void EachValueComesOnlyFromTheDeviceSetAsItsSourceAndAReplacedSourceIsLetGo()
        {
            var set = new BikeDeviceSet();
            var power = new RecordedValues(set, SydenorAttribute.Power);
            var cadence = new RecordedValues(set, SydenorAttribute.Cadence);
            var heartRate = new RecordedValues(set, SydenorAttribute.HeartRate);
            // Setting only the power source does not make the trainer the heart rate source, so
            // its 99 below is dropped and the strap's 140 is kept.
            set.SetSource(DeviceSourceType.CyclingPower, trainer);
            set.SetSource(DeviceSourceType.HeartRate, strap);

            trainer.Send(SydenorAttribute.Power, 180);
            trainer.Send(SydenorAttribute.HeartRate, 99);
            strap.Send(SydenorAttribute.HeartRate, 140);

            // From here the meter holds power and the trainer holds cadence, so the trainer's 200
            // and the meter's 80 are dropped, while 210 and 90 get through.
            set.SetSource(DeviceSourceType.CyclingPower, meter);
            set.SetSource(DeviceSourceType.CyclingCadence, trainer);
            trainer.Send(SydenorAttribute.Power, 200);
            meter.Send(SydenorAttribute.Power, 210);
            meter.Send(SydenorAttribute.Cadence, 80);
            trainer.Send(SydenorAttribute.Cadence, 90);

            Assert.Equal(new double[] { 180, 210 }, power);
            Assert.Equal(new double[] { 90 }, cadence);
            Assert.Equal(new double[] { 140 }, heartRate);
        }

        [Fact]
        public void PowerFromASpeedSensorAndFromAPowerSourceExcludeEachOther()
        {
            var set = new BikeDeviceSet();
            var power = new RecordedValues(set, SydenorAttribute.Power);
            set.SetSource(DeviceSourceType.CyclingPower, trainer);

            // Setting the speed-to-power source removes the trainer as power source, so its 200 is
            // dropped.
            set.SetSource(DeviceSourceType.CyclingSpeedToPower, speedSensor);
            trainer.Send(SydenorAttribute.Power, 200);
            speedSensor.Send(SydenorAttribute.Speed, 10);

            Assert.Null(set.GetSource(DeviceSourceType.CyclingPower));
            Assert.True(set.IsPowerFromSpeed);
            // The speed of 10 becomes 36 for PowerAtSpeed (10 × 3.6), and the generic trainer's
            // curve gives the recorded power.
            Assert.Equal(new[] { TrainerManager.Generic.PowerAtSpeed(36) }, power);

            // A power source in turn removes the speed sensor, so the speed of 11 yields nothing
            // and only the meter's 210 is added.
            set.SetSource(DeviceSourceType.CyclingPower, meter);
            speedSensor.Send(SydenorAttribute.Speed, 11);
            meter.Send(SydenorAttribute.Power, 210);

            Assert.Null(set.GetSource(DeviceSourceType.CyclingSpeedToPower));
            Assert.Equal(new[] { TrainerManager.Generic.PowerAtSpeed(36), 210 }, power);
        }

        [Fact]
        public void SourcesSetTogetherFillOnlyTheEmptyOnesAndADroppedControllerIsReleased()
        {
            // With SetMultipleSources, one device fills every source it can provide, but only the
            // sources still empty.
            var set = new BikeDeviceSet { SetMultipleSources = true };
            set.SetSource(DeviceSourceType.CyclingCadence, meter);
            set.SetSource(DeviceSourceType.HeartRate, strap);

            // Cadence and heart rate are already taken, so the trainer becomes only the power
            // source and the resistance controller.
            set.SetSource(DeviceSourceType.CyclingPower, trainer);

            Assert.Same(trainer, set.PowerSource);
            Assert.Same(meter, set.CadenceSource);
            Assert.Same(strap, set.HeartRateSource);
            var controller = set.ResistanceController;
            Assert.Same(trainer, controller.Device);

            // Clearing the controllable source releases the old controller, and a released
            // controller refuses new target power.
            set.SetSource(DeviceSourceType.CyclingControllable, null);

            Assert.Null(set.ResistanceController);
            Assert.True(controller.Released);
            Assert.False(controller.SetTargetPower(200));
        }
    }
}
