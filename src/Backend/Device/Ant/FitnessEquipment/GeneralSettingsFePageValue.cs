/*
 * Decodes the general settings page into cycle length and incline, each with a sentinel raw value
 * that maps to null.
 */
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    public class GeneralSettingsFePageValue : FeDataPageValue
    {
        private const double CycleLengthResolution = 0.01;
        private const byte InvalidRawCycleLength = 0xFF;
        private const double InclineResolution = 0.01;
        private const short InvalidRawIncline = 0x7FFF;

        public double? CycleLength { get; }

        public double? Incline { get; }

        public GeneralSettingsFePageValue(byte[] data) : base(data)
        {
            CheckPage(FePage.GeneralSettingsPage0X11);

            byte cycleLengthRaw = data.ToUInt8(3);
            // Cycle length uses 0.01 steps: a raw 200 gives 2.00.
            CycleLength = cycleLengthRaw != InvalidRawCycleLength ? cycleLengthRaw * CycleLengthResolution : (double?)null;

            short inclineRaw = data.ToInt16(4);
            // Incline is signed with 0.01 steps: a raw −150 gives −1.5, and 0x7FFF means no value.
            Incline = inclineRaw != InvalidRawIncline ? inclineRaw * InclineResolution : (double?)null;

            byte resistanceRaw = data.ToUInt8(6);

            byte settingsCapabilitiesRaw = data.Lsn(7);
        }
    }
}
