/*
 * Base class for CTF calibration pages. The constructor checks the calibration page id
 * CtfPowerSensorDefinedMessage0X10, then reads byte 2 as the CTF message id. Subclasses call
 * CheckCalibrationMessageId to confirm they were given the message they parse, which throws
 * ArgumentException on a mismatch.
 */
using System;

namespace Sydenor.Backend.Device.Ant.BikePower.Ctf
{
    public abstract class CtfCalibrationMainDataPageValue : BaseCalibrationMainDataPageValue
    {
        public CtfCalibrationMessageId CtfCalibrationMessageId { get; }

        public CtfCalibrationMainDataPageValue(byte[] data) : base(data)
        {
            CheckCalibrationPage(CalibrationPageId.CtfPowerSensorDefinedMessage0X10);

            CtfCalibrationMessageId = (CtfCalibrationMessageId)PeldaRia.Utils.BitConvertHelper.ToUInt8(data, 2);
        }

        protected void CheckCalibrationMessageId(CtfCalibrationMessageId id)
        {
            if (CtfCalibrationMessageId != id)
                throw new ArgumentException($"Mismatching calibration page reader used, " +
                    $"message id: {CtfCalibrationMessageId}, should be: {id}");
        }
    }
}
