/*
 * Reads an auto-zero support calibration page. After the base checks confirm a calibration page
 * with sub-page id 0x12, byte 2 is read as a set of status flags and split into two booleans:
 * whether auto-zero is available and whether it is on.
 */
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.BikePower
{
    public class AutoZeroSupportMainDataPageValue : BaseCalibrationMainDataPageValue
    {
        public AutoZeroSupportMainDataPageValue(byte[] data) : base(data)
        {
            // Runs after the base constructor has parsed bytes 0 and 1, so a wrong id throws only
            // once the shared fields are set.
            CheckCalibrationPage(CalibrationPageId.AutoZeroSupport0X12);
            AutoZeroStatusFlags = (AutoZeroStatusFlags)data.ToUInt8(2);
            AutoZeroAvailable = AutoZeroStatusFlags.HasFlag(AutoZeroStatusFlags.AutoZeroEnable);
            AutoZeroOn = AutoZeroStatusFlags.HasFlag(AutoZeroStatusFlags.AutoZeroStatus);
        }

        public bool AutoZeroAvailable { get; }
        public bool AutoZeroOn { get; }
        public AutoZeroStatusFlags AutoZeroStatusFlags { get; }
    }
}
