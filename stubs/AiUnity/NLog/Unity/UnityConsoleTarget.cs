// Stand-in for AiUnity's Unity console target: the engine stand-in's console is standard error, so this hands on to NLog's ConsoleTarget writing there.
using AiUnity.NLog.Core.Targets;

namespace AiUnity.NLog.Unity
{
    public class UnityConsoleTarget : TargetWithLayout
    {
        internal override global::NLog.Targets.Target ToNLog()
        {
            var target = new global::NLog.Targets.ConsoleTarget
            {
                Name = Name,
                StdErr = true
            };
            if (Layout != null)
            {
                target.Layout = Layout.ToNLog();
            }

            return target;
        }
    }
}
