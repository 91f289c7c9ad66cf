using PeldaRia.Utils;
using Sydenor.Backend.Device.Ant.Extensions;

namespace Sydenor.Backend.Device.Ant
{
    /// <summary>
    /// Common page 0x50: byte 3 hardware revision, bytes 4-5 manufacturer id, bytes 6-7 model
    /// number, little-endian.
    /// </summary>
    public class ManufacturerIdentificationPageValue : BaseAntPlusPageValue
    {
        public ManufacturerIdentificationPageValue(AntDeviceType deviceType, byte[] data) : base(deviceType, data)
        {
            RawHwRevision = data.ToUInt8(3);
            RawManufacturerId = (ManufacturerId)data.ToUInt16(4);
            RawModelNumber = data.ToUInt16(6);
        }

        public byte RawHwRevision { get; }
        public ManufacturerId RawManufacturerId { get; }
        public ushort RawModelNumber { get; }
    }
}
