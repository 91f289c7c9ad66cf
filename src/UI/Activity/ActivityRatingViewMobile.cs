using UnityEngine;

namespace Sydenor.UI.Activity
{
    /// <summary>
    /// Mobile rating card of the activity summary.
    /// </summary>
    public class ActivityRatingViewMobile : ActivityRatingViewBase
    {
        protected override Vector2 ViewSize => new Vector2(300f, 150);
    }
}
