using Sydenor.UI.Activity.Zones;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Activity
{
    /// <summary>
    /// Mobile zones card of the activity summary.
    /// </summary>
    public class ActivityZonesViewMobile : ActivityZonesViewBase
    {
        protected override Vector2 ViewSize => new Vector2(447f, 200);

        protected override ZonesChartViewBase CreateChartView() => UIRect.Create<ZonesChartViewMobile>(transform);
    }
}
