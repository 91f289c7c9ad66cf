/*
 * Changes in-ride settings through their dropdowns and toggles, checks that graphics quality,
 * canvas scale and language take effect at once, and checks after a restart that the screen still
 * shows them. A second test stores values that are on none of the lists and checks which entry
 * each dropdown then shows. Both tests end with RestoreAppSettings, so app-wide settings, which
 * outlive the rider, go back to what other tests expect.
 */
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Settings;
using Sydenor.Backend.User;
using Sydenor.UI;
using Sydenor.UI.Common;
using UnityEngine;
using Xunit;

namespace Sydenor.Tests.UI.Menu
{
    [Collection(ServerCollection.Name)]
    public class SettingsTests : MenuPlayerTest
    {
        public SettingsTests(ServerFixture server)
            : base(server)
        {
        }

        [Fact]
        public void ChangedSettingsAreSavedActedOnAndSurviveARestart()
        {
            SignIn(NewRider("advanced"));
            try
            {
                OpenMenu("inRideSettingsButtonView", "settingsUiScaleLabelDropdown");
                Choose("settingsPowerUnitLabelDropdown", "% FTP");
                Choose("settingsUiScaleLabelDropdown", "120%");
                Choose("settingsVideoQualityLabelDropdown", "1080");
                Choose("settingsGraphicsQualityLabelDropdown", "Low");
                Click("settingsUseGlobalBikeLabelToggle");
                Choose("settingsSimulatorPowerLabelDropdown", "300");
                Click("settingsUseSimulatorLabelToggle");
                // Choosing Low puts the quality level at 0 at once, without a restart.
                Assert.Equal(0, QualitySettings.Level);
                // A 120% scale divides the reference height by 1.2; for example, a DefaultHeight
                // of 1080 would become 900. The comparison allows two decimal places.
                Assert.Equal(UIUtils.DefaultHeight / 1.2f, player.Canvas.GetComponent<MyCanvasScaler>().referenceResolution.y, 2);
                Choose("languageLabelDropdown", "Deutsch");
                // A language change is confirmed in a dialog and returns to the start screen, and
                // only then does the language read de.
                WaitForScreen("Change the language to Deutsch?");
                Click("MainButton");
                WaitForScreen("StartButton");
                Assert.Equal("de", I18n.Instance.Lang);

                // Restart reloads the Player from its stored settings, so each expected pair below
                // shows that a setting was saved and not only displayed.
                Restart();
                string settings = OpenMenu("inRideSettingsButtonView", "settingsUiScaleLabelDropdown");
                // Each string is a view name followed by its value as the screen description
                // prints it; toggles print [on].
                foreach (string shown in new[] { "settingsPowerUnitLabelDropdown \"% FTP\"", "settingsUiScaleLabelDropdown \"120%\"",
                    "settingsVideoQualityLabelDropdown \"1080\"", "settingsGraphicsQualityLabelDropdown \"Low\"", "languageLabelDropdown \"Deutsch\"",
                    "settingsSimulatorPowerLabelDropdown \"300\"", "settingsUseGlobalBikeLabelToggle [on]", "settingsUseSimulatorLabelToggle [on]" })
                {
                    Assert.Contains(shown, settings);
                }
            }
            finally
            {
                RestoreAppSettings();
            }
        }

        [Fact]
        public void SavedValuesOffTheListsSelectTheirFallbacksAndTheSimulatorPowerTheNearest()
        {
            SignIn(NewRider("advanced"));
            try
            {
                // A video quality of 999, 99 ghost riders and a 1.23 scale are on none of the
                // lists; the screen is expected to show 720, 0 and an empty scale label.
                Service<AppSettingsManager>().Save(s => s.VideoQuality = 999);
                Service<IUserManager>().Save(s =>
                {
                    s.GhostRiderCount = 99;
                    s.UIScale = 1.23f;
                });
                // 250 is 50 away from both 200 and 300, and the screen is expected to show 200, so
                // a tie goes to the lower entry.
                Service<DeviceSetManager>().SimulatorPower = 250;

                string settings = OpenMenu("inRideSettingsButtonView", "settingsUiScaleLabelDropdown");

                foreach (string shown in new[] { "settingsVideoQualityLabelDropdown \"720\"", "settingsGhostRiderCountLabelDropdown \"0\"",
                    "settingsUiScaleLabelDropdown \"\"", "settingsSimulatorPowerLabelDropdown \"200\"" })
                {
                    Assert.Contains(shown, settings);
                }
            }
            finally
            {
                RestoreAppSettings();
            }
        }

        private static void RestoreAppSettings()
        {
            // Only app-wide settings are reset here, because user settings belong to each test's
            // own new rider.
            Service<AppSettingsManager>().Save(s =>
            {
                s.Lang = "en";
                s.GraphicsQuality = 2;
                s.VideoQuality = 720;
                s.UseGlobalBike = false;
            });
            // The running I18n instance is switched back as well, since other tests compare
            // English texts.
            I18n.Instance.SetLang("en");
        }
    }
}
