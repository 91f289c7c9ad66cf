/*
 * A Unity controller connects the settings screen view to two stores: app-wide settings from
 * AppSettingsManager (language, video and graphics quality, sounds, global bike) and per-user
 * settings from IUserManager. Awake resolves the services from IoC. Start then gets the
 * SettingsViewBase component and fills it from app settings and then from user settings. After
 * that it invokes NavigationInit. Update and Set methods called from the view persist a change,
 * and some of them also publish a message through messenger or record analytics. The file also
 * declares the mobile and desktop view variants, which differ only in grid cell size, and two
 * message types.
 */
using System;
using System.Linq;
using UnityEngine;
using Caliburn.Micro;
using Sydenor.Backend.Analytics;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Feature;
using Sydenor.Backend.Route.Info;
using Sydenor.UI.Training.Drafting;
using Sydenor.UI.Video;
using Sydenor.UI.Factories;
using Sydenor.Backend.Storage;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.Translation;
using Sydenor.UI.Menu.Settings;
using Sydenor.UI.Sounds;
using PeldaRia.UI.Controller;

namespace Sydenor.UI.Menu.Settings
{
    public class SettingsViewController : ViewController
    {
        AppSettingsManager appSettingsManager;
        IUserManager userManager;
        DeviceSetManager deviceSetManager;
        FeatureManager featureManager;
        IVideoPlayerFactory videoPlayerFactory;
        SettingsViewBase view;
        I18n i18n;
        /// <summary>
        /// Filled in Initialize(AppSettingsData) from RouteVideoData.StreamingQualities.
        /// UpdateVideoQuality and GetVideoQualityItems index into it, so it must be set before
        /// either runs.
        /// </summary>
        int[] videoQualities;
        string[] languages;

        /// <summary>
        /// Set only at the very end of Initialize(UserSettingsData). ShowUpdateLanguageDialog
        /// returns early while it is false.
        /// </summary>
        bool isInitialized;
        public bool IsInitialized => isInitialized;

        /// <summary>
        /// Invoked once at the end of Start, after both groups of settings have been pushed into
        /// the view.
        /// </summary>
        public Action NavigationInit;
        public SettingsScreenAnalytics Analytics { get; private set; } = new SettingsScreenAnalytics();

        public SettingsScreenController ScreenController { get; set; }

        /// <summary>
        /// The code treats this array and SupportedLanguagesLong as parallel: the view shows long
        /// names, and an index into them is turned back into a code from this array.
        /// </summary>
        public string[] SupportedLanguages => I18n.Instance.SupportedLangs;
        public string[] SupportedLanguagesLong => I18n.Instance.SupportedLangLongs;

        /// <summary>
        /// Always false in the Lorvavo build, whatever the user's permissions.
        /// </summary>
        public bool CanChangeBikeSource => !BuildConfig.IsLorvavoApp && userManager.GetUser().CanChangeBikeSource();
        public SportProfile CurrentSportProfile => userManager.GetSettings().SelectedSportProfile;
        public bool CanUseSimulators => userManager.GetUser().CanUseSimulators();
        public bool CanShowRouteHash => userManager.GetUser().CanShowRouteHash();
        public bool CanShowNewVideoSettings => featureManager.HasFlag(FeatureFlag.SydenorVideoPlayerV2);

        /// <summary>
        /// Formats each scale as a whole percentage, for example 1.25 times 100 is 125, which gives
        /// "125%". The order matches the indexes UiScaleIndex uses.
        /// </summary>
        public string[] UIScaleItems => UserSettingsData.UiScaleValues
            .Select(f => (f * 100).ToString("0") + "%").ToArray();

        public int UiScaleIndex
        {
            // Gives -1 when the stored scale is not exactly equal to one of UiScaleValues, because
            // Array.IndexOf compares the floats for equality.
            get => Array.IndexOf(UserSettingsData.UiScaleValues, userManager.GetSettings().UIScale);
            set
            {
                // The value must be a valid index into UiScaleValues. An out-of-range index throws
                // here, before anything is saved or published.
                float uiScale = UserSettingsData.UiScaleValues[value];

                userManager.Save(s => s.UIScale = uiScale);

                // Broadcast on the UI thread so listeners can apply the new scale.
                messenger.PublishOnUIThread(new UIScaleChangedMessage(uiScale));

                Analytics.UpdateUIScale(value);
            }
        }

