/*
 * Shows a points value as a text label followed by a coin image, side by side and vertically
 * centred. Initialize builds both children, sets an 8-pixel gap and applies the Normal style.
 * SetStyle then chooses the font and icon sizes, SetPoints or SetPointsRange sets the text, and
 * TrimSize shrinks the view to fit before LayoutChildren places the coin after the label. ShowSign
 * and Space are plain properties, so changes to them take effect only on the next text update or
 * layout.
 */
using System;
using Sydenor.Backend.Career;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Common
{
    public class SydenorPointsView : UIRect
    {
        /// <summary>
        /// Normal uses 24-point text and a 24-pixel coin, Medium uses 18 and 24, and Small uses 16
        /// and 16.
        /// </summary>
        public enum StyleType
        {
            Normal,
            Small,
            Medium
        }

        private const int NormalFontSize = 24;
        private const int SmallFontSize = 16;
        private const int MediumFontSize = 18;
        private const int NormalIconSize = 24;
        private const int MediumIconSize = 24;
        private const int SmallIconSize = 16;
        private const int DefaultSpace = 8;

        private const string SydenorCoinPath = "Images/Workouts/sydenor-coin";

        private UILabel pointsLabel;
        private UIImage coinImage;

        public float Space { get; set; }
        public bool ShowSign { get; set; }

        protected override void Initialize()
        {
            base.Initialize();
            // The label is created at the small font size, but SetStyle below replaces that size
            // straight away.
            pointsLabel = LabelFactory.Create(transform, SmallFontSize);
            pointsLabel.name = "pointsLabel";
            pointsLabel.Font = Fonts.Workouts.Roboto700;
            pointsLabel.Alignment = TextAnchor.MiddleRight;
            pointsLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            pointsLabel.Color = Colors.White;
            coinImage = UIRect.Create<UIImage>(transform);
            coinImage.name = "coinImage";
            coinImage.Sprite = Resources.Load<Sprite>(SydenorCoinPath);
            // Keeps the coin's sprite proportions inside the square size that SetStyle assigns.
            coinImage.PreserveAspect = true;
            Space = DefaultSpace;

            SetStyle(StyleType.Normal);
        }

        public void SetStyle(StyleType style)
        {
            pointsLabel.FontSize = GetFontSize(style);
            int iconSize = GetIconSize(style);
            coinImage.Size = new Vector2(iconSize, iconSize);
            // Only flags a relayout; call TrimSize to make the view's own size match the new font
            // and icon.
            NeedsLayoutChildren = true;
        }

        public void SetPoints(int points)
        {
            pointsLabel.Text = FormatPoints(points);
        }

        public void SetPointsRange(int pointsLow, int pointsHigh)
        {
            // Each end is formatted separately, so with ShowSign each end gets its own leading
            // plus sign.
            pointsLabel.Text = FormatPoints(pointsLow) + " - " + FormatPoints(pointsHigh);
        }

        public void SetColor(Color color)
        {
            pointsLabel.Color = color;
        }

        /// <summary>
        /// The label is trimmed to its text first so its width is current. For example, a 40-pixel
        /// label, the default space of 8 and a 24-pixel coin give width 72 and a height equal to
        /// the larger of the label height and 24.
        /// </summary>
        public void TrimSize()
        {
            pointsLabel.TrimSize();
            var width = pointsLabel.Width + Space + coinImage.Width;
            var height = Mathf.Max(pointsLabel.Height, coinImage.Height);
            Size = new Vector2(width, height);
            NeedsLayoutChildren = true;
        }
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            pointsLabel.Left = 0;
            // The label is centred vertically in the view, and the coin is then aligned to the
            // label's centre.
            pointsLabel.CenterY = Height / 2;
            coinImage.Left = pointsLabel.Right + Space;
            coinImage.CenterY = pointsLabel.CenterY;
        }

        private int GetFontSize(StyleType style)
        {
            switch(style)
            {
                case StyleType.Normal:
                    return NormalFontSize;
                case StyleType.Small:
                    return SmallFontSize;
                case StyleType.Medium:
                    return MediumFontSize;
                // Unlisted enum values fall back to the Normal sizes.
                default:
                    return NormalFontSize;
            }
        }
        
        private int GetIconSize(StyleType style)
        {
            switch(style)
            {
                case StyleType.Normal:
                    return NormalIconSize;
                case StyleType.Small:
                    return SmallIconSize;
                case StyleType.Medium:
                    return MediumIconSize;
                default:
                    return NormalIconSize;
            }
        }

        private String FormatPoints(int points)
        {
            // ShowSign is read at formatting time, so toggling it does not change text that is
            // already set.
            return (ShowSign ? "+" : String.Empty) + CareerHelper.FormatSydenorPoints(points);
        }
    }
}
