/*
 * Adds a masked password field to the two-button dialog and supplies its title and button texts
 * through the base class's overrides; LayoutChildren places the field after the base has laid out
 * the title.
 */
using PeldaRia.UI;
using Sydenor.UI.Factories;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Dialog
{
    /// <summary>
    /// Asks for the password of a private race: a password field under the title, confirm as the
    /// main button and cancel on the right.
    /// </summary>
    public class RacePasswordDialog : TwoButtonDialog
    {
        public UIInputField PasswordInput { get; private set; }

        public string Password => PasswordInput.Text;

        protected override void Initialize()
        {
            base.Initialize();

            PasswordInput = InputFieldFactory.Create(transform);
            PasswordInput.name = "PasswordInput";
            // The password content type makes the TextMeshPro field mask the typed characters.
            PasswordInput.ContentType = TMP_InputField.ContentType.Password;
            PasswordInput.PlaceholderText = I18n.Other.Get("loginPasswordField");
        }

        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateGreen(parent, I18n.General.Get("okButton"));
        }

        protected override UIButton CreateRightButton(Transform parent)
        {
            return ButtonFactory.CreateBlue(parent, I18n.Dashboard.Get("cancelButton"));
        }

        protected override string GetDialogTitle()
        {
            return I18n.Other.Get("racePasswordDialogTitle");
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Leaves 40 of the dialog's width free and sits 10 below the title label, so it must
            // be placed after base.LayoutChildren has positioned that label.
            PasswordInput.Width = Width - 40;
            PasswordInput.Layout(0.5f, 0, 0.5f, 0, 0, dialogTitleLabel.Bottom + 10, 0, 0);
        }
    }
}
