using System.Collections.Generic;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Menu;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Menu
{
    /// <summary>
    /// In-ride menu: video and map on top, find rider, statistics and lap in the middle, settings
    /// and end ride at the bottom. The training screen wires the actions on Controller.
    /// </summary>
    public abstract class MenuScreen : MenuScreenBase<TrainingMenuScreenController>
    {
        private const string iconLap = "menu-lap";

        public MenuButtonView Video { get; private set; }
        public MenuButtonView Map { get; private set; }
        public MenuToggleButtonView FindRider { get; private set; }
        public MenuToggleButtonView Statistics { get; private set; }
        public MenuButtonView Lap { get; private set; }
        public MenuButtonView Settings { get; private set; }
        public MenuButtonView EndRide { get; private set; }
        public MenuButtonView Bt { get; private set; }
        public MenuButtonView Volume { get; private set; }

        /// <summary>
        /// Every button in row order, left to right; removed or partner-only ones are null.
        /// </summary>
        protected IEnumerable<MenuButtonView> Buttons => new[] { Video, Map, FindRider, Statistics, Lap, Settings, EndRide, Bt, Volume };

        protected override void Awake()
        {
            base.Awake();

            // Added in Awake because Initialize binds the buttons to the controller and reads its
            // build config and sport profile.
            Controller = AddComponent<TrainingMenuScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Escape closes the menu, as the close button does.
            CloseOnEscape = true;

            bool running = Controller.SelectedSportProfile == SportProfile.Running;

            var topRowTransform = topRow.transform;

            Video = CreateButton<MenuButtonView>(topRowTransform, nameof(Video), "menuVideo", iconVideo, Controller.ShowVideo);
            Map = CreateButton<MenuButtonView>(topRowTransform, nameof(Map), "menuMap", iconMap, Controller.ShowMap);

            var middleRowTransform = middleRow.transform;

            FindRider = CreateButton<MenuToggleButtonView>(middleRowTransform, nameof(FindRider), running ? "menuFindRunner" : "menuFindRider", iconFindRider, Controller.ToggleFindRider);
            Statistics = CreateButton<MenuToggleButtonView>(middleRowTransform, nameof(Statistics), "menuStatistics", iconStatistics, Controller.ToggleStatistics);
            Lap = CreateButton<MenuButtonView>(middleRowTransform, nameof(Lap), "menuLap", iconLap, Controller.Lap);

            var bottomRowTransform = bottomRow.transform;

            Settings = CreateButton<MenuButtonView>(bottomRowTransform, nameof(Settings), "menuInRideSettings", iconSettings, Controller.ShowSettings);
            EndRide = CreateButton<MenuButtonView>(bottomRowTransform, nameof(EndRide), running ? "menuEndRun" : "menuEndRide", iconEndRide, Controller.EndRide);

            // As in the spectator menu, this build moves Settings and End ride up into the middle
            // row and fills the bottom row with Bluetooth and Volume.
            if (Controller.BuildConfig.IsLorvavoApp)
            {
                Settings.Parent = middleRowTransform;
                EndRide.Parent = middleRowTransform;

                Bt = CreateButton<MenuButtonView>(bottomRowTransform, nameof(Bt), "menuLorvavoBluetooth", iconTgBt, MenuScreenControllerBase.Bt);
                Bt.Button.name = "BtButtonView";
                Volume = CreateButton<MenuButtonView>(bottomRowTransform, nameof(Volume), "menuLorvavoVolume", iconTgVolume, MenuScreenControllerBase.Volume);
                Volume.Button.name = "VolumeButtonView";
            }
        }

        private T CreateButton<T>(Transform parent, string name, string labelKey, string icon, System.Action action) where T : MenuButtonView
        {
            T button = Create<T>(parent, name);
            button.SetButtonLabel(I18n.Other.Get(labelKey));
            button.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, icon)));
            button.ButtonClickAction = action;
            button.Button.name = name + "ButtonView";
            return button;
        }

        /// <summary>
        /// Races have no find rider; the button is destroyed and navigation rebuilt without it.
        /// </summary>
        public void RemoveFindRiderButton()
        {
            Destroy(FindRider.gameObject);
            FindRider = null;
            UpdateNavigation();
        }

        /// <summary>
        /// Multi-lap routes count laps themselves; the button is destroyed and navigation rebuilt
        /// without it.
        /// </summary>
        public void RemoveLapButton()
        {
            Destroy(Lap.gameObject);
            Lap = null;
            UpdateNavigation();
        }
    }
}
