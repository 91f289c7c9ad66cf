/*
 * Tracks a cadence-only sensor: data pages feed a rollover-aware frequency that yields revolutions
 * per minute, while manufacturer, product and battery pages fill in the device's hardware data.
 * UpdateDeviceInfo runs after either identification page and works with whatever has arrived so
 * far, so the two pages may come in either order. The constructor queues requests for both
 * identification pages, and each counts as done once its page has been stored. Other page values
 * are ignored.
 */
using PeldaRia.Logging;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using Sydenor.Backend.Device.Ant.Common;
using Sydenor.Backend.Device.Ant.Extensions;
using Sydenor.Backend.Device.Ant.HeartRate;
using Sydenor.Backend.Device.Ant.HwInterface;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Settings;

namespace Sydenor.Backend.Device.Ant.Cadence
{
    public class CadenceDevice : AntDevice
    {
        /// <summary>
        /// Passed as the retry count of both page requests.
        /// </summary>
        private const int RequestPageRetries = 5;
        private static readonly NLogger log = SydenorLogger.GetLogger();

        private CadenceManufacturerPageValue manufacturerInfoPageValue;
        private CadenceProductInfoPageValue productInfoPageValue;
        private static bool Debug => log.IsDebugEnabled && (AppConfig.DebugDeviceAdapter || AppConfig.DebugAntAdapter);
        private static bool Info => log.IsInfoEnabled;
        /// <summary>
        /// Last recorded cadence in revolutions per minute; it keeps its value when a page yields
        /// NaN.
        /// </summary>
        public double Cadence { get; private set; }

        /// <summary>
        /// Rolls over at 65536 and uses a 1/1024 s time base. Value is in revolutions per second,
        /// so it is multiplied by 60 below.
        /// </summary>
        private readonly Frequency cadenceFrequency = new Frequency(65536ul, 65536ul, 1024ul);

        public CadenceDevice(DeviceInfo info, IDeviceEnvironment settings, IAntHwInterface hwInterface, IEventAggregator messenger = null) : base(info, settings, hwInterface, messenger)
        {
            AddPageRequestCommand(new RequestPageCommandWrapper(this, CommandFactory.RequestAntPage(RequestPageDataFactory.RequestPage(CadencePage.ManufacturerInfo0X02)),
                () => manufacturerInfoPageValue != null,
                () =>
                {
                    if (Debug) log.Debug($"Unable to request page: {CadencePage.ManufacturerInfo0X02} on device {ChannelId}");
                }, RequestPageRetries));

            AddPageRequestCommand(new RequestPageCommandWrapper(this, CommandFactory.RequestAntPage(RequestPageDataFactory.RequestPage(CadencePage.ProductInfo0X03)),
                () => productInfoPageValue != null,
                () =>
                {
                    if (Debug) log.Debug($"Unable to request page: {CadencePage.ProductInfo0X03} on device {ChannelId}");
                }, RequestPageRetries));
        }

        protected override void ProcessPageValue(BasePageValue pageValue)
        {
            switch (pageValue)
            {
                case CommonCadencePageValue common:
                    {
                        cadenceFrequency.AddNew(common.CadenceRevolution);
                        var cadence = cadenceFrequency.Value;
                        // A NaN value is skipped, so nothing is recorded for that page.
                        if (!double.IsNaN(cadence))
                        {
                            // Converts revolutions per second to per minute, so 1.5 becomes 90.
                            Cadence = cadence * 60.0;
                            RecordValue(SydenorAttribute.Cadence, Cadence);
                        }
                        break;
                    }

                case CadenceManufacturerPageValue manufacturer:
                    manufacturerInfoPageValue = manufacturer;
                    UpdateDeviceInfo();
                    break;

                case CadenceProductInfoPageValue productInfo:
                    productInfoPageValue = productInfo;
                    UpdateDeviceInfo();
                    break;

                case CadenceBatteryPageValue batteryInfo:
                    // The battery level goes only into the hardware data and is not recorded as an
                    // attribute.
                    DeviceHwData.Battery = batteryInfo.BatteryStatus.BatteryLevel;
                    break;
            }
        }

        private void UpdateDeviceInfo()
        {
            if (manufacturerInfoPageValue != null)
            {
                DeviceHwData.Manufacturer = manufacturerInfoPageValue.Manufacturer;

                // Zero and 0xFFFF are both skipped, and only values in between make a serial.
                if (manufacturerInfoPageValue.SerialNumber is > 0 and < 0xFFFF) // 0xFFFF -> indicates invalid serial number
                {
                    // The page serial forms the upper 16 bits and the channel's device number the
                    // lower bits, so serial 0x0012 with device number 0x3456 gives 0x00123456,
                    // written as 1193046.
                    DeviceHwData.Serial = (((uint)manufacturerInfoPageValue.SerialNumber << 16) | ChannelId.DeviceNumber).ToString();
                }

                // Model and revisions are decoded only when both pages are present, because
                // ModelIdentification takes the manufacturer id together with the product numbers.
                if (productInfoPageValue != null)
                {
                    var modelIdentification = new ModelIdentification()
                    {
                        RawManufacturerId = manufacturerInfoPageValue.RawManufacturerId,
                        RawModelNumber = productInfoPageValue.ProductInfo.ModelNumber,
                        RawHwRevision = productInfoPageValue.ProductInfo.HwNumber,
                    };

                    DeviceHwData.Model = modelIdentification.Model();
                    DeviceHwData.HwRevision = modelIdentification.HwRevision();
                    DeviceHwData.SwRevision = productInfoPageValue.ProductInfo.SwNumber.ToString();
                }

                // DeviceInfo is rebuilt with the same interface, channel, supported attributes and
                // source types, so only the name and manufacturer change with the new data.
                DeviceInfo = new DeviceInfo.DeviceInfoBuilder(DeviceInfo.Interface, ChannelId).Name(AntDeviceInfoHelper.ComposeName(DeviceHwData.Model,
                    DeviceHwData.Manufacturer, ChannelId.DeviceNumber)).Manufacturer(DeviceHwData.Manufacturer).AddAttributes(DeviceInfo.SupportedAttributes)
                .AddSourceTypes(DeviceInfo.SupportedSourceTypes).Build();
            }
            else if (productInfoPageValue != null)
            {
                // With only the product page, the raw numbers are stored as text; they are
                // replaced once the manufacturer page arrives and the branch above runs.
                DeviceHwData.Model = productInfoPageValue.ProductInfo.ModelNumber.ToString();
                DeviceHwData.HwRevision = productInfoPageValue.ProductInfo.HwNumber.ToString();
                DeviceHwData.SwRevision = productInfoPageValue.ProductInfo.SwNumber.ToString();
            }
        }
    }
}