        protected override void Awake()
        {
            base.Awake();
            appSettingsManager = IoC.Get<AppSettingsManager>();
            userManager = IoC.Get<IUserManager>();
            deviceSetManager = IoC.Get<DeviceSetManager>();
            i18n = I18n.Instance;
            featureManager = IoC.Get<FeatureManager>();
            videoPlayerFactory = IoC.Get<IVideoPlayerFactory>();
        }

        protected override void Start()
        {
            base.Start();

            // The view must be fetched before the two Initialize calls, because both of them write
            // into it.
            view = GetComponent<SettingsViewBase>();

            // App settings come first. The user settings pass that follows is the one that sets
            // isInitialized.
            Initialize(appSettingsManager.Load());
            Initialize(userManager.GetSettings());

            NavigationInit?.Invoke();
        }

        private void Initialize(AppSettingsData settings)
        {
            SetSelectedLanguage(settings);

            videoQualities = RouteVideoData.StreamingQualities();
            view.SetVideoQualityItems(GetVideoQualityItems());
            int videoQuality = settings.VideoQuality;
            // A stored quality that is missing from the streaming list selects index 1, the second
            // item, instead of leaving the selection empty.
            int videoQualityIndex = Array.IndexOf(videoQualities, videoQuality);
            if (videoQualityIndex == -1)
                videoQualityIndex = 1;
            view.SetVideoQualitySelectedItem(videoQualityIndex);

            view.SetGraphicsQualityItems(GetGraphicsQualityItems());
            // The stored value is used directly as the index into the three Low, Normal and High
            // items, so it is expected to be 0 to 2.
            view.SetGraphicsQualitySelectedItem(settings.GraphicsQuality);

            view.SetEnableSounds(settings.SoundsEnabled);
            if (CanChangeBikeSource)
                view.InitializeGlobalBikeToggle(settings.UseGlobalBike);

            InitializeSimulator();
        }

        private void InitializeSimulator()
        {
            // A null adapter is interpolated as an empty status, so the log line is still written.
            log.Info($"UseSimulators: {deviceSetManager.UseSimulators};" +
                     $"{nameof(DeviceSetManager.SimulatorDeviceAdapter)} status: {deviceSetManager.SimulatorDeviceAdapter?.State}; " +
                     $"{nameof(DeviceSetManager.LorvaVoSimulatorDeviceAdapter)} status: {deviceSetManager.LorvaVoSimulatorDeviceAdapter?.State}");

            if (CanUseSimulators)
            {
                // The stored power may not be one of the offered values, so the nearest one is
                // selected.
                int simulatorPowerIndex = GetSimulatorIndexFromPower(deviceSetManager.SimulatorPower);

                view.InitializeSimulatorToggle(deviceSetManager.UseSimulators);
                view.SetSimulatorPowerItems(GetSimulatorPowerValuesItems());
                view.SetSimulatorPowerSelectedItem(simulatorPowerIndex);
            }
        }

        private void InitializeRealityLevel(float realityLevel)
        {
            // The reality level list is only filled for the cycling profile. A stored level that
            // is not in RealityLevels gives index -1.
            if (CurrentSportProfile == SportProfile.Cycling)
            {
                view.SetRealityLevelItems(GetRealityLevelItems());
                int realityLevelIndex = Array.IndexOf(UserSettingsData.RealityLevels, realityLevel);
                view.SetRealityLevelSelectedItem(realityLevelIndex);
            }
        }

