/*
 * Captures analytics settings once, at construction: the device id as client id, the
 * platform-based app name, the app version, the service address and the JSON formatting flag. All
 * are read-only afterwards.
 */
using System;
using JetBrains.Annotations;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Settings;
using UnityEngine;

namespace Sydenor.Backend.AnalyticsNew.Common
{
    /// <summary>
    /// Configuration for base Google Analytic client 
    /// </summary>
    [UsedImplicitly]
    public class BasicAnalyticConfig : IAnalyticConfig
    {
        public BasicAnalyticConfig(PlatformMethods platformMethods)
        {
            ClientId = platformMethods.DeviceId();
            AppNameType = Application.platform.ToAppAnalyticValue();
            AppVersion = AppConfig.Version;
            // new Uri throws UriFormatException when GaUrl is not a valid absolute address, so a
            // bad setting makes the constructor fail.
            AnalyticServiceUrl = new Uri(AppConfig.GaUrl);
            ForceNiceJson = AppConfig.StorageNiceJson;
        }

        public Uri AnalyticServiceUrl { get; }
        public string ClientId { get; }
        public string AppNameType { get; }
        public string AppVersion { get; }
        public bool ForceNiceJson { get; }
    }
}
