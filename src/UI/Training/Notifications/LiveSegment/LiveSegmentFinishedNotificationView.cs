/*
 * Shows the outcome of a finished segment in a pill with a logo icon, a small name line, a large
 * main line and up to two time labels on the right. Set chooses one of four variants. The limited
 * variant shows only the time and the name. Beating the best or beating the personal record shows
 * a translated message in a smaller font. Otherwise the time is shown with the best and record
 * times beside it when they are present. Variants that reveal the name raise MinHeight so that the
 * taller layout fits. SetPreferredSizes sizes the labels and lays them out, and LayoutChildren
 * recomputes the corner radius from the final height.
 */
using System;
using UnityEngine;
using PeldaRia;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using Sydenor.UI;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using TMPro;

namespace Sydenor.UI.Training.Notifications.LiveSegment
{
    public class LiveSegmentFinishedNotificationView : NotificationContentViewBase
    {
        private const string StravaIconLogoPath = "Images/Strava/icon-strava-logo-notifications";
        
        /// <summary>
        /// Minimum height for the variants that show the name line above the main text.
        /// </summary>
        private const float HigherVariantMinHeight = 97;
        
        protected override float MaxTextWidth { get => 195f; }

        private const string TextKom = "KOM";
        private const string TextQom = "QOM";
        private const string TextPr = "PR";

        public UIImage Image { get; private set; }
        
        public UILabel NameLabel { get; private set; }
        public UILabel MainLabel { get; private set; }
        public UILabel TimeBestLabel { get; private set; }
        public UILabel TimePrLabel { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();
            BackgroundColor = Colors.Workouts.Surface;
            SetCornerRadius(MinHeight / 2);
            MaskChildren = true;

            Image = Create<UIImage>(transform, "Image");
            Image.Sprite = Resources.Load<Sprite>(StravaIconLogoPath);

            NameLabel = LabelFactory.Create(transform, 14, Fonts.Workouts.Roboto700);
            NameLabel.name = "NameLabel";
            NameLabel.Alignment = TextAnchor.MiddleLeft;
            NameLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            NameLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            NameLabel.Hidden = true;

            MainLabel = LabelFactory.Create(transform, 40, Fonts.Workouts.Roboto700);
            MainLabel.name = "MainLabel";
            MainLabel.Alignment = TextAnchor.MiddleLeft;
            MainLabel.Color = Colors.Strava;

            TimeBestLabel = LabelFactory.Create(transform, 14, Fonts.Workouts.Roboto700);
            TimeBestLabel.name = "TimeBestLabel";
            TimeBestLabel.Alignment = TextAnchor.MiddleRight;
            TimeBestLabel.Hidden = true;

            TimePrLabel = LabelFactory.Create(transform, 14, Fonts.Workouts.Roboto700);
            TimePrLabel.name = "TimePrLabel";
            TimePrLabel.Alignment = TextAnchor.MiddleRight;
            TimePrLabel.Hidden = true;
        }
        
        public override Vector2 GetParentPreferredSize()
        {
            var width = 2 * Inset;
            // With no time label visible, width follows the longer of the main and name labels;
            // otherwise the time labels, placed right of the main label, reach furthest.
            if (TimeBestLabel.Hidden && TimePrLabel.Hidden)
            {
                width += Math.Max(MainLabel.Right, NameLabel.Right);
            }
            else
            {
                width += Math.Max(TimeBestLabel.Right, TimePrLabel.Right);
            }
        
            // Height stacks the name and main labels with insets and is held at least at
            // MinHeight, which Set may have raised to 97.
            var height = Math.Max(MinHeight, MainLabel.Height + NameLabel.Height + 2 * Inset);
        
            return new Vector2(width, height);
        }
        
