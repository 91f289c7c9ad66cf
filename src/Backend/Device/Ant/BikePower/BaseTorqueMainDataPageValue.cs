/*
 * Shared parsing for the wheel and crank torque pages: it decodes the fields both layouts have in
 * common into a Torque value and an optional cadence, and leaves the page-number check to each
 * subclass.
 */
using Sydenor.Backend.Device.Ant.Common;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.BikePower
{
    public abstract class BaseTorqueMainDataPageValue : BaseBikePowerPageValue
    {
        private const int InvalidRawCadence = 0xFF;

        /// <summary>
        /// Layout: byte 1 events, byte 2 ticks, byte 3 cadence, bytes 4–5 period, bytes 6–7
        /// accumulated torque.
        /// </summary>
        protected BaseTorqueMainDataPageValue(byte[] data) : base(data)
        {
            var events = data.ToUInt8(1);
            var ticks = data.ToUInt8(2);
            var rawCadence = data.ToUInt8(3);
            // 0xFF marks cadence as invalid, and then Cadence stays null; any other byte, such as
            // 90, is taken as is.
            if (rawCadence != InvalidRawCadence)
            {
                Cadence = rawCadence;
            }
            var period = data.ToUInt16(4);
            var accTorque = data.ToUInt16(6);
            // Torque keeps the raw counters; BikePowerDevice passes it to a computation's Process
            // call to get power, speed or cadence.
            torque = new Torque(events, ticks, period, accTorque);
        }

        protected Torque torque { get; }
        public byte? Cadence { get; }
    }
}
