using ANT_Managed_Library;
using static ANT_Managed_Library.ANT_ReferenceLibrary;

namespace Sydenor.Backend.Device.Ant.HwInterface.Win
{
    /// <summary>
    /// Slave channel paired to the one device of its configuration; every response is reported
    /// with that device's channel id.
    /// </summary>
    public class DeviceChannel : BaseAntChannel
    {
        /// <summary>
        /// Wait time passed to each configuration call, in the unit the library expects.
        /// </summary>
        private const uint ResponseWaitTime = 500;

        public DeviceChannel(ANT_Device device, ChannelConfiguration config) : base(device, config)
        {
            channel.assignChannelExt((ChannelType)config.ChannelType, config.Network,
                (ChannelTypeExtended)config.ChannelTypeExtended, ResponseWaitTime);
            channel.setChannelID(config.DeviceNumber, config.PairingEnabled, config.DeviceTypeId,
                config.TransmissionTypeId, ResponseWaitTime);
            channel.setChannelFreq(config.RadioFreq, ResponseWaitTime);
            channel.setChannelPeriod(config.ChannelPeriod, ResponseWaitTime);
            // The channel keeps searching for its device instead of closing after a quiet period.
            channel.setLowPrioritySearchTimeout(255, ResponseWaitTime);
            channel.setChannelSearchTimeout(255, ResponseWaitTime);
            if (!channel.openChannel(ResponseWaitTime))
            {
                channel.unassignChannel(ResponseWaitTime);
                throw new ANT_Exception("Unable to open " + nameof(DeviceChannel) + " for " + config.ChannelId);
            }
        }

        /// <summary>
        /// Blocks until the device acknowledged the data or the send failed.
        /// </summary>
        public bool SendAcknowledged(byte[] data)
        {
            if (IsDisposed)
            {
                return false;
            }

            var result = channel.sendAcknowledgedData(data, ResponseWaitTime);
            if (Debug)
            {
                log.Debug($"Acknowledged data on {Config.ChannelId}: {result}");
            }

            return result == MessagingReturnCode.Pass;
        }

        protected override void DoDispose()
        {
            channel?.closeChannel(ResponseWaitTime);
            base.DoDispose();
        }

        protected override void DoInvokeResponse(AntResponse response)
        {
            SafeInvoke(channelResponseEvent, Config.ChannelId, response);
        }
    }
}
