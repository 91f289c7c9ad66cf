/*
 * Turns raw ANT traffic heard during a scan into found-device reports for the base adapter, and
 * creates the device objects later asked for. Channel responses come from the hardware interface;
 * while scanning, each data message goes to DeviceHeard. That method parses the page, picks a name
 * and manufacturer and reports the device again, so later pages refine what earlier ones gave. Two
 * per-channel caches, cleared when a scan starts, join a manufacturer page and a product page.
 * Either order of those pages ends in the same full name.
 */
using System;
using System.Collections.Generic;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using PeldaRia.Logging;
using Sydenor.Backend.Device.Ant.BikePower;
using Sydenor.Backend.Device.Ant.Cadence;
using Sydenor.Backend.Device.Ant.Extensions;
using Sydenor.Backend.Device.Ant.FitnessEquipment;
using Sydenor.Backend.Device.Ant.HeartRate;
using Sydenor.Backend.Device.Ant.HwInterface;
using Sydenor.Backend.Settings;
using Sydenor.UI.Device;

namespace Sydenor.Backend.Device.Ant
{
    /// <summary>
    /// Device adapter of the ANT interface: scans with the stick's scan channel, names the found
    /// trainers, power meters, heart-rate straps and cadence sensors from the manufacturer pages
    /// they broadcast, and makes the matching device for each.
    /// </summary>
    public class AntDeviceAdapter : BaseDeviceAdapter
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(AntDeviceAdapter));

        /// <summary>
        /// Shared with every device this adapter creates, and disposed together with the adapter.
        /// </summary>
        private readonly IAntHwInterface hwInterface;
        /// <summary>
        /// Handed unchanged to every created device.
        /// </summary>
        private readonly IDeviceEnvironment environment;

        /// <summary>
        /// Product pages of heart-rate straps and cadence sensors seen while scanning; their model
        /// numbers name the device together with the manufacturer page.
        /// </summary>
        private readonly Dictionary<AntChannelId, byte> modelNumbers = new Dictionary<AntChannelId, byte>();

        /// <summary>
        /// The one-byte manufacturer id of each heart-rate or cadence channel, stored by
        /// ComposeName so a product page that arrives later can rebuild the name with the model.
        /// </summary>
        private readonly Dictionary<AntChannelId, ManufacturerId> manufacturerIds = new Dictionary<AntChannelId, ManufacturerId>();

        public AntDeviceAdapter(IAntHwInterface hwInterface, IDeviceEnvironment environment, IEventAggregator messenger)
            : base(messenger)
        {
            this.hwInterface = hwInterface ?? throw new ArgumentNullException(nameof(hwInterface));
            this.environment = environment;
            // Both handlers are removed again in DoDispose.
            hwInterface.AntStateChangedEvent += AntStateChanged;
            hwInterface.ChannelResponseEvent += ChannelResponse;
        }

        public override IEnumerable<ConnectionInterface> Interfaces => new[] { ConnectionInterface.ANT };

        public override DeviceAdapterState State
        {
            get
            {
                // Disposal wins over whatever state the stick reports.
                if (IsDisposed)
                {
                    return DeviceAdapterState.Disposed;
                }

                switch (hwInterface.AntState)
                {
                    case AntState.Ready:
                    // A stick with every device slot taken still counts as On, so scanning and the
                    // adapter state are not blocked by it.
                    case AntState.ReadyNoChannelAvailable:
                        return DeviceAdapterState.On;
                    case AntState.NotReady:
                        return DeviceAdapterState.NotReady;
                    default:
                        return DeviceAdapterState.Unavailable;
                }
            }
        }

        public override bool IsScanning => hwInterface.IsScanning;

        /// <summary>
        /// Debug logging of scan pages needs both the logger's debug level and the AppConfig
        /// switch.
        /// </summary>
        private static bool Debug => log.IsDebugEnabled && AppConfig.DebugAntAdapter;

        public override bool StartScan()
        {
            if (State != DeviceAdapterState.On)
            {
                return false;
            }

            // Found devices and both name caches are cleared together, so no name or model from an
            // earlier scan is carried over.
            ClearFoundDevices();
            modelNumbers.Clear();
            manufacturerIds.Clear();
            // The result is whatever the interface returns; a false here means no scan is running.
            return hwInterface.StartScan();
        }

        public override void StopScan()
        {
            hwInterface.StopScan();
        }

        /// <summary>
        /// Attributes and source types of a device of an ANT+ profile this app reads; false for
        /// any other profile.
        /// </summary>
        public static bool TryGetProfile(AntDeviceType type, out SydenorAttribute[] attributes, out DeviceSourceType sourceTypes)
        {
            switch (type)
            {
                case AntDeviceType.FitnessEquipment:
                    attributes = new[] { SydenorAttribute.Power, SydenorAttribute.Cadence, SydenorAttribute.Speed };
                    sourceTypes = DeviceSourceType.CyclingPower | DeviceSourceType.CyclingCadence | DeviceSourceType.CyclingControllable;
                    return true;
                case AntDeviceType.BikePower:
                    attributes = new[] { SydenorAttribute.Power, SydenorAttribute.Cadence, SydenorAttribute.PowerBalance };
                    sourceTypes = DeviceSourceType.CyclingPower | DeviceSourceType.CyclingCadence;
                    return true;
                case AntDeviceType.HeartRate:
                    attributes = new[] { SydenorAttribute.HeartRate };
                    sourceTypes = DeviceSourceType.HeartRate;
                    return true;
                case AntDeviceType.CadenceOnly:
                    attributes = new[] { SydenorAttribute.Cadence };
                    sourceTypes = DeviceSourceType.CyclingCadence;
                    return true;
                default:
                    attributes = null;
                    sourceTypes = DeviceSourceType.None;
                    return false;
            }
        }

        protected override BaseDevice DoCreateDevice(DeviceInfo deviceInfo)
        {
            // The address is parsed back into a channel id; its device type id decides the device
            // class below.
            var channelId = hwInterface.GetChannelId(deviceInfo.Address);
            if (channelId == null)
            {
                log.Warn($"Not an ANT address: {deviceInfo}");
                return null;
            }

            switch ((AntDeviceType)channelId.DeviceTypeId)
            {
                case AntDeviceType.FitnessEquipment:
                    return new FecDevice(deviceInfo, environment, hwInterface, Messenger);
                case AntDeviceType.BikePower:
                    return new BikePowerDevice(deviceInfo, environment, hwInterface, Messenger);
                case AntDeviceType.HeartRate:
                    return new HeartRateDevice(deviceInfo, environment, hwInterface, Messenger);
                case AntDeviceType.CadenceOnly:
                    return new CadenceDevice(deviceInfo, environment, hwInterface, Messenger);
                default:
                    log.Warn($"Unsupported ANT device type: {deviceInfo}");
                    return null;
            }
        }

        protected override void DoDispose()
        {
            hwInterface.AntStateChangedEvent -= AntStateChanged;
            hwInterface.ChannelResponseEvent -= ChannelResponse;
            // The handlers are removed before disposing, so the state change that disposal posts
            // does not come back to this adapter.
            hwInterface.Dispose();
        }

        private void AntStateChanged(IAntHwInterface sender, AntState state)
        {
            // The passed state is ignored and State is read again, so disposal and the mapping
            // above are applied in one place.
            PublishState(ConnectionInterface.ANT, State);
        }

        private void ChannelResponse(IAntHwInterface sender, AntChannelId channelId, AntResponse response)
        {
            // Traffic is only examined during a scan; channel responses of connected devices also
            // pass through here and are dropped.
            if (!IsScanning || channelId == null)
            {
                return;
            }

            switch (response.ResponseId)
            {
                case AntMessageId.BroadcastDataMessage0X4E:
                case AntMessageId.AcknowledgedDataMessage0X4F:
                case AntMessageId.ExtendedBroadcastDataMessage0X5D:
                case AntMessageId.ExtendedAcknowledgedDataMessage0X5E:
                    DeviceHeard(channelId, response.GetData());
                    break;
            }
        }

        /// <summary>
        /// Called for every data message, so one device is reported many times per scan; each
        /// report can carry a more complete name than the last.
        /// </summary>
        private void DeviceHeard(AntChannelId channelId, byte[] data)
        {
            var type = (AntDeviceType)channelId.DeviceTypeId;
            if (!TryGetProfile(type, out var attributes, out var sourceTypes))
            {
                return;
            }

            // The lookup key is the channel id alone, which is enough to find the earlier report
            // of this device and keep its name and manufacturer when the current page says nothing
            // about them.
            var known = GetFoundDevice(new DeviceInfo.DeviceInfoBuilder(ConnectionInterface.ANT, channelId).Build());
            // Until a manufacturer page arrives, a new device has the default name made from its
            // type and device number.
            var name = known?.Name ?? AntDeviceInfoHelper.DefaultName(type, channelId.DeviceNumber);
            var manufacturer = known?.Manufacturer;

            BasePageValue page = null;
            try
            {
                // A page that cannot be parsed only gets a debug log; the device is still
                // reported, with the name it has so far.
                page = AntPlusPageFactory.ParsePage(channelId.DeviceTypeId, data);
            }
            catch (ArgumentException e)
            {
                if (Debug) log.Debug($"Scan: unreadable page from {channelId}: {e.Message}");
            }

            switch (page)
            {
                case ManufacturerIdentificationPageValue manufacturerPage:
                    manufacturer = manufacturerPage.Manufacturer();
                    // The common manufacturer page carries the model itself, so the name is final
                    // here and no cache is needed.
                    name = AntDeviceInfoHelper.ComposeName(manufacturerPage.Model(), manufacturer, channelId.DeviceNumber);
                    break;
                case HeartRateManufacturerPageValue heartRateManufacturer:
                    manufacturer = heartRateManufacturer.Manufacturer;
                    // This page alone gives no model, so ComposeName stores the id and adds a
                    // model only if a product page was already seen.
                    name = ComposeName(channelId, heartRateManufacturer.RawManufacturerId, manufacturer);
                    break;
                case HeartRateProductInfoPageValue heartRateProduct:
                    // The model number is cached first so a later manufacturer page can use it;
                    // RenameWithModel uses it at once when the manufacturer is already known.
                    modelNumbers[channelId] = heartRateProduct.ProductInfo.ModelNumber;
                    name = RenameWithModel(channelId, known, name);
                    break;
                case CadenceManufacturerPageValue cadenceManufacturer:
                    manufacturer = cadenceManufacturer.Manufacturer;
                    name = ComposeName(channelId, cadenceManufacturer.RawManufacturerId, manufacturer);
                    break;
                case CadenceProductInfoPageValue cadenceProduct:
                    modelNumbers[channelId] = cadenceProduct.ProductInfo.ModelNumber;
                    name = RenameWithModel(channelId, known, name);
                    break;
            }

            // Attributes and source types of an earlier report are kept; the profile defaults are
            // only used the first time a device is heard.
            ReportFoundDevice(new DeviceInfo.DeviceInfoBuilder(ConnectionInterface.ANT, channelId)
                .Name(name)
                .Manufacturer(manufacturer)
                .AddAttributes(known?.SupportedAttributes ?? attributes)
                .AddSourceTypes(known?.SupportedSourceTypes ?? sourceTypes)
                .Build());
        }

        /// <summary>
        /// A product page seen after the manufacturer page adds the model to the name.
        /// </summary>
        private string RenameWithModel(AntChannelId channelId, DeviceInfo known, string name)
        {
            // Both conditions mean a manufacturer page has already been handled for this channel.
            // Example: a heart-rate strap sends its manufacturer page, so the name has
            // manufacturer and device number; then the product page gives model number 3, and the
            // name is built again with the model. Otherwise the current name is kept.
            return known?.Manufacturer != null && manufacturerIds.TryGetValue(channelId, out var manufacturerId)
                ? ComposeName(channelId, manufacturerId, known.Manufacturer)
                : name;
        }

        /// <summary>
        /// Name from a one-byte manufacturer page, with the model once the product page was seen.
        /// </summary>
        private string ComposeName(AntChannelId channelId, ManufacturerId manufacturerId, string manufacturer)
        {
            // Stored even when no model is known yet, so a later product page finds it.
            manufacturerIds[channelId] = manufacturerId;
            string model = null;
            if (modelNumbers.TryGetValue(channelId, out var modelNumber))
            {
                // Without a cached product page the model stays null and the name has only
                // manufacturer and device number.
                model = new ModelIdentification { RawManufacturerId = manufacturerId, RawModelNumber = modelNumber }.Model();
            }

            return AntDeviceInfoHelper.ComposeName(model, manufacturer, channelId.DeviceNumber);
        }
    }
}
