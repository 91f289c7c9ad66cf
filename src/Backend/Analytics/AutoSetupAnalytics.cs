namespace Sydenor.Backend.Analytics
{
    /// <summary>
    /// The auto_setup event: what the automatic device setup found and how the ride start ended.
    /// </summary>
    public class AutoSetupAnalytics : ScreenAnalytics
    {
        public enum AutoStartType
        {
            Success,
            Cancel,
            Fail
        }

        public AutoSetupAnalytics() : base("auto_setup")
        {
        }

        public void SourcesCount(int count) => Value("sources_count", count);

        public void Power(bool found) => Value("power", found);

        public void Cadence(bool found) => Value("cadence", found);

        public void Resistance(bool found) => Value("resistance", found);

        public void HeartRate(bool found) => Value("heart_rate", found);

        public void AutoStart(AutoStartType type) => Value("auto_start", type);
    }
}
