/*
 * Wraps one device descriptor as a source device that stands only for itself, taking its name,
 * address, source types and attributes from the DeviceInfo. Derived classes move ConnectionStatus
 * through the protected setter, which logs and raises ConnectionStatusChanged only on a real
 * change, and implement SendCommand for the commands their SupportedCommands flags declare.
 * Release marks the device Released and then drops its sample handlers. Messages go out on the UI
 * thread through an optional event aggregator.
 */
using System;
using System.Collections.Generic;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using PeldaRia.Logging;
using Sydenor.Backend.Device.Commands;
using Sydenor.UI.Device;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// One physical (or simulated) device made by an adapter from a DeviceInfo. It connects by
    /// itself, records samples of its attributes and takes the commands it supports; Release
    /// (from the adapter) ends it for good.
    /// </summary>
    public abstract class BaseDevice : AbstractDevice, IDeviceCommandProcessor
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(BaseDevice));

        /// <summary>
        /// May be null, in which case Publish sends nothing.
        /// </summary>
        private readonly IEventAggregator messenger;
        private DeviceConnectionStatus connectionStatus = DeviceConnectionStatus.Disconnected;

        protected BaseDevice(DeviceInfo info, IDeviceEnvironment settings, IEventAggregator messenger = null)
        {
            // Only info is checked; settings and messenger may be null.
            DeviceInfo = info ?? throw new ArgumentNullException(nameof(info));
            Settings = settings;
            this.messenger = messenger;
            // Hardware data starts with just the descriptor's manufacturer.
            DeviceHwData = new DeviceHwData { Manufacturer = info.Manufacturer };
        }

        /// <summary>
        /// Raised with the new status on every change.
        /// </summary>
        public event EventHandler<DeviceConnectionStatus> ConnectionStatusChanged;

        public DeviceInfo DeviceInfo { get; protected set; }

        public DeviceHwData DeviceHwData { get; }

        public string Address => DeviceInfo.Address;

        public override string Name => DeviceInfo.Name;

        public override DeviceSourceType SupportedSourceTypes => DeviceInfo.SupportedSourceTypes;

        public override IEnumerable<BaseDevice> SourceDevices => new[] { this };

        public override SourceDeviceType Type => SourceDeviceType.SimpleDevice;

        public override IEnumerable<SydenorAttribute> SupportedAttributes => DeviceInfo.SupportedAttributes;

        public abstract CommandType SupportedCommands { get; }

        public virtual DeviceConnectionStatus ConnectionStatus
        {
            get => connectionStatus;
            protected set
            {
                // Setting the same status again neither logs nor raises the event.
                if (connectionStatus == value)
                {
                    return;
                }

                connectionStatus = value;
                log.Info($"{this}: {value}");
                ConnectionStatusChanged?.Invoke(this, value);
            }
        }

        protected IDeviceEnvironment Settings { get; }

        public bool SupportsCommands(CommandType command)
        {
            // Every bit of a combined request must be supported: with SupportedCommands 0x03,
            // asking 0x06 gives 0x03 & 0x06 = 0x02, which is not 0x06, so false. None is always
            // false.
            return command != CommandType.None && (SupportedCommands & command) == command;
        }

        public abstract bool SendCommand(Command command);

        protected void Publish(object message)
        {
            messenger?.PublishOnUIThread(message);
        }

        /// <summary>
        /// Only the adapter that made the device releases it.
        /// </summary>
        protected internal virtual void Release()
        {
            // The status is set first, so listeners see Released before the sample handlers are
            // removed.
            ConnectionStatus = DeviceConnectionStatus.Released;
            sampleChanged?.RemoveAllHandlers();
        }

        /// <summary>
        /// Used as the device's label in log lines.
        /// </summary>
        public override string ToString() => $"{GetType().Name} \"{Name}\" {Address}";
    }
}
