using System;
using JetBrains.Annotations;
using Sydenor.UI.Menu;
using Sydenor.UI.Menu.Settings;

namespace Sydenor.UI.Training.Menu
{
    /// <summary>
    /// Controller of the in-ride menu. The training screen sets the actions; each ride button
    /// closes the menu first, then runs its action on the training screen.
    /// </summary>
    public class TrainingMenuScreenController : MenuScreenControllerBase
    {
        private MenuScreen screen;

        [CanBeNull] public Action VideoAction { get; set; }
        [CanBeNull] public Action MapAction { get; set; }
        [CanBeNull] public Action FindRiderAction { get; set; }
        [CanBeNull] public Action StatisticsAction { get; set; }
        [CanBeNull] public Action LapAction { get; set; }
        [CanBeNull] public Action EndRideAction { get; set; }

        /// <summary>
        /// No AR overlay on this ride, so the settings have no reality level to offer.
        /// </summary>
        public bool ARUnavalailable { get; set; }

        /// <summary>
        /// Races keep their own reality level, so the settings do not offer it either.
        /// </summary>
        public bool Race { get; set; }

        protected override void Awake()
        {
            base.Awake();

            // Needs the screen component on the same object, which adds this controller in its
            // Awake.
            screen = GetComponent<MenuScreen>();

            // Screen name that crash reports are tagged with.
            SetCrashHandlerScreenName("training_menu");
        }

        /// <summary>
        /// Lap needs a running training and no dialog open; end ride is off while an end or pause
        /// dialog already asks the rider; running has no map view.
        /// </summary>
        public void SetDisabledButtons(bool dialogDisplayed, bool trainingNotRunning, bool running)
        {
            if (screen.Lap != null)
            {
                screen.Lap.Button.Interactable = !dialogDisplayed && !trainingNotRunning;
            }
            screen.EndRide.Button.Interactable = !dialogDisplayed;
            screen.Map.Button.Interactable = !running;
        }

        public void ShowVideo()
        {
            Analytics.VideoCount();
            CloseAndRun(VideoAction);
        }

        public void ShowMap() => CloseAndRun(MapAction);

        public void ToggleFindRider() => CloseAndRun(FindRiderAction);

        public void ToggleStatistics() => CloseAndRun(StatisticsAction);

        public void Lap() => CloseAndRun(LapAction);

        public void EndRide() => CloseAndRun(EndRideAction);

        /// <summary>
        /// Pushes the in-ride settings above the menu, without the options this ride ignores.
        /// </summary>
        public void ShowSettings()
        {
            var settings = SettingsScreenBase.CreateScreen();
            if (ARUnavalailable || Race)
            {
                settings.HideRealityLevelSettings();
            }
            ScreensController.Push(settings);
            Analytics.InRideSettngsCount();
        }

        private void CloseAndRun(Action action)
        {
            // Pending menu analytics go out before the menu closes, as with the close button.
            Analytics.Send();
            screen.Close();
            action?.Invoke();
        }
    }
}
