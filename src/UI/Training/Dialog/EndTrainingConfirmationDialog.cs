using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog
{
    /// <summary>
    /// Asks before ending a ride: the main button continues, the right button ends the training.
    /// </summary>
    public class EndTrainingConfirmationDialog : TwoButtonDialog
    {
        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateGreen(parent, I18n.Training.Get("continueButton"));
        }

        protected override UIButton CreateRightButton(Transform parent)
        {
            return ButtonFactory.CreateOrange(parent, I18n.Training.Get("endTrainingButton"));
        }

        protected override string GetDialogTitle()
        {
            return I18n.Training.Get("endTrainingConfirmationDialogTitle");
        }
    }
}
