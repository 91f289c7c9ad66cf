using UnityEngine;

namespace Sydenor.UI.Activity
{
    /// <summary>
    /// Desktop rating card of the activity summary.
    /// </summary>
    public class ActivityRatingViewDesktop : ActivityRatingViewBase
    {
        protected override Vector2 ViewSize => new Vector2(300f, 180);
    }
}
