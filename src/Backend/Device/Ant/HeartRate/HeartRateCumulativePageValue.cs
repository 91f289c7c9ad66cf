/*
 * Reads the cumulative operating time page from the 24-bit value at byte 1, doubled; for example,
 * a raw 1000 gives 2000.
 */
using Sydenor.Backend.Utils.IO;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.HeartRate
{
    public class HeartRateCumulativePageValue : BaseHeartRatePageValue
    {
        public uint CumulativeOperatingTime { get; }

        public HeartRateCumulativePageValue(byte[] data) : base(data)
        {
            CheckPage(HeartRatePage.CumulativeOperatingTime0X01);
            CumulativeOperatingTime = data.ToUInt24(1) * 2;
        }
    }
}
