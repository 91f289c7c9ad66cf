/*
 * Turns successive crank torque-frequency samples into cadence and power. Each Process call
 * compares the new sample with the one kept from the previous call, so the first call only stores
 * it. Repeated event counts are tallied, and twelve in a row force cadence and power to zero. When
 * Offset is set, it is subtracted from the torque frequency before dividing by the slope.
 */
using System;
using PeldaRia.Maths;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.Common
{
    public class CrankTorqueFrequencyComputation
    {
        private CrankTorqueFrequency lastCtf;
        /// <summary>
        /// Counts consecutive samples with an unchanged event count; it is reset when a new event
        /// arrives and after zeros are reported.
        /// </summary>
        private byte noUpdateCount = 0;
        private const double SlopeResolution = 0.1;
        private const double TimeStampResolution = 1.0 / 2000;
        private const double PiDiv30 = Math.PI / 30;
        private const uint DefaultOffsetValue = 0;

        /// <summary>
        /// Cadence computed from cumulative power.
        /// </summary>
        public double? Cadence { get; private set; }

        /// <summary>
        /// Power computed from cumulative torque.
        /// </summary>
        public double? Power { get; private set; }

        /// <summary>
        /// Offset of device
        /// </summary>
        public uint? Offset { get; set; }

        /// <summary>
        /// Process a new cumulative torque.
        /// </summary>
        /// <param name="ctf">New cumulative torque</param>
        /// <returns>True if there are new cadence and power, false otherwise</returns>
        public bool Process(CrankTorqueFrequency ctf)
        {
            if (lastCtf == null)
            {
                lastCtf = ctf;
                return false;
            }

            if (lastCtf.UpdateEventCount == ctf.UpdateEventCount)
            {
                noUpdateCount++;
                if (noUpdateCount >= 12)
                {
                    Cadence = 0;
                    Power = 0;
                    noUpdateCount = 0;
                    return true;
                }

                return false;
            }

            noUpdateCount = 0;

            // The byte cast keeps the delta right across rollover; for example, 2 after 254 gives
            // 4.
            int dCount = unchecked((byte)(ctf.UpdateEventCount - lastCtf.UpdateEventCount));

            unchecked
            {
                // Time stamps roll over at 65400 ticks of 1/2000 s, so the delta is taken modulo
                // that; for example, 100 after 65300 gives 200 ticks, which is 0.1 s.
                double dTime =
                    ((CrankTorqueFrequency.RawTimeStampMax + ctf.RawTimeStamp - lastCtf.RawTimeStamp) %
                     CrankTorqueFrequency.RawTimeStampMax) * TimeStampResolution;
                Cadence = 60.0 * dCount / dTime;
                ushort dTorque = (ushort)(ctf.TorqueTicks - lastCtf.TorqueTicks);
                uint offsetValue = Offset ?? DefaultOffsetValue;
                // Ticks per second minus the offset, divided by the slope in Nm/Hz, gives torque
                // in Nm; power is that torque times the angular speed, cadence·π/30 rad/s.
                double f = (dTorque / dTime - offsetValue) / (ctf.Slope * SlopeResolution);
                Power = f * Cadence * PiDiv30;
            }

            lastCtf = ctf;
            return true;
        }
    }
}
