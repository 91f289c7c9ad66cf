/*
 * Picks the reader for a cadence sensor page by byte 0. Pages 0x00, 0x01 and 0x05 share the common
 * reader, the identification and battery pages get their own, and any other number throws
 * ArgumentOutOfRangeException.
 */
using Sydenor.Backend.Device.Ant.Common;
using PeldaRia.Utils;
using System;

namespace Sydenor.Backend.Device.Ant.Cadence
{
    public static class CadencePageFactory
    {
        public static BaseCadencePageValue ParsePage(byte[] data)
        {
            var page = BaseCadencePageValue.ParsePageType(data[0]);
            switch (page)
            {
                // All three pages are read as common cadence pages, so each one feeds the cadence
                // computation in CadenceDevice.
                case CadencePage.DefaultDataPage0X00:
                case CadencePage.CumulativeOperatingTime0X01:
                case CadencePage.MotionAndCadence0X05:
                    return new CommonCadencePageValue(data);

                case CadencePage.ManufacturerInfo0X02:
                    return new CadenceManufacturerPageValue(data);

                case CadencePage.ProductInfo0X03:
                    return new CadenceProductInfoPageValue(data);

                case CadencePage.BatteryStatus0X04:
                    return new CadenceBatteryPageValue(data);

                default:
                    throw new ArgumentOutOfRangeException(nameof(page), $"Unknown page for {AntDeviceType.CadenceOnly}");
            }
        }
    }
}
