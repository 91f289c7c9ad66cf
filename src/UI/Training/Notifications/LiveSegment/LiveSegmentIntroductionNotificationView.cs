/*
 * Announces an approaching segment in a pill. A logo icon sits on the left, a small translated
 * heading sits above the segment name, and the length and ascent values with their icons form a
 * column to the right. Initialize creates all children and loads the sprites once. Set fills the
 * texts from LiveSegmentIntroductionNotificationData and always takes the heading from the
 * translation table. SetPreferredSizes sizes the labels, caps the name height and lays out, so
 * GetParentPreferredSize can read the final right edges.
 */
using System;
using Sydenor.UI.Common;
using PeldaRia;
using PeldaRia.UI;
using Sydenor.UI.Factories;
using PeldaRia.UI.Controller;
using UnityEngine;

namespace Sydenor.UI.Training.Notifications.LiveSegment
{
    public class LiveSegmentIntroductionNotificationView : NotificationContentViewBase
    {
        private const string LengthIconPath = "Images/Strava/icon-strava-length";
        private const string AscentIconPath = "Images/Strava/icon-strava-ascent";
        private const string StravaIconLogoPath = "Images/Strava/icon-strava-logo-notifications";

        public UIImage StravaIcon { get; private set; }
        
        public UILabel NameLabel { get; private set; }
        public UILabel ApproachingLabel { get; private set; }
        public UIImage LengthIcon { get; private set; }
        public UILabel LengthLabel { get; private set; }
        public UIImage AscentIcon { get; private set; }
        public UILabel AscentLabel { get; private set; }

        /// <summary>
        /// Caps this view's width at 500, overriding the base value.
        /// </summary>
        public override float MaxWidth => 500f;

        protected override void Initialize()
        {
            base.Initialize();
            BackgroundColor = Colors.Workouts.Surface;
            SetCornerRadius(MinHeight / 2);
            MaskChildren = true;

            StravaIcon = Create<UIImage>(transform, "StravaIcon");
            StravaIcon.Sprite = Resources.Load<Sprite>(StravaIconLogoPath);

            NameLabel = LabelFactory.Create(transform, 28, Fonts.Workouts.Roboto700);
            NameLabel.name = "NameLabel";
            NameLabel.Alignment = TextAnchor.MiddleLeft;
            NameLabel.Color = Colors.Strava;
            // The name wraps, but vertical truncation and the height cap in SetPreferredSizes cut
            // long names instead of growing the pill.
            NameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            NameLabel.VerticalOverflow = VerticalWrapMode.Truncate;

            ApproachingLabel = LabelFactory.Create(transform, 14, Fonts.Workouts.Roboto700);
            ApproachingLabel.name = "ApproachingLabel";
            ApproachingLabel.Alignment = TextAnchor.LowerLeft;
            ApproachingLabel.Color = Colors.White;

            LengthIcon = Create<UIImage>(transform, "LengthIcon");
            LengthIcon.Sprite = Resources.Load<Sprite>(LengthIconPath);
            LengthIcon.Size = new Vector2(18, 18);
            
            LengthLabel = LabelFactory.Create(transform, 14, Fonts.Workouts.Roboto700);
            LengthLabel.name = "LengthLabel";
            LengthLabel.Alignment = TextAnchor.MiddleCenter;
            LengthLabel.Color = Colors.White;

            AscentIcon = Create<UIImage>(transform, "AscentIcon");
            AscentIcon.Sprite = Resources.Load<Sprite>(AscentIconPath);
            AscentIcon.Size = new Vector2(20, 20);

            AscentLabel = LabelFactory.Create(transform, 14, Fonts.Workouts.Roboto700);
            AscentLabel.name = "AscentLabel";
            AscentLabel.Alignment = TextAnchor.MiddleCenter;
            AscentLabel.Color = Colors.White;
        }
        
        public override Vector2 GetParentPreferredSize()
        {
            // Width runs to the further of the two value labels, which layout places rightmost,
            // plus insets; height stacks the heading and the name with insets and never goes below
            // MinHeight.
            var width = 2 * Inset + Mathf.Max(LengthLabel.Right, AscentLabel.Right);
            var height = NameLabel.Height + ApproachingLabel.Height + 2 * Inset;
            var preferredHeight = Mathf.Max(MinHeight, height);

            return new Vector2(width , preferredHeight);
        }
        
        public override void SetPreferredSizes()
        {
            SetPreferredSize(NameLabel, 0);
            SetPreferredSize(ApproachingLabel, 0);
            SetPreferredSize(LengthLabel, 0);
            SetPreferredSize(AscentLabel, 0);

            // Caps the name height at 33, so taller wrapped text is truncated rather than
            // enlarging the pill.
            NameLabel.Height = Math.Min(NameLabel.Height, 33);

            // Layout must run before GetParentPreferredSize, whose width reads Right values that
            // depend on positions set there.
            LayoutChildren();
        }

        public override void Set(INotificationData data)
        {
            // Other data types leave the view unchanged.
            if (!(data is LiveSegmentIntroductionNotificationData typedData))
            {
                return;
            }

            NameLabel.Text = typedData.Name;
            ApproachingLabel.Text = I18n.Other.Get("approachingLiveSegmentLabel");
            LengthLabel.Text = typedData.Length;
            AscentLabel.Text = typedData.Ascent;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            var halfMaxImageSize = MaxImageSize / 2 + Inset;
            // E.g. with Height 40 and MinHeight 80 the ratio is 0.5, which halves the icon and its
            // offset from the left; at or above MinHeight it stays 1.
            var ratio = Mathf.Min(Height / MinHeight, 1f);
            StravaIcon.Size = MaxImageSize * ratio * Vector2.one;
            StravaIcon.Center = new Vector2(halfMaxImageSize * ratio, Height / 2);

            // Text starts right of a full-size icon plus two insets, whatever the icon's current
            // scale.
            ApproachingLabel.Left = MaxImageSize + 2 * Inset;
            ApproachingLabel.Top = Inset;
            
            NameLabel.Left = ApproachingLabel.Left;
            NameLabel.Top = ApproachingLabel.Bottom;

            // The icons line up one inset past whichever of the heading or the name ends further
            // right, the length row level with the heading and the ascent row level with the name.
            var distanceUntilProperLength = Mathf.Max(NameLabel.Right, ApproachingLabel.Right) + Inset;
            LengthIcon.Left = distanceUntilProperLength;
            LengthIcon.CenterY = ApproachingLabel.CenterY;
            
            AscentIcon.Left = distanceUntilProperLength;
            AscentIcon.CenterY = NameLabel.CenterY;

            // Both value labels start 6 units past the 18-wide length icon, so they form one
            // column even though the ascent icon is 20 wide.
            LengthLabel.Left = LengthIcon.Right + 6;
            LengthLabel.CenterY = LengthIcon.CenterY;

            AscentLabel.Left = LengthLabel.Left;
            AscentLabel.CenterY = AscentIcon.CenterY;
        }
    }
}
