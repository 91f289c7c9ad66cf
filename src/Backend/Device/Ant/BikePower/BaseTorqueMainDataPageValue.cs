using Sydenor.Backend.Device.Ant.Common;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.BikePower
{
    public abstract class BaseTorqueMainDataPageValue : BaseBikePowerPageValue
    {
        /// <summary>
        /// 0xFF in byte 3 means no cadence, and Cadence is then left null.
        /// </summary>
        private const int InvalidRawCadence = 0xFF;

        /// <summary>
        /// Layout: byte 1 ticks, byte 2 events, byte 3 cadence, bytes 4–5 accumulated torque, bytes
        /// 6–7 period.
        /// </summary>
        protected BaseTorqueMainDataPageValue(byte[] data) : base(data)
        {
            var ticks = data.ToUInt8(1);
            var events = data.ToUInt8(2);
            var rawCadence = data.ToUInt8(3);
            if (rawCadence != InvalidRawCadence)
            {
                Cadence = rawCadence;
            }
            var accTorque = data.ToUInt16(4);
            var period = data.ToUInt16(6);
            torque = new Torque(ticks, events, accTorque, period);
        }

        protected Torque torque { get; }
        public byte? Cadence { get; }
    }
}
