namespace Sydenor.Backend.Analytics
{
    /// <summary>
    /// The training screen's event: the ride's kind (race, AR, video use, virtual partners), which
    /// of warm-up, cool-down, auto-stop happened, and how many times the view was changed, the pin
    /// distance was changed, a lap was done and the ride paused itself.
    /// </summary>
    public class TrainingScreenAnalytics : ScreenAnalytics
    {
        public TrainingScreenAnalytics(string eventName) : base(eventName)
        {
        }

        public void Race(bool race) => Value("race", race);

        public void AR(bool ar) => Value("ar", ar);

        public void Video(VideoUseType useType) => Value("video", useType);

        public void VirtualPartners(int count) => Value("virtual_partners", count);

        public void WarmUp(bool warmUp) => Value("warm_up", warmUp);

        public void CoolDown(bool coolDown) => Value("cool_down", coolDown);

        public void AutoStop(bool autoStop) => Value("auto_stop", autoStop);

        public void ViewChangeClick() => Count("view_change_count");

        public void PinDistanceChange() => Count("pin_distance_change_count");

        public void Lap() => Count("lap_count");

        public void AutoPause() => Count("auto_pause_count");
    }
}
