/*
 * Mobile tutorial, where focused views may sit inside a scroll view. For such a view, FocusChanged
 * scrolls the content so the view starts at the viewport's left edge, unless it is the last active
 * child. It then builds the cutout from the view's position relative to the scroll view's parent,
 * and only after that calls the base method. For a challenges list, the cutout wraps its first
 * challenge card. The bubble's side comes from the view's position among the scroll children, and
 * from its type for views outside a scroll view.
 */
using System;
using PeldaRia.UI;
using UnityEngine;
using Sydenor.UI.Dashboard.Challenge;
using Sydenor.UI.Dashboard.RouteDetail;
using Sydenor.UI.Dashboard.User;

namespace Sydenor.UI.Dashboard.Tutorial
{
    public class TutorialViewMobile : TutorialViewBase
    {
        private const int MobileInfoViewWidth = 410;

        private GameObject lastScrollChild;

        protected override void Initialize()
        {
            base.Initialize();

            // On mobile the bubble is narrower, at 410 units, with a 16-point description font.
            InfoView.ViewWidth = MobileInfoViewWidth;
            InfoView.DescriptionFontSize = 16;
        }

        public override void FocusChanged(TutorialStep tutorialStep)
        {
            if (tutorialStep.View == null)
            {
                overlayView.Clear();
            }
            else
            {
                UIView view;

                // The cutout wraps the first challenge card. Scrolling and bubble placement still
                // use the whole challenges view.
                view = tutorialStep.View is ChallengesViewMobile challenges
                    ? challenges.GetFirstChallengeView()
                    : tutorialStep.View;

                var scrollView = tutorialStep.View.GetComponentInParent<UIScrollView>();

                if (scrollView != null)
                {
                    // The last active child is never scrolled to the left edge; only the other
                    // children are.
                    if (tutorialStep.View.gameObject != GetLastScrollChild(scrollView))
                    {
                        // For example, a view whose Left is 820 moves the content to Left = -820.
                        scrollView.Content.Left = -tutorialStep.View.Left;
                    }

                    // The position is measured after the scroll, relative to the scroll view's
                    // parent, so the cutout matches where the view now appears.
                    view.TryGetPositionInParent(scrollView.Parent.GetComponent<UIRect>(), out var position);

                    overlayView.Set(position, view.Size, view.CornerRadius);
                }
                else
                {
                    overlayView.Set(view);
                }
            }

            // The base method runs last, after the overlay is set, to switch the panels and
            // request layout.
            base.FocusChanged(tutorialStep);
        }

        protected override InfoViewLocation GetInfoViewLocation(UIView focusedView)
        {
            var scrollView = focusedView.GetComponentInParent<UIScrollView>();

            if (scrollView != null)
            {
                // The bubble goes to the right of every scrolled view except the last active
                // child, which gets it on the left.
                if (GetLastScrollChild(scrollView) != focusedView.gameObject)
                {
                    return InfoViewLocation.Right;
                }
                return InfoViewLocation.Left;
            }

            var type = focusedView.GetType();

            if (type == typeof(UserView))
            {
                return InfoViewLocation.Bottom;
            }

            if (type == typeof(UIView))
            {
                return InfoViewLocation.Top;
            }

            throw new ArgumentException($"Unexpected view type {type}");
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The final step needs no placement beyond the base layout.
            if (currentStep == null || currentStep.View == null) return;

            FocusChanged(currentStep);

            var scrollView = currentStep.View.GetComponentInParent<UIScrollView>();

            if (currentStep.View != null && scrollView != null)
            {
                InfoViewLocation infoViewLocation = GetInfoViewLocation(currentStep.View);
                // Inside a scroll view, the bubble's top lines up with the scroll view's top.
                InfoView.Top = scrollView.Top;

                switch (infoViewLocation)
                {
                    case InfoViewLocation.Left:
                        // The gap is measured from the stored cutout, which includes the outset,
                        // and not from the view's own edge.
                        InfoView.Right = overlayView.Rect.xMin - InfoViewOffset;
                        InfoView.LayoutPointer(TutorialInfoView.PointerLocation.Right);
                        break;
                    case InfoViewLocation.Right:
                        InfoView.Left = overlayView.Rect.xMax + InfoViewOffset;
                        InfoView.LayoutPointer(TutorialInfoView.PointerLocation.Left);
                        break;
                }
            }
        }

        private GameObject GetLastScrollChild(UIScrollView scrollView)
        {
            // After the first successful search, the cached child is returned for any scroll view
            // passed later.
            if (lastScrollChild != null) return lastScrollChild;

            // Walks the children from last to first and takes the first active one. If none is
            // active, the cache stays null and the next call searches again.
            for (var i = scrollView.Content.transform.childCount - 1; i >= 0; i--)
            {
                if (scrollView.Content.transform.GetChild(i).gameObject.activeSelf)
                {
                    lastScrollChild = scrollView.Content.transform.GetChild(i).gameObject;
                    break;
                }
            }

            return lastScrollChild;
        }
    }
}
