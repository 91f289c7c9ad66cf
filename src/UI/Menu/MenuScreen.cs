/*
 * Main menu screen built on MenuScreenBase. Initialize creates six tiles in the top row, then
 * fills the bottom row by build type: Bluetooth and volume in Lorvavo builds, logout otherwise,
 * and exit in both. Each tile gets a localized caption, an icon loaded from Resources and a click
 * action, usually a MenuScreenController method. CreateNavigationMap then links the top tiles, the
 * two main bottom tiles and the close button into a grid that wraps around.
 */
using Sydenor.UI.Device;
using Sydenor.UI.Dialog;
using Sydenor.UI.Update;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Menu
{
    public class MenuScreen : MenuScreenBase<MenuScreenController>
    {
        /// <summary>
        /// Icons load as Resources paths, e.g. menu-exit becomes "Images/Icons/menu-exit".
        /// </summary>
        private const string IconsPathFormat = "Images/Icons/{0}";
        private const string iconExit = "menu-exit";
        private const string iconLogout = "menu-logout";
        private const string iconAbout = "menu-about";
        private const string iconLastActivities = "menu-last-activities";
        private const string iconVideo = "menu-video";
        private const string iconInRideSettings = "menu-inride-settings";
        private const string iconSensors = "menu-sensors";
        private const string iconTgBt = "menu-tg-bt";
        private const string iconTgVolume = "menu-tg-volume";
        private const string iconTutorial = "menu-tutorial";

        /// <summary>
        /// bt and volume exist only in Lorvavo builds and logout only in other builds; the other
        /// tiles are always created.
        /// </summary>
        private MenuButtonView sensors;
        private MenuButtonView inRideSettings;
        private MenuButtonView video;
        private MenuButtonView lastActivities;
        private MenuButtonView about;
        private MenuButtonView logout;
        private MenuButtonView exit;
        private MenuButtonView bt;
        private MenuButtonView volume;
        private MenuButtonView tutorial;

        protected override void Awake()
        {
            base.Awake();
            // Initialize binds tile actions to Controller, so Controller must be assigned before
            // Initialize runs.
            Controller = AddComponent<MenuScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CloseOnEscape = true;

            var topRowTransform = topRow.transform;
            sensors = UIRect.Create<MenuButtonView>(topRowTransform, "sensors");
            sensors.Button.name = "sensorsButtonView";
            sensors.SetButtonLabel(I18n.Other.Get("menuSensors"));
            sensors.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconSensors)));
            // The method group captures the current Controller instance, so later clicks call that
            // instance.
            sensors.ButtonClickAction = Controller.ShowSensors;

            inRideSettings = UIRect.Create<MenuButtonView>(topRowTransform, "inRideSettings");
            inRideSettings.Button.name = "inRideSettingsButtonView";
            inRideSettings.SetButtonLabel(I18n.Other.Get("menuInRideSettings"));
            inRideSettings.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconInRideSettings)));
            inRideSettings.ButtonClickAction = Controller.ShowInrideSettings;

            video = UIRect.Create<MenuButtonView>(topRowTransform, "video");
            video.Button.name = "videoButtonView";
            video.SetButtonLabel(I18n.Other.Get("menuVideo"));
            video.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconVideo)));
            video.ButtonClickAction = Controller.ShowVideo;

            lastActivities = UIRect.Create<MenuButtonView>(topRowTransform, "lastActivities");
            lastActivities.Button.name = "lastActivitiesButtonView";
            lastActivities.SetButtonLabel(I18n.Other.Get("menuLastActivities"));
            lastActivities.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconLastActivities)));
            lastActivities.ButtonClickAction = Controller.ShowLastActivities;

            about = UIRect.Create<MenuButtonView>(topRowTransform, "about");
            about.Button.name = "aboutButtonView";
            about.SetButtonLabel(I18n.Other.Get("menuAbout"));
            about.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconAbout)));
            about.ButtonClickAction = Controller.ShowAbout;

            tutorial = UIRect.Create<MenuButtonView>(topRowTransform, "tutorial");
            tutorial.Button.name = "tutorialButtonView";
            tutorial.SetButtonLabel(I18n.Other.Get("menuStartTutorial"));
            tutorial.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconTutorial)));
            tutorial.ButtonClickAction = Controller.ShowTutorial;

            var bottomRowTransform = bottomRow.transform;
            // The build flag decides which tiles go in the bottom row, and CreateNavigationMap
            // relies on exactly one of logout and bt being non-null.
            if (Controller.BuildConfig.IsLorvavoApp)
            {
                bt = UIRect.Create<MenuButtonView>(bottomRowTransform, "bt");
                bt.Button.name = "btButtonView";
                bt.SetButtonLabel(I18n.Other.Get("menuLorvavoBluetooth"));
                bt.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconTgBt)));
                // Bt and Volume are static and call the backend directly, so no controller
                // instance is involved.
                bt.ButtonClickAction = MenuScreenController.Bt;

                volume = UIRect.Create<MenuButtonView>(bottomRowTransform, "volume");
                volume.Button.name = "volumeButtonView";
                volume.SetButtonLabel(I18n.Other.Get("menuLorvavoVolume"));
                volume.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconTgVolume)));
                volume.ButtonClickAction = MenuScreenController.Volume;
            }
            else
            {
                logout = UIRect.Create<MenuButtonView>(bottomRowTransform, "logout");
                logout.Button.name = "logoutButtonView";
                logout.SetButtonLabel(I18n.Other.Get("menuLogout"));
                logout.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconLogout)));
                logout.ButtonClickAction = Controller.Logout;
            }

            // Exit is created last, so it sits rightmost in the bottom row's horizontal layout:
            // after bt and volume, or after logout.
            exit = UIRect.Create<MenuButtonView>(bottomRowTransform, "exit");
            exit.Button.name = "exitButtonView";
            exit.SetButtonLabel(I18n.Other.Get("menuExit"));
            exit.SetButtonIcon(Resources.Load<Sprite>(string.Format(IconsPathFormat, iconExit)));
            exit.ButtonClickAction = Controller.Exit;
        }

        protected override void CreateNavigationMap()
        {
            // The base call clears any earlier map before the nodes are added again.
            base.CreateNavigationMap();

            // Add custom buttons
            var sensorsNode = Navigation.Add(sensors.Button.ButtonComponent);
            var inRideSettingsNode = Navigation.Add(inRideSettings.Button.ButtonComponent);
            var videoNode = Navigation.Add(video.Button.ButtonComponent);
            var lastActivitiesNode = Navigation.Add(lastActivities.Button.ButtonComponent);
            var aboutNode = Navigation.Add(about.Button.ButtonComponent);
            var tutorialNode = Navigation.Add(tutorial.Button.ButtonComponent);
            // In partner builds logout is null, so the Bluetooth button takes its place in this
            // map.
            var logoutNode = Navigation.Add((logout ?? bt).Button.ButtonComponent);
            var exitNode = Navigation.Add(exit.Button.ButtonComponent);
            var closeNode = Navigation.Add(title.CloseButton.ButtonComponent);

            // The first three top tiles go down to the logout slot, and all top tiles go up to
            // close. Left from sensors wraps to close.
            sensorsNode.Left(closeNode).Right(inRideSettingsNode).Down(logoutNode).Up(closeNode);
            inRideSettingsNode.Left(sensorsNode).Right(videoNode).Down(logoutNode).Up(closeNode);
            videoNode.Left(inRideSettingsNode).Right(lastActivitiesNode).Down(logoutNode).Up(closeNode);

            // The last three top tiles go down to exit, and right from tutorial wraps to close.
            lastActivitiesNode.Left(videoNode).Right(aboutNode).Down(exitNode).Up(closeNode);
            aboutNode.Left(lastActivitiesNode).Right(tutorialNode).Down(exitNode).Up(closeNode);
            tutorialNode.Left(aboutNode).Right(closeNode).Down(exitNode).Up(closeNode);

            // The two bottom nodes swap with each other left and right, go up to the tile above
            // them and down to close.
            logoutNode.Left(exitNode).Right(exitNode).Down(closeNode).Up(inRideSettingsNode);
            exitNode.Left(logoutNode).Right(logoutNode).Down(closeNode).Up(lastActivitiesNode);

            // Close closes the loop: left and down lead to tutorial, right leads to sensors, and
            // up leads to exit.
            closeNode.Left(tutorialNode).Right(sensorsNode).Down(tutorialNode).Up(exitNode);

            // This matches the base class selecting the close button when it is created, so focus
            // starts in the same place.
            Navigation.Default = closeNode;
        }
    }
}
