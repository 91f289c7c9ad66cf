using System;

namespace Sydenor.Backend.Device.Commands
{
    /// <summary>
    /// Commands a device can take; a device's SupportedCommands combines them.
    /// </summary>
    [Flags]
    public enum CommandType
    {
        None = 0,
        RequestAntPage = 0x01,
        SetTargetPower = 0x02,
        SetSimParameters = 0x04
    }
}
