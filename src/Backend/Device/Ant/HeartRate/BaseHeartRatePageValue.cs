/*
 * Base class for heart-rate page readers. Every page carries the same common fields. The
 * constructor decodes byte 0 into the page number and toggle, and bytes 4 to 7 into last beat
 * time, beat count and heart rate. A subclass constructor then reads its page-specific bytes 1 to
 * 3.
 */
using System;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Utils.IO;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.HeartRate
{
    public abstract class BaseHeartRatePageValue : BasePageValue
    {
        private const byte InvalidHeartRate = 0;

        public BaseHeartRatePageValue(byte[] data) : base(AntDeviceType.HeartRate, data)
        {
            var (page, toggle) = ParseByte0();
            Page = page;
            PageChangeToggle = toggle;
            // The raw count is divided by 1024; for example, 2048 gives 2.0.
            LastBeat = data.ToUInt16(4) / 1024d;
            BeatCount = data[6];

            // A heart rate of 0 is the invalid marker and leaves HeartRate null.
            if (data[7] != InvalidHeartRate)
            {
                HeartRate = data[7];
            }
        }

        public HeartRatePage Page { get; }
        public bool PageChangeToggle { get; }
        public double LastBeat { get; }
        public byte BeatCount { get; }
        public byte? HeartRate { get; }

        protected void CheckPage(HeartRatePage page)
        {
            if (Page != page)
            {
                throw new ArgumentException($"Mismatching page reader used, page: {Page}, should be: {page}");
            }
        }

        private (HeartRatePage, bool) ParseByte0() => (ParsePageType(RawData[0]), ParsePageChangeToggle(RawData[0]));

        /// <summary>
        /// The top bit is the page-change toggle and is masked off here; for example, 0x82 gives
        /// page 2 with the toggle set.
        /// </summary>
        public static HeartRatePage ParsePageType(byte b) => (HeartRatePage) (b & 0x7F);
        public static bool ParsePageChangeToggle(byte b) => (b & 0x80) > 0;

        public override CommandResponseCode ToDeviceCommandResponseCode() => CommandResponseCode.Success;
    }
}
