// Stand-in for AiUnity's TargetWithLayout: a target that renders its events with a layout.
using AiUnity.NLog.Core.Layouts;

namespace AiUnity.NLog.Core.Targets
{
    public abstract class TargetWithLayout : Target
    {
        public Layout Layout { get; set; }
    }
}
