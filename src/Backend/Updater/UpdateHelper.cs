/*
 * Runs one-time migration and cache-cleanup steps when the running version differs from the one
 * recorded at the last run, once at app level and once for the current user. Each Check method
 * reads the current and last-run versions, compares them with VersionComparer, runs the matching
 * On...Changed method, then records the current version in app settings or in the user's settings.
 * Each step is gated by comparing the old version, and sometimes the new one, against a threshold
 * constant. Most steps catch and log their own exceptions, so one failing step does not stop the
 * steps after it.
 */
using System;
using System.Linq;

using AiUnity.NLog.Core;

using Caliburn.Micro;

using Sydenor.Backend.AR;
using Sydenor.Backend.Common.Misc;
using Sydenor.Backend.Device;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Logging;
using Sydenor.Backend.Platform;
using Sydenor.Backend.Route;
using Sydenor.Backend.Settings;
using Sydenor.Backend.Storage;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Translation;

using PeldaRia.Logging;
using PeldaRia.Utils;

namespace Sydenor.Backend.Updater
{
    public static class UpdateHelper
    {
        private static readonly NLogger Log = SydenorLogger.GetLogger();

        /// <summary>
        /// Used as the last-run version when none was stored; it compares below every threshold
        /// here, e.g. Compare("1.1.0", "0") is 1 because the first part 1 &gt; 0, so the "older
        /// than" gates pass for such installs.
        /// </summary>
        private const string DefaultOldVersion = "0";

        private const string minimalForSupport = "1.1.0";
        private const string versionEnglishLangFirstTimeUsed = "1.6.3";
        private const string CleanI18nCacheVersion = "2.1.0";
        private const string CleanVersionInfoCacheVersion = "2.10.0";
        private const string minimalForRouteCacheCleanup = "0.11.1";
        private const string minimalForAr_0123Cleanup = "0.12.3";
        private const string MinimalVersionFor_2_1_0_Migration = "2.1.0";
        private const string MinimalVersionFor_2_2_0_Migration = "2.2.0";

        public static void CheckAppVersionChanged()
        {
            // Passing true reads the app-level record; the user variant passes false and reads the
            // user's settings.
            var (currentVersion, oldVersion) = GetVersions(true);
            if (VersionComparer.Compare(currentVersion, oldVersion) != 0) {
                try {
                    OnAppVersionChanged(currentVersion, oldVersion);
                }
                catch (Exception e) {
                    Log.Error(e, $"Error updating version for app from {oldVersion} to {currentVersion}: {e.Message}");
                }

                // The version is saved even if OnAppVersionChanged threw, because the catch only
                // logs, so failed steps are not retried on the next start.
                IoC.Get<AppSettingsManager>().Save(s => { s.AppVersion = currentVersion; });
            }
        }

        /// <summary>
        /// Needs a current user: the version read and save go through IUserManager, and the catch
        /// reads GetUser().Id for the log message.
        /// </summary>
        public static void CheckAppVersionChangedForUser()
        {
            var userManager = IoC.Get<IUserManager>();
            var (currentVersion, oldVersion) = GetVersions(false);
            if (VersionComparer.Compare(currentVersion, oldVersion) != 0) {
                try {
                    OnAppVersionChangedForUser(currentVersion, oldVersion);
                }
                catch (Exception e) {
                    Log.Error(e, $"Error updating version for user {userManager.GetUser().Id} from {oldVersion} to {currentVersion}: {e.Message}");
                }

                // Written even after a failure, so the user migrations run at most once per change
                // of version.
                userManager.Save(s => { s.AppVersion = currentVersion; });
            }
        }

