/*
 * Mobile layout of the find-rider panel, six rows high.
 */
namespace Sydenor.UI.Training.RidersList
{
    public class RidersViewMobile : RidersViewBase
    {
        protected override int VisibleRows => 6;
    }
}
