using System;

namespace PeldaRia.Utils
{
    /// <summary>
    /// Readers of little-endian values from a byte array (the byte order of ANT+ pages) and hex
    /// renderings of byte arrays.
    /// </summary>
    public static class BitConvertHelper
    {
        public static byte ToUInt8(this byte[] data, int index)
        {
            return data[index];
        }

        public static ushort ToUInt16(this byte[] data, int index)
        {
            return (ushort)(data[index] | data[index + 1] << 8);
        }

        public static short ToInt16(this byte[] data, int index)
        {
            return (short)ToUInt16(data, index);
        }

        /// <summary>
        /// The byte at index and the low nibble of the next byte as its bits 8-11.
        /// </summary>
        public static ushort ToUInt12(this byte[] data, int index)
        {
            return (ushort)(data[index] | (data[index + 1] & 0x0F) << 8);
        }

        public static uint ToUInt24(this byte[] data, int index)
        {
            return (uint)(data[index] | data[index + 1] << 8 | data[index + 2] << 16);
        }

        /// <summary>
        /// Least significant nibble (bits 0-3) of the byte at index.
        /// </summary>
        public static byte Lsn(this byte[] data, int index)
        {
            return (byte)(data[index] & 0x0F);
        }

        /// <summary>
        /// Most significant nibble (bits 4-7) of the byte at index, shifted down to 0-15.
        /// </summary>
        public static byte Msn(this byte[] data, int index)
        {
            return (byte)(data[index] >> 4);
        }

        /// <summary>
        /// Turns a value read little-endian into the big-endian reading and back.
        /// </summary>
        public static ushort SwapBytes(ushort value)
        {
            return (ushort)(value >> 8 | value << 8);
        }

        /// <summary>
        /// Upper-case byte pairs joined by dashes, e.g. "4A-01-FF"; empty for null.
        /// </summary>
        public static string ToHexString(this byte[] data)
        {
            return data == null ? string.Empty : BitConverter.ToString(data);
        }

        /// <summary>
        /// Lower-case hex digits without separators, two per byte; empty for null.
        /// </summary>
        public static string BytesToString(this byte[] data)
        {
            return data == null ? string.Empty : Convert.ToHexString(data).ToLowerInvariant();
        }
    }
}