        public override void Set(INotificationData data)
        {
            if (!(data is LiveSegmentFinishedNotificationData typedData))
            {
                return;
            }

            NameLabel.Text = typedData.Name;

            // Limited data shows only the raw time and the name, skipping the comparison messages
            // and time labels.
            if (typedData.Limited)
            {
                MainLabel.Text = typedData.Time;
                NameLabel.Hidden = false;
                MinHeight = HigherVariantMinHeight;
                return;
            }

            // Any gender other than Male gets the QOM text.
            var mainText = typedData.Gender == Backend.User.UserGender.Male ? TextKom : TextQom;

            // Beating the best takes precedence over beating the personal record; either one shows
            // a single message at font size 20, with the name still hidden and MinHeight
            // unchanged.
            if (typedData.OvercomeBest)
            {
                // The translated template receives KOM or QOM as its first argument.
                MainLabel.Text = string.Format(I18n.Other.Get("liveSegmentsOvercomeBestTimeNotification"), mainText);
                MainLabel.FontSize = 20; 
                return;
            }

            if (typedData.OvercomePr)
            {
                MainLabel.Text = I18n.Other.Get("liveSegmentsOvercomePrTimeNotification");
                MainLabel.FontSize = 20; 
                return;
            }
        
            MainLabel.Text = typedData.Time;
            NameLabel.Hidden = false;
            MinHeight = HigherVariantMinHeight;
            
            // A null time leaves its label hidden, as Initialize created it.
            if (typedData.TimeBest != null)
            {
                TimeBestLabel.Text = typedData.TimeBest + " " + mainText;
                TimeBestLabel.Hidden = false;
            }

            if (typedData.TimePr != null)
            {
                TimePrLabel.Text = typedData.TimePr + " " + TextPr;
                TimePrLabel.Hidden = false;
            }
        }
        
        public override void SetPreferredSizes()
        {
            SetPreferredSize(MainLabel, 0);
            SetPreferredSize(TimeBestLabel, 0);
            SetPreferredSize(TimePrLabel, 0);
            // While a time label is visible, the name is sized against the main label's width plus
            // the wider time label plus one inset, the row the time labels extend.
            if (TimeBestLabel.Hidden && TimePrLabel.Hidden)
            {
                SetPreferredSize(NameLabel, 0);
            }
            else
            {
                SetPreferredSize(NameLabel, MainLabel.Width + Math.Max(TimeBestLabel.Width, TimePrLabel.Width) + Inset);
            }
            
            // Caps the name height at 20; the name label truncates vertically, so taller text is
            // cut rather than enlarging the pill.
            NameLabel.Height = Math.Min(NameLabel.Height, 20);

            // Layout runs here so that positions match the new label sizes before
            // GetParentPreferredSize reads the labels' Right edges.
            LayoutChildren();
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            // The radius is recomputed from the current height so the ends stay round as the
            // animation resizes the view and after Set raises MinHeight.
            SetCornerRadius(Height / 2);
        
            var halfMaxImageSize = MaxImageSize / 2 + Inset;
            // While Height is below MinHeight the icon and its offset shrink proportionally; at or
            // above MinHeight they stay full size.
            var ratio = Mathf.Min(Height / MinHeight, 1f);
            Image.Size = MaxImageSize * ratio * Vector2.one;
            Image.Center = new Vector2(halfMaxImageSize * ratio, Height / 2);

            // Text starts right of a full-size icon, whatever the icon's current scale.
            NameLabel.Left = MaxImageSize + 2 * Inset;
            NameLabel.Top = Inset;
            
            MainLabel.Left = NameLabel.Left;
            MainLabel.Top = NameLabel.Bottom;
        
            // Both time labels share one column, an inset right of the main label.
            TimePrLabel.Left = MainLabel.Right + Inset;
            TimeBestLabel.Left = MainLabel.Right + Inset;

            // When both are visible they split the main label's height, the record time above and
            // the best time below, each centered 1/3.5 of the height from an edge; e.g. a 48-high
            // main label at Top 10 puts the record center near 23.7 and the best center near 44.3.
            if (!TimeBestLabel.Hidden && !TimePrLabel.Hidden)
            {
                TimeBestLabel.CenterY = MainLabel.Bottom - MainLabel.Height / 3.5f;
                TimePrLabel.CenterY = MainLabel.Top + MainLabel.Height / 3.5f;
            }
            else
            {
                // A single visible time label is centered on the main label, and a hidden one is
                // parked at 0.
                TimeBestLabel.CenterY = TimeBestLabel.Hidden ? 0 : MainLabel.CenterY;
                TimePrLabel.CenterY = TimePrLabel.Hidden ? 0 : MainLabel.CenterY;
            }
        }
    }
}
