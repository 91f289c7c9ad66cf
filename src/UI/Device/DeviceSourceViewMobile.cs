namespace Sydenor.UI.Device
{
    /// <summary>
    /// Source card for small screens: the type and device name shrink to at most 19.
    /// </summary>
    public class DeviceSourceViewMobile : DeviceSourceViewBase
    {
        protected override void Initialize()
        {
            base.Initialize();

            typeLabel.FontSizeMax = 19;
            typeLabel.FontSize = 19;
            nameLabel.FontSize = 14;
        }
    }
}
