using System;

namespace Sydenor.Backend.Device.Ant
{
    public static class RequestPageDataFactory
    {
        private const byte RequestDataPage = 0x46;
        private const byte RequestDataPageCommand = 0x01;

        /// <summary>
        /// How many times the device is asked to send the requested page.
        /// </summary>
        private const byte TransmissionCount = 2;

        /// <summary>
        /// Common page 0x46 asking the device to send page: bytes 1-2 slave serial (none), bytes 3-4
        /// descriptors (none), byte 5 how many times to send it, byte 6 the page, byte 7 "request
        /// data page".
        /// </summary>
        public static byte[] RequestPage<TPage>(TPage page) where TPage : struct, Enum
        {
            return new[]
            {
                RequestDataPage, (byte)0xFF, (byte)0xFF, (byte)0xFF, (byte)0xFF, TransmissionCount,
                Convert.ToByte(page), RequestDataPageCommand
            };
        }
    }
}
