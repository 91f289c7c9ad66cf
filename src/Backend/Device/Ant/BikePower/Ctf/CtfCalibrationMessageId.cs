namespace Sydenor.Backend.Device.Ant.BikePower.Ctf
{
    /// <summary>
    /// Crank torque frequency defined calibration messages (byte 2); the names end with the id.
    /// </summary>
    public enum CtfCalibrationMessageId : byte
    {
        Offset0X01 = 0x01
    }
}
