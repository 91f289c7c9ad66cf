/*
 * Desktop tutorial. For each step it either cuts the overlay around the focused view or clears the
 * overlay for the final step. The bubble's side depends on the view's exact type: a user view gets
 * it below, route details to the right, challenges and upcoming events to the left, and a plain
 * UIView above. Any other type throws. LayoutChildren applies the current step again on every
 * pass, then places the bubble for the Left and Right cases, which the base layout leaves open.
 */
using System;
using Sydenor.UI.Common.Route;
using Sydenor.UI.Dashboard.Challenge;
using Sydenor.UI.Dashboard.RouteDetail;
using Sydenor.UI.Dashboard.UpcomingEvents;
using Sydenor.UI.Dashboard.User;
using PeldaRia.UI;

namespace Sydenor.UI.Dashboard.Tutorial
{
    public class TutorialViewDesktop : TutorialViewBase
    {
        public override void FocusChanged(TutorialStep tutorialStep)
        {
            base.FocusChanged(tutorialStep);

            if (tutorialStep.View == null)
            {            
                // With no view to focus, the whole overlay is filled with the outside colour.
                overlayView.Clear();
            }
            else
            {
                overlayView.Set(tutorialStep.View);
            }
        }

        protected override InfoViewLocation GetInfoViewLocation(UIView focusedView)
        {
            // The comparison is on the exact type, so a subclass of a listed view does not match
            // and ends in the exception.
            var type = focusedView.GetType();

            if (type == typeof(UserView))
            {
                return InfoViewLocation.Bottom;
            }

            if (type == typeof(RouteDetailViewDesktop) || type == typeof(RouteDetailTrialView))
            {
                return InfoViewLocation.Right;
            }

            if (type == typeof(ChallengesViewDesktop))
            {
                return InfoViewLocation.Left;
            }

            if (type == typeof(UpcomingEventsViewBase))
            {
                return InfoViewLocation.Left;
            }

            if (type == typeof(UIView))
            {
                return InfoViewLocation.Top;
            }

            // A step whose view is not one of the listed types cannot be laid out.
            throw new ArgumentException($"Unexpected view type {type}");
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            if (currentStep == null) return;

            // The current step is applied again so the cutout follows the view's current position
            // before the bubble is placed.
            FocusChanged(currentStep);

            if (currentStep.View != null)
            {
                var infoViewLocation = GetInfoViewLocation(currentStep.View);
                var focusViewPosition = new UnityEngine.Vector2(currentStep.View.transform.localPosition.x,
                    -currentStep.View.transform.localPosition.y);
                
                switch (infoViewLocation)
                {
                    case InfoViewLocation.Left:
                        InfoView.Top = focusViewPosition.y;
                        // The bubble's top lines up with the view's top, and its right edge is 38
                        // units left of the view.
                        InfoView.Right = focusViewPosition.x - InfoViewOffset;
                        InfoView.LayoutPointer(TutorialInfoView.PointerLocation.Right);
                        break;
                    case InfoViewLocation.Right:
                        // The bubble starts 38 units right of the view. For example, a view at x =
                        // 100 that is 300 wide gives a bubble left edge of 438.
                        var x = focusViewPosition.x + currentStep.View.Width;
                        InfoView.Top = focusViewPosition.y;
                        InfoView.Left = x + InfoViewOffset;
                        InfoView.LayoutPointer(TutorialInfoView.PointerLocation.Left);
                        break;
                }
            }
        }
    }
}
