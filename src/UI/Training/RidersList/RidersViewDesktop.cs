/*
 * Desktop layout of the find-rider panel, ten rows high.
 */
namespace Sydenor.UI.Training.RidersList
{
    public class RidersViewDesktop : RidersViewBase
    {
        protected override int VisibleRows => 10;
    }
}
