using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Sydenor.Backend.AnalyticsNew;
using Sydenor.Backend.AnalyticsNew.Model;

namespace Sydenor.Tests.Backend.Http.DeepLink
{
    /// <summary>
    /// Takes AnalyticEventManager's place (that file does not compile yet): keeps the string
    /// parameters of the events sent.
    /// </summary>
    internal sealed class RecordingAnalytics : IAnalyticEventManager, IAnalyticEventDataCollector
    {
        private readonly Dictionary<string, string> parameters = new Dictionary<string, string>();

        public List<Dictionary<string, string>> Sent { get; } = new List<Dictionary<string, string>>();

        public IAnalyticEventDataCollector CreateEventDataCollector(string eventName) => this;

        public IAnalyticEventBuilder WithParameterValue(string pName, string value)
        {
            parameters[pName] = value;
            return this;
        }

        public Task SendAsync()
        {
            Sent.Add(new Dictionary<string, string>(parameters));
            parameters.Clear();
            return Task.CompletedTask;
        }

        public IAnalyticEventDataCollector CreateEventDataCollector(string eventName, TimeSpan delay) => throw new NotSupportedException();
        public IGroupAnalyticEventsDataCollector CreateEventGroupDataCollector() => throw new NotSupportedException();
        public IAnalyticEventDataCollector CreateAppStartEvent() => throw new NotSupportedException();
        public IAnalyticEventDataCollector CreatePanoramaUsedEvent(int routeId, bool allowPanorama, AnalyticPanoramaModeType mode) => throw new NotSupportedException();
        public IAnalyticEventBuilder WithClearAfterSent(bool clear) => this;
        public IAnalyticEventBuilder WithParameterValue(string pName, double? value) => WithParameterValue(pName, value?.ToString(System.Globalization.CultureInfo.InvariantCulture));
        public IAnalyticEventBuilder WithParameterValue(string pName, int? value) => WithParameterValue(pName, value?.ToString(System.Globalization.CultureInfo.InvariantCulture));
        public IAnalyticEventBuilder WithParameterValue(string pName, bool? value) => WithParameterValue(pName, value?.ToString());
        public bool HasCustomParams => parameters.Count > 0;
        public bool ContainParams(params string[] paramNames) => throw new NotSupportedException();
        public bool ContainsAndHasValue(string paramName) => parameters.TryGetValue(paramName, out string value) && value != null;
        public IAnalyticEventBuilder WithEmptyParameter(string pName) => throw new NotSupportedException();
        public IAnalyticEventBuilder WithFuncParameter(string pName, Func<object> fnc) => throw new NotSupportedException();
        public int ParamsCount => throw new NotSupportedException();
        public AnalyticEvent Build() => throw new NotSupportedException();
        public void Clear() => throw new NotSupportedException();
    }
}
