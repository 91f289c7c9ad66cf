namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Published when a device adapter's connection interface changes state.
    /// </summary>
    public class DeviceAdapterStateChangedMessage
    {
        public ConnectionInterface ConnectionInterface { get; }

        public DeviceAdapterState State { get; }

        public DeviceAdapterStateChangedMessage(ConnectionInterface connectionInterface, DeviceAdapterState state)
        {
            ConnectionInterface = connectionInterface;
            State = state;
        }
    }
}
