/*
 * Settings handed to the JS SDK initializer, where the DataMember names give the JSON keys; ApiKey
 * and SdkEndpoint are marked NonSerialized.
 */
using System.Runtime.Serialization;

namespace Sydenor.UI.Braze {
    public class BrazeSdkSettingsData {
        [System.NonSerialized]
        public string ApiKey;

        [System.NonSerialized]
        public string SdkEndpoint;

        [DataMember(Name = "minTriggerIntervalInSeconds")]
        public int? MinTriggerInterval;

        [DataMember(Name = "enableLogging")]
        public bool EnableLogging;

        /// <summary>
        /// 10800 seconds is three hours.
        /// </summary>
        [DataMember(Name = "sessionTimeoutInSeconds")]
        public int SessionTimeout = 10800;

        [DataMember(Name = "localization")]
        public string Localization;
    }
}
