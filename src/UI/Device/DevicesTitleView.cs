using Sydenor.UI.Common.Title;

namespace Sydenor.UI.Device {
  /// <summary>
  /// Title bar of the device screens: the title in the middle and the close button on the right;
  /// each screen sets its own height.
  /// </summary>
  public class DevicesTitleView : TitleViewBase {
  }
}
