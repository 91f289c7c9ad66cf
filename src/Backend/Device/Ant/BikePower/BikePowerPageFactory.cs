/*
 * Chooses the reader for a bike power page by its page number in byte 0. Main data pages get their
 * own readers, and calibration pages go to the calibration factory. Manufacturer, product and
 * battery pages go to the shared ANT+ common-page parser, a few known pages return null, and an
 * unknown number throws ArgumentException.
 */
using Sydenor.Backend.Device.Ant.BikePower.Ctf;
using PeldaRia.Utils;
using System;

namespace Sydenor.Backend.Device.Ant.BikePower
{
    public static class BikePowerPageFactory
    {
        public static BaseAntPlusPageValue ParsePage(byte[] data)
        {
            var page = BaseBikePowerPageValue.ParsePageType(data[0]);
            switch (page)
            {
                case BikePowerPage.Calibration0x01:
                    // The calibration factory may itself return null, for request and
                    // custom-parameter ids.
                    return BikePowerCalibrationPageFactory.ParsePage(data);

                case BikePowerPage.StandardPowerOnly0x10:
                    return new PowerOnlyMainDataPageValue(data);

                case BikePowerPage.WheelTorqueMainData0x11:
                    return new WheelTorqueMainDataPageValue(data);

                case BikePowerPage.CrankTorqueMainData0x12:
                    return new CrankTorqueMainDataPageValue(data);

                case BikePowerPage.CtfMainData0x20:
                    return new CtfMainDataPageValue(data);

                // Known page numbers without a reader return null rather than throwing, so the
                // caller receives no page value for them.
                case BikePowerPage.TeAndPs0x13:
                    return null;

                case BikePowerPage.GetAndSetparams0x02:
                case BikePowerPage.MeasurementOutput0x03:
                    return null;

                case BikePowerPage.ManufacturerIdentification0X50:
                case BikePowerPage.ProductInformation0X51:
                case BikePowerPage.BatteryStatus0X52:
                    return AntPlusPageFactory.ParseAntPlusCommonPage(AntDeviceType.FitnessEquipment, data);
                default:
                    throw new ArgumentException($"Unhandled {nameof(BikePowerPage)}: {page}");
            }
        }
    }
}
