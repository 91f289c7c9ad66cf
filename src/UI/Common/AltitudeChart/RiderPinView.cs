namespace Sydenor.UI.Common.AltitudeChart
{
    /// <summary>
    /// The pin of a rider or a group of riders on the altitude chart.
    /// </summary>
    public class RiderPinView : RiderPinViewBase
    {
    }
}
