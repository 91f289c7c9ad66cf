using PeldaRia.UI;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Dialog
{
    /// <summary>
    /// Base for dialogs that only inform: a title, a description under it and one OK button that
    /// hides the dialog and then runs MainButtonClickAction. Subclasses supply the texts.
    /// </summary>
    public abstract class InfoDialog : BaseDialog
    {
        protected UILabel titleTextLabel;
        protected UILabel descriptionLabel;

        protected override void Initialize()
        {
            base.Initialize();

            titleTextLabel = LabelFactory.Create(transform, GetTitleText(), 16, FontTypeFace.Proportional);
            titleTextLabel.name = "titleTextLabel";

            descriptionLabel = LabelFactory.Create(transform, GetDescriptionText(), 14, FontTypeFace.Proportional);
            descriptionLabel.name = "descriptionLabel";
            descriptionLabel.EnableWordWrapping = true;

            MainButton = CreateMainButton(transform);
            MainButton.name = "MainButton";
            MainButton.OnClick.AddListener(() =>
            {
                // A dialog covered by another one does not react.
                if (!IsOnTop())
                {
                    return;
                }
                Hide();
                MainButtonClickAction?.Invoke();
            });
            SetDialogColors();
        }

        protected abstract string GetTitleText();

        protected abstract string GetDescriptionText();

        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateBlue(parent, I18n.General.Get("okButton"));
        }

        protected override void SetDialogColors()
        {
            base.SetDialogColors();
            var textColor = Modal ? Colors.Black : Colors.White;
            if (titleTextLabel != null)
            {
                titleTextLabel.Color = textColor;
                descriptionLabel.Color = textColor;
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            var textWidth = Width - Insets.left - Insets.right;
            titleTextLabel.TrimSize(textWidth);
            titleTextLabel.Layout(0.5f, 0, 0.5f, 0, 0, Insets.top, 0, 0);

            MainButton.Layout(0.5f, 1, 0.5f, 1, 0, 0, 0, Insets.bottom);

            // The description fills the space between the title and the button.
            descriptionLabel.Size = new Vector2(textWidth, Mathf.Max(0, MainButton.Top - titleTextLabel.Bottom - 2 * Spacing));
            descriptionLabel.Layout(0.5f, 0, 0.5f, 0, 0, titleTextLabel.Bottom + Spacing, 0, 0);
        }
    }
}
