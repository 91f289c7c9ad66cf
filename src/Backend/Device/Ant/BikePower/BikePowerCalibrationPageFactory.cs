/*
 * Picks the reader for a calibration page by its sub-page id in byte 1. Responses and auto-zero
 * status get a reader, request and custom-parameter ids return null so the caller gets no page
 * value, and any other id throws ArgumentException.
 */
using Sydenor.Backend.Device.Ant.BikePower.Ctf;
using System;

namespace Sydenor.Backend.Device.Ant.BikePower
{
    public static class BikePowerCalibrationPageFactory
    {
        public static BaseCalibrationMainDataPageValue ParsePage(byte[] data)
        {
            // Uses the calibration id in byte 1, not byte 0; the caller has already chosen this
            // factory because byte 0 was the calibration page.
            var page = BaseCalibrationMainDataPageValue.ParsePageType(data[1]);
            switch (page)
            {
                case CalibrationPageId.CtfPowerSensorDefinedMessage0X10:
                    return new CtfCalibrationResponseMainDataPageValue(data);

                case CalibrationPageId.AutoZeroSupport0X12:
                    return new AutoZeroSupportMainDataPageValue(data);

                // The successful manual zero and the failed response share one reader, which
                // accepts exactly these two ids.
                case CalibrationPageId.CalibrationResponseManualZeroSuccessful0XAC:
                case CalibrationPageId.CalibrationResponseFailed0XAF:
                    return new GeneralCalibrationResponseMainDataPageValue(data);

                case CalibrationPageId.CalibrationRequestManualZero0XAA:
                case CalibrationPageId.CalibrationRequestAutoZeroConfiguration0XAB:
                case CalibrationPageId.CustomCalibrationParameterRequest0XBA:
                case CalibrationPageId.CustomCalibrationParameterResponse0XBB:
                case CalibrationPageId.CustomCalibrationParameterUpdate0XBC:
                case CalibrationPageId.CustomCalibrationParameterUpdateResponse0XBD:
                    return null;

                default:
                    throw new ArgumentException($"Unhandled {nameof(BikePowerPage)}: {page}");
            }
        }
    }
}
