/*
 * Reads the cadence sensor battery page, building a BatteryStatus from bytes 2 and 3.
 */
using Sydenor.Backend.Device.Ant.Common;

namespace Sydenor.Backend.Device.Ant.Cadence
{
    public class CadenceBatteryPageValue : BaseCadencePageValue
    {
        public CadenceBatteryPageValue(byte[] data) : base(data)
        {
            BatteryStatus = new BatteryStatus(null, data[2], data[3]);
        }

        public BatteryStatus BatteryStatus { get; }
    }
}
