// Stands in for the ANT USB stick library (ANT_Managed_Library): base of the simulated ANT+ devices in range of the stick.
using System.Collections.Generic;

namespace ANT_Managed_Library
{
    /// <summary>
    /// A simulated ANT+ sensor on the ANT+ frequency (57). It answers request pages (0x46): the
    /// requested page is sent as many times as asked, ahead of its regular broadcast pages.
    /// </summary>
    public abstract class SimulatedAntDevice
    {
        internal const byte RequestDataPage = 0x46;

        private readonly Queue<byte> requestedPages = new Queue<byte>();

        protected SimulatedAntDevice(ushort deviceNumber, byte deviceType, byte transmissionType)
        {
            DeviceNumber = deviceNumber;
            DeviceType = deviceType;
            TransmissionType = transmissionType;
        }

        public ushort DeviceNumber { get; }
        public byte DeviceType { get; }
        public byte TransmissionType { get; }
        public byte Frequency => 57;

        /// <summary>
        /// False takes the device out of range: it sends nothing and acknowledges nothing.
        /// </summary>
        public bool InRange { get; set; } = true;

        /// <summary>
        /// Called by the radio under its lock.
        /// </summary>
        internal byte[] NextPage()
        {
            while (requestedPages.Count > 0)
            {
                var page = BuildPage(requestedPages.Dequeue());
                if (page != null)
                {
                    return page;
                }
            }

            return NextBroadcastPage();
        }

        internal abstract void Advance(double seconds);

        /// <summary>
        /// Called under the radio's lock with the 8 bytes of an acknowledged message.
        /// </summary>
        internal virtual void ReceiveAcknowledged(byte[] data)
        {
            if (data[0] == RequestDataPage)
            {
                // Byte 5: bits 0-6 how many times to send (0 counts as once), byte 6: the page.
                var times = data[5] & 0x7F;
                for (var i = 0; i < (times == 0 ? 1 : times); i++)
                {
                    Enqueue(data[6]);
                }
            }
        }

        protected void Enqueue(byte page)
        {
            requestedPages.Enqueue(page);
        }

        protected void ClearRequests()
        {
            requestedPages.Clear();
        }

        protected abstract byte[] NextBroadcastPage();

        /// <summary>
        /// The page with the given number, or null when the device has no such page.
        /// </summary>
        protected abstract byte[] BuildPage(byte page);

        public abstract void Reset();
    }
}
