/*
 * Exposes application settings as static properties read from one shared ConfigParser. Load fills
 * that parser at start-up from built-in release text, an encrypted resource and optional ini files
 * in the app data and streaming assets folders. Most getters look their key up again on every
 * access, so they reflect whatever the parser holds at that moment and are only meaningful after
 * Load. Debug-only options are gated on BuildConfig.IsDebug and yield null, false or NaN in other
 * builds. Load ends by pushing one derived setting into MPCommon.
 */
using System;
using System.Collections.Generic;
using AiUnity.NLog.Core;
using Editor.Sydenor.Build.Braze;
using Recombee.ApiClient.Util;
using Sydenor.Backend.Feature;
using Sydenor.Backend.LorvaVo;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.Backend.Settings
{
    public static class AppConfig
    {
        /// <summary>
        /// Resource name passed to ParseResourceFile in Load. It names an entry under Unity's
        /// Resources folder, not a disk path.
        /// </summary>
        public const string SydenorIniResourcesFileName = "rouvyini";

        private static readonly NLogger log = SydenorLogger.GetLogger();
        private static readonly NLogger analyticsLog = SydenorLogger.GetLogger("Analytics");

        /// <summary>
        /// Fetches the build singleton on every use. Because of this, the static initialisers below
        /// that read IsDebug, Platform or ApplicationDataPath need BuildConfig ready when AppConfig
        /// is first touched.
        /// </summary>
        private static BuildConfig BuildConfig
        {
            get { return BuildConfig.GetInstance(); }
        }

        public static string FirebaseGoogleClientId { get { return ConfigParser.GetValue("FirebaseGoogleClientId"); } }
        public static string FirebaseGoogleClientSecret { get { return ConfigParser.GetValue("FirebaseGoogleClientSecret"); } }

        /// <summary>
        /// BrazeConfig is built on its first access, not at class load, and then reused. Lazy's
        /// default mode lets only one thread run the factory.
        /// </summary>
        private static readonly Lazy<BrazeConfig> LazyBrazeConfig = new Lazy<BrazeConfig>(() => new BrazeConfig(BuildConfig.IsDebug, BuildConfig.Platform));
        public static BrazeConfig BrazeConfig => LazyBrazeConfig.Value;

        /// <summary>
        /// Static initialisers run in textual order, so this field must stay above FileName and
        /// FileNameStreaming, which combine it with their folders. Debug builds look for a separate
        /// ini name.
        /// </summary>
        private static readonly string SydenorIniFileName = BuildConfig.IsDebug ? "sydenor_debug.ini" : "sydenor.ini";

        private static readonly string FileName = System.IO.Path.Combine(BuildConfig.ApplicationDataPath, SydenorIniFileName);

        /// <summary>
        /// The same ini name inside Unity's streaming assets folder. Load does not read it on
        /// Android.
        /// </summary>
        private static readonly string FileNameStreaming = System.IO.Path.Combine(Application.streamingAssetsPath, SydenorIniFileName);

        private static readonly ConfigParser ConfigParser = new ConfigParser();

        /// <summary>
        /// B2B guests get the B2B folder. Everyone else gets the app data path joined with the
        /// DataDir value, so 'data' from the release text gives &lt;appdata&gt;/data. Path.Combine
        /// throws if DataDir has no value.
        /// </summary>
        public static string DataDir
        {
            get
            {
                return (TgManager.IsB2BGuest())
                    ? TgB2BDataDir
                    : System.IO.Path.Combine(BuildConfig.ApplicationDataPath, ConfigParser.GetValue("DataDir"));
            }
        }

        /// <summary>
        /// An explicit TgB2BDataDir value wins. Otherwise DataDir gets a '_b2b' suffix, so 'data'
        /// becomes &lt;appdata&gt;/data_b2b. If DataDir is also missing, the null concatenates as
        /// empty and the folder name is just '_b2b'.
        /// </summary>
        private static string TgB2BDataDir
        {
            get
            {
                return ConfigParser.GetValue("TgB2BDataDir")
                    ?? System.IO.Path.Combine(BuildConfig.ApplicationDataPath, ConfigParser.GetValue("DataDir") + "_b2b");
            }
        }

        /// <summary>
        /// The same folder as DataDir, including the B2B switch, evaluated afresh on each call.
        /// </summary>
        public static string LargeDataDir
        {
            get { return DataDir; }
        }
        /// <summary>
        /// Each Uri getter builds a new Uri per call. It throws if the key has no value or holds a
        /// relative address, so these getters are usable only after Load.
        /// </summary>
        public static Uri ApiUrl { get { return new Uri(ConfigParser.GetValue("ApiUrl")); } }
        public static Uri ApiGatewayUrl { get { return new Uri(ConfigParser.GetValue("ApiGatewayUrl")); } }
        public static Uri AppControlCompAppHubUrl { get { return new Uri(ConfigParser.GetValue("AppControlCompAppHubUrl")); } }
        public static Uri TranslationDataUrl { get { return new Uri(ConfigParser.GetValue("TranslationDataUrl")); } }
        public static string CdnUrl { get { return ConfigParser.GetValue("CdnUrl"); } }
        public static string MyWeb { get { return ConfigParser.GetValue("MyWeb"); } }
        public static string SydenorComUrl { get { return ConfigParser.GetValue("SydenorComUrl"); } }
        public static string GaUrl { get { return ConfigParser.GetValue("GaUrl"); } }
        public static bool CheckSubscription { get { return ConfigParser.GetBoolValue("CheckSubscription"); } }
        public static string UpdaterInstallerFileName { get { return ConfigParser.GetValue("UpdaterInstallerFileName"); } }

        /// <summary>
        /// The first matching branch wins. Editor or debug-macro builds read the debug key,
        /// dev-macro builds read the dev key, and everything else reads the release key. An editor
        /// session therefore takes the debug key even when the dev macro is set.
        /// </summary>
        public static string BacktraceToken
        {
            get
            {
                if (SystemConfig.IsEditor || SystemConfig.IsDebugBuildMacro)
                {
                    return ConfigParser.GetValue("BacktraceTokenDebug");
                }
                if (SystemConfig.IsDevBuildMacro)
                {
                    return ConfigParser.GetValue("BacktraceTokenDev");
                }
                return ConfigParser.GetValue("BacktraceToken");
            }
        }

        public static string FirebaseApiKey { get { return ConfigParser.GetValue("FirebaseApiKey"); } }
        public static string FirebaseAppId { get { return ConfigParser.GetValue("FirebaseAppId"); } }
        public static string FirebaseProjectId { get { return ConfigParser.GetValue("FirebaseProjectId"); } }

        public static string RecombeeDatabaseId { get { return ConfigParser.GetValue("RecombeeDatabaseId"); } }
        public static string RecombeePrivateToken { get { return ConfigParser.GetValue("RecombeePrivateToken"); } }
        /// <summary>
        /// A fixed region; it is not read from the ini.
        /// </summary>
        public static Region RecombeeRegion { get { return Region.EuWest; } }

        public static string ZendeskUrl { get { return ConfigParser.GetValue("ZendeskUrl"); } }
        public static string ZendeskAppId { get { return ConfigParser.GetValue("ZendeskAppId"); } }
        public static string ZendeskClientId { get { return ConfigParser.GetValue("ZendeskClientId"); } }

        //Storage
        public static bool StorageNoCheckHash { get { return ConfigParser.GetBoolValue("StorageNoCheckHash"); } }
        public static bool StorageNiceJson { get { return ConfigParser.GetBoolValue("StorageNiceJson"); } }

        //For All
        public static bool AlwaysRefreshFromApi { get { return ConfigParser.GetBoolValue("AlwaysRefreshFromApi"); } }
        public static bool AlwaysRefreshToken { get { return ConfigParser.GetBoolValue("AlwaysRefreshToken"); } }
        public static bool AlwaysSchedule { get { return ConfigParser.GetBoolValue("AlwaysSchedule"); } }
        public static bool ShowDebugBar { get { return ConfigParser.GetBoolValue("ShowDebugBar"); } }
        public static string SystemLang { get { return ConfigParser.GetValue("SystemLang"); } }
        public static bool ForceShowOnBoarding { get { return ConfigParser.GetBoolValue("ForceShowOnBoarding"); } }
        public static bool ForceShowMandatoryLoading { get { return ConfigParser.GetBoolValue("ForceShowMandatoryLoading"); } }
        public static bool DebugDeviceAdapter { get { return ConfigParser.GetBoolValue("DebugDeviceAdapter"); } }
        /// <summary>
        /// True if any of the three adapter debug flags is on. Each of those already includes
        /// DebugDeviceAdapter, so that single key also turns this on.
        /// </summary>
        public static bool DebugAnyDeviceAdapter { get { return DebugAntAdapter || DebugBleAdapter || DebugTgAdapter; } }

        public static bool DisableAntAdapter { get { return ConfigParser.GetBoolValue("DisableAntAdapter"); } }
        public static bool DebugAntAdapter { get { return DebugDeviceAdapter || ConfigParser.GetBoolValue("DebugAntAdapter"); } }

        /// <summary>
        /// DebugBleAll switches on DebugBleAdapter and every Ble sub-flag below. DebugDeviceAdapter
        /// switches on only DebugBleAdapter among the Ble flags.
        /// </summary>
        public static bool DebugBleAll { get { return ConfigParser.GetBoolValue("DebugBleAll"); } }
        public static bool DebugBleAdapter { get { return DebugDeviceAdapter || DebugBleAll || ConfigParser.GetBoolValue("DebugBleAdapter"); } }
        public static bool DebugBleHwInterface { get { return DebugBleAll || ConfigParser.GetBoolValue("DebugBleHwInterface"); } }
        public static bool DebugBleDevice { get { return DebugBleAll || ConfigParser.GetBoolValue("DebugBleDevice"); } }
        public static bool DebugBleService { get { return DebugBleAll || ConfigParser.GetBoolValue("DebugBleService"); } }
        public static bool DebugBleCpService { get { return DebugBleAll || ConfigParser.GetBoolValue("DebugBleCpService"); } }
        public static bool DebugBleCscService { get { return DebugBleAll || ConfigParser.GetBoolValue("DebugBleCscService"); } }
        public static bool DebugBleFtms { get { return DebugBleAll || ConfigParser.GetBoolValue("DebugBleFtms"); } }
        public static bool DebugBleStages { get { return DebugBleAll || ConfigParser.GetBoolValue("DebugBleStages"); } }
        public static bool DebugBleTacx { get { return DebugBleAll || ConfigParser.GetBoolValue("DebugBleTacx"); } }
        public static bool DebugBleLorvavo { get { return DebugBleAll || ConfigParser.GetBoolValue("DebugBleLorvavo"); } }
        public static bool DebugBleWahoo { get { return DebugBleAll || ConfigParser.GetBoolValue("DebugBleWahoo"); } }
        public static bool DebugBleWattbike { get { return DebugBleAll || ConfigParser.GetBoolValue("DebugBleWattbike"); } }

        public static bool DisableBleAdapter { get { return ConfigParser.GetBoolValue("DisableBleAdapter"); } }

        public static bool DebugTgAdapter { get { return DebugDeviceAdapter || ConfigParser.GetBoolValue("DebugTgAdapter"); } }
        public static bool DisableTgAdapter { get { return ConfigParser.GetBoolValue("DisableTgAdapter"); } }
        public static bool UseTgSimulatorRun { get { return ConfigParser.GetBoolValue("UseTgSimulatorRun"); } }

        /// <summary>
        /// The priority lists come back as raw strings. Splitting and interpreting them is left to
        /// callers.
        /// </summary>
        public static string BleBikeControllablePriorities { get { return ConfigParser.GetValue("BleBikeControllablePriorities"); } }
        public static string BleBikePowerPriorities { get { return ConfigParser.GetValue("BleBikePowerPriorities"); } }
        public static string BleBikeCadencePriorities { get { return ConfigParser.GetValue("BleBikeCadencePriorities"); } }
        public static string BleBikeSpeedPriorities { get { return ConfigParser.GetValue("BleBikeSpeedPriorities"); } }
        public static string BleHeartRatePriorities { get { return ConfigParser.GetValue("BleHeartRatePriorities"); } }
        public static string BleRunControllablePriorities { get { return ConfigParser.GetValue("BleRunControllablePriorities"); } }
        public static string BleRunPowerPriorities { get { return ConfigParser.GetValue("BleRunPowerPriorities"); } }
        public static string BleRunCadencePriorities { get { return ConfigParser.GetValue("BleRunCadencePriorities"); } }
        public static string BleRunSpeedPriorities { get { return ConfigParser.GetValue("BleRunSpeedPriorities"); } }
        public static bool SetSourcesTogether { get { return ConfigParser.GetBoolValue("SetSourcesTogether"); } }

        public static bool DebugWebRequestManagerOperations { get { return ConfigParser.GetBoolValue("DebugWebRequestManagerOperations"); } }
        public static bool DebugFirebase { get { return ConfigParser.GetBoolValue("DebugFirebase"); } }
        public static bool DebugUserAuth { get { return ConfigParser.GetBoolValue("DebugUserAuth"); } }
        public static bool DebugMpCommon { get { return ConfigParser.GetBoolValue("DebugMpCommon"); } }
        /// <summary>
        /// Returns null outside debug builds even when the ini sets the key, so non-debug builds
        /// never pick up this endpoint.
        /// </summary>
        public static string DebugMpEndpoint { get { return BuildConfig.IsDebug ? ConfigParser.GetValue("DebugMpEndpoint") : null; } }
        public static bool DebugNetworkController { get { return ConfigParser.GetBoolValue("DebugNetworkController"); } }
        public static bool DebugSignalR { get { return ConfigParser.GetBoolValue("DebugSignalR"); } }
        public static bool DebugApiOperation { get { return ConfigParser.GetBoolValue("DebugApiOperation"); } }
        public static bool DebugNetworkChecking { get { return ConfigParser.GetBoolValue("DebugNetworkChecking"); } }
        public static bool DebugCaching { get { return ConfigParser.GetBoolValue("DebugCaching"); } }
        public static bool DebugAvatar { get { return ConfigParser.GetBoolValue("DebugAvatar"); } }
        /// <summary>
        /// Read through GetIntValue and widened to long, so the value stays within the int range.
        /// </summary>
        public static long AvatarAssetsTotalSize { get { return ConfigParser.GetIntValue("AvatarAssetsTotalSize"); } }
        public static bool DebugVideoPlayer { get { return ConfigParser.GetBoolValue("DebugVideoPlayer"); } }
        /// <summary>
        /// Only Lorvavo builds reserve free space: 512000 KB * 1024 = 524,288,000 bytes, and all
        /// other builds get 0. MinDriveSpaceKb is a const, so declaring it below this field does
        /// not affect static initialisation order.
        /// </summary>
        public static readonly long KeepDriveSpaceBytes = BuildConfig.IsLorvavoApp ? MinDriveSpaceKb * 1024L : 0L;
        private const long MinDriveSpaceKb = 512000L;

        /// <summary>
        /// Debug builds parse the key into a sorted set with FeatureFlag.Unknown as the fallback.
        /// Other builds get null rather than an empty set, so callers must handle null.
        /// </summary>
        public static SortedSet<FeatureFlag> FeatureFlags { get { return BuildConfig.IsDebug ? ConfigParser.GetSortedSet("FeatureFlags", FeatureFlag.Unknown) : null; } }

        /// <summary>
        /// In debug builds a FakeCurrentVersion value replaces the real application version.
        /// Otherwise Application.version is returned.
        /// </summary>
        public static string Version
        {
            get
            {
                return FakeCurrentVersion ?? Application.version;
            }
        }

        /// <summary>
        /// These Fake* overrides apply only in debug builds. Elsewhere they return null or false
        /// whatever the ini says.
        /// </summary>
        public static string FakeCurrentVersion => BuildConfig.IsDebug ? ConfigParser.GetValue("FakeCurrentVersion") : null;
        public static string FakeLastRunVersion => BuildConfig.IsDebug ? ConfigParser.GetValue("FakeLastRunVersion") : null;
        public static TgLoginStatus? FakeTgLogin => BuildConfig.IsDebug ? ConfigParser.GetEnum<TgLoginStatus>("FakeTgLogin") : null;
        public static bool FakeTgSubscription => BuildConfig.IsDebug && ConfigParser.GetBoolValue("FakeTgSubscription");
        public static MPCommon.Messages.ConnectionLimitationStatus? FakeMultiplayerConnectionLimitation => BuildConfig.IsDebug ? ConfigParser.GetEnum<MPCommon.Messages.ConnectionLimitationStatus>("FakeMultiplayerConnectionLimitation") : null;

        public static int EditorFps { get { return ConfigParser.GetIntValue("EditorFps"); } }
        /// <summary>
        /// NaN means no override. Non-debug builds always get NaN, and debug builds pass NaN as the
        /// fallback for the key.
        /// </summary>
        public static double CareerPointsCoefficient => BuildConfig.IsDebug ? ConfigParser.GetDoubleValue("CareerPointsCoefficient", double.NaN) : double.NaN;
        public static bool LiveSegmentsFake => BuildConfig.IsDebug && ConfigParser.GetBoolValue("LiveSegmentsFake");
        public static int MonitoringAppFramesPerSecond => ConfigParser.GetIntValue("MonitoringAppFramesPerSecond"); // in app
        public static int MonitoringVideoFramesIgnoreGap => ConfigParser.GetIntValue("MonitoringVideoFramesIgnoreGap"); // in video

        public static bool LiveSegmentsDevMode => BuildConfig.IsDebug && ConfigParser.GetBoolValue("LiveSegmentsDevMode");
        public static PlatformType? EditorPlatformType { get { return ConfigParser.GetEnum<PlatformType>("EditorPlatformType"); } }

        /// <summary>
        /// True on real tvOS builds, or in the editor when EditorPlatformType is TvOS, which mimics
        /// tvOS. CanUseExternalBrowser depends on this.
        /// </summary>
        public static bool TvOsOrEditorTvOs => BuildConfig.IsTvOs || (Application.isEditor && EditorPlatformType == PlatformType.TvOS);
        public static bool ForceSimulatorEnabledOnStartUp => BuildConfig.IsDebug && ConfigParser.GetBoolValue("ForceSimulatorEnabledOnStartUp");

        /// <summary>
        /// External browsers are off on tvOS, whether real or mimicked in the editor, and in
        /// Lorvavo builds.
        /// </summary>
        public static bool CanUseExternalBrowser => !TvOsOrEditorTvOs && !BuildConfig.IsLorvavoApp;

        /// <summary>
        /// This and the two interval readers below pass the caller's value as the fallback for an
        /// absent key.
        /// </summary>
        public static int NumberOfApiCheckingAttempts(int defaultValue)
        {
            return ConfigParser.GetIntValue("NumberOfApiCheckingAttempts", defaultValue);
        }

        public static int NetworkReachabilityCheckingInterval(int defaultValue)
        {
            return ConfigParser.GetIntValue("NetworkReachabilityCheckingInterval", defaultValue);
        }

        public static int ApiCheckingInterval(int defaultValue)
        {
            return ConfigParser.GetIntValue("ApiCheckingInterval", defaultValue);
        }

        /// <summary>
        /// Follows the standard Uri(base, relative) rules. A CDN base ending in /assets/ plus
        /// img.png gives .../assets/img.png, but without the trailing slash the last segment is
        /// replaced and the result is .../img.png. An absolute relativeUrl ignores the base
        /// entirely.
        /// </summary>
        public static Uri ResolveCdnUri(string relativeUrl)
        {
            return new Uri(new Uri(CdnUrl), relativeUrl);
        }

        /// <summary>
        /// Feeds the parser in a fixed order: built-in release text, release platform text, the ini
        /// resource, then the ini in the app data folder and, except on Android, the one in
        /// streaming assets. The null and empty-string calls pass no text under their context
        /// names.
        /// </summary>
        public static void Load()
        {
            ConfigParser.ParseString(
                @"
DataDir = data
ApiUrl = https://api.evrinia.example
ApiGatewayUrl = https://gateway.sydenor.example
TranslationDataUrl = https://translations.evrinia.example/sydenor-ar-translations
MyWeb = https://my.sydenor.example
SydenorComUrl = https://sydenor.example
CdnUrl = https://cdn.sydenor.example
CheckSubscription = true
BacktraceToken = <BACKTRACE_TOKEN>
BacktraceTokenDev = <BACKTRACE_TOKEN_DEV>
SetSourcesTogether = true
GaUrl = https://www.google-analytics.com/mp/collect?measurement_id=<GA_MEASUREMENT_ID>&api_secret=<GA_API_SECRET>
AppControlCompAppHubUrl = https://appcontrol.sydenor.example/ar
RecombeeDatabaseId = <RECOMBEE_DATABASE_ID>
RecombeePrivateToken = <RECOMBEE_PRIVATE_TOKEN>
ZendeskUrl = https://sydenor.zendesk.example
ZendeskAppId = <ZENDESK_APP_ID>
ZendeskClientId = <ZENDESK_CLIENT_ID>
",
                "Release");
            ConfigParser.ParseString(
                @"
UpdaterInstallerFileName = SydenorInstaller.dmg

FirebaseAppId = <FIREBASE_APP_ID>
FirebaseProjectId = <FIREBASE_PROJECT_ID>
",
                "ReleasePlatform");
            ConfigParser.ParseString(null, "MonitoringApp");
            ConfigParser.ParseString(null, "MpTestApp");
            // Asks the parser to decrypt the resource text before reading its lines.
            ConfigParser.ParseResourceFile(SydenorIniResourcesFileName, "ReleaseResource", decrypt: true);
            ConfigParser.ParseString(null, "Debug");
            ConfigParser.ParseString("", "DebugPlatform");
            ConfigParser.ParseString(null, "MonitoringAppDebug");
            ConfigParser.ParseString(null, "MpTestAppDebug");
            ConfigParser.ParseFile(FileName);
            // On Android the streaming assets folder lives inside the package and is not a plain
            // file path, so ParseFile is not used on it there.
            if (!BuildConfig.IsAndroid)
            {
                ConfigParser.ParseFile(FileNameStreaming);
            }

            log.Info("Config loaded");
            // Logging DataDir evaluates it, which calls TgManager.IsB2BGuest during Load.
            log.Info($"Data dir: {DataDir}");
            log.Info($"Large Data dir: {LargeDataDir}");
            analyticsLog.Info($"Config loaded, version:{Version}, debugEnabled: {analyticsLog.IsDebugEnabled}");

            // Runs last so MPCommon sees the fully loaded DebugMpCommon value. The value is copied
            // only here, so later config changes do not reach MPCommon.Config.Debug.
            ConfigureDependencies();
        }

        /// <summary>
        /// Performs a full Load first, then parses the test text last under the 'Tests' context.
        /// </summary>
        internal static void LoadForTests(string str)
        {
            Load();
            ConfigParser.ParseString(str, "Tests");
        }

        private static void ConfigureDependencies()
        {
            MPCommon.Config.Debug = DebugMpCommon;
        }

        /// <summary>
        /// Empties the shared parser, so the getters have no loaded values until Load runs again.
        /// </summary>
        internal static void Clear()
        {
            ConfigParser.Clear();
        }
    }
}
