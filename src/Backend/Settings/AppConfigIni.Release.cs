/*
 * Holds configuration text as string constants written as key = value lines. Release carries the
 * shared service endpoints and identifiers, and ReleasePlatform adds the installer file name and
 * the Firebase identifiers. The remaining variants are null, except DebugPlatform, which is empty,
 * so these two cases differ for any code reading them.
 */
namespace Sydenor.Backend.Settings
{
    internal static class AppConfigIni
    {
        /// <summary>
        /// This is a verbatim string, so the leading newline and every line break belong to the
        /// value.
        /// </summary>
        public const string Release = @"
DataDir = data
ApiUrl = https://api.example
ApiGatewayUrl = https://gateway.example
TranslationDataUrl = https://translations.example/ar-translations
MyWeb = https://my.example
SydenorComUrl = https://www.example
CdnUrl = https://cdn.example
CheckSubscription = true
BacktraceToken = <BACKTRACE_TOKEN>
BacktraceTokenDev = <BACKTRACE_TOKEN_DEV>
SetSourcesTogether = true
GaUrl = https://www.google-analytics.com/mp/collect?measurement_id=<GA_MEASUREMENT_ID>&api_secret=<GA_API_SECRET>
AppControlCompAppHubUrl = https://appcontrol.example/ar
RecombeeDatabaseId = <RECOMBEE_DATABASE_ID>
RecombeePrivateToken = <RECOMBEE_PRIVATE_TOKEN>
ZendeskUrl = https://support.example
ZendeskAppId = <ZENDESK_APP_ID>
ZendeskClientId = <ZENDESK_CLIENT_ID>
";


        public const string ReleasePlatform = @"
UpdaterInstallerFileName = SydenorInstaller.dmg

FirebaseAppId = <FIREBASE_APP_ID>
FirebaseProjectId = <FIREBASE_PROJECT_ID>
";

        public const string MonitoringApp = null;
        public const string MpTestApp = null;
        public const string Debug = null;
        /// <summary>
        /// This one is empty rather than null, unlike the constants around it; code that checks
        /// only for null will treat it as present.
        /// </summary>
        public const string DebugPlatform = "";
        public const string MonitoringAppDebug = null;
        public const string MpTestAppDebug = null;
    }
}
