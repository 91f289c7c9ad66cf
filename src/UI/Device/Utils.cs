using Sydenor.Backend.Device;
using UnityEngine;

namespace Sydenor.UI.Device
{
    /// <summary>
    /// Sprites of the device cards.
    /// </summary>
    public static class Utils
    {
        private const string SignalStrengthPathFormat = "Images/Icons/signal-{0}";

        /// <summary>
        /// Bars from 1 (weak) to 4 (strong) by the measured RSSI.
        /// </summary>
        public static Sprite GetSignalStrengthSprite(SignalStrength signalStrength)
        {
            var rssi = signalStrength.Rssi;
            var bars = rssi >= -60 ? 4 : rssi >= -70 ? 3 : rssi >= -80 ? 2 : 1;
            return Resources.Load<Sprite>(string.Format(SignalStrengthPathFormat, bars));
        }
    }
}
