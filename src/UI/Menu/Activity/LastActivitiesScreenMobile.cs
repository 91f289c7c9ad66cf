/*
 * Mobile variant that only supplies the mobile title bar; everything else comes from the base
 * screen.
 */
using PeldaRia.UI;

namespace Sydenor.UI.Menu.Activity {
  public class LastActivitiesScreenMobile : LastActivitiesScreenBase {
    protected override Common.Title.TitleViewBase CreateTitleView() {
      return UIRect.Create<Common.Title.TitleViewMobile>(transform);
    }
  }
}
