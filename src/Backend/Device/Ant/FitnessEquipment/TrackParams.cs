/*
 * Holds slope and rolling-resistance coefficient for simulation mode, converts between them and a
 * 7-byte payload (four 0xFF bytes, slope in bytes 4–5, Crr in byte 6), and hashes both values for
 * comparisons.
 */
using System;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Maths;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    public class TrackParams : BaseParams
    {
        private const int SlopeMin = -200; // %
        private const int SlopeMax = 200; // %
        private const double SlopeResolution = 0.01; // %
        private const double SlopeOffset = 200; // %
        private const double CrrMin = 0.0000;
        private const double CrrMax = 0.0127;

        /// <summary>
        /// Crr step of 0.00005, so the largest allowed Crr, 0.0127, encodes as 254.
        /// </summary>
        private readonly double crrResolution = 5 * (double)Math.Pow(10, -5);

        public double Slope { get; }

        public double Crr { get; }

        public TrackParams(SimModeParameters parameters, IDeviceEnvironment deviceEnvironment) : this(parameters.Slope,
            deviceEnvironment.RollingResistanceCoefficient)
        {

        }

        public TrackParams(double targetSlope, double crr)
        {
            // The incoming slope is multiplied by 100 and stored in percent: 0.05 becomes 5.
            Slope = (targetSlope * 100).Clamp(SlopeMin, SlopeOffset);
            Crr = crr.Clamp(CrrMin, CrrMax);
        }

        public TrackParams(byte[] data) : base(data, 7)
        {
            // Inverse of GenerateBytes: a raw 20500 gives 205 − 200 = 5 %.
            Slope = data.ToUInt16(4) * SlopeResolution - SlopeOffset;
            Crr = data.ToUInt8(6) * crrResolution; 
        }

        protected override byte[] GenerateBytes()
        {
            // The offset makes the slope non-negative for the unsigned field: 5 % gives (5 + 200)
            // / 0.01 = 20500.
            var slopeRaw = Math.Round((Slope + SlopeOffset) / SlopeResolution);
            // Crr 0.004 gives 0.004 / 0.00005 = 80.
            var crrRaw = Math.Round(Crr / crrResolution);
            var writer = new MemoryStreamWriter();
            writer.Write((byte)0xFF);
            writer.Write((byte)0xFF);
            writer.Write((byte)0xFF);
            writer.Write((byte)0xFF);
            writer.Write((ushort)slopeRaw);
            writer.Write((byte)crrRaw);
            return writer.GetBytes();
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (Slope.GetHashCode() * 397) ^ Crr.GetHashCode();
            }
        }
    }
}
