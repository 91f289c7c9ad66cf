/*
 * Renders a generic notification pill with an icon on the left and two text lines, filled from a
 * BasicNotificationData. Initialize builds the image and both labels once and applies the
 * placeholder texture and a white title. Set later replaces the texts, the image source and the
 * title color. SetPreferredSizes sizes the labels, GetParentPreferredSize turns those sizes into
 * the size the hosting rect should take, and LayoutChildren places the icon and stacks the labels,
 * centering whichever one has text alone.
 */
using UnityEngine;
using PeldaRia;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;

namespace Sydenor.UI.Training.Notifications.Basic
{
    public class BasicNotificationContentView : NotificationContentViewBase
    {
        private const string DefaultImageUrl = "Images/Workouts/Icons/sydenor-placeholder";

        private static readonly Color DefaultTitleColor = Colors.White;

        public UILabel TextLabel { get; private set; }
        public UILabel TitleLabel { get; private set; }

        public UICachedRawImageView Image { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();
            BackgroundColor = Colors.Workouts.Surface;
            // A radius of half the minimum height fully rounds both ends at the minimum size.
            SetCornerRadius(MinHeight / 2);
            MaskChildren = true;

            Image = Create<UICachedRawImageView>(transform, "Image");

            TextLabel = LabelFactory.Create(transform, null, 18, Fonts.Workouts.Roboto400);
            TextLabel.name = "TextLabel";
            TextLabel.Color = Colors.Workouts.Light;
            TextLabel.Alignment = TextAnchor.MiddleLeft;

            TitleLabel = LabelFactory.Create(transform, null, 24, Fonts.Workouts.Roboto700);
            TitleLabel.name = "TitleLabel";
            TitleLabel.Alignment = TextAnchor.MiddleLeft;

            // Both labels start MinHeight from the left, which leaves a square of minimum height
            // free for the icon.
            TitleLabel.Left = TextLabel.Left = MinHeight;

            // Applying the defaults here means a view that never receives matching data still
            // shows the placeholder and a white title.
            SetImage();
            SetColor();
        }
        
        public override void SetPreferredSizes()
        {
            SetPreferredSize(TextLabel, 0);
            SetPreferredSize(TitleLabel, 0);
            NeedsLayoutChildren = true;
        }
        
        public override Vector2 GetParentPreferredSize()
        {
            // Height stacks both labels with an inset above and below, never less than MinHeight;
            // width follows whichever label reaches further right, plus insets on both sides.
            var height = TitleLabel.Height + TextLabel.Height + 2 * Inset;
            var width = Mathf.Max(TextLabel.Right, TitleLabel.Right) + 2 * Inset;
            var preferredHeight = Mathf.Max(MinHeight, height);

            return new Vector2(width , preferredHeight);
        }
        
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            var halfMaxImageSize = MaxImageSize / 2 + Inset;
            // The ratio shrinks the icon while the view is shorter than MinHeight, as during the
            // grow animation, and is capped at 1 above it; e.g. Height = MinHeight / 2 gives a
            // half-size icon placed half as far from the left.
            var ratio = Mathf.Min(Height / MinHeight, 1f);
            Image.Size = MaxImageSize * ratio * Vector2.one;
            Image.Center = new Vector2(halfMaxImageSize * ratio, Height / 2);

            // With both texts set, the text label sits at the top inset and the title goes
            // directly below it; when only one has text, that label is centered vertically.
            TextLabel.Top = string.IsNullOrEmpty(TitleLabel.Text) ? (Height - TextLabel.Height) / 2 : Inset;
            TitleLabel.Top = string.IsNullOrEmpty(TextLabel.Text) ? (Height - TitleLabel.Height) / 2 : TextLabel.Bottom;
        }

        public override void Set(INotificationData data)
        {
            // Data of any other type is ignored and the current content stays as it was.
            if (!(data is BasicNotificationData typedData))
            {
                return;
            }
            
            TitleLabel.Text = typedData.Title;
            TextLabel.Text = typedData.Text;
            
            SetImage(typedData.Url);
            SetColor(typedData.TitleColor);
        }

        private void SetImage(string url = null)
        {
            // A null or empty url falls back to the placeholder texture loaded from Resources,
            // with Url cleared.
            if (string.IsNullOrEmpty(url))
            {
                Image.Url = null;
                Image.Texture = Resources.Load<Texture2D>(DefaultImageUrl);
            }
            else
            {
                Image.Url = url;
            }
        }

        /// <summary>
        /// A null color, including the default passed from Initialize, falls back to white.
        /// </summary>
        private void SetColor(Color? titleColor = default) => TitleLabel.Color = titleColor ?? DefaultTitleColor;
    }
}
