using System.Linq;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Commands.Extensions
{
    public static class CommandTypeExtension
    {
        /// <summary>
        /// The single command types of the flags, e.g. "RequestAntPage, SetTargetPower".
        /// </summary>
        public static string ToLogString(this CommandType types)
        {
            var names = EnumUtils<CommandType>.GetValues()
                .Where(t => t != CommandType.None && types.HasFlag(t))
                .Select(t => t.ToString());
            return types == CommandType.None ? nameof(CommandType.None) : string.Join(", ", names);
        }
    }
}
