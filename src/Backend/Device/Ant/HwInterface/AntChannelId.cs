/*
 * Identifies one ANT device by device number, device type and transmission type, and turns it into
 * and back from a dash-separated address string. FromAddress reads exactly what Address writes, so
 * an id survives being stored as an address. Equality and hashing use only the three numbers.
 */
using System;
using System.Globalization;

namespace Sydenor.Backend.Device.Ant.HwInterface
{
    /// <summary>
    /// The ANT channel id of one device: device number, device type (without the pairing bit) and
    /// transmission type. Its address form "ANT-type-number-transmission" is the device address
    /// stored in DeviceInfo.
    /// </summary>
    public sealed class AntChannelId : IEquatable<AntChannelId>
    {
        private const string AddressPrefix = "ANT";

        public AntChannelId(ushort deviceNumber, byte deviceTypeId, byte transmissionTypeId)
        {
            DeviceNumber = deviceNumber;
            // Bit 7 is dropped so an id reported with the pairing bit set equals one without it,
            // e.g. 0x8B and 0x0B both give 11.
            DeviceTypeId = (byte)(deviceTypeId & 0x7F);
            TransmissionTypeId = transmissionTypeId;
        }

        public ushort DeviceNumber { get; }
        public byte DeviceTypeId { get; }
        public byte TransmissionTypeId { get; }

        public string Address => string.Join("-", AddressPrefix, DeviceTypeId, DeviceNumber, TransmissionTypeId);

        /// <summary>
        /// Null when the address is not an ANT address.
        /// </summary>
        public static AntChannelId FromAddress(string address)
        {
            var parts = address?.Split('-');
            if (parts == null || parts.Length != 4 || parts[0] != AddressPrefix)
            {
                return null;
            }

            // NumberStyles.None rejects signs and spaces, so "ANT-11- 5-1" gives null, as does an
            // out-of-range value such as device number 70000.
            if (byte.TryParse(parts[1], NumberStyles.None, CultureInfo.InvariantCulture, out var type) &&
                ushort.TryParse(parts[2], NumberStyles.None, CultureInfo.InvariantCulture, out var number) &&
                byte.TryParse(parts[3], NumberStyles.None, CultureInfo.InvariantCulture, out var transmission))
            {
                return new AntChannelId(number, type, transmission);
            }

            return null;
        }

        public bool Equals(AntChannelId other)
        {
            return other != null && DeviceNumber == other.DeviceNumber && DeviceTypeId == other.DeviceTypeId &&
                   TransmissionTypeId == other.TransmissionTypeId;
        }

        public override bool Equals(object obj) => Equals(obj as AntChannelId);

        /// <summary>
        /// The fields land in separate bits (number in bits 0-15, masked type 16-22, transmission
        /// 24-31), so different ids never share a hash.
        /// </summary>
        public override int GetHashCode() => DeviceNumber | DeviceTypeId << 16 | TransmissionTypeId << 24;

        public override string ToString() => $"[#{DeviceNumber}, type {DeviceTypeId}, tt {TransmissionTypeId}]";
    }
}
