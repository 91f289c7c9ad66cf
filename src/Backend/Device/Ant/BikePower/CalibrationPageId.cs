namespace Sydenor.Backend.Device.Ant.BikePower
{
    /// <summary>
    /// Calibration ids in byte 1 of the calibration page 0x01; the names end with the id.
    /// </summary>
    public enum CalibrationPageId : byte
    {
        CtfPowerSensorDefinedMessage0X10 = 0x10,
        AutoZeroSupport0X12 = 0x12,
        CalibrationRequestManualZero0XAA = 0xAA,
        CalibrationRequestAutoZeroConfiguration0XAB = 0xAB,
        CalibrationResponseManualZeroSuccessful0XAC = 0xAC,
        CalibrationResponseFailed0XAF = 0xAF,
        CustomCalibrationParameterRequest0XBA = 0xBA,
        CustomCalibrationParameterResponse0XBB = 0xBB,
        CustomCalibrationParameterUpdate0XBC = 0xBC,
        CustomCalibrationParameterUpdateResponse0XBD = 0xBD
    }
}
