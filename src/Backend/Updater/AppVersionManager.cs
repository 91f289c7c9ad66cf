/*
 * Decides whether a newer app build exists and drives the download and launch of its installer.
 * CheckForUpdateInternal fetches a version document, either on a clock schedule through
 * RefreshAsync or on demand. It validates the document, builds a VersionUpdateInfo from it,
 * persists that through the DAO, and compares it with AppConfig.Version in CheckVersions, which
 * sets the two flags and publishes a message. UpdateApp then moves the installer from None or
 * Failed to DownloadInProgress to Downloaded, and finally starts it and quits the app.
 * CheckInProgress and InstallerDownloadStatus are shared guards that stop a check from overlapping
 * another check or a running download.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using AiUnity.Common.Extensions;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Sydenor.Backend.Http;
using Sydenor.Backend.Http.RequestManager;
using Sydenor.Backend.Refreshing;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Updater.Api;
using Sydenor.Backend.Utils;
using Sydenor.Backend.Utils.DateTimeHelper;
using Sydenor.Backend.Utils.Threading;
using Sydenor.Utils;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using PeldaRia.Utils;
using UnityEngine;

namespace Sydenor.Backend.Updater
{
    /// <summary>
    /// Construction restores the last saved update info, so the flags are known before any network
    /// check. After that, only CheckForUpdateInternal replaces UpdateInfo and recomputes the flags.
    /// </summary>
    [UsedImplicitly]
    public class AppVersionManager : EventAggregatorSubscriber, IRefreshable
    {
        /// <summary>
        /// Shared fallback list returned whenever notes are missing; every caller receives this
        /// same instance, so changing it would change the notes everyone sees.
        /// </summary>
        public static readonly List<string> EmptyReleaseNotes = new List<string> { "No release notes available" };
        
        /// <summary>
        /// Fallback installer locations that DefaultInstallUrl returns when the version entry gives
        /// no InstallUrl.
        /// </summary>
        private const string DefaultOsxInstallationUrl = "https://cdn.appupdates.example/update/SydenorInstaller.dmg";
        private const string DefaultWinInstallationUrl = "https://cdn.appupdates.example/update/update_sydenor_ar.exe";
        
        private static readonly NLogger log = SydenorLogger.GetLogger();
        
        public                  VersionUpdateInfo                   UpdateInfo { get; private set; }
        /// <summary>
        /// For Lorvavo builds, CheckForUpdateAsync returns success immediately without fetching
        /// anything.
        /// </summary>
        public                  bool                                UpdateSupported => !buildConfig.IsLorvavoApp;
        public                  bool                                IsUpdateInfoDownloaded => UpdateInfo != null;
        public                  bool                                IsNewVersionAvailable { get; private set; }
        public                  bool                                IsRequiredUpdate { get; private set; }
        /// <summary>
        /// Both sizes read from the live downloader and drop back to 0 once DownloadInstaller has
        /// nulled it, so they only show progress while status is DownloadInProgress.
        /// </summary>
        public                  long                                InstallerFullFileSize => installerDownloader?.ContentLength ?? 0;
        public                  long                                InstallerDownloadedSize => installerDownloader?.DownloadedBytes ?? 0;
        public                  InstallerFileDownloadStatus         InstallerDownloadStatus { get; private set; }
        public                  bool                                CheckInProgress
        {
            get => checkInProgressAtomic.Value;
            private set => checkInProgressAtomic.Value = value;
        }
        /// <summary>
        /// The interval is handed on as whole seconds: 10 minutes gives 600, and the AlwaysSchedule
        /// setting gives 5. The same value is the retry delay after a skipped or failed check.
        /// </summary>
        private static readonly TimeSpan                                           RefreshRepeatInterval = AppConfig.AlwaysSchedule ? TimeSpan.FromSeconds(5) : TimeSpan.FromMinutes(10);
        /// <summary>
        /// Zero when AlwaysRefreshFromApi is set, so IsUpdateInfoFreshForStartup treats saved info
        /// as stale unless its TimeStamp is later than now.
        /// </summary>
        private static readonly TimeSpan                                           VersionCheckValidity  = AppConfig.AlwaysRefreshFromApi ? TimeSpan.Zero : TimeSpan.FromDays(30);
        private readonly        VersionUpdateInfoDao                               versionUpdateInfoDao;
        private readonly        SchedulePolicyAsync                                simpleScheduler;
        /// <summary>
        /// Stays null when no installer file name is configured.
        /// </summary>
        private readonly        string                                             installerFileLocalPath;
        private readonly        HttpRequestManager                                 requestManager;
        private readonly        ICurrentDateTimeProvider                           currentDateTimeProvider;
        /// <summary>
        /// Non-null only while DownloadInstaller is awaiting the download.
        /// </summary>
        private                 DownloaderToFile                                   installerDownloader;
        private                 AtomicBool                                         checkInProgressAtomic;
        private readonly        IBuildConfig                                       buildConfig;

        public AppVersionManager(
            HttpRequestManager       requestManager,
            ICurrentDateTimeProvider currentDateTimeProvider,
            VersionUpdateInfoDao     versionUpdateInfoDao,
            IBuildConfig             buildConfig = null
        ) : base(null, subscribeBeginOnUIThread: true)
        {
            // Each dependency passed as null is resolved from the IoC container instead.
            this.requestManager          = requestManager          ?? IoC.Get<HttpRequestManager>();
            this.currentDateTimeProvider = currentDateTimeProvider ?? IoC.Get<ICurrentDateTimeProvider>();
            this.versionUpdateInfoDao    = versionUpdateInfoDao    ?? IoC.Get<VersionUpdateInfoDao>();
            this.buildConfig             = buildConfig             ?? IoC.Get<IBuildConfig>();
            
            if (!AppConfig.UpdaterInstallerFileName.IsNullOrEmpty())
            {
                installerFileLocalPath = Path.Combine(AppConfig.DataDir, AppConfig.UpdaterInstallerFileName);
            }
            
            // The scheduler is built around RefreshRepeatInterval in whole seconds and runs
            // CheckForUpdateAsync when RefreshAsync asks it to.
            simpleScheduler = SchedulePolicyFactory.ClockSchedulePolicyAsync((int)RefreshRepeatInterval.TotalSeconds, CheckForUpdateAsync);
            
            // Loads the info saved by the previous successful check, so flags and messages are
            // available at startup without a network call; UpdateInfo stays null when nothing is
            // loaded.
            UpdateInfo = versionUpdateInfoDao?.Load();

            // CheckVersions also publishes the matching message here, so subscribers can learn of
            // a pending update at startup.
            if (UpdateInfo != null)
            {
                (IsRequiredUpdate, IsNewVersionAvailable) = CheckVersions(UpdateInfo, AppConfig.Version);
            }
        }

        /// <summary>
        /// The task is discarded; failures inside it are caught and logged by CheckForUpdateAsync
        /// itself.
        /// </summary>
        public void ForceCheckForUpdate()
        {
            _ = CheckForUpdateAsync(CancellationToken.None);
        }

        /// <summary>
        /// Never throws to the scheduler. It returns success on completion or when updates are
        /// unsupported. It returns a retry after RefreshRepeatInterval seconds when busy, when the
        /// fetch or validation fails, or on any exception.
        /// </summary>
        public async Task<ScheduledActionResult> CheckForUpdateAsync(CancellationToken token)
        {
            if (!UpdateSupported) return ScheduledActionResultFactory.Successful;
            // Refuses a check that would overlap a running check or installer download and pushes
            // the next attempt out by one interval.
            if (CheckInProgress || InstallerDownloadStatus == InstallerFileDownloadStatus.DownloadInProgress)
            {
                return ScheduledActionResultFactory.FailedWithCustomSchedule((int)RefreshRepeatInterval.TotalSeconds);
            }
            
            // Every exit path below clears this flag again; if one did not, all later checks would
            // be refused as overlapping.
            CheckInProgress = true;
            
            try
            {
                log.Info("Checking of possible update.");
                
                if (!await CheckForUpdateInternal())
                {
                    CheckInProgress = false;
                    return ScheduledActionResultFactory.FailedWithCustomSchedule((int)RefreshRepeatInterval.TotalSeconds);;
                }
            }
            catch (Exception e)
            {
                log.Error("The check of new update has failed.", e);
                CheckInProgress = false;
                return ScheduledActionResultFactory.FailedWithCustomSchedule((int)RefreshRepeatInterval.TotalSeconds);;
            }
                
            CheckInProgress = false;
            return ScheduledActionResultFactory.Successful;
        }

        /// <summary>
        /// True only when saved info exists and is younger than VersionCheckValidity. For example,
        /// with the 30-day validity, info stamped 10 days ago is fresh and info stamped 31 days ago
        /// is not.
        /// </summary>
        public bool IsUpdateInfoFreshForStartup()
        {
            if (UpdateInfo == null)
            {
                return false;
            }

            return UpdateInfo.TimeStamp + VersionCheckValidity > currentDateTimeProvider.GetNow();
        }

        /// <summary>
        /// Repeated calls advance the flow. The first call downloads, and a call after Failed
        /// downloads again. Once status is Downloaded the next call launches the installer, and a
        /// call during a download only logs a warning.
        /// </summary>
        public void UpdateApp()
        {
            if (!IsNewVersionAvailable)
            {
                log.Warn("Trying to download or install current APP version!");
                return;
            }

            switch (InstallerDownloadStatus)
            {
                case InstallerFileDownloadStatus.None:
                case InstallerFileDownloadStatus.Failed:
                    DownloadInstaller();
                    break;
                case InstallerFileDownloadStatus.Downloaded:
                    StartInstaller();
                    break;

                case InstallerFileDownloadStatus.DownloadInProgress:
                    log.Warn("Trying to update app when download in progress!");
                    break;
            }
        }

        /// <summary>
        /// Each refresh only hands control to the scheduler, which decides whether the check is
        /// due.
        /// </summary>
        async Task IRefreshable.RefreshAsync()
        {
            await simpleScheduler.RunIfScheduled(CancellationToken.None);
        }

        private void StartInstaller()
        {
            // Repeats the status check so a file that is missing or still downloading is never
            // launched.
            if (InstallerDownloadStatus != InstallerFileDownloadStatus.Downloaded) return;

            // Launches the installer file through the OS, then quits the app right away.
            Process.Start(installerFileLocalPath);
            ApplicationUtils.Quit();
        }

        /// <summary>
        /// UpdateApp does not wait for this method; callers follow its progress through
        /// InstallerDownloadStatus and the size properties.
        /// </summary>
        private async void DownloadInstaller()
        {
            if (InstallerDownloadStatus == InstallerFileDownloadStatus.Downloaded
                || InstallerDownloadStatus == InstallerFileDownloadStatus.DownloadInProgress) return;
            
            // Deletes any earlier installer file (CDN installs only) and resets status before
            // marking the new download as in progress.
            TryRemoveInstaller();
            InstallerDownloadStatus = InstallerFileDownloadStatus.DownloadInProgress;
            
            // Downloads from UpdateInfo.Url to the local installer path, with a retry policy built
            // from count 5 and the exponential delay generator, and a 15-second timeout per
            // request.
            installerDownloader = new DownloaderToFile(UpdateInfo.Url, installerFileLocalPath)
            {
                RetryPolicy = new DownloaderRetryPolicy(5, DownloaderRetryPolicy.ExpDelayGenerator),
                RequestTimeout = TimeSpan.FromSeconds(15)
            };

            var result = await installerDownloader.DownloadAsync(QueueId.Main);
            // Cleared right after the await, so the size properties return to 0.
            installerDownloader = null;
            
            // NotModified is treated the same as Ok; any other status marks Failed, so the next
            // UpdateApp call downloads again.
            if(result.Status == DownloaderResultStatus.Ok || result.Status == DownloaderResultStatus.NotModified)
            {
                InstallerDownloadStatus = InstallerFileDownloadStatus.Downloaded;
            }
            else
            {
                InstallerDownloadStatus = InstallerFileDownloadStatus.Failed;
            }
        }

        /// <summary>
        /// Returns false when the version document cannot be fetched or fails validation, which
        /// makes the caller reschedule. Returns true after UpdateInfo has been replaced, saved and
        /// compared.
        /// </summary>
        private async Task<bool> CheckForUpdateInternal()
        {
            // Only desktop builds count as CDN installs, and only for them does TryRemoveInstaller
            // delete the local installer file.
            var isCdnInstall = buildConfig.IsOsx || buildConfig.IsWin;

            CdnVersionInfoResult cdnVersions;

            // Any fetch or parse error becomes a warning and a false result; the exception itself
            // is not logged.
            try
            {
                cdnVersions = await new AppVersionInfoApiGatewayOperation()
                    .SendAsync(requestManager, QueueId.ServiceRequests);
            }
            catch (Exception)
            {
                log.Warn("Update information has not been read in app-versions.json.");
                return false;
            }

            // Picks the entry for the running platform, or TG for Lorvavo builds. Unsupported
            // platforms give null, which the validation below rejects.
            var currentVersion = ExtractVersionUpdateInfo(buildConfig.Platform, cdnVersions);
            if (!IsAppVersionInfoValid(AppConfig.Version,currentVersion))
            {
                return false;
            }

            // Notes are chosen for the UI language, falling back to the default language. A
            // missing InstallUrl falls back to the built-in per-OS location, which is null on
            // other platforms. TimeStamp records when this check succeeded and feeds
            // IsUpdateInfoFreshForStartup.
            UpdateInfo = new VersionUpdateInfo
            {
                LatestVersion   = currentVersion.LatestVersion,
                MinimalVersion  = currentVersion.MinimalVersion,
                Description     = ExtractReleaseNotesByLang(currentVersion.ReleaseNotes, I18n.Instance.Lang,I18n.Instance.DefaultLang),
                Url             = currentVersion.InstallUrl ?? DefaultInstallUrl(),
                CdnInstallation = isCdnInstall,
                TimeStamp       = currentDateTimeProvider.GetNow()
            };
            
            // Saved before the comparison so that the constructor can restore it on the next
            // start.
            versionUpdateInfoDao.Save(UpdateInfo);

            (IsRequiredUpdate, IsNewVersionAvailable) = CheckVersions(UpdateInfo, AppConfig.Version);
            // When the app is already current, the leftover installer is removed and status goes
            // back to None.
            if (!IsNewVersionAvailable && !IsRequiredUpdate)
            {
                TryRemoveInstaller();
                log.Info($"App is up to date version: {AppConfig.Version}");
                return true;
            }

            return true;
        }

        /// <summary>
        /// Acts only when the current UpdateInfo is a CDN install; otherwise the file and the
        /// status are left unchanged.
        /// </summary>
        private void TryRemoveInstaller()
        {
            if (UpdateInfo != null && UpdateInfo.CdnInstallation)
            {
                FileUtils.DeleteFile(installerFileLocalPath);
                InstallerDownloadStatus = InstallerFileDownloadStatus.None;
            }
        }

        /// <summary>
        /// Returns (IsRequiredUpdate, IsNewVersionAvailable) and publishes at most one message. The
        /// minimum is checked first. An app older than MinimalVersion gives (true, true) and only
        /// UpdateRequiredMessage. Otherwise an app older than LatestVersion gives (false, true)
        /// with UpdateAvailableMessage. Anything else gives (false, false) and no message.
        /// </summary>
        internal (bool, bool) CheckVersions(VersionUpdateInfo versionUpdateInfo, string appVersion)
        {
            if (IsNewer(versionUpdateInfo.MinimalVersion, appVersion))
            {
                messenger?.BeginPublishOnUIThread(new UpdateRequiredMessage(versionUpdateInfo));
                return (true, true);
            }

            if (IsNewer(versionUpdateInfo.LatestVersion, appVersion))
            {
                messenger?.BeginPublishOnUIThread(new UpdateAvailableMessage(versionUpdateInfo));
                return (false, true);
            }

            return (false, false);
        }

        /// <summary>
        /// macOS is checked before Windows. Any other platform returns null, which leaves
        /// UpdateInfo.Url null.
        /// </summary>
        internal string DefaultInstallUrl()
        {
            if (buildConfig.IsOsx)
            {
                return DefaultOsxInstallationUrl;
            }
            if (buildConfig.IsWin)
            {
                return DefaultWinInstallationUrl;
            }

            return null;
        }

        /// <summary>
        /// Lorvavo builds always use the TG entry, whatever platform is passed. Editor and player
        /// variants of Windows and macOS share one entry, and any platform not listed gives null.
        /// </summary>
        internal CdnVersionInfo ExtractVersionUpdateInfo(RuntimePlatform platform, CdnVersionInfoResult cdnVersions)
        {
            if (buildConfig.IsLorvavoApp) return cdnVersions.TG;
            
            CdnVersionInfo tmp;
            switch (platform)
            {
                case RuntimePlatform.IPhonePlayer:
                    tmp = cdnVersions.IOs;
                    break;
                case RuntimePlatform.Android:
                    tmp = cdnVersions.Android;
                    break;
                case RuntimePlatform.tvOS:
                    tmp = cdnVersions.TvOs;
                    break;
                case RuntimePlatform.WindowsPlayer:
                    tmp = cdnVersions.Windows;
                    break;
                case RuntimePlatform.WindowsEditor:
                    tmp = cdnVersions.Windows;
                    break;
                case RuntimePlatform.OSXPlayer:
                    tmp = cdnVersions.Osx;
                    break;
                case RuntimePlatform.OSXEditor:
                    tmp = cdnVersions.Osx;
                    break;
                default:
                    tmp = null;
                    break;
            }

            return tmp;
        }
        
        /// <summary>
        /// Looks up the requested language first, then the default language, then falls back to the
        /// shared EmptyReleaseNotes. An entry that exists but is empty counts as missing. For
        /// example, with lang "de" absent and defaultLang "en" present, the "en" list is returned;
        /// if both are absent, an error is logged.
        /// </summary>
        internal static List<string> ExtractReleaseNotesByLang(IReadOnlyDictionary<string, List<string>> allNotes, string lang, string defaultLang)
        {
            if (allNotes.IsNullOrEmpty())
            {
                log.Error("Release notes not available in app-versions.json");
                return EmptyReleaseNotes;
            }
            
            List<string> someNotes = null;

            if (lang != null)
            {
                // On a miss TryGetValue leaves someNotes null, which the next check treats as
                // empty.
                allNotes.TryGetValue(lang, out someNotes);
            }
            if (someNotes.IsNullOrEmpty() && defaultLang != null)
            {
                allNotes.TryGetValue(defaultLang, out someNotes);
            }
            
            if (someNotes.IsNullOrEmpty())
            {
                log.Error($"Release notes not available for [{lang}] neither for default language in app-version.json");
                return EmptyReleaseNotes;
            }

            return someNotes;
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first failure: missing entry, missing
        /// current version, MinimalVersion newer than LatestVersion, then the running app newer
        /// than LatestVersion. An app exactly at LatestVersion passes. The platform name is used
        /// only in the log messages.
        /// </summary>
        internal bool IsAppVersionInfoValid(string currentAppVersion, CdnVersionInfo appVersionInfo)
        {
            var platform = EnumUtils<RuntimePlatform>.GetDescriptionFromEnumValue(buildConfig.Platform);

            if (buildConfig.IsLorvavoApp) platform = "TG";
            
            if (appVersionInfo == null)
            {
                log.Error($"Update version for platform {platform} has not been found in app-versions.json.");
                return false;
            }

            if (currentAppVersion == null)
            {
                log.Error("Update check not possible, current app version not provided");
                return false;
            }

            if (IsNewer(appVersionInfo.MinimalVersion, appVersionInfo.LatestVersion))
            {
                log.Error($"Mismatch of minimal and latest version for platform {platform} in app-versions.json.");
                return false;
            }

            if (IsNewer(currentAppVersion, appVersionInfo.LatestVersion))
            {
                log.Warn($"The current version is higher then latest version for platform {platform} in app-versions.json.");
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// True only when first compares strictly greater than second; equal versions are not
        /// newer.
        /// </summary>
        private static bool IsNewer(string first, string second)
        {
            return VersionComparer.Compare(first, second, true) > 0;
        }
    }
    
    /// <summary>
    /// CheckVersions publishes this message when an optional newer version exists; it carries the
    /// info that triggered it.
    /// </summary>
    public class UpdateAvailableMessage
    {
        public VersionUpdateInfo UpdateInfo { get; }

        public UpdateAvailableMessage(VersionUpdateInfo info)
        {
            UpdateInfo = info;
        }
    }
}
