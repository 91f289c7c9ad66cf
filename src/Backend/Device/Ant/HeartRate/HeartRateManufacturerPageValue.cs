/*
 * Reads the heart-rate manufacturer page. Byte 1 is the manufacturer ID, whose display name comes
 * from ManufacturerToString. The value at byte 2 is the serial number, which HeartRateDevice
 * combines with the device number.
 */
using Sydenor.Backend.Device.Ant.Extensions;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.HeartRate
{
    public class HeartRateManufacturerPageValue : BaseHeartRatePageValue
    {
        public ManufacturerId RawManufacturerId { get; }
        public string Manufacturer => RawManufacturerId.ManufacturerToString();
        public ushort SerialNumber { get; }

        public HeartRateManufacturerPageValue(byte[] data) : base(data)
        {
            CheckPage(HeartRatePage.ManufacturerInfo0X02);
            RawManufacturerId = (ManufacturerId) data[1];
            SerialNumber = data.ToUInt16(2);
        }
    }
}
