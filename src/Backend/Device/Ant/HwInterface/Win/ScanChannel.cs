/*
 * Opens an ANT channel for scanning as soon as the object is constructed. It configures the
 * channel from ChannelConfiguration in this order: assign with the extended type, set the channel
 * id, frequency and period, set both search timeouts, and finally open. Responses go to
 * subscribers with the sender's id taken from the extended data.
 */
using ANT_Managed_Library;
using static ANT_Managed_Library.ANT_ReferenceLibrary;

namespace Sydenor.Backend.Device.Ant.HwInterface.Win
{
    public class ScanChannel : BaseAntChannel
    {
        /// <summary>
        /// Given to every configuration and teardown call as the library's response wait time.
        /// </summary>
        private const uint ResponseWaitTime = 33;

        public ScanChannel(ANT_Device device, ChannelConfiguration config) : base(device, config)
        {
            var channelType = (ChannelType) config.ChannelType;
            var channelTypeExtended = (ChannelTypeExtended) config.ChannelTypeExtended;

            channel.assignChannelExt(channelType, config.Network, channelTypeExtended, ResponseWaitTime);
            channel.setChannelID(config.DeviceNumber, config.PairingEnabled, config.DeviceTypeId,
                config.TransmissionTypeId, ResponseWaitTime);
            channel.setChannelFreq(config.RadioFreq, ResponseWaitTime);
            channel.setChannelPeriod(config.ChannelPeriod, ResponseWaitTime);
            channel.setLowPrioritySearchTimeout(255, ResponseWaitTime);
            channel.setChannelSearchTimeout(255, ResponseWaitTime);
            // A failed open throws ANT_Exception, so a ScanChannel object is only obtained for an
            // open channel.
            if (!channel.openChannel(ResponseWaitTime))
            {
                throw new ANT_Exception("Unable to open Scan " + nameof(ScanChannel));
            }
        }

        protected override void DoDispose()
        {
            // The channel is closed and unassigned before the base dispose, so the slot is released
            // while the channel object is still usable.
            channel?.closeChannel(ResponseWaitTime);
            channel?.unassignChannel(ResponseWaitTime);
            base.DoDispose();
        }

        protected override void DoInvokeResponse(AntResponse response)
        {
            // The id comes from the response itself rather than from Config.
            SafeInvoke(channelResponseEvent, response.GetDeviceIdFromExt(), response);
        }
    }
}
