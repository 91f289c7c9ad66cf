namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Received signal strength of a device in dBm, as the adapter measured it.
    /// </summary>
    public class SignalStrength
    {
        /// <summary>
        /// Readings at or below this are no measurement.
        /// </summary>
        private const int NoSignalRssi = -127;

        public int Rssi { get; }

        public static bool IsValid(SignalStrength signalStrength)
        {
            return signalStrength != null && signalStrength.Rssi > NoSignalRssi && signalStrength.Rssi < 0;
        }

        public override string ToString() => $"{Rssi} dBm";
    }
}