        private void Initialize(UserSettingsData settings)
        {
            if (CurrentSportProfile == SportProfile.Cycling)
            {
                view.SetPowerUnitItems(GetPowerUnitItems());
                // The enum's numeric value is used as the item index, so the order in
                // GetPowerUnitItems must follow PowerUnit's values.
                view.SetPowerUnitSelectedItem((int)settings.PowerUnit);
            }

            view.SetRouteAutopause(settings.RouteAutoPause);
            view.SetSaveWarmupCooldown(settings.SaveWarmupAndCooldownActivity);

            view.SetRiderCameraDistanceItems(GetRiderCameraDistanceItems());
            // The same enum-as-index rule applies here, with the four items from
            // GetRiderCameraDistanceItems.
            view.SetRiderCameraDistanceSelectedItem((int)settings.RiderCameraDistance);

            InitializeRealityLevel(settings.RealityLevel);

            if (CurrentSportProfile == SportProfile.Cycling)
            {
                view.SetDraftingItems(GetDraftingItems());
                int draftingIndex = Array.IndexOf(UserSettingsData.DraftingDisplayUnitsVales, settings.DraftingDisplayUnit);
                // An unknown drafting unit selects the first item rather than -1.
                view.SetDraftingSelectedItem(draftingIndex < 0 ? 0 : draftingIndex);
            }

            view.SetRiderLabelsShown(settings.AreRiderLabelsEnabled());
            view.SetAllowPanorama(userManager.GetSettings().AllowPanorama);
            view.SetEnableLiveSegments(userManager.GetSettings().LiveSegmentsEnabled);
            view.SetEnableAutoCameraModeSwitch(userManager.GetSettings().AutoCameraModeSwitch);
            view.SetEnableDetailAltitudeChart(settings.ShowAltitudeDetail);
            view.SetEnableNearbyList(settings.ShowNearbyRiders);
            view.SetShowSplitInfo(settings.ShowSplitInfo);
            view.InitializeShowRouteHashToggle(settings.ShowRouteHash);

            view.SetGhostRiderCountItems(GetGhostRiderCountItems());
            view.SetGhostRiderCountSelectedItem(GetGhostRiderCountIndex(settings.GhostRiderCount));

            view.SetVideoPlayerItems(GetVideoPlayerItems());

            var videoPlayerType = videoPlayerFactory.ResolvePlayerPreference(settings.VideoPlayerPreference);
            // Item 1 (legacy) is selected when the resolved player is the compatible type,
            // otherwise item 0 (native). This mirrors the mapping in UpdateVideoPlayer.
            view.SetVideoPlayerSelectedItem(videoPlayerType.IsCompatibleType() ? 1 : 0);

            view.InitializeRideNextEnableToggle(settings.RideNextEnabled);

            InitializeDebug(settings);

            isInitialized = true;
        }

        private void InitializeDebug(UserSettingsData settings)
        {
        }

        /// <summary>
        /// Like most Update methods below, this saves through userManager.Save with a lambda that
        /// mutates the stored settings, and then records the change in analytics.
        /// </summary>
        public void UpdatePowerUnit(PowerUnit powerUnit)
        {
            userManager.Save(data => data.PowerUnit = powerUnit);

            Analytics.UpdatePowerUnit(powerUnit);
        }

        public void UpdateAutoPause(bool enable)
        {
            userManager.Save(data => data.RouteAutoPause = enable);

            Analytics.UpdateAutoPause(enable);
        }

        public void UpdateSaveWarmupCooldown(bool save)
        {
            userManager.Save(data => data.SaveWarmupAndCooldownActivity = save);

            Analytics.UpdateSaveWarmupCooldown(save);
        }

        public void UpdateRiderCameraDistance(RiderCameraDistance distance)
        {
            userManager.Save(data => data.RiderCameraDistance = distance);

            Analytics.UpdateRiderCameraDistance(distance);
        }

        public void UpdateShowDetailAltitudeChart(bool enabled)
        {
            userManager.Save(s => s.ShowAltitudeDetail = enabled);

            Analytics.UpdateShowDetailAltitudeChart(enabled);
        }

        public void UpdateShowNearbyList(bool enabled)
        {
            userManager.Save(s => s.ShowNearbyRiders = enabled);
            Analytics.UpdateShowNearbyRiders(enabled);
        }

