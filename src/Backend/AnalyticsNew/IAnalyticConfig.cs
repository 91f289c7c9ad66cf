namespace Sydenor.Backend.AnalyticsNew
{
    using System;

    /// <summary>
    /// Interface used for analytic configuration options.
    /// </summary>
    public interface IAnalyticConfig
    {
        /// <summary>
        /// Analytic service url.
        /// </summary>
        Uri AnalyticServiceUrl { get; }

        /// <summary>
        /// Client id.
        /// </summary>
        string ClientId { get; }

        /// <summary>
        /// Application name parameter value.
        /// </summary>
        string AppNameType { get; }

        /// <summary>
        /// Application version parameter value.
        /// </summary>
        string AppVersion { get; }

       
        /// <summary>
        /// Indicates whether to add formatting to outgoing Json string.
        /// </summary>
        bool ForceNiceJson { get; }
    }
}
