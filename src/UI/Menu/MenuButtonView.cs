/*
 * Menu tile made of a round white icon button with a localized caption under it, in a fixed 90 x
 * 145 box. Clicks go to ButtonClickAction, which the owning screen assigns after creation. The
 * caption is 10 wider than the button and centred under it. SetButtonLabel decides whether the
 * caption may overflow sideways, based on its measured text width.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Menu
{
    public class MenuButtonView : UIView
    {
        private const int LabelOffset = 15;
        private const float LabelWidthOffset = 10f;

        /// <summary>
        /// This is read at click time, so it can be assigned after Initialize; while it is null a
        /// click does nothing.
        /// </summary>
        public System.Action ButtonClickAction { get; set; }

        public UIButton Button { get; private set; }
        private UILabel Label;

        protected override void Initialize()
        {
            base.Initialize();

            Button = ButtonFactory.CreateWhite(transform, null, null, ButtonSize.Large, ButtonStyle.Round);
            Button.OnClick.AddListener(() =>
            {
                ButtonClickAction?.Invoke();
            });

            Label = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            Label.name = "Label";
            Label.Color = Colors.LightGray;
            Label.Alignment = TextAnchor.UpperCenter;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The size is fixed here, and the parent row layouts do not control child size, so the
            // tile keeps it.
            Size = new Vector2(90, 145);

            Button.Layout(0.5f, 0.0f, 0.5f, 0.0f, 0, 0, 0, 0);
            Button.Image.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);

            // The label is 10 wider than the button and shifted left by half of that (5), so it
            // stays centred under the button.
            Label.Width = Button.Width + LabelWidthOffset;
            // The label takes the rest of the height: 145 minus the button height minus the 15
            // gap.
            Label.Height = Height - Button.Height - LabelOffset;
            Vector2 newLabelPosition = Label.Position;
            newLabelPosition.y = Button.Position.y + Button.Height + LabelOffset;
            newLabelPosition.x = Button.Position.x - (LabelWidthOffset / 2);
            Label.Position = newLabelPosition;

        }

        public void SetButtonIcon(Sprite icon)
        {
            Button.Image.Color = Colors.Black;
            Button.Icon = icon;
            // The icon is shown at half its sprite size, e.g. a 64 x 64 sprite becomes 32 x 32.
            Button.Image.Size = Button.Image.NativeSize / 2;
        }

        public void SetButtonLabel(string label)
        {
            Label.Text = label;
            // The overflow check measures the new text, so it must run after the text is set.
            SetOverflow();
        }

        /// <summary>
        /// Lets the label overflow horizontally if its text is narrower than 1.25 times the button width.
        /// </summary>
        private void SetOverflow()
        {
            // For example, a button 80 wide gives a threshold of 100; a caption 90 wide may
            // overflow, while one 120 wide keeps its existing wrap mode.
            if (Label.GetTrimmedSize().x < Button.Width * 1.25)
            {
                Label.HorizontalOverflow = HorizontalWrapMode.Overflow;
            }
        }
    }
}
