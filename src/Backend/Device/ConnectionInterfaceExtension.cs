/*
 * Maps a connection interface to the lowercase string used in analytics events.
 */
namespace Sydenor.Backend.Device
{
    public static class ConnectionInterfaceExtension
    {
        /// <summary>
        /// Value of a connection interface in analytics events, e.g. "ant".
        /// </summary>
        public static string ToAnalyticsValue(this ConnectionInterface connectionInterface)
        {
            switch (connectionInterface)
            {
                case ConnectionInterface.Simulator:
                    return "simulator";
                case ConnectionInterface.BLE:
                    return "ble";
                case ConnectionInterface.ANT:
                    return "ant";
                case ConnectionInterface.LorvaVo:
                    return "lorvavo";
                default:
                    // Interfaces without a case get their enum name in lowercase, so a new member
                    // still yields a value without a change here.
                    return connectionInterface.ToString().ToLowerInvariant();
            }
        }
    }
}
