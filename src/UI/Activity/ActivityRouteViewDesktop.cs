using UnityEngine;

namespace Sydenor.UI.Activity
{
    /// <summary>
    /// Desktop route card of the activity summary.
    /// </summary>
    public class ActivityRouteViewDesktop : ActivityRouteViewBase
    {
        protected override Vector2 ViewSize => new Vector2(447f, 447);
    }
}
