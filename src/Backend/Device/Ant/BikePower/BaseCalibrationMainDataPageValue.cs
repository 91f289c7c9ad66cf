/*
 * Base for calibration pages (page 0x01): byte 1 selects the calibration sub-page and everything
 * from byte 2 on is kept as raw data, while subclasses call CheckCalibrationPage to reject the
 * wrong sub-page.
 */
using System;
using System.Linq;

namespace Sydenor.Backend.Device.Ant.BikePower
{
    public abstract class BaseCalibrationMainDataPageValue : BaseBikePowerPageValue
    {
        protected BaseCalibrationMainDataPageValue(byte[] data) : base(data)
        {
            CalibrationPageId = ParsePageType(data[1]);
            // For an 8-byte page this keeps 6 bytes, bytes 2 to 7.
            CalibrationData = data.Skip(2).ToArray();
            // The check runs after the fields are set, so a non-calibration page is still parsed
            // before the ArgumentException is thrown.
            CheckPage(BikePowerPage.Calibration0x01);
        }

        public static CalibrationPageId ParsePageType(byte b)
        {
            return (CalibrationPageId)b;
        }

        public CalibrationPageId CalibrationPageId { get; }
        public byte[] CalibrationData { get; }

        protected void CheckCalibrationPage(CalibrationPageId id)
        {
            if (CalibrationPageId != id)
            {
                throw new ArgumentException($"Mismatching calibration page reader used, id: {CalibrationPageId}, should be: {id}");
            }
        }
    }
}
