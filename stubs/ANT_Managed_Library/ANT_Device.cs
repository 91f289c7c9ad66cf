// Stands in for the ANT USB stick library (ANT_Managed_Library): the USB stick, here a simulated one with 8 channels.
using System;
using System.Collections.Generic;

namespace ANT_Managed_Library
{
    public delegate void dChannelResponseHandler(ANT_Response response);

    public delegate void dSerialErrorHandler(ANT_Device sender, ANT_Device.serialErrorCode error, bool isCritical);

    /// <summary>
    /// Opening fails with ANT_Exception while AntStandIn.StickPresent is false, as it does when no
    /// stick is plugged in; pulling the stick out raises serialError (DeviceConnectionLost,
    /// critical) on each open one, whose channels then stay closed.
    /// </summary>
    public class ANT_Device : IDisposable
    {
        private const int ChannelCount = 8;

        private static readonly List<ANT_Device> opened = new List<ANT_Device>();

        private readonly ANT_Channel[] channels = new ANT_Channel[ChannelCount];
        private bool disposed;

        public ANT_Device()
        {
            if (!AntStandIn.StickPresent)
            {
                throw new ANT_Exception("No ANT device detected");
            }

            for (var i = 0; i < ChannelCount; i++)
            {
                channels[i] = new ANT_Channel(this, (byte)i);
            }
            lock (opened)
            {
                opened.Add(this);
            }
        }

        public enum serialErrorCode
        {
            DeviceConnectionLost
        }

        public event dSerialErrorHandler serialError;

        internal bool ExtendedMessages { get; private set; }

        public int getNumChannels()
        {
            return ChannelCount;
        }

        public ANT_Channel getChannel(int num)
        {
            if (disposed)
            {
                throw new ObjectDisposedException(nameof(ANT_Device));
            }

            if (num < 0 || num >= ChannelCount)
            {
                throw new ANT_Exception("Channel number invalid");
            }

            return channels[num];
        }

        public bool enableRxExtendedMessages(bool enable, uint responseWaitTime)
        {
            ExtendedMessages = enable;
            return !disposed;
        }

        /// <summary>
        /// Unlike the real call, which sends a reset message to the stick, this closes and
        /// unassigns each channel in turn, so channels that were open report EVENT_CHANNEL_CLOSED
        /// to their handlers.
        /// </summary>
        public void ResetSystem()
        {
            foreach (var channel in channels)
            {
                channel.closeChannel();
                channel.unassignChannel();
            }
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }

            ResetSystem();
            disposed = true;
            lock (opened)
            {
                opened.Remove(this);
            }
        }

        internal static void StickPulledOut()
        {
            ANT_Device[] lost;
            lock (opened)
            {
                lost = opened.ToArray();
                opened.Clear();
            }
            foreach (var device in lost)
            {
                device.ResetSystem();
                device.disposed = true;
                device.serialError?.Invoke(device, serialErrorCode.DeviceConnectionLost, true);
            }
        }
    }
}
