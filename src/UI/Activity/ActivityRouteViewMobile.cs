using UnityEngine;

namespace Sydenor.UI.Activity
{
    /// <summary>
    /// Mobile route card of the activity summary.
    /// </summary>
    public class ActivityRouteViewMobile : ActivityRouteViewBase
    {
        protected override Vector2 ViewSize => new Vector2(447f, 380);
    }
}
