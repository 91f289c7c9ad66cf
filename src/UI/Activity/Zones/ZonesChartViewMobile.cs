/*
 * The mobile zone chart lays the title out with an offset of 10, where the desktop variant uses
 * 27.
 */
namespace Sydenor.UI.Activity.Zones
{
    public class ZonesChartViewMobile : ZonesChartViewBase
    {
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            title.Layout(0.5f, 0f, 0.5f, 0f, 0f, 10f, 0f, 0f);
        }
    }
}
