/*
 * Modal two-button dialog that confirms a language change. It has a green OK main button and an
 * orange No right button. Its title is the localized prompt formatted with the pending language.
 * SetLanguage stores that language and rewrites the title at once.
 */
using Sydenor.UI.Factories;
using Sydenor.UI.Dialog;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Menu.Settings
{
    public class LanguageChangeTwoButtonDialog : TwoButtonDialog
    {
        private string newLanguage;

        protected override void Initialize()
        {
            base.Initialize();
            Modal = true;
        }

        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateGreen(parent, I18n.General.Get("okButton"), null, ButtonSize.Plain, ButtonStyle.Plain);
        }

        protected override UIButton CreateRightButton(Transform parent)
        {
            return ButtonFactory.CreateOrange(parent, I18n.General.Get("noButton"), null, ButtonSize.Plain, ButtonStyle.Plain);
        }

        protected override string GetDialogTitle()
        {
            // Until SetLanguage has run, newLanguage is still null when the prompt is formatted.
            return I18n.General.Get("changeLanguagePrompt", newLanguage);
        }

        public void SetLanguage(string language)
        {
            newLanguage = language;
            // The title label is rewritten here, so a dialog already on screen shows the new
            // language at once.
            dialogTitleLabel.Text = GetDialogTitle();
        }
    }
}
