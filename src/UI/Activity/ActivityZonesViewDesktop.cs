using Sydenor.UI.Activity.Zones;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Activity
{
    /// <summary>
    /// Desktop zones card of the activity summary.
    /// </summary>
    public class ActivityZonesViewDesktop : ActivityZonesViewBase
    {
        protected override Vector2 ViewSize => new Vector2(447f, 240);

        protected override ZonesChartViewBase CreateChartView() => UIRect.Create<ZonesChartViewDesktop>(transform);
    }
}
