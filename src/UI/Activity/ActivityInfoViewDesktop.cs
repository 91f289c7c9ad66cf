/*
 * Desktop variant of the activity card, 391 units tall.
 */
namespace Sydenor.UI.Activity
{
	public class ActivityInfoViewDesktop : ActivityInfoViewBase
	{
        protected override int ViewHeight
        {
            get { return 391; }
        }
    }
}
