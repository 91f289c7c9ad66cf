namespace Sydenor.Backend.Analytics
{
    /// <summary>
    /// The menu_screen event: how many times each menu item was used while the menu was open.
    /// </summary>
    public class MenuScreenAnalytics : ScreenAnalytics
    {
        public MenuScreenAnalytics() : base("menu_screen")
        {
        }

        public void SensorsCount() => Count("sensors_count");

        public void InRideSettngsCount() => Count("in_ride_settings_count");

        public void VideoCount() => Count("video_count");

        public void LastActivitesCount() => Count("last_activities_count");

        public void StartTutorial() => Count("start_tutorial_count");

        public void AboutCount() => Count("about_count");

        public void LogoutCount() => Count("logout_count");

        public void ExitCount() => Count("exit_count");
    }
}
