// Stand-in for AiUnity's LayoutRenderer: an NLog layout renderer whose Append takes the stand-in's event.
using System.Text;

namespace AiUnity.NLog.Core.LayoutRenderers
{
    public abstract class LayoutRenderer : global::NLog.LayoutRenderers.LayoutRenderer
    {
        protected abstract void Append(StringBuilder builder, LogEventInfo logEvent);

        protected sealed override void Append(StringBuilder builder, global::NLog.LogEventInfo logEvent)
        {
            Append(builder, LogEventInfo.From(logEvent));
        }
    }
}
