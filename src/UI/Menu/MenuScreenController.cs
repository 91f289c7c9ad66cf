/*
 * Click handlers for the main menu tiles. Most push a screen onto ScreensController and bump a
 * matching counter in the inherited Analytics object. Logout and Exit also count, then send
 * analytics before leaving, and ShowTutorial sends right away because the tutorial pops the menu.
 */
using Sydenor.UI.Device;
using Sydenor.UI.Menu.Activity;
using Sydenor.UI.Menu.Settings;
using Sydenor.UI.Video;
using PeldaRia.UI;

namespace Sydenor.UI.Menu
{
    public class MenuScreenController : MenuScreenControllerBase
    {
        protected override void Awake()
        {
            base.Awake();
            SetCrashHandlerScreenName("dashboard_menu");
        }

        /// <summary>
        /// Pushes the paired devices screen to the screens controller.
        /// </summary>
        public void ShowSensors()
        {
            // The factory gets the selected sport profile, the Lorvavo build flag and false.
            ScreensController.Push(PairedDevicesScreenFactory.CreateScreen(SelectedSportProfile,
                                                                           BuildConfig.IsLorvavoApp, false));

            Analytics.SensorsCount();
        }

        public void ShowInrideSettings()
        {
            SettingsScreenBase screen = SettingsScreenBase.CreateScreen();
            ScreensController.Push(screen);
            Analytics.InRideSettngsCount();
        }

        public void ShowVideo()
        {
            VideoManagerScreenBase screen = VideoManagerScreenBase.CreateScreen();
            ScreensController.Push(screen);
            Analytics.VideoCount();
        }
        
        public void ShowLastActivities()
        {
            // The type arguments list the base type and its desktop, mobile and Apple TV variants,
            // and the helper creates one of them.
            LastActivitiesScreenBase screen = UIScreen.CreateScreen<LastActivitiesScreenBase, LastActivitiesScreenDesktop, LastActivitiesScreenMobile, LastActivitiesScreenAppleTv>();
            ScreensController.Push(screen);
            Analytics.LastActivitesCount();
        }

        public void ShowTutorial()
        {
            // The search includes inactive children (true); if no dashboard controller is found
            // the handler returns before counting anything.
            var controller = ScreensController.GetComponentInChildren<Sydenor.UI.Dashboard.DashboardScreenController>(true);
            if (controller == null)
            {
                return;
            }
            // The dashboard tutorial is started before the training tutorial.
            controller.StartDashboardTutorial();
            controller.StartTrainingTutorial();
            Analytics.StartTutorial();
            // The training tutorial pops this menu, so its counts are sent now.
            Analytics.Send();
        }

        public void ShowAbout()
        {
            AboutScreenBase screen;
            // Lorvavo builds always get the Apple TV About screen; other builds let the helper
            // pick the variant.
            if (BuildConfig.IsLorvavoApp)
            {
                screen = UIRect.Create<AboutScreenAppleTv>();
            }
            else
            {
                screen = UIScreen.CreateScreen<AboutScreenBase, AboutScreenDesktop, AboutScreenMobile, AboutScreenAppleTv>();
            }
            ScreensController.Push(screen);
            Analytics.AboutCount();
        }

        /// <summary>
        /// Logouts user from the app.
        /// </summary>
        public void Logout()
        {
            // The logout is counted before Send, so it is included in what is sent.
            Analytics.LogoutCount();
            Analytics.Send();
            GetComponentInParent<UIController>().Logout();
        }

        /// <summary>
        /// Quits the application.
        /// </summary>
        public void Exit()
        {
            Analytics.ExitCount();
            Analytics.Send();
            // The app quits with exit code 0 after analytics have been sent.
            Sydenor.Utils.ApplicationUtils.Quit(0);
        }

    }
}
