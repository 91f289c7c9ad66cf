/*
 * Builds a rounded light-gray answer row with an icon at the left, a text label after it and a
 * chevron at the right edge, all centered vertically. Initialize creates the three children once,
 * taking the row height, icon size and font size from the subclass getters. Set later fills the
 * icon sprite and text and marks the view for relayout, and LayoutChildren then places the
 * children. Set must run after Initialize, because it writes to children that Initialize creates.
 */
using NotNull = JetBrains.Annotations.NotNullAttribute;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Login.Segmentation
{
    public abstract class AnswerButtonBase : UIButton
    {
        /// <summary>
        /// One inset serves as the icon's left margin, the gap between icon and label, and the
        /// chevron's right margin.
        /// </summary>
        const int SideInset = 24;

        const string ChevronIconPath = "Images/Icons/icon-chevron-right";

        UIImage answerIcon;
        UILabel answerLabel;
        UIImage chevronIcon;

        protected abstract int GetViewHeight();
        protected abstract int GetIconSize();
        protected abstract int GetFontSize();

        protected override void Initialize()
        {
            base.Initialize();

            Height = GetViewHeight();
            SetCornerRadius(16);
            BackgroundColor = Colors.LightGray;

            answerIcon = UIRect.Create<UIImage>(base.transform, null);
            answerIcon.name = nameof(answerIcon);
            answerIcon.Color = Colors.Black40;
            answerIcon.Size = new Vector2(GetIconSize(), GetIconSize());

            answerLabel = Factories.LabelFactory.Create(base.transform, GetFontSize(), Fonts.WorkSansBlack);
            answerLabel.name = nameof(answerLabel);
            answerLabel.Color = Colors.Black;

            chevronIcon = UIRect.Create<UIImage>(base.transform, null);
            chevronIcon.name = nameof(chevronIcon);
            chevronIcon.Sprite = Resources.Load<Sprite>(ChevronIconPath);
            chevronIcon.Size = chevronIcon.NativeSize / 2;
            chevronIcon.Color = Colors.Black;

            this.AddComponent<Sydenor.UI.Common.MouseOverPointer>();
        }

        /// <summary>
        /// Set answer image path and text
        /// </summary>
        /// <param name="iconPath">Answer icon path</param>
        /// <param name="answerText">Answer text</param>
        public void Set([NotNull] string iconPath, [NotNull] string answerText)
        {
            answerIcon.Sprite = Resources.Load<Sprite>(iconPath);
            answerLabel.Text = answerText;
            // The new text changes the label's trimmed width, which LayoutChildren recomputes when
            // this flag is set.
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            answerIcon.CenterY = Height / 2;
            answerIcon.Left = SideInset;

            answerLabel.TrimSize();
            answerLabel.CenterY = Height / 2;
            // Example for the desktop subclass, with icon size 40: the label starts at 24 + 40 +
            // 24 = 88.
            answerLabel.Left = answerIcon.Right + SideInset;

            chevronIcon.CenterY = Height / 2;
            chevronIcon.Right = Width - SideInset;
        }
    }
}
