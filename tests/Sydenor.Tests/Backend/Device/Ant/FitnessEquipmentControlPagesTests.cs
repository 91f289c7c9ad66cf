/*
 * Checks the bytes of the FE-C control pages built by FeFactory and the parsing of the command
 * status pages answering them by AntPlusPageFactory. Each test compares a built packet with eight
 * fixed bytes, then parses a status page for that command and reads back its echoed values.
 */
using Sydenor.Backend.Device.Ant;
using Sydenor.Backend.Device.Ant.FitnessEquipment;
using Sydenor.Backend.Device.Commands;
using Xunit;

namespace Sydenor.Tests.Backend.Device.Ant
{
    /// <summary>
    /// The FE-C control pages the app sends and the command status pages (0x47) that answer them.
    /// </summary>
    public class FitnessEquipmentControlPagesTests
    {
        /// <summary>
        /// ParsePage takes this device type with the raw page, which makes it parse a status page
        /// as CommandStatusFePageValue.
        /// </summary>
        private const byte FitnessEquipment = 17;

        [Fact]
        public void TargetPowerPageIsClampedTo0To4000WattsAndItsStatusPageEchoesIt()
        {
            // 5000 W is above the range, so the packet carries the clamped maximum; -20 W below
            // clamps to zero power bytes.
            Assert.Equal(new byte[] { 0x31, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x80, 0x3E }, FeFactory.SetPowerPacket(new PowerParams(5000)));
            Assert.Equal(new byte[] { 0x31, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x00, 0x00 }, FeFactory.SetPowerPacket(new PowerParams(-20)));

            // After its page number, the status page names the command it answers, which becomes
            // LastCommandId below.
            var status = (CommandStatusFePageValue)AntPlusPageFactory.ParsePage(FitnessEquipment,
                new byte[] { 0x47, 0x31, 7, 0x00, 0xFF, 0xFF, 0xE8, 0x03 });

            Assert.Equal(FePage.TargetPowerControlPage0X31, status.LastCommandId);
            Assert.Equal(CommandResponseCode.Success, status.ToDeviceCommandResponseCode());
            Assert.Equal(250, status.TargetPower.Power);
        }

        [Fact]
        public void TrackResistancePageCarriesADownhillGradeAndCrrAndItsStatusPageEchoesThemOnlyWhenPassed()
        {
            // The grade goes in as a fraction, -0.035, and is read back from the status page as a
            // percentage, -3.5.
            Assert.Equal(new byte[] { 0x33, 0xFF, 0xFF, 0xFF, 0xFF, 0xC2, 0x4C, 80 }, FeFactory.SetSlopePacket(new TrackParams(-0.035, 0.004)));

            var status = (CommandStatusFePageValue)AntPlusPageFactory.ParsePage(FitnessEquipment,
                new byte[] { 0x47, 0x33, 8, 0x00, 0xFF, 0xC2, 0x4C, 80 });
            // This page differs from the passed one only in its sequence and response bytes, so
            // the failure alone explains the missing TargetTrack.
            var rejected = (CommandStatusFePageValue)AntPlusPageFactory.ParsePage(FitnessEquipment,
                new byte[] { 0x47, 0x33, 9, 0x03, 0xFF, 0xC2, 0x4C, 80 });

            Assert.Equal(-3.5, status.TargetTrack.Slope, 6);
            Assert.Equal(0.004, status.TargetTrack.Crr, 6);
            Assert.Equal(CommandResponseCode.OperationFailed, rejected.ToDeviceCommandResponseCode());
            Assert.Null(rejected.TargetTrack);
        }
    }
}
