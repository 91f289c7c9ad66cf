// Stand-in for AiUnity's IUsesStackTrace: a target that wants the call stack with each event.
using AiUnity.NLog.Core.Config;

namespace AiUnity.NLog.Core.Internal
{
    public interface IUsesStackTrace
    {
        StackTraceUsage StackTraceUsage { get; }
    }
}
