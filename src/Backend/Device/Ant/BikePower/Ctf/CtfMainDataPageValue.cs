/*
 * Parses the CTF main data page 0x20 after checking the page id. Byte 1 holds the update event
 * count. Bytes 2–3, 4–5 and 6–7 are each read as 16-bit values with their byte order swapped,
 * giving the torque ticks stamp, crank period stamp and torque ticks count. The values are wrapped
 * in a CrankTorqueFrequency for CtfDevice.
 */
using Sydenor.Backend.Device.Ant.Common;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.BikePower.Ctf
{
    public class CtfMainDataPageValue : BaseBikePowerPageValue
    {
        public CrankTorqueFrequency CrankTorqueFrequency { get; }
        
        public CtfMainDataPageValue(byte[] data) : base(data)
        {
            CheckPage(BikePowerPage.CtfMainData0x20);

            var updateEventCount = BitConvertHelper.ToUInt8(data, 1);

            var torqueTicksStamp = BitConvertHelper.SwapBytes(BitConvertHelper.ToUInt16(data, 2));
            var crankPeriodStamp = BitConvertHelper.SwapBytes(BitConvertHelper.ToUInt16(data, 4));
            var torqueTicksCount = BitConvertHelper.SwapBytes(BitConvertHelper.ToUInt16(data, 6));

            CrankTorqueFrequency = new CrankTorqueFrequency(
                updateEventCount,
                torqueTicksStamp,
                crankPeriodStamp,
                torqueTicksCount);
        }
    }
}