        private static void OnAppVersionChanged(string newVersion, string oldVersion)
        {
            Log.Info($"App version changed from {oldVersion} to {newVersion}");

            LogOnceExtension.ClearApp();

            // Also passes for the "0" default, so installs with no stored version get the
            // device-set update too.
            if (VersionComparer.Compare(minimalForSupport, oldVersion) > 0) {
                TryUpdateForRunningSupport();
            }

            // Skipped for the "0" default, so only a stored version below 1.6.3 switches the
            // language; e.g. an old "1.5.0" gives Compare("1.6.3", "1.5.0") = 1 and English is
            // set.
            if (VersionComparer.Compare(oldVersion, DefaultOldVersion) != 0 && VersionComparer.Compare(versionEnglishLangFirstTimeUsed, oldVersion) > 0) {
                TrySetEnglishLang();
            }

            // Strictly below 2.1.0: an old version of exactly 2.1.0 or later keeps its i18n and
            // jersey caches.
            if (VersionComparer.Compare(oldVersion, CleanI18nCacheVersion) < 0) {
                TryCleanI18nResourcesCache();
                TryClearJerseysCache();
            }

            // Runs only when the update crosses 2.10.0 upward. Parts compare as numbers, so going
            // from 2.9.5 to 2.10.0 qualifies because 9 < 10, while a downgrade from 2.10.0 to
            // 2.9.5 does not.
            if (VersionComparer.Compare(oldVersion, CleanVersionInfoCacheVersion) < 0 && VersionComparer.Compare(newVersion, CleanVersionInfoCacheVersion) >= 0) {
                TryCleanVersionInfoCache();
                TryCleanCustomerCareCache();
            }
        }

        private static void OnAppVersionChangedForUser(string newVersion, string oldVersion)
        {
            Log.Info($"App version changed for user from {oldVersion} to {newVersion}");

            LogOnceExtension.ClearUser();

            // Strict comparison, which also passes for the "0" default.
            if (VersionComparer.Compare(minimalForRouteCacheCleanup, oldVersion) > 0) {
                TryCleanRoutesCache();
            }

            if (VersionComparer.Compare(minimalForAr_0123Cleanup, oldVersion) > 0) {
                TryClearArCache();
            }

            if (VersionComparer.Compare(oldVersion, MinimalVersionFor_2_1_0_Migration) < 0) {
                TryUpdateUserTo_2_1_0();
            }

            // Uses <=, so a user whose last version is exactly 2.2.0 is also reorganized; the
            // other user gates use strict comparisons.
            if (VersionComparer.Compare(oldVersion, MinimalVersionFor_2_2_0_Migration) <= 0) {
                TryReorganizeCareerStorage();
            }

            // Runs on every change of user version, with no threshold.
            TrySanitizeUserSettingsData();
        }

        private static (string currentVersion, string lastRunVersion) GetVersions(bool global)
        {
            var currentVersion = GetCurrentVersion();
            var lastRunVersion = GetLastRunVersion(global);
            return (currentVersion, lastRunVersion);
        }

        private static string GetLastRunVersion(bool global)
        {
            // A non-null AppConfig.FakeLastRunVersion replaces the stored value for both the app
            // and the user checks.
            var lastRunVersion = AppConfig.FakeLastRunVersion;

            if (lastRunVersion == null) {
                lastRunVersion = global
                    ? IoC.Get<AppSettingsManager>().Load().AppVersion
                    : IoC.Get<IUserManager>().GetSettings().AppVersion;

                if (lastRunVersion == null) {
                    lastRunVersion = DefaultOldVersion; // in older versions we didn't have a stored app version information, therefore we need to set all possible updates
                }
            }

            return lastRunVersion;
        }

        private static string GetCurrentVersion()
        {
            // A non-null AppConfig.FakeCurrentVersion replaces the platform value; otherwise the
            // full string from GetApplicationVersionWithBuild is compared and later stored, so any
            // change in that string triggers the steps again.
            return AppConfig.FakeCurrentVersion ?? IoC.Get<PlatformMethods>().GetApplicationVersionWithBuild();
        }

        /// <summary>
        /// since BK Neon-785
        /// </summary>
        private static void TryUpdateForRunningSupport()
        {
            try {
                // The global device sets are updated first, then each stored user in turn.
                IoC.Get<GlobalDeviceSetsDao>().TryUpdateTo_1_1_0();

                var userDao = IoC.Get<UserDao>();
                var allUsers = userDao.GetAll();
                // An exception from a user's device-set update leaves the loop, so later users are
                // not processed; preselection failures are caught per user and the loop continues.
                foreach (var userData in allUsers) {
                    var userDeviceSetsDao = new UserDeviceSetsDao(userData.Id);
                    userDeviceSetsDao.TryUpdateTo_1_1_0();

                    TryPreselectCyclingForExistingUser(userDao, userData.Id);
                }
            }
            catch (Exception e) {
                Log.Error(e, $"TryUpdateForRunningSupport fails: {e.Message}");
            }
        }

