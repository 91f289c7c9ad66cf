namespace Sydenor.UI.Device
{
    /// <summary>
    /// Uses the base source card with no changes.
    /// </summary>
    public class DeviceSourceViewDesktop : DeviceSourceViewBase
    {
    }
}
