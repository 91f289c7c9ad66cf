// Stands in for the ANT USB stick library (ANT_Managed_Library): the heart-rate strap in range (ANT+ HRM, device type 120).
using System;

namespace ANT_Managed_Library
{
    /// <summary>
    /// Sends the previous-heart-beat page (4) with the manufacturer (2), product (3) and battery (7)
    /// pages in turn every eighth message; the page-change toggle (bit 7 of byte 0) flips every four
    /// messages. Bytes 4-5 carry the last beat time in 1/1024 s, byte 6 the beat count and byte 7
    /// HeartRate (0 means no reading). It answers requests for pages 1, 2, 3 and 7 (battery).
    /// </summary>
    public class SimulatedHeartRateStrap : SimulatedAntDevice
    {
        public const byte HeartRateDeviceType = 120;

        private int messageIndex;
        private double clockSeconds;
        private double beatFraction;
        private ushort lastBeatTime;
        private ushort previousBeatTime;
        private byte beatCount;

        public SimulatedHeartRateStrap() : base(54321, HeartRateDeviceType, 0x01)
        {
        }

        /// <summary>
        /// Beats per minute; 0 means no reading.
        /// </summary>
        public int HeartRate { get; set; }

        public byte ManufacturerId { get; set; } = 32;
        public byte ModelNumber { get; set; } = 5;
        public byte HwVersion { get; set; } = 5;
        public byte SwVersion { get; set; } = 10;
        public ushort SerialNumber { get; set; } = 4321;
        public byte BatteryLevel { get; set; } = 90;

        internal override void Advance(double seconds)
        {
            var heartRate = Math.Max(0, Math.Min(254, HeartRate));
            var start = clockSeconds;
            clockSeconds += seconds;
            if (heartRate == 0)
            {
                return;
            }

            var beatPeriod = 60.0 / heartRate;
            beatFraction += seconds / beatPeriod;
            while (beatFraction >= 1)
            {
                beatFraction -= 1;
                var beatTime = clockSeconds - beatFraction * beatPeriod;
                unchecked
                {
                    beatCount++;
                    previousBeatTime = lastBeatTime;
                    lastBeatTime = (ushort)((long)(Math.Max(start, beatTime) * 1024) & 0xFFFF);
                }
            }
        }

        protected override byte[] NextBroadcastPage()
        {
            var index = messageIndex++;
            if (index % 8 == 7)
            {
                return BuildPage(new byte[] { 2, 3, 7 }[index / 8 % 3]);
            }

            return BuildPage(4);
        }

        protected override byte[] BuildPage(byte page)
        {
            var toggle = (byte)((messageIndex / 4) % 2 == 0 ? 0x00 : 0x80);
            var heartRate = (byte)Math.Max(0, Math.Min(254, HeartRate));
            byte b1, b2, b3;
            switch (page)
            {
                case 1:
                    var operatingTime = (uint)(clockSeconds / 2);
                    b1 = (byte)operatingTime;
                    b2 = (byte)(operatingTime >> 8);
                    b3 = (byte)(operatingTime >> 16);
                    break;
                case 2:
                    b1 = ManufacturerId;
                    b2 = (byte)SerialNumber;
                    b3 = (byte)(SerialNumber >> 8);
                    break;
                case 3:
                    b1 = HwVersion;
                    b2 = SwVersion;
                    b3 = ModelNumber;
                    break;
                case 4:
                    b1 = 0xFF;
                    b2 = (byte)previousBeatTime;
                    b3 = (byte)(previousBeatTime >> 8);
                    break;
                case 7:
                    // Level, fractional voltage (1/256 V), then coarse voltage 3 V and status Good.
                    b1 = BatteryLevel;
                    b2 = 0x80;
                    b3 = 0x03 | 2 << 4;
                    break;
                default:
                    return null;
            }

            return new[] { (byte)(page | toggle), b1, b2, b3, (byte)lastBeatTime, (byte)(lastBeatTime >> 8), beatCount, heartRate };
        }

        public override void Reset()
        {
            lock (AntRadio.Sync)
            {
                ClearRequests();
                InRange = true;
                HeartRate = 0;
                BatteryLevel = 90;
            }
        }
    }
}
