namespace Sydenor.Backend.Device.Messages
{
    /// <summary>
    /// Published when a device does not behave as its profile says.
    /// </summary>
    public class DeviceInWrongStateMessage
    {
        public DeviceInWrongStateMessage(DeviceInfo deviceInfo, WrongStateType wrongState)
        {
            DeviceInfo = deviceInfo;
            WrongState = wrongState;
        }

        public DeviceInfo DeviceInfo { get; }

        public WrongStateType WrongState { get; }
    }
}
