using System.Linq;
using Sydenor.Backend;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Ant.BikePower;
using Sydenor.Backend.Device.Ant.Cadence;
using Sydenor.Backend.Device.Ant.FitnessEquipment;
using Sydenor.Backend.Device.Ant.HeartRate;
using Xunit;

namespace Sydenor.Tests.Backend.Device.Ant
{
    /// <summary>
    /// What the ANT devices record from the pages they receive.
    /// </summary>
    public class AntDevicePagesTests
    {
        private static readonly IDeviceEnvironment Environment = DeviceEnvironment.GetInstance();

        private readonly PageFeed feed = new PageFeed();

        [Fact]
        public void TrainerPowerIsAveragedOverTheEventsSinceTheLastPageAcrossTheCounterWrap()
        {
            const string address = "ANT-17-12345-5";
            var trainer = new FecDevice(PageFeed.Info(address, SydenorAttribute.Power, SydenorAttribute.Cadence), Environment, feed);
            var power = new RecordedValues(trainer, SydenorAttribute.Power);
            var cadence = new RecordedValues(trainer, SydenorAttribute.Cadence);

            // Event count 254, accumulated 65000 W; then 4 events and 1000 W later, both wrapped.
            feed.Send(address, 0x19, 254, 88, 0xE8, 0xFD, 0x04, 0x31, 0x30);
            feed.Send(address, 0x19, 2, 90, 0xD0, 0x01, 0x0E, 0x31, 0x30);
            // The same event again, then a page without a power reading (0xFFF).
            feed.Send(address, 0x19, 2, 91, 0xD0, 0x01, 0x0E, 0x31, 0x30);
            feed.Send(address, 0x19, 3, 92, 0xFF, 0xFF, 0xFF, 0x3F, 0x30);
            feed.Send(address, 0x19, 4, 93, 0x00, 0x10, 0x2C, 0x31, 0x30);
            feed.Send(address, 0x19, 5, 94, 0x2C, 0x11, 0x2C, 0x31, 0x30);

            Assert.Equal(new double[] { 250, 300 }, power);
            Assert.Equal(new double[] { 88, 90, 91, 92, 93, 94 }, cadence);
        }

        [Fact]
        public void TrainerSpeedAndHeartRateComeFromTheGeneralPageWhenItCarriesThem()
        {
            const string address = "ANT-17-12345-5";
            var trainer = new FecDevice(PageFeed.Info(address, SydenorAttribute.Speed), Environment, feed);
            var speed = new RecordedValues(trainer, SydenorAttribute.Speed);
            var heartRate = new RecordedValues(trainer, SydenorAttribute.HeartRate);

            // Speed 8333 mm/s, heart rate 150; then both marked as not available.
            feed.Send(address, 0x10, 25, 10, 42, 0x8D, 0x20, 150, 0x34);
            feed.Send(address, 0x10, 25, 11, 43, 0xFF, 0xFF, 0xFF, 0x34);

            Assert.Equal(8.333, speed.Single(), 6);
            Assert.Equal(150, heartRate.Single());
        }

        [Fact]
        public void PowerMeterPowerTurnsFromInstantToAveragedAndBalanceIsTheRightPedalsShare()
        {
            const string address = "ANT-11-21-5";
            var meter = new BikePowerDevice(PageFeed.Info(address, SydenorAttribute.Power, SydenorAttribute.Cadence,
                SydenorAttribute.PowerBalance), Environment, feed);
            var power = new RecordedValues(meter, SydenorAttribute.Power);
            var cadence = new RecordedValues(meter, SydenorAttribute.Cadence);
            var balance = new RecordedValues(meter, SydenorAttribute.PowerBalance);

            // Right pedal 60 %, cadence 85, accumulated 65000 W, instant 260 W; then 4 events and
            // 1000 W later (wrapped), 40 % of an unknown pedal, no cadence, instant 270 W.
            feed.Send(address, 0x10, 254, 0xBC, 85, 0xE8, 0xFD, 0x04, 0x01);
            feed.Send(address, 0x10, 2, 0x28, 0xFF, 0xD0, 0x01, 0x0E, 0x01);

            Assert.Equal(new double[] { 260, 250 }, power);
            Assert.Equal(new double[] { 85 }, cadence);
            Assert.Equal(new double[] { 60, 60 }, balance);
        }

        [Fact]
        public void CadenceSensorRpmIsCountedAcrossTheWrapOfTime()
        {
            const string address = "ANT-122-7-1";
            var sensor = new CadenceDevice(PageFeed.Info(address, SydenorAttribute.Cadence), Environment, feed);
            var cadence = new RecordedValues(sensor, SydenorAttribute.Cadence);

            // Revolution 65534 at 63 s (1/1024 s), then 3 revolutions 2 s later: both counters wrap.
            feed.Send(address, 0x00, 0xFF, 0xFF, 0xFF, 0x00, 0xFC, 0xFE, 0xFF);
            feed.Send(address, 0x80, 0xFF, 0xFF, 0xFF, 0x00, 0x04, 0x01, 0x00);

            Assert.Equal(90, cadence.Single(), 6);
        }

        [Fact]
        public void StrapRecordsNoHeartRateWithoutAReadingAndTellsItsBatteryFromTheStatusWithoutALevel()
        {
            const string address = "ANT-120-54321-1";
            var strap = new HeartRateDevice(PageFeed.Info(address, SydenorAttribute.HeartRate), Environment, feed);
            var heartRate = new RecordedValues(strap, SydenorAttribute.HeartRate);

            // A previous-beat page without a reading (0); then the battery page (toggle set): no
            // level, 3.5 V, status Low, heart rate 72.
            feed.Send(address, 0x04, 0xFF, 0x00, 0x00, 0x00, 0x00, 0, 0);
            feed.Send(address, 0x87, 0xFF, 0x80, 0x43, 0x00, 0x04, 1, 72);

            Assert.Equal(new double[] { 72 }, heartRate);
            Assert.Equal((byte)25, strap.DeviceHwData.Battery);
        }
    }
}
