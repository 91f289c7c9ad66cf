/*
 * Reads the capabilities page: bytes 5 and 6 hold the maximum resistance and byte 7 holds the
 * capability flags.
 */
using System;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    public class FeCapabilitiesPageValue : BaseFePageValue
    {
        private const ushort InvalidResistanceValue = 0xFFFF;

        public FeCapabilitiesPageValue(byte[] data) : base(data)
        {
            CheckPage(FePage.FeCapabilitiesPage0X36);
            // BitConverter reads the pair in the platform's byte order, and the value 0xFFFF
            // leaves MaxResistanceNewtons null.
            var maxResistanceNewtons = BitConverter.ToUInt16(data, 5);
            if (maxResistanceNewtons != InvalidResistanceValue)
            {
                MaxResistanceNewtons = maxResistanceNewtons;
            }

            Capabilities = (FeCapabilitiesFlags) data[7];
        }

        public FeCapabilitiesFlags Capabilities { get; }
        public int? MaxResistanceNewtons { get; }
    }
}
