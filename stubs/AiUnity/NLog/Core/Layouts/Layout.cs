// Stand-in for AiUnity's Layout: renders an event to text; a string converts to a SimpleLayout.
namespace AiUnity.NLog.Core.Layouts
{
    public abstract class Layout
    {
        public abstract string Render(LogEventInfo logEvent);

        internal abstract global::NLog.Layouts.Layout ToNLog();

        public static implicit operator Layout(string text)
        {
            return new SimpleLayout(text);
        }
    }
}
