/*
 * Mobile layout of the workout detail screen, supplying only the mobile marketing dialog the base
 * creates.
 */
using Sydenor.UI.Dialog.Marketing;
using PeldaRia.UI;

namespace Sydenor.UI.Workout.WorkoutDetail
{
    public class WorkoutDetailScreenMobile : WorkoutDetailScreenBase
    {
        protected override MarketingDialogBase CreateMarketingDialog()
        {
            return UIRect.Create<MarketingDialogMobile>();
        }
    }
}
