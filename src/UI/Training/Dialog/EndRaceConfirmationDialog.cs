using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog
{
    /// <summary>
    /// Asks before ending a race: the main button continues, the right button ends the race. Group
    /// rides and time trials switch the title and the right button's caption to their own wording.
    /// </summary>
    public class EndRaceConfirmationDialog : TwoButtonDialog
    {
        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateGreen(parent, I18n.Training.Get("continueButton"));
        }

        protected override UIButton CreateRightButton(Transform parent)
        {
            return ButtonFactory.CreateOrange(parent, I18n.Training.Get("endRaceButton"));
        }

        protected override string GetDialogTitle()
        {
            return I18n.Training.Get("endRaceConfirmationDialogTitle");
        }

        public void SetGroupRideMode()
        {
            SetTexts("endGroupRideConfirmationDialogTitle", "endGroupRideButton");
        }

        public void SetTimeTrialMode()
        {
            SetTexts("endTimeTrialConfirmationDialogTitle", "endTimeTrialButton");
        }

        private void SetTexts(string titleKey, string buttonKey)
        {
            dialogTitleLabel.Text = I18n.Training.Get(titleKey);
            RightButton.Text = I18n.Training.Get(buttonKey);
            NeedsLayoutChildren = true;
        }
    }
}
