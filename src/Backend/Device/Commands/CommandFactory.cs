using System;

namespace Sydenor.Backend.Device.Commands
{
    public static class CommandFactory
    {
        /// <summary>
        /// Asks an ANT device for a page; data is the 8-byte request page.
        /// </summary>
        public static Command RequestAntPage(byte[] data, Action<CommandResponseCode, object> responseAction = null)
        {
            return new Command(CommandType.RequestAntPage, data, responseAction);
        }

        /// <summary>
        /// Target power in watts (ERG mode).
        /// </summary>
        public static Command SetTargetPower(int power)
        {
            return new Command(CommandType.SetTargetPower, power);
        }

        /// <summary>
        /// Simulation: slope as a fraction and wind resistance coefficient in kg/m.
        /// </summary>
        public static Command SetSimParameters(SimModeParameters parameters)
        {
            return new Command(CommandType.SetSimParameters, parameters);
        }
    }
}
