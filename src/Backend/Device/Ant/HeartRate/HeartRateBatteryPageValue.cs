/*
 * Reads the battery page, passing bytes 1 to 3 to BatteryStatus after the base has decoded the
 * common heart-rate fields.
 */
using Sydenor.Backend.Device.Ant.Common;

namespace Sydenor.Backend.Device.Ant.HeartRate
{
    public class HeartRateBatteryPageValue : BaseHeartRatePageValue
    {
        public BatteryStatus BatteryStatus { get; }

        public HeartRateBatteryPageValue(byte[] data) : base(data)
        {
            CheckPage(HeartRatePage.BatteryStatus0X07);
            BatteryStatus = new BatteryStatus(data[1], data[2], data[3]);
        }
    }
}
