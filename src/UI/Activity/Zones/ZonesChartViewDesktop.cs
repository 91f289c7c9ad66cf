/*
 * The desktop zone chart lays the title out with an offset of 27, where the mobile variant uses
 * 10.
 */
using UnityEngine;

namespace Sydenor.UI.Activity.Zones
{
    public class ZonesChartViewDesktop : ZonesChartViewBase
    {
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            title.Layout(0.5f, 0f, 0.5f, 0f, 0f, 27f, 0f, 0f);
        }
    }
}
