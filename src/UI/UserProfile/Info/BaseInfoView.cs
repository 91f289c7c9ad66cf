/*
 * Base for small titled info cards: a rounded 224×88 surface with a wrapping title inset 24 units
 * horizontally and 16 vertically. Subclasses add a value element and place it below the title in
 * their own LayoutChildren, after calling this one.
 */
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.UserProfile.Info
{
    public class BaseInfoView : UIView {
        protected const float ReferenceWidth = 224;
        protected const float ReferenceHeight = 88;
        protected const float HorizontalInset = 24;
        protected const float VerticalInset = 16;

        protected UILabel titleLabel;

        protected override void Initialize() {
            base.Initialize();

            BackgroundColor = Colors.Workouts.Surface;
            // The vertical inset also serves as the corner radius.
            SetCornerRadius(VerticalInset);
            
            titleLabel = Factories.LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            titleLabel.name = "titleLabel";
            titleLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            titleLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            titleLabel.Alignment = TextAnchor.MiddleLeft;
            titleLabel.Font = Fonts.Workouts.Roboto500;
            titleLabel.FontSize = 18.0f;
            titleLabel.Color = Colors.Workouts.Light;
            
            Size = new Vector2(ReferenceWidth, ReferenceHeight);
        }
        
        public void SetTitle(string title)
        {
            titleLabel.Text = title;
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            
            // TrimSize fits the label to its text, then the width is set to the card width minus
            // both horizontal insets.
            titleLabel.TrimSize();
            titleLabel.Width = Width - HorizontalInset * 2;
            titleLabel.Position = new Vector2(HorizontalInset, VerticalInset);
        }
    }
}
