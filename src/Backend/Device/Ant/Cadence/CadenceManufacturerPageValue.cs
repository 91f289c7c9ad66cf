/*
 * Reads the cadence sensor manufacturer page: byte 1 is the manufacturer id and bytes 2 and 3 the
 * serial number, and Manufacturer gives the id as text.
 */
using Sydenor.Backend.Device.Ant.Extensions;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.Cadence
{
    public class CadenceManufacturerPageValue : BaseCadencePageValue
    {
        // https://www.thisisant.com/resources/manufacturer-ids/
        public ManufacturerId RawManufacturerId { get; }

        public ushort SerialNumber { get; }

        public string Manufacturer => RawManufacturerId.ManufacturerToString();

        public CadenceManufacturerPageValue(byte[] data) : base(data)
        {
            // A single byte is cast to the id, so only ids up to 255 can be read here.
            RawManufacturerId = (ManufacturerId)data[1];
            SerialNumber = data.ToUInt16(2);
        }
    }
}
