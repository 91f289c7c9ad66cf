/*
 * Decodes the legacy stationary-bike page into cadence (byte 4) and instant power (bytes 5–6),
 * with all-ones raw values mapped to null.
 */
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    public class LegacyStationaryBikeFePageValue : FeDataPageValue
    {
        private const int InvalidRawCadence = 0xFF;
        private const int InvalidRawPower = 0xFFFF;

        public byte? Cadence { get; }

        public int? InstantPower { get; }

        public LegacyStationaryBikeFePageValue(byte[] data) : base(data)
        {
            CheckPage(FePage.LegacyStationaryBike0X15);

            byte cadenceRaw = data.ToUInt8(4);
            Cadence = cadenceRaw != InvalidRawCadence ? cadenceRaw : (byte?)null;
            ushort powerRaw = data.ToUInt16(5);
            InstantPower = powerRaw != InvalidRawPower ? powerRaw : (int?)null;
        }
    }
}