        /// <summary>
        /// version 1.2.0
        /// </summary>
        private static void TryPreselectCyclingForExistingUser(UserDao userDao, int userId)
        {
            try {
                // Users without stored settings are skipped.
                var userSettingsData = userDao.LoadSettings(userId, false);
                if (userSettingsData != null) {
                    userSettingsData.SelectedSportProfile = SportProfile.Cycling;
                    userDao.SaveSettings(userSettingsData);
                }
            }
            catch (Exception e) {
                Log.Error(e, $"{nameof(TryPreselectCyclingForExistingUser)} failed to update user {userId} sport" +
                          $" to {SportProfile.Cycling}: {e.Message}");
            }
        }

        /// <summary>
        /// version 0.11.1
        /// Allow re-download if route data were not corrupted 
        /// </summary>
        private static void TryCleanRoutesCache()
        {
            try {
                var routeManager = IoC.Get<RouteManager>();
                routeManager.ClearRouteCache();

                var selectedRouteId = IoC.Get<IUserManager>().GetSettings().GetSelectedRouteId(SportProfile.Cycling);
                // A fresh route download is requested only when the selected route is neither the
                // cycling default nor 0.
                if (selectedRouteId != DefaultRoute.GetDefaultRouteId(SportProfile.Cycling)
                    && selectedRouteId != 0) {
                    routeManager.GetFreshRouteDetailAsync(selectedRouteId);
                }
            }
            catch (Exception e) {
                Log.Error(e, $"{nameof(TryCleanRoutesCache)} fails: {e.Message}");
            }
        }

        /// <summary>
        /// version 0.12.3, clear hide big riders if people want to use new selection between ar_bigger or ar_bigger_PT
        /// </summary>
        private static void TryClearArCache()
        {
            try {
                var arManager = IoC.Get<ARManager>();
                arManager.TryUpdateTo_0_12_3();
            }
            catch (Exception e) {
                Log.Error(e, $"{nameof(TryClearArCache)} fails: {e.Message}");
            }
        }

        /// <summary>
        /// version 1.6.3
        /// Change language to english on update from some versions before 1.6.3, at this version we have changed behaviour of language.
        /// If language don't exist, language switch to english instead default. DeviceEnvironment is really new and merge with AppSettings not refresh language correctly.
        /// </summary>
        private static void TrySetEnglishLang()
        {
            try {
                IoC.Get<AppSettingsManager>().Save(data => { data.Lang = "en"; });
            }
            catch (Exception e) {
                Log.Error(e, $"{nameof(TrySetEnglishLang)} fails: {e.Message}");
            }
        }

        /// <summary>
        /// version 1.7.3
        /// Sanitize properties of user settings. This method replace unexpected saved values in user settings to default values.
        /// </summary>
        private static void TrySanitizeUserSettingsData()
        {
            var userManager = IoC.Get<IUserManager>();
            var newUserSettings = userManager.GetSettings();
            var deviceSetManager = IoC.Get<DeviceSetManager>();

            try {
                var logDefaultValue = false;

                // Each invalid value is reset to its default and sets logDefaultValue, which
                // decides below whether the settings are saved.
                if (!UserSettingsData.UiScaleValues.Contains(newUserSettings.UIScale)) {
                    newUserSettings.UIScale = 1f;
                    logDefaultValue = true;

                    Log.Warn($"Invalid {nameof(UserSettingsData.UIScale)} value in UserSettingData, using default");
                }

                if (!UserSettingsData.RealityLevels.Contains(newUserSettings.RealityLevel)) {
                    newUserSettings.RealityLevel = 1f;
                    logDefaultValue = true;

                    Log.Warn($"Invalid {nameof(UserSettingsData.RealityLevel)} value in UserSettingData, using default");
                }

                if (!EnumUtils<SportProfile>.IsDefined(newUserSettings.SelectedSportProfile)) {
                    newUserSettings.SelectedSportProfile = SportProfile.Cycling;
                    logDefaultValue = true;

                    Log.Warn($"Invalid {nameof(UserSettingsData.SelectedSportProfile)} value in UserSettingData, using default");
                }

                // Skipped when there is no device set manager or no bike device set; an undefined
                // bike type becomes Road, and the bike weight in DeviceEnvironment is derived from
                // it.
                if ((deviceSetManager?.BikeDeviceSet != null)
                    && !EnumUtils<BikeType>.IsDefined(deviceSetManager.BikeDeviceSet.BikeType)) {
                    deviceSetManager.BikeDeviceSet.BikeType = BikeType.Road;

                    DeviceEnvironment.GetInstance().BikeWeight = deviceSetManager.BikeDeviceSet.BikeType.BikeWeight();
                }

                if (logDefaultValue) {
                    userManager.Save(s => {
                        s.UIScale = newUserSettings.UIScale;
                        s.RealityLevel = newUserSettings.RealityLevel;
                    });
                }
            }
            catch (Exception e) {
                Log.Error(e, $"{nameof(TrySanitizeUserSettingsData)} fails: {e.Message}");
            }
        }