        public void UpdateShowSplitInfo(bool enabled)
        {
            userManager.Save(s => s.ShowSplitInfo = enabled);
            Analytics.UpdateShowSplitInfo(enabled);
        }

        public void UpdateVideoPlayer(int index)
        {
            // 0 maps to HighQuality (the native player), anything else to Compatibility.
            var player = index == 0 ? VideoPlayerPreference.HighQuality : VideoPlayerPreference.Compatibility;

            var current = userManager.GetSettings().VideoPlayerPreference;
            // When the preference is unchanged, nothing is saved. This setting publishes no
            // message and records no analytics.
            if (current == player)
                return;

            userManager.Save(s => s.VideoPlayerPreference = player);
        }

        public void UpdateVideoQuality(int index)
        {
            // A negative index, meaning no selection, falls back to the value 720. Any other index
            // must be within videoQualities.
            int videoQuality = index < 0 ? 720 : videoQualities[index];

            var current = appSettingsManager.Load().VideoQuality;
            // An unchanged quality returns before the save, the message and the analytics call.
            if (current == videoQuality)
                return;

            appSettingsManager.Save(s => s.VideoQuality = videoQuality);

            messenger.PublishOnUIThread(new VideoQualityChangedMessage(videoQuality));

            Analytics.UpdateVideoQuality(index);
        }

        public void ShowUpdateLanguageDialog(int index)
        {
            // The dialog only opens after initialization, and only when the chosen language
            // differs from the current one.
            if (!isInitialized)
                return;

            if (GetLangForIndex(index) == i18n.Lang)
                return;

            Analytics.ChangeLanguage(index);

            LanguageChangeTwoButtonDialog dialog = ScreenController.ShowLanguageDialog();

            // The main button applies the language through UpdateLanguage, which checks again
            // whether the language actually changes.
            dialog.MainButtonClickAction = () => UpdateLanguage(index);
            // The right button re-reads the saved app settings and reselects that language, which
            // puts the dropdown back to its stored value.
            dialog.RightButtonClickAction = () => SetSelectedLanguage(appSettingsManager.Load());
            dialog.SetLanguage(I18n.Instance.SupportedLangLongs[index]);

            Analytics.ChangeLanguageDialog(index);
        }

        private void SetSelectedLanguage(AppSettingsData settings)
        {
            view.SetLanguageItems(SupportedLanguagesLong);
            string lang = settings.Lang;
            int langIndex = Array.IndexOf(SupportedLanguages, lang);
            // A stored language code that is not supported selects the first entry.
            if (langIndex == -1)
                langIndex = 0;
            view.SetLanguageSelectedItem(langIndex);
        }

        private void UpdateLanguage(int index)
        {
            string lang = GetLangForIndex(index);
            if (lang == i18n.Lang)
                return;

            Analytics.ChangeLanguage(index);

            // I18n switches first, then the choice is persisted. The message is published on the
            // calling thread, unlike the other messages, which are published on the UI thread.
            i18n.SetLang(lang);

            appSettingsManager.Save(s => s.Lang = lang);

            messenger.PublishOnCurrentThread(new SelectedLanguageChangedMessage(lang));
        }

        private string GetLangForIndex(int index)
        {
            // An out-of-range index, such as -1, maps to DefaultLang instead of throwing.
            if (index < 0 || index >= SupportedLanguages.Length)
                return i18n.DefaultLang;

            return SupportedLanguages[index];
        }

        public void UpdateDrafting(DraftingDisplayUnit displayUnit)
        {
            userManager.Save(s => s.DraftingDisplayUnit = displayUnit);

            Analytics.UpdateDraftingUnit(displayUnit);
        }

        public void UpdateShowRiderLabels(bool enable)
        {
            // The toggle can only set Show or Hide, even if other visibility values exist.
            userManager.Save(s => s.RiderLabelsVisibility = enable ? RiderLabelsVisibility.Show : RiderLabelsVisibility.Hide);
        }

