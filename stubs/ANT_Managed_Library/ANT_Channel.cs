// Stands in for the ANT USB stick library (ANT_Managed_Library): one channel of the stick, heard by the simulated devices in range.
using System;

namespace ANT_Managed_Library
{
    /// <summary>
    /// A slave channel with a device number pairs with the device whose channel id matches (zero
    /// fields are wildcards) and receives its broadcasts; a channel assigned with
    /// ALWAYS_RX_WILD_CARD_SEARCH_ID or the RX-always channel type is a background scanning channel
    /// that hears every matching device. Responses are raised on the simulated radio's thread.
    /// </summary>
    public class ANT_Channel : IDisposable
    {
        private readonly ANT_Device device;

        internal ANT_Channel(ANT_Device device, byte number)
        {
            this.device = device;
            Number = number;
        }

        public event dChannelResponseHandler channelResponse;

        internal byte Number { get; }
        internal bool Assigned { get; private set; }
        internal bool Open { get; private set; }
        internal bool Scanning { get; private set; }
        internal ushort DeviceNumber { get; private set; }
        internal byte DeviceType { get; private set; }
        internal byte TransmissionType { get; private set; }
        internal byte Frequency { get; private set; } = 66;
        internal ushort Period { get; private set; } = 8192;
        internal bool ExtendedMessages => device.ExtendedMessages || Scanning;

        /// <summary>
        /// The device this (non-scanning) channel has paired with, null while searching.
        /// </summary>
        internal SimulatedAntDevice TrackedDevice { get; set; }

        /// <summary>
        /// The network number and wait time are ignored here, and Hears never checks a network,
        /// while the real call binds the channel to the given network on the stick.
        /// </summary>
        public bool assignChannelExt(ANT_ReferenceLibrary.ChannelType channelType, byte netNumber,
            ANT_ReferenceLibrary.ChannelTypeExtended extendedType, uint responseWaitTime)
        {
            lock (AntRadio.Sync)
            {
                if (Assigned)
                {
                    return false;
                }

                Assigned = true;
                Scanning = channelType == ANT_ReferenceLibrary.ChannelType.ADV_TxRx_Only_or_RxAlwaysWildCard_0x40 ||
                           (extendedType & ANT_ReferenceLibrary.ChannelTypeExtended.ALWAYS_RX_WILD_CARD_SEARCH_ID) != 0;
                return true;
            }
        }

        public bool setChannelID(ushort deviceNumber, bool pairingEnabled, byte deviceTypeID, byte transmissionTypeID, uint responseWaitTime)
        {
            lock (AntRadio.Sync)
            {
                if (!Assigned)
                {
                    return false;
                }

                // pairingEnabled is ignored here and the top bit of the type is cleared, so
                // pairing never affects matching; the real call sends that bit to the stick as
                // part of the channel id.
                DeviceNumber = deviceNumber;
                DeviceType = (byte)(deviceTypeID & 0x7F);
                TransmissionType = transmissionTypeID;
                return true;
            }
        }

        /// <summary>
        /// The wait time is ignored and nothing is sent to a stick here; the value is stored even
        /// on an unassigned channel, which then reports false.
        /// </summary>
        public bool setChannelFreq(byte rfFreqOffset, uint responseWaitTime)
        {
            Frequency = rfFreqOffset;
            return Assigned;
        }

        public bool setChannelPeriod(ushort messagePeriod, uint responseWaitTime)
        {
            Period = messagePeriod;
            return Assigned;
        }

        /// <summary>
        /// The timeout is dropped here and only Assigned is reported, whereas the real call sends
        /// the search timeout to the stick.
        /// </summary>
        public bool setLowPrioritySearchTimeout(byte searchTimeout, uint responseWaitTime)
        {
            return Assigned;
        }

        /// <summary>
        /// As above, the timeout value is not used here; the real call configures how long the
        /// stick searches.
        /// </summary>
        public bool setChannelSearchTimeout(byte searchTimeout, uint responseWaitTime)
        {
            return Assigned;
        }

