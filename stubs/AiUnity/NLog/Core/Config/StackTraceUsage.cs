// Stand-in for AiUnity's StackTraceUsage: how much of the call stack a target wants with each event.
namespace AiUnity.NLog.Core.Config
{
    public enum StackTraceUsage
    {
        None = 0,
        WithSource = 1
    }
}
