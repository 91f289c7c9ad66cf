using System;
using Sydenor.Backend.Device.Ant.BikePower;
using Sydenor.Backend.Device.Ant.Cadence;
using Sydenor.Backend.Device.Ant.FitnessEquipment;
using Sydenor.Backend.Device.Ant.HeartRate;

namespace Sydenor.Backend.Device.Ant
{
    public static class AntPlusPageFactory
    {
        /// <summary>
        /// Reads a page with the reader of the device's profile. Null for pages that are known but
        /// not read; an unknown page of a known profile throws ArgumentException.
        /// </summary>
        public static BasePageValue ParsePage(byte deviceTypeId, byte[] data)
        {
            if (data == null || data.Length < BasePageValue.PageLength)
            {
                throw new ArgumentException("Page data must have 8 bytes", nameof(data));
            }

            switch ((AntDeviceType)deviceTypeId)
            {
                case AntDeviceType.FitnessEquipment:
                    return FePageFactory.ParsePage(data);
                case AntDeviceType.BikePower:
                    return BikePowerPageFactory.ParsePage(data);
                case AntDeviceType.HeartRate:
                    return HeartRatePageFactory.ParsePage(data);
                case AntDeviceType.CadenceOnly:
                    return CadencePageFactory.ParsePage(data);
                default:
                    return ParseAntPlusCommonPage((AntDeviceType)deviceTypeId, data);
            }
        }

        /// <summary>
        /// Common pages shared by the ANT+ profiles: manufacturer (0x50) and product (0x51)
        /// information; any other page gives null.
        /// </summary>
        public static BaseAntPlusPageValue ParseAntPlusCommonPage(AntDeviceType deviceType, byte[] data)
        {
            switch ((AntPlusCommonPage)data[0])
            {
                case AntPlusCommonPage.ManufacturerIdentification0X50:
                    return new ManufacturerIdentificationPageValue(deviceType, data);
                case AntPlusCommonPage.ProductInformation0X51:
                    return new ProductInformationPageValue(deviceType, data);
                default:
                    return null;
            }
        }
    }
}
