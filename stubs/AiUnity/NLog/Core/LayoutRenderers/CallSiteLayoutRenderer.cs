// Stand-in for AiUnity's CallSiteLayoutRenderer: NLog's call site renderer (class.method, with FileName also file and line).
namespace AiUnity.NLog.Core.LayoutRenderers
{
    public class CallSiteLayoutRenderer : global::NLog.LayoutRenderers.CallSiteLayoutRenderer
    {
    }
}
