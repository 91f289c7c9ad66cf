// Stand-in for AiUnity's SimpleLayout: a ${...} layout text, parsed and rendered by NLog.
using AiUnity.NLog.Core.Config;

namespace AiUnity.NLog.Core.Layouts
{
    public class SimpleLayout : Layout
    {
        private readonly global::NLog.Layouts.SimpleLayout layout;

        public SimpleLayout(string text)
        {
            layout = new global::NLog.Layouts.SimpleLayout(ConfigurationItemFactory.Default.NameDefaultParameters(text ?? string.Empty));
        }

        public override string Render(LogEventInfo logEvent)
        {
            return layout.Render(logEvent);
        }

        internal override global::NLog.Layouts.Layout ToNLog()
        {
            return layout;
        }
    }
}
