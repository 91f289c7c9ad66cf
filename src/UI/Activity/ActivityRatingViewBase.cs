using System;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Activity
{
    /// <summary>
    /// Rating card of the activity summary: a title and five stars the rider clicks to rate the
    /// route. Subclasses give the card its size.
    /// </summary>
    public abstract class ActivityRatingViewBase : UIView
    {
        protected UILabel titleLabel;
        private UIWaitingIndicatorView waitingIndicator;

        /// <summary>
        /// The stars; the navigation links one node per star button.
        /// </summary>
        public InteractiveRatingView RatingView { get; private set; }

        protected abstract Vector2 ViewSize { get; }

        protected override void Initialize()
        {
            base.Initialize();

            Size = ViewSize;
            BackgroundColor = Colors.White;
            SetCornerRadius(16f);

            titleLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBlack);
            titleLabel.name = nameof(titleLabel);
            titleLabel.Color = Colors.Black;
            titleLabel.Text = I18n.Other.Get("activityDetailRatingInfoLabel");

            RatingView = UIRect.Create<InteractiveRatingView>(transform, nameof(RatingView));
            RatingView.IconSize = new Vector2(32f, 32f);

            waitingIndicator = UIRect.Create<UIWaitingIndicatorView>(transform, nameof(waitingIndicator));
            waitingIndicator.SetTarget(this);
        }

        public void SetWaitingIndicator(bool waiting)
        {
            if (waiting)
            {
                waitingIndicator.Show();
            }
            else
            {
                waitingIndicator.Hide();
            }
        }

        /// <summary>
        /// Each star clicked passes its rating, 1 to 5, to ratingChangedAction.
        /// </summary>
        public void Set(Action<int> ratingChangedAction)
        {
            RatingView.RatingChangedAction = ratingChangedAction;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleLabel.TrimSize();
            titleLabel.CenterX = Width * 0.5f;
            titleLabel.Top = 25f;

            RatingView.TrimSize();
            RatingView.CenterX = Width * 0.5f;
            RatingView.CenterY = (titleLabel.Bottom + Height) * 0.5f;
        }
    }
}
