/*
 * Builds a white rounded row showing a numbered badge at the left, a text label after it and an
 * optional icon at the right edge. Sizes and font size come from the subclass getters during
 * Initialize. Set fills the three parts and requests relayout, and LayoutChildren centers
 * everything vertically, using the same 24 inset for the margins and the gap. The right icon is
 * public so the owning screen can recolor it and show or hide it after Set.
 */
using NotNull = JetBrains.Annotations.NotNullAttribute;
using AiUnity.Common.Extensions;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Login.Segmentation
{
    public abstract class AutoscanCheckCardBase : UIButton
    {
        const int SideInset = 24;

        UIImageLabel iconLeft;
        UILabel answerLabel;
        public UIImage IconRight;

        protected abstract int GetViewHeight();
        protected abstract Vector2 GetLeftIconSize();
        protected abstract Vector2 GetRightIconSize();
        protected abstract int GetFontSize();

        protected override void Initialize()
        {
            base.Initialize();

            SetCornerRadius(16);
            BackgroundColor = Colors.White;
            Height = GetViewHeight();
            // The underlying Unity button component is disabled here, so the card does not take
            // clicks through it.
            ButtonComponent.enabled = false;

            iconLeft = Factories.ImageLabelFactory.Create(base.transform, GetFontSize(), Fonts.WorkSansBlack);
            iconLeft.name = nameof(iconLeft);
            iconLeft.Label.Color = Colors.Black40;
            iconLeft.BackgroundColor = Colors.Black8;
            iconLeft.Size = GetLeftIconSize();
            iconLeft.SetCornerRadius(float.MaxValue);

            answerLabel = Factories.LabelFactory.Create(base.transform, GetFontSize(), Fonts.WorkSansBlack);
            answerLabel.name = nameof(answerLabel);
            answerLabel.Color = Colors.Black;

            IconRight = UIRect.Create<UIImage>(base.transform, null);
            IconRight.name = nameof(IconRight);
            IconRight.Size = GetRightIconSize();
        }

        /// <summary>
        /// Set text for left icon, path to right icon and answer text
        /// </summary>
        /// <param name="leftIconText">Text for left icon</param>
        /// <param name="rightIconPath">Path to right icon</param>
        /// <param name="answerText">Answer text</param>
        public void Set(string leftIconText, string rightIconPath, [NotNull] string answerText)
        {
            iconLeft.Text = leftIconText;
            // Both null and empty paths take the hiding branch; only a non-empty path loads a
            // sprite and turns the icon on.
            if (rightIconPath.IsNullOrEmpty())
            {
                IconRight.Hidden = true;
            }
            else
            {
                IconRight.Sprite = Resources.Load<Sprite>(rightIconPath);
                IconRight.Active = true;
            }

            answerLabel.Text = answerText;
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Only the badge's inner label is trimmed to its text; the badge itself keeps the size
            // set in Initialize.
            iconLeft.Label.TrimSize();
            iconLeft.CenterY = Height / 2;
            iconLeft.Left = SideInset;

            answerLabel.TrimSize();
            answerLabel.CenterY = Height / 2;
            answerLabel.Left = iconLeft.Right + SideInset;

            IconRight.CenterY = Height / 2;
            IconRight.Right = Width - SideInset;
        }
    }
}
