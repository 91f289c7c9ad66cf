/*
 * Stacks the mobile events dashboard from top to bottom: the mobile event detail at full width,
 * the action button centred 8 units below it, and the lists filling the rest of the height.
 */
using UnityEngine;

namespace Sydenor.UI.Dashboard.Event
{
    /// <summary>
    /// Mobile events dashboard: the selected event with its action button on top, the lists below.
    /// </summary>
    public class OnlineRacesDashboardViewMobile : EventsDashboardViewBase
    {
        protected override EventDetailViewBase CreateEventDetailView()
        {
            return Create<OnlineRaceDetailViewMobile>(transform);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            EventDetailView.Size = new Vector2(Width, 120f);
            EventDetailView.Left = 0f;
            EventDetailView.Top = 0f;
            ActionButton.SetPreferredWidth();
            ActionButton.CenterX = Width / 2f;
            ActionButton.Top = EventDetailView.Bottom + 8f;
            // The lists get the height left below the button minus a 12-unit gap, clamped at zero:
            // with a height of 800 and the button ending at 180, they get 608.
            ListsPageView.Size = new Vector2(Width, Mathf.Max(0f, Height - ActionButton.Bottom - 12f));
            ListsPageView.Left = 0f;
            ListsPageView.Top = ActionButton.Bottom + 12f;
        }
    }
}
