/*
 * Records changes made on the settings screen into the settings_screen analytics event through the
 * ScreenAnalytics base. Each Update method hands one value to Value under its own fixed key, and
 * enum settings such as PowerUnit or RiderCameraDistance are passed as the enum value itself. Only
 * the language methods use Count, which records how often something happened instead of a chosen
 * value.
 */
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Training.Drafting;

namespace Sydenor.Backend.Analytics
{
    /// <summary>
    /// The settings_screen event: the last value chosen for each changed setting, and how many
    /// times the language was changed and its dialog shown.
    /// </summary>
    public class SettingsScreenAnalytics : ScreenAnalytics
    {
        public SettingsScreenAnalytics() : base("settings_screen")
        {
        }

        public void UpdateUIScale(int index) => Value("ui_scale", index);

        public void UpdatePowerUnit(PowerUnit powerUnit) => Value("power_unit", powerUnit);

        public void UpdateAutoPause(bool enable) => Value("auto_pause", enable);

        public void UpdateSaveWarmupCooldown(bool save) => Value("save_warmup_cooldown", save);

        public void UpdateRiderCameraDistance(RiderCameraDistance distance) => Value("rider_camera_distance", distance);

        public void UpdateShowDetailAltitudeChart(bool enabled) => Value("show_detail_altitude_chart", enabled);

        public void UpdateShowNearbyRiders(bool enabled) => Value("show_nearby_riders", enabled);

        public void UpdateShowSplitInfo(bool enabled) => Value("show_split_info", enabled);

        public void UpdateVideoQuality(int index) => Value("video_quality", index);

        public void UpdateDraftingUnit(DraftingDisplayUnit displayUnit) => Value("drafting_unit", displayUnit);

        public void UpdateGraphicsQuality(int quality) => Value("graphics_quality", quality);

        public void UpdateRealityLevel(int index) => Value("reality_level", index);

        public void UpdateSounds(bool enable) => Value("sounds", enable);

        /// <summary>
        /// Counts first and then records the index, and both happen on every call, even when the
        /// same language is chosen again.
        /// </summary>
        public void ChangeLanguage(int index)
        {
            Count("language_change_count");
            Value("language", index);
        }

        public void ChangeLanguageDialog(int index) => Count("language_dialog_count");
    }
}
