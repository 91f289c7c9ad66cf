using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend.AnalyticsNew;

namespace Sydenor.Backend.Analytics
{
    /// <summary>
    /// Base of the per-screen analytics: counts what the user did on a screen and keeps the last
    /// chosen values, then sends them all as one event on Send. Nothing is sent when nothing was
    /// recorded, and the recorded values are cleared after sending.
    /// </summary>
    public abstract class ScreenAnalytics
    {
        private readonly string eventName;

        private readonly Dictionary<string, int> counts = new Dictionary<string, int>();

        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        protected ScreenAnalytics(string eventName)
        {
            this.eventName = eventName;
        }

        protected void Count(string name)
        {
            counts.TryGetValue(name, out int count);
            counts[name] = count + 1;
        }

        protected void Value(string name, object value)
        {
            values[name] = value?.ToString();
        }

        public void Send()
        {
            if (counts.Count == 0 && values.Count == 0)
                return;

            IAnalyticEventDataCollector collector = IoC.Get<IAnalyticEventManager>().CreateEventDataCollector(eventName);
            foreach (KeyValuePair<string, int> count in counts)
                collector.WithParameterValue(count.Key, count.Value);
            foreach (KeyValuePair<string, string> value in values)
                collector.WithParameterValue(value.Key, value.Value);

            counts.Clear();
            values.Clear();
            collector.SendAsync();
        }
    }
}