        public bool openChannel(uint responseWaitTime)
        {
            lock (AntRadio.Sync)
            {
                if (!Assigned || Open)
                {
                    return false;
                }

                Open = true;
                TrackedDevice = null;
            }

            AntRadio.ChannelOpened(this);
            return true;
        }

        public bool closeChannel(uint responseWaitTime)
        {
            bool wasOpen;
            lock (AntRadio.Sync)
            {
                wasOpen = Open;
                Open = false;
                TrackedDevice = null;
            }

            if (wasOpen)
            {
                RaiseEvent(ANT_ReferenceLibrary.ANTEventID.EVENT_CHANNEL_CLOSED_0x07);
            }

            return wasOpen;
        }

        public bool closeChannel()
        {
            return closeChannel(0);
        }

        public bool unassignChannel(uint responseWaitTime)
        {
            lock (AntRadio.Sync)
            {
                if (Open)
                {
                    return false;
                }

                var wasAssigned = Assigned;
                Assigned = false;
                Scanning = false;
                DeviceNumber = 0;
                DeviceType = 0;
                TransmissionType = 0;
                return wasAssigned;
            }
        }

        public bool unassignChannel()
        {
            return unassignChannel(0);
        }

        /// <summary>
        /// Sends one acknowledged message to the paired device. Pass once the device acknowledged
        /// it; Fail while the channel is closed, still searching or the device is out of range.
        /// </summary>
        public ANT_ReferenceLibrary.MessagingReturnCode sendAcknowledgedData(byte[] data, uint ackWaitTime)
        {
            if (data == null || data.Length != 8)
            {
                return ANT_ReferenceLibrary.MessagingReturnCode.InvalidParams;
            }

            SimulatedAntDevice target;
            lock (AntRadio.Sync)
            {
                target = Open && !Scanning ? TrackedDevice : null;
                if (target != null && !target.InRange)
                {
                    target = null;
                }

                target?.ReceiveAcknowledged(data);
            }

            if (target == null)
            {
                RaiseEvent(ANT_ReferenceLibrary.ANTEventID.EVENT_TRANSFER_TX_FAILED_0x06);
                return ANT_ReferenceLibrary.MessagingReturnCode.Fail;
            }

            RaiseEvent(ANT_ReferenceLibrary.ANTEventID.EVENT_TRANSFER_TX_COMPLETED_0x05);
            return ANT_ReferenceLibrary.MessagingReturnCode.Pass;
        }

        public void Dispose()
        {
            closeChannel();
            unassignChannel();
        }

        internal bool Hears(SimulatedAntDevice simulated)
        {
            if (!Open || Frequency != simulated.Frequency)
            {
                return false;
            }

            if (!Scanning && TrackedDevice != null)
            {
                return ReferenceEquals(TrackedDevice, simulated);
            }

            return (DeviceNumber == 0 || DeviceNumber == simulated.DeviceNumber) &&
                   (DeviceType == 0 || DeviceType == simulated.DeviceType) &&
                   (TransmissionType == 0 || TransmissionType == simulated.TransmissionType);
        }

        internal void RaiseEvent(ANT_ReferenceLibrary.ANTEventID eventId)
        {
            Raise(new ANT_Response(Number, (byte)ANT_ReferenceLibrary.ANTMessageID.RESPONSE_EVENT_0x40,
                new[] { Number, (byte)1, (byte)eventId }));
        }

        internal void RaiseData(SimulatedAntDevice from, byte[] page)
        {
            var extended = ExtendedMessages;
            var contents = new byte[extended ? 14 : 9];
            contents[0] = Number;
            Array.Copy(page, 0, contents, 1, 8);
            if (extended)
            {
                contents[9] = 0x80;
                contents[10] = (byte)(from.DeviceNumber & 0xFF);
                contents[11] = (byte)(from.DeviceNumber >> 8);
                contents[12] = from.DeviceType;
                contents[13] = from.TransmissionType;
            }

            Raise(new ANT_Response(Number, (byte)ANT_ReferenceLibrary.ANTMessageID.BROADCAST_DATA_0x4E, contents));
        }

        private void Raise(ANT_Response response)
        {
            try
            {
                channelResponse?.Invoke(response);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("ANT stand-in: channel response handler failed: " + e);
            }
        }
    }
}
