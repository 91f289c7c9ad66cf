/*
 * Drives an ANT+ heart-rate monitor. It records each heart-rate reading and fills in hardware
 * details from the battery, manufacturer and product pages. At construction it registers requests
 * for the manufacturer and product pages. Each request counts as done once ProcessPageValue has
 * stored the matching page, and logs a debug message if it gives up. Both of those pages trigger
 * UpdateDeviceInfo, which combines whatever identification has arrived so far.
 */
using AiUnity.NLog.Core;
using Caliburn.Micro;
using Sydenor.Backend.Device.Ant.Common;
using Sydenor.Backend.Device.Ant.Extensions;
using Sydenor.Backend.Device.Ant.HwInterface;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Settings;
using PeldaRia.Logging;

namespace Sydenor.Backend.Device.Ant.HeartRate
{
    public class HeartRateDevice : AntDevice
    {
        /// <summary>
        /// Passed to both page requests as their retry count.
        /// </summary>
        private const int RequestPageRetries = 5;
        private static readonly NLogger Log = SydenorLogger.GetLogger();
        private HeartRateManufacturerPageValue manufacturerInfoPageValue;
        private HeartRateProductInfoPageValue productInfoPageValue;

        public HeartRateDevice(DeviceInfo info, IDeviceEnvironment settings, IAntHwInterface hwInterface,
            IEventAggregator messenger = null) : base(info, settings, hwInterface, messenger)
        {
            // The completion check reads the field that ProcessPageValue sets, so completion
            // depends on that page actually being received and stored.
            AddPageRequestCommand(new RequestPageCommandWrapper(this,
                CommandFactory.RequestAntPage(RequestPageDataFactory.RequestPage(HeartRatePage.ManufacturerInfo0X02),
                    null), () => manufacturerInfoPageValue != null, () =>
                {
                    if (Debug)
                    {
                        Log.Debug(
                            $"Unable to request page: {HeartRatePage.ManufacturerInfo0X02} on device {ChannelId}");
                    }
                }, RequestPageRetries, true));
            AddPageRequestCommand(new RequestPageCommandWrapper(this,
                CommandFactory.RequestAntPage(RequestPageDataFactory.RequestPage(HeartRatePage.ProductInfo0X03),
                    null), () => productInfoPageValue != null, () =>
                {
                    if (Debug)
                    {
                        Log.Debug($"Unable to request page: {HeartRatePage.ProductInfo0X03} on device {ChannelId}");
                    }
                }, RequestPageRetries, true));
        }

        /// <summary>
        /// Either the device-adapter flag or the ANT-adapter flag enables these logs, but only
        /// while the logger has debug enabled.
        /// </summary>
        private static bool Debug => Log.IsDebugEnabled &&
                                     (AppConfig.DebugDeviceAdapter || AppConfig.DebugAntAdapter);

        protected override void ProcessPageValue(BasePageValue value)
        {
            // Every heart-rate page carries the reading in its common fields, so it is recorded
            // before the type-specific handling; a page whose rate byte was 0 records nothing.
            if (value is BaseHeartRatePageValue hrPage && hrPage.HeartRate.HasValue)
            {
                RecordValue(SydenorAttribute.HeartRate, hrPage.HeartRate.Value);
            }

            switch (value)
            {
                case HeartRateBatteryPageValue batteryHrPage:
                    DeviceHwData.Battery = batteryHrPage.BatteryStatus.BatteryLevel;
                    break;

                case HeartRateManufacturerPageValue manufacturerPageValue:
                    manufacturerInfoPageValue = manufacturerPageValue;
                    UpdateDeviceInfo();
                    break;

                case HeartRateProductInfoPageValue productInfoPage:
                    productInfoPageValue = productInfoPage;
                    UpdateDeviceInfo();
                    break;
            }
        }

        /// <summary>
        /// When manufacturer info is present, DeviceInfo is rebuilt with a composed name, and the
        /// model and hardware revision are also resolved through ModelIdentification once product
        /// info has arrived. With product info alone, the raw numbers are stored as strings and
        /// DeviceInfo is left untouched. Both page handlers call this, so a manufacturer page that
        /// arrives later overwrites the raw model strings.
        /// </summary>
        private void UpdateDeviceInfo()
        {
            if (manufacturerInfoPageValue != null)
            {
                DeviceHwData.Manufacturer = manufacturerInfoPageValue.Manufacturer;
                // Serial numbers 0 and ushort.MaxValue are skipped, which leaves any earlier
                // serial in place.
                if (manufacturerInfoPageValue.SerialNumber != 0 && manufacturerInfoPageValue.SerialNumber != ushort.MaxValue)
                {
                    // The page's serial fills the upper 16 bits and the channel's device number
                    // the lower bits; for example, serial 1 with device number 5 gives "65541".
                    DeviceHwData.Serial =
                        ((uint) ((uint) (manufacturerInfoPageValue.SerialNumber) << 16 | ChannelId.DeviceNumber))
                        .ToString();
                }

                if (productInfoPageValue != null)
                {
                    var manufacturerId = new ModelIdentification()
                    {
                        RawManufacturerId = manufacturerInfoPageValue.RawManufacturerId,
                        RawModelNumber = productInfoPageValue.ProductInfo.ModelNumber,
                        RawHwRevision = productInfoPageValue.ProductInfo.HwNumber
                    };

                    DeviceHwData.Model = manufacturerId.Model();
                    DeviceHwData.HwRevision = manufacturerId.HwRevision();
                    DeviceHwData.SwRevision = productInfoPageValue.ProductInfo.SwNumber.ToString();
                }

                // The builder copies the existing attributes and source types, so rebuilding
                // changes only the name and manufacturer.
                DeviceInfo = new DeviceInfo.DeviceInfoBuilder(DeviceInfo.Interface, ChannelId)
                    .Name(AntDeviceInfoHelper.ComposeName(DeviceHwData.Model, DeviceHwData.Manufacturer,
                        ChannelId.DeviceNumber))
                    .Manufacturer(DeviceHwData.Manufacturer)
                    .AddAttributes(DeviceInfo.SupportedAttributes)
                    .AddSourceTypes(DeviceInfo.SupportedSourceTypes)
                    .Build();
            }
            else if (productInfoPageValue != null)
            {
                // Without a manufacturer the model number cannot be resolved, so the raw numbers
                // are kept as strings.
                DeviceHwData.Model = productInfoPageValue.ProductInfo.ModelNumber.ToString();
                DeviceHwData.HwRevision = productInfoPageValue.ProductInfo.HwNumber.ToString();
                DeviceHwData.SwRevision = productInfoPageValue.ProductInfo.SwNumber.ToString();
            }
        }
    }
}
