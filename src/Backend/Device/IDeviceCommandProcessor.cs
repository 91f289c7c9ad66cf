/*
 * Reports whether a command type is supported and sends commands, each returning bool.
 */
namespace Sydenor.Backend.Device
{
    using Commands;

    public interface IDeviceCommandProcessor
    {
        bool SupportsCommands(CommandType command);
        bool SendCommand(Command command);
    }
}
