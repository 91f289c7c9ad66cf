using System;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.Device.Ant;

namespace Sydenor.Backend.Device.Commands
{
    /// <summary>
    /// A command on air: when it started and the parameters sent for it. It expires after
    /// ValidTime without an answer.
    /// </summary>
    public class CommandWrapper
    {
        public static readonly TimeSpan ValidTime = TimeSpan.FromSeconds(6);

        public CommandWrapper(Command command, TimeSpan startTime, BaseParams parameters = null)
        {
            Command = command;
            StartTime = startTime;
            Parameters = parameters;
        }

        public Command Command { get; }

        public TimeSpan StartTime { get; }

        public BaseParams Parameters { get; }

        /// <summary>
        /// True when the command has expired; its action is then told Timeout.
        /// </summary>
        public bool CheckInvalidateAndInvoke()
        {
            if (Clock.Now - StartTime < ValidTime)
            {
                return false;
            }

            Command.InvokeAction(CommandResponseCode.Timeout);
            return true;
        }
    }
}
