/*
 * Formats a channel configuration for log messages as its user channel and channel id. It returns
 * "null" for a null configuration, so callers can log without checking first.
 */
using Sydenor.Backend.Device.Ant.HwInterface;

namespace Sydenor.Backend.Device.Ant.HwInterface.Extensions
{
    public static class AntExtensions
    {
        public static string ToLogString(this ChannelConfiguration config)
        {
            if (config == null)
            {
                return "null";
            }

            return $"Ch#: {config.UserChannel}, Id: {config.ChannelId}";
        }
    }
}