        public void UpdateGraphicsQuality(int quality)
        {
            var current = appSettingsManager.Load().GraphicsQuality;
            // An unchanged quality returns without saving, publishing or recording analytics.
            if (current == quality)
                return;

            appSettingsManager.Save(s => s.GraphicsQuality = quality);

            messenger.PublishOnUIThread(new GraphicsQualityChangedMessage(quality));

            Analytics.UpdateGraphicsQuality(quality);
        }

        public void UpdateRealityLevel(int index)
        {
            UserSettingsData settings = userManager.GetSettings();
            // A negative index falls back to 1f. The comparison below uses exact float equality
            // against the stored level.
            float realityLevel = index < 0 ? 1f : UserSettingsData.RealityLevels[index];

            if (settings.RealityLevel == realityLevel)
                return;

            userManager.Save(s => s.RealityLevel = realityLevel);

            Analytics.UpdateRealityLevel(index);
        }

        public void UpdateEnableSounds(bool enable)
        {
            appSettingsManager.Save(s => s.SoundsEnabled = enable);
            // The setting is saved before the SoundsController is looked up. This expects one to
            // exist in the loaded scene so the change takes effect at once.
            var soundsController = UnityEngine.Object.FindObjectOfType<SoundsController>();
            soundsController.SetEnabled(enable);

            Analytics.UpdateSounds(enable);
        }

        public void UpdateAllowPanorama(bool enable)
        {
            userManager.Save(s => s.AllowPanorama = enable);
        }

        public void UpdateLiveSegmentsEnablement(bool enable)
        {
            userManager.Save(s => s.LiveSegmentsEnabled = enable);
        }

        public void UpdateAutoCameraModeSwitchEnablement(bool enable)
        {
            userManager.Save(s => s.AutoCameraModeSwitch = enable);
        }

        private string[] GetPowerUnitItems()
        {
            // The order is the index order Initialize uses for PowerUnit values: Watt/kg first,
            // then FTP.
            return new[]
            {
                I18n.Settings.Get("settingsPowerUnitItemWattkg"),
                I18n.Settings.Get("settingsPowerUnitItemFtp")
            };
        }

        private string[] GetRiderCameraDistanceItems()
        {
            return new[]
            {
                I18n.Settings.Get("settingsRiderCameraDistanceItemMe"),
                I18n.Settings.Get("settingsRiderCameraDistanceItemNear"),
                I18n.Settings.Get("settingsRiderCameraDistanceItemMiddle"),
                I18n.Settings.Get("settingsRiderCameraDistanceItemFar"),
            };
        }

        private string[] GetGraphicsQualityItems()
        {
            return new[]
            {
                I18n.Settings.Get("settingsGraphicsQualityItemLow"),
                I18n.Settings.Get("settingsGraphicsQualityItemNormal"),
                I18n.Settings.Get("settingsGraphicsQualityItemHigh")
            };
        }

        private string[] GetVideoQualityItems()
        {
            // Each quality value is shown as its plain number, in the same order as
            // videoQualities, so the view index maps back directly.
            return videoQualities
                .Select(f => f.ToString()).ToArray();
        }

        private static string[] GetVideoPlayerItems()
        {
            return new[]
            {
                I18n.Settings.Get("settingsVideoPlayerItemNative"),
                I18n.Settings.Get("settingsVideoPlayerItemLegacy"),
            };
        }

        private static string[] GetRealityLevelItems()
        {
            // Uses the same percentage format as UIScaleItems, for example 0.5 becomes "50%".
            return UserSettingsData.RealityLevels
                .Select(f => (f * 100).ToString("0") + "%").ToArray();
        }

        private static string[] GetDraftingItems()
        {
            return UserSettingsData.DraftingDisplayUnitsVales
                .Select(v => v.HumanReadableValue()).ToArray();
        }

        public void SetUseGlobalBike(bool useGlobalBike)
        {
            // When the bike source cannot be changed, the call does nothing: no save and no
            // storage switch.
            if (CanChangeBikeSource)
            {
                appSettingsManager.Save(data => data.UseGlobalBike = useGlobalBike);
                // The cast gives both branches of the conditional the common IDeviceSetsDao type.
                // The device sets then switch between global and per-user storage.
                deviceSetManager.SetStorage(useGlobalBike
                    ? (IDeviceSetsDao)IoC.Get<GlobalDeviceSetsDao>()
                    : IoC.Get<UserDeviceSetsDao>());
            }
        }

