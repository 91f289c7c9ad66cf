using System;
using Sydenor.Backend.Career;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career.Achievement
{
    /// <summary>
    /// A badge of the profile's achievements row: the square badge image as wide as the view, the
    /// date it was won centred under it.
    /// </summary>
    public class AchievementBadgeView : UIView
    {
        private const float DateSpacing = 8f;

        private UICachedRawImageView logo;
        private UILabel dateLabel;

        public void Set(string logoUrl, DateTime date)
        {
            logo.Url = logoUrl;
            dateLabel.Text = CareerHelper.FormatDate(date);
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Sets the height to what the present width needs: the square badge, a gap and the date.
        /// </summary>
        public void TrimHeight()
        {
            dateLabel.Width = Width;
            dateLabel.TrimHeight();
            Height = Width + DateSpacing + dateLabel.Height;
        }

        protected override void Initialize()
        {
            base.Initialize();
            logo = Create<UICachedRawImageView>(transform, "logo");
            dateLabel = LabelFactory.Create(transform, null, 14);
            dateLabel.name = "dateLabel";
            dateLabel.Color = Colors.Workouts.White;
            dateLabel.Alignment = TextAnchor.UpperCenter;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            logo.Size = new Vector2(Width, Width);
            logo.Position = Vector2.zero;
            dateLabel.Width = Width;
            dateLabel.TrimHeight();
            dateLabel.Left = 0;
            dateLabel.Top = logo.Bottom + DateSpacing;
        }
    }
}
