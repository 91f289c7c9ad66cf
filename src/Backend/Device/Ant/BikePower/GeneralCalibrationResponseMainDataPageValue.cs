/*
 * Reads a calibration response whose sub-page id is either successful manual zero (0xAC) or failed
 * (0xAF); other ids throw. It decodes the auto-zero flags from byte 2 and a signed 16-bit value
 * from bytes 6 and 7.
 */
using System;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.BikePower
{
    public class GeneralCalibrationResponseMainDataPageValue : BaseCalibrationMainDataPageValue
    {
        public GeneralCalibrationResponseMainDataPageValue(byte[] data) : base(data)
        {
            if (CalibrationPageId != CalibrationPageId.CalibrationResponseManualZeroSuccessful0XAC && CalibrationPageId != CalibrationPageId.CalibrationResponseFailed0XAF)
            {
                throw new ArgumentException($"Mismatching calibration page reader used, id: {CalibrationPageId}, " +
                    $"should be: {CalibrationPageId.CalibrationResponseManualZeroSuccessful0XAC} or " +
                    $"{CalibrationPageId.CalibrationResponseFailed0XAF}");
            }
            AutoZeroStatusFlags = (AutoZeroStatusFlags)data.ToUInt8(2);
            AutoZeroAvailable = AutoZeroStatusFlags.HasFlag(AutoZeroStatusFlags.AutoZeroEnable);
            AutoZeroOn = AutoZeroStatusFlags.HasFlag(AutoZeroStatusFlags.AutoZeroStatus);
            // This short property hides the inherited byte array of the same name, so code holding
            // the base type gets the bytes from 2 on instead.
            CalibrationData = data.ToInt16(6);
        }

        public bool AutoZeroAvailable { get; }
        public bool AutoZeroOn { get; }
        public short CalibrationData { get; }
        public AutoZeroStatusFlags AutoZeroStatusFlags { get; }
    }
}
