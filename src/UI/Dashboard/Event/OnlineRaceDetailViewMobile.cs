/*
 * Mobile event detail layout that puts the race name 16 from the top with the start time right
 * under it, pins the bottom buttons, and moves an active group ride icon to 19.
 */
using UnityEngine;

namespace Sydenor.UI.Dashboard.Event
{
    public class OnlineRaceDetailViewMobile : EventDetailViewBase
    {
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            raceNameLabel.Top = 16;
            startTimeLabel.Top = raceNameLabel.Bottom;
            StartListButton.Layout(1, 1, 1, 1, 0, 0, 23, 20);
            raceRidersLabel.Layout(0, 1, 0, 1, 23, 0, 0, 18);

            if( groupRideIcon.Active )
            {
                groupRideIcon.Top = 19;
            }
        }
    }
}