        private static string[] GetGhostRiderCountItems()
        {
            return UserSettingsData.GhostRiderCountValues
                .Select(v => v.ToString()).ToArray();
        }

        private static int GetGhostRiderCountFromIndex(int index)
        {
            // The index must be valid for GhostRiderCountValues, otherwise this throws.
            return UserSettingsData.GhostRiderCountValues[index];
        }

        private static int GetGhostRiderCountIndex(int value)
        {
            // A count that is not offered selects the first item.
            int ghostRiderCountIndex = Array.IndexOf(UserSettingsData.GhostRiderCountValues, value);
            if (ghostRiderCountIndex == -1)
                return 0;

            return ghostRiderCountIndex;
        }

        public void UpdateGhostRiderCount(int index)
        {
            userManager.GetSettings();

            int count = GetGhostRiderCountFromIndex(index);

            // The lambda returns false when the count equals the stored value. Otherwise it
            // assigns the count and returns true, which tells SaveIf whether anything changed.
            userManager.SaveIf(s =>
            {
                if (count == s.GhostRiderCount)
                    return false;

                s.GhostRiderCount = count;
                return true;
            });
        }

        public void SetSimulatorEnabled(bool enable)
        {
            // The simulator flag lives on deviceSetManager rather than in user or app settings.
            if (deviceSetManager != null)
                deviceSetManager.UseSimulators = enable;
        }

        public void SetShowRouteHash(bool enable)
        {
            userManager.Save(s => s.ShowRouteHash = enable);
        }

        private static string[] GetSimulatorPowerValuesItems()
        {
            return UserSettingsData.SimulatorPowerValues
                .Select(v => v.ToString()).ToArray();
        }

        private static int GetSimulatorPowerFromIndex(int index)
        {
            return UserSettingsData.SimulatorPowerValues[index];
        }

        /// <summary>
        /// The offered value closest to power is picked. OrderBy keeps ties in their original
        /// order, so with values 100, 150 and 200, a power of 175 is 25 away from both 150 and 200
        /// and selects 150. First throws if the list is empty.
        /// </summary>
        private static int GetSimulatorIndexFromPower(int power)
        {
            int closestValue = UserSettingsData.SimulatorPowerValues
                .OrderBy(x => Math.Abs(power - x))
                .First();

            int power_index = Array.IndexOf(UserSettingsData.SimulatorPowerValues, closestValue);

            return power_index;
        }

        public void UpdateSimulatorPower(int powerValueIndex)
        {
            // The index must be valid for SimulatorPowerValues. The value is written straight to
            // deviceSetManager.
            deviceSetManager.SimulatorPower = GetSimulatorPowerFromIndex(powerValueIndex);
        }

        public void UpdateRideNextEnable(bool on)
        {
            userManager.Save(s => s.RideNextEnabled = on);
        }
    }

    /// <summary>
    /// The view variants differ only in cell width: 350 on mobile and 225 on desktop, both 44 high.
    /// </summary>
    public class SettingsViewMobile : SettingsViewBase
    {
        protected override Vector2 GetGridCellSize() => new Vector2(350, 44);
    }

    public class SettingsViewDesktop : SettingsViewBase
    {
        protected override Vector2 GetGridCellSize() => new Vector2(225, 44);
    }

    /// <summary>
    /// Published by UpdateVideoQuality with the newly saved value. It is read-only to receivers.
    /// </summary>
    public class VideoQualityChangedMessage
    {
        public int VideoQuality { get; private set; }

        public VideoQualityChangedMessage(int quality)
        {
            VideoQuality = quality;
        }
    }

    /// <summary>
    /// Published by the UiScaleIndex setter with the scale that was just saved.
    /// </summary>
    public class UIScaleChangedMessage
    {
        public float Scale;

        public UIScaleChangedMessage(float scale)
        {
            Scale = scale;
        }
    }
}
