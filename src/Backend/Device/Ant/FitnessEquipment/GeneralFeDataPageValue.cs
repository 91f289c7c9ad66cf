/*
 * Decodes the general FE data page into elapsed time, device type, optional distance, speed and
 * heart rate, with all-ones raw values mapped to null.
 */
using System;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.FitnessEquipment
{
    public class GeneralFeDataPageValue : FeDataPageValue
    {
        private const double SpeedResolution = 0.001;

        private const int InvalidRawSpeed = 0xFFFF;
        private const int InvalidRawHeartRate = 0x00FF;

        public FeGeneralCapabilitiesBits GeneralCapabilitiesBits { get; }

        public FeDeviceType FeDeviceType { get; }

        public double ElapsedTimeSeconds { get; }

        public byte? DistanceTraveledMeters { get; }

        public double? Speed { get; }

        public byte? HeartRate { get; }

        public bool IsVirtualSpeed => GeneralCapabilitiesBits.HasFlag(FeGeneralCapabilitiesBits.VirtualSpeed);

        public GeneralFeDataPageValue(byte[] data) : base(data)
        {
            CheckPage(FePage.GeneralFeData0X10);

            GeneralCapabilitiesBits = (FeGeneralCapabilitiesBits)data.Lsn(7);
            FeDeviceType = (FeDeviceType)data.ToUInt8(1);
            // Elapsed time counts quarter seconds: a raw 10 gives 2.5 s.
            ElapsedTimeSeconds = data.ToUInt8(2) / 4.0;

            // Distance is read only when the capability nibble in byte 7 marks it as enabled;
            // otherwise it stays null.
            if (GeneralCapabilitiesBits.HasFlag(FeGeneralCapabilitiesBits.DistanceTraveledEnabled))
            {
                DistanceTraveledMeters = data.ToUInt8(3);
            }

            ushort speedRaw = data.ToUInt16(4);
            // The digit count is derived from the resolution: log10(0.001) = −3, so the rounding
            // keeps 3 decimals, and a raw 12345 becomes 12.345.
            Speed = speedRaw != InvalidRawSpeed ? Math.Round(speedRaw * SpeedResolution, -1 * (int)Math.Ceiling(Math.Log10(SpeedResolution))) : (double?)null;

            byte hrRaw = data.ToUInt8(6);
            // A raw 0xFF means no heart rate and becomes null.
            HeartRate = hrRaw == InvalidRawHeartRate ? (byte?)null : hrRaw;
        }
    }
}
