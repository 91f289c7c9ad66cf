namespace Sydenor.Backend.Device.Ant.HwInterface
{
    /// <summary>
    /// How one channel of the stick is set up: its slot (UserChannel), the channel id it listens
    /// for, the channel type, network, ANT+ radio frequency and message period.
    /// </summary>
    public class ChannelConfiguration
    {
        /// <summary>
        /// ANT+ frequency: 2457 MHz.
        /// </summary>
        public const byte AntPlusRadioFrequency = 57;

        private const byte SlaveReceiveChannelType = 0x00;
        private const byte StandardOptions = 0x00;
        private const byte BackgroundScanning = 0x01;
        private const ushort DefaultChannelPeriod = 8192;

        private ChannelConfiguration(byte userChannel, AntChannelId channelId, byte channelTypeExtended, ushort channelPeriod)
        {
            UserChannel = userChannel;
            ChannelId = channelId;
            ChannelType = SlaveReceiveChannelType;
            ChannelTypeExtended = channelTypeExtended;
            ChannelPeriod = channelPeriod;
        }

        public byte UserChannel { get; }
        public AntChannelId ChannelId { get; }
        public byte ChannelType { get; }
        public byte ChannelTypeExtended { get; }
        public byte Network => 0;
        public ushort DeviceNumber => ChannelId.DeviceNumber;
        public bool PairingEnabled => false;
        public byte DeviceTypeId => ChannelId.DeviceTypeId;
        public byte TransmissionTypeId => ChannelId.TransmissionTypeId;
        public byte RadioFreq => AntPlusRadioFrequency;
        public ushort ChannelPeriod { get; }

        /// <summary>
        /// A slave channel paired to one device, with the message period of its device profile.
        /// </summary>
        public static ChannelConfiguration ForDevice(byte userChannel, AntChannelId channelId)
        {
            return new ChannelConfiguration(userChannel, channelId, StandardOptions, ChannelPeriodOf((AntDeviceType)channelId.DeviceTypeId));
        }

        /// <summary>
        /// A background scanning channel with a wildcard channel id, which hears every device.
        /// </summary>
        public static ChannelConfiguration ForScan(byte userChannel)
        {
            return new ChannelConfiguration(userChannel, new AntChannelId(0, 0, 0), BackgroundScanning, DefaultChannelPeriod);
        }

        /// <summary>
        /// Channel periods of the ANT+ device profiles, in 1/32768 s.
        /// </summary>
        private static ushort ChannelPeriodOf(AntDeviceType type)
        {
            switch (type)
            {
                case AntDeviceType.HeartRate:
                    return 8070;
                case AntDeviceType.BikePower:
                    return 8182;
                case AntDeviceType.SpeedAndCadence:
                    return 8086;
                case AntDeviceType.CadenceOnly:
                    return 8102;
                case AntDeviceType.SpeedOnly:
                    return 8118;
                case AntDeviceType.StrideSpeedAndDistance:
                    return 8134;
                default:
                    return DefaultChannelPeriod;
            }
        }

        public override string ToString()
        {
            return $"Channel {UserChannel}: {ChannelId}, type 0x{ChannelType:X2}/0x{ChannelTypeExtended:X2}, " +
                   $"freq {RadioFreq}, period {ChannelPeriod}";
        }
    }
}