        /// <summary>
        /// version 2.1.0
        /// Problem caused by localazy integration. Uses old cached downloaded resources causes that localized screens in downloaded config app folder
        /// can not be updated to new texts. Clean all i18n cached resources.
        /// </summary>
        private static void TryCleanI18nResourcesCache()
        {
            try {
                var languageDir = I18nResourceReader.BuildRelativeLangPath();
                // The language folder is resolved under AppConfig.DataDir; if it is missing the
                // step ends, otherwise the folder is deleted recursively with all its contents.
                var languageAbsolutDir = System.IO.Path.Combine(AppConfig.DataDir, languageDir);

                if (!System.IO.Directory.Exists(languageAbsolutDir))
                    return;

                System.IO.Directory.Delete(languageAbsolutDir, true);
            }
            catch (Exception e) {
                Log.Warn(e, "Error when try to clean I18n localazy cached resources");
            }
        }

        /// <summary>
        /// version 2.1.0
        /// Clean saved jersey ids, jerseys db version become better. Old jersey ids can be changed and previous saved wrong jerseys ids.
        /// </summary>
        private static void TryClearJerseysCache()
        {
            try {
                var arManager = IoC.Get<ARManager>();
                arManager.ClearCachedJerseys();
            }
            catch (Exception e) {
                Log.Error(e, $"{nameof(TryClearJerseysCache)} fails: {e.Message}");
            }
        }

        /// <summary>
        /// 2.10.0
        /// Old versions had no distinction between mandatory and not mandatory updates, so it was set in CustomerCare response data.
        /// Plus new "minimal supported version" is introduced (stored in CDN).
        /// </summary>
        private static void TryCleanVersionInfoCache()
        {
            try {
                var dao = IoC.Get<VersionUpdateInfoDao>();
                dao.RemoveAll();
            }
            catch (Exception e) {
                Log.Error(e, $"{nameof(TryCleanVersionInfoCache)} fails: {e.Message}");
            }
        }
        
        /// <summary>
        /// 2.10.0
        /// </summary>
        private static void TryCleanCustomerCareCache()
        {
            try {
                var miscDao = IoC.Get<MiscDao>();
                miscDao.RemoveAll();
            }
            catch (Exception e) {
                Log.Error(e, $"{nameof(TryCleanCustomerCareCache)} fails: {e.Message}");
            }
        }

        /// <summary>
        /// version 2.1.0
        /// Category and team were moved to user data instead user settings data.  
        /// </summary>
        private static void TryUpdateUserTo_2_1_0()
        {
            try {
                var userManager = IoC.Get<IUserManager>();
                var userData = userManager.GetUser();

                // Only jersey ids 2 through 10, inclusive, are replaced with 200; other ids stay
                // as they are.
                if (userData.JerseyId >= 2 && userData.JerseyId <= 10) {
                    userManager.Save(u => { u.JerseyId = 200; });
                }
            }
            catch (Exception e) {
                Log.Error(e, $"{nameof(TryUpdateUserTo_2_1_0)} fails: {e.Message}");
            }
        }

        /// <summary>
        /// version 2.2.0
        /// Moving global sports list for adaptive training to global data directory
        /// </summary>
        private static void TryReorganizeCareerStorage()
        {
            try {
                var user = IoC.Get<IUserManager>().GetUser();
                // Only the current user's career storage is reorganized, not every stored user's.
                var careerDao = new Career.CareerDao(user.Id);
                careerDao.TryReorganize();
            }
            catch (Exception e) {
                Log.Error(e, $"{nameof(TryReorganizeCareerStorage)} fails: {e.Message}");
            }
        }
    }
}
