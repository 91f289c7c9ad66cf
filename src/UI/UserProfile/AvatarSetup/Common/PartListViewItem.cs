/*
 * Extends the part-list card with a small badge on the right. The badge shows a label and is
 * visible only while the item is selected. It is laid out before the base layout, so the
 * overridden label-area methods can end the title and description 32 short of the badge's left
 * edge.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.UserProfile.AvatarSetup.Common {
    public class PartListViewItem : BasePartListViewItem {

        private UIView selectedView;
        private UILabel selectedLabel;

        protected override void Initialize() {
            base.Initialize();

            selectedView = UIRect.Create<UIView>( contentView.transform );
            selectedView.name = "selectedView";
            selectedView.BackgroundColor = Colors.Workouts.Jonquil;
            selectedView.SetCornerRadius( 4 );

            selectedLabel = LabelFactory.Create( selectedView.transform, 16 );
            selectedLabel.name = "selectedLabel";
            selectedLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            selectedLabel.VerticalOverflow = VerticalWrapMode.Overflow;
            selectedLabel.Alignment = TextAnchor.MiddleCenter;
            selectedLabel.Color = Colors.Workouts.Background;
            selectedLabel.Font = Fonts.Workouts.Roboto900;
            selectedLabel.FontSize = 14;

            // This call is repeated here on purpose. The base Initialize already called
            // UpdateSelected, but selectedView was still null at that point, so the badge was
            // skipped.
            UpdateSelected();
        }

        public void SetSelectedLabel( string text ) {
            selectedLabel.Text = text;
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren() {

            // This has to run first, because the label-area overrides read selectedView.Left
            // during the base layout.
            LayoutSelectedView();

            base.LayoutChildren();
        }

        protected override float GetMaxTitleLabelRight() {
            if ( selectedView != null ) {
                // The labels stop short of the badge's position whether or not the badge is shown,
                // since only null is checked.
                return selectedView.Left - RightInset;
            }
            return base.GetMaxTitleLabelRight();
        }

        protected override float GetMaxDescriptionLabelRight() {
            if ( selectedView != null ) {
                return selectedView.Left - RightInset;
            }
            return base.GetMaxDescriptionLabelRight();
        }

        protected override void UpdateSelected() {
            base.UpdateSelected();
            if ( selectedView != null ) {
                // The badge is shown only while the item is selected. The border styling comes
                // from the base.
                selectedView.Active = IsSelected;
            }
        }

        private void LayoutSelectedView() {
            if ( selectedView == null || selectedLabel == null ) {
                return;
            }

            selectedLabel.TrimSize();

            // The badge pads its label by 8 on each side and by 4 above and below.
            selectedView.Width = selectedLabel.Width + 16;
            selectedView.Height = selectedLabel.Height + 8;

            selectedLabel.Center = selectedView.Size / 2;

            // The badge's right edge sits 32 + 24 = 56 from the row's right edge, and it is
            // centered on the card's height.
            selectedView.Right = Width - RightInset - 24;
            selectedView.CenterY = GetContentViewHeight() / 2;
        }
    }
}
