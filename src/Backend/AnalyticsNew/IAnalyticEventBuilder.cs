namespace Sydenor.Backend.AnalyticsNew
{
    using System;

    using Sydenor.Backend.AnalyticsNew.Model;

    /// <summary>
    /// Fluent builder: each With call returns a builder so calls can be chained before Build.
    /// </summary>
    public interface IAnalyticEventBuilder
    {
        IAnalyticEventBuilder WithParameterValue(string pName, string value);
        /// <summary>
        /// The nullable overloads let a null value be recorded for the parameter.
        /// </summary>
        IAnalyticEventBuilder WithParameterValue(string pName, Double? value);
        IAnalyticEventBuilder WithParameterValue(string pName, int? value);
        IAnalyticEventBuilder WithParameterValue(string pName, bool? value);

        /// <summary>
        /// Whether this EventDataCollector has any custom parameters.
        /// </summary>
        bool HasCustomParams { get; }

        /// <summary>
        /// Returns <c>true</c> if this EventDataCollector contains all the parameter names specified in the <c>paramName</c> parameter;
        /// returns <c>false</c> otherwise.
        /// </summary>
        /// <param name="paramNames">Parameter names to find.</param>
        bool ContainParams(params string[] paramNames);

        /// <summary>
        /// Returns <c>true</c> if this EventDataCollector contains specified parameter and its value is not null.
        /// </summary>
        /// <param name="paramName">Parameter name to find.</param>
        bool ContainsAndHasValue(string paramName);

        /// <summary>
        /// Adds the parameter name with no value, so ContainsAndHasValue returns false for it.
        /// </summary>
        IAnalyticEventBuilder WithEmptyParameter(string pName);
        /// <summary>
        /// The function is evaluated lazily, presumably when the event is built.
        /// </summary>
        IAnalyticEventBuilder WithFuncParameter(string pName, Func<object> fnc);

        /// <summary>
        /// Number of custom parameters within this EventDataCollector.
        /// </summary>
        int ParamsCount { get; }

        AnalyticEvent Build();

        /// <summary>
        /// Removes the collected parameters so the builder can be reused.
        /// </summary>
        void Clear();
    }
}
