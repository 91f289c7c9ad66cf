namespace Sydenor.UI.Device
{
    /// <summary>
    /// A value the UI shows from sensors or the rider's profile.
    /// </summary>
    public enum UiSydenorAttribute
    {
        Power,
        PowerZone,
        WKG,
        Ftp,
        HeartRate,
        HeartRateZone,
        Cadence,
        Speed,
        Distance
    }
}
