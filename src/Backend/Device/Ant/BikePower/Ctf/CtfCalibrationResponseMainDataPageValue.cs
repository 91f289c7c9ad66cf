/*
 * Parses the CTF offset calibration response. After the base checks it requires message id
 * Offset0X01, then reads bytes 6 and 7 as a 16-bit value with their order swapped.
 */
using PeldaRia.Maths;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.BikePower.Ctf
{
    public class CtfCalibrationResponseMainDataPageValue : CtfCalibrationMainDataPageValue
    {
        public ushort Offset { get; }

        public CtfCalibrationResponseMainDataPageValue(byte[] data)
            : base(data)
        {
            CheckCalibrationMessageId(CtfCalibrationMessageId.Offset0X01);

            Offset = BitConvertHelper.SwapBytes(BitConvertHelper.ToUInt16(data, 6));
        }
    }
}
