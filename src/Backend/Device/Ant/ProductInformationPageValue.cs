/*
 * Parses the common product information page into a software revision string and an optional
 * serial number. Both values are worked out once in the constructor. Byte 2 decides the revision
 * format: with the no-supplement marker, only the main revision is shown with one decimal place;
 * otherwise it is shown with three. A serial number equal to the no-serial marker stays null.
 */
using System.Globalization;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant
{
    /// <summary>
    /// Common page 0x51: byte 2 supplemental and byte 3 main software revision, bytes 4-7 serial
    /// number (0xFFFFFFFF: none).
    /// </summary>
    public class ProductInformationPageValue : BaseAntPlusPageValue
    {
        private const byte InvalidSupplementalRevision = 0xFF;
        private const uint InvalidSerialNumber = 0xFFFFFFFF;

        public ProductInformationPageValue(AntDeviceType deviceType, byte[] data) : base(deviceType, data)
        {
            var supplemental = data.ToUInt8(2);
            var main = data.ToUInt8(3);
            // Main 21 gives "2.1"; with supplemental 3 it gives (21 * 100 + 3) / 1000 = "2.103".
            SwRevision = supplemental == InvalidSupplementalRevision
                ? (main / 10.0).ToString("0.0", CultureInfo.InvariantCulture)
                : ((main * 100 + supplemental) / 1000.0).ToString("0.000", CultureInfo.InvariantCulture);

            // The low 16 bits come from bytes 4-5 and the high 16 bits from bytes 6-7; the cast to
            // uint keeps the shifted value unsigned before it is compared with the marker.
            var serial = (uint)(data.ToUInt16(4) | data.ToUInt16(6) << 16);
            if (serial != InvalidSerialNumber)
            {
                SerialNumber = serial;
            }
        }

        public string SwRevision { get; }

        /// <summary>
        /// Null when the device sent the no-serial marker.
        /// </summary>
        public uint? SerialNumber { get; }
    }
}
