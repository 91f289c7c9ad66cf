/*
 * Info card that shows a bold text value below the base card's title.
 */
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.UserProfile.Info
{
    public class LabelInfoView : BaseInfoView {
        private UILabel valueLabel;
        
        protected override void Initialize() {
            base.Initialize();
            
            valueLabel = Factories.LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            valueLabel.name = "valueLabel";
            valueLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            valueLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            valueLabel.Alignment = TextAnchor.MiddleLeft;
            valueLabel.Font = Fonts.Workouts.Roboto700;
            valueLabel.FontSize = 24.0f;
            valueLabel.Color = Colors.Workouts.White;
        }

        public void SetValue(string value)
        {
            valueLabel.Text = value;
            // New text can change the label's size, so layout must run again.
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren() {
            base.LayoutChildren();
            
            valueLabel.TrimSize();
            valueLabel.Width = Width - HorizontalInset * 2;
            valueLabel.Left = HorizontalInset;
            // Centers the value between the title's bottom and a point half an inset above the
            // card's bottom. Example: title bottom 40, height 88 and inset 16 give (40 + 80) / 2 =
            // 60.
            valueLabel.CenterY = (titleLabel.Bottom + Height - VerticalInset / 2) / 2;
        }
    }
}
