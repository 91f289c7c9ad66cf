/*
 * Chooses the heart-rate page reader from byte 0 with the toggle bit masked off, so a page is
 * recognized whichever way the toggle is set.
 */
using System;

namespace Sydenor.Backend.Device.Ant.HeartRate
{
    public static class HeartRatePageFactory
    {
        public static BaseHeartRatePageValue ParsePage(byte[] data)
        {
            switch (BaseHeartRatePageValue.ParsePageType(data[0]))
            {
                // These pages use the common reader, so only the base fields are decoded.
                case HeartRatePage.DefaultDataPage0X00:
                case HeartRatePage.PreviousBeat0X04:
                case HeartRatePage.SwimInterval0X05:
                case HeartRatePage.Capabilities0X06:
                    return new CommonHeartRatePage(data);

                case HeartRatePage.CumulativeOperatingTime0X01:
                    return new HeartRateCumulativePageValue(data);

                case HeartRatePage.ManufacturerInfo0X02:
                    return new HeartRateManufacturerPageValue(data);

                case HeartRatePage.ProductInfo0X03:
                    return new HeartRateProductInfoPageValue(data);

                case HeartRatePage.BatteryStatus0X07:
                    return new HeartRateBatteryPageValue(data);

                // Page numbers without a reader throw rather than return null, unlike the
                // fitness-equipment factory.
                default:
                    throw new ArgumentOutOfRangeException("page",
                        $"Unknown page for {AntDeviceType.HeartRate}");
            }
        }
    }
}
