using UnityEngine;

namespace Editor.Sydenor.Build.Braze
{
    /// <summary>
    /// Braze settings of the build. The API key is one per platform and stays a placeholder that
    /// the build fills in; debug builds log and show the debug panel event.
    /// </summary>
    public class BrazeConfig
    {
        public BrazeConfig(bool isDebug, RuntimePlatform platform)
        {
            ApiKey = "<BRAZE_API_KEY_" + platform + ">";
            EnableLogging = isDebug;
            MinTriggerInterval = isDebug ? 0 : (int?)null;
            BrazeDebugPanelCustomEvent = isDebug ? "debug_panel" : null;
        }

        public string ApiKey { get; }

        public string SdkEndpoint { get; } = "sdk.braze.example";

        public int? MinTriggerInterval { get; }

        public bool EnableLogging { get; }

        public string BrazeDebugPanelCustomEvent { get; }
    }
}
