using System;

namespace Sydenor.Backend.Device.Commands
{
    /// <summary>
    /// One command for a device: its type, its parameter and the action told how it ended (with
    /// the device's answer, if any). The action is told at most once.
    /// </summary>
    public class Command
    {
        private Action<CommandResponseCode, object> responseAction;

        public Command(CommandType type, object parameters, Action<CommandResponseCode, object> responseAction = null)
        {
            Type = type;
            Parameters = parameters;
            this.responseAction = responseAction;
        }

        public CommandType Type { get; }

        public object Parameters { get; }

        /// <summary>
        /// False, with param at its default, when the parameter is not a T.
        /// </summary>
        public bool GetTypedParam<T>(out T param)
        {
            if (Parameters is T typed)
            {
                param = typed;
                return true;
            }

            param = default(T);
            return false;
        }

        public void InvokeSuccessAction()
        {
            InvokeAction(CommandResponseCode.Success, null);
        }

        public void InvokeSuccessAction<TResponse>(TResponse response)
        {
            InvokeAction(CommandResponseCode.Success, response);
        }

        public void InvokeAction(CommandResponseCode code, object response = null)
        {
            var action = responseAction;
            responseAction = null;
            action?.Invoke(code, response);
        }

        public override string ToString() => $"{Type}({Parameters})";
    }
}
