using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog
{
    /// <summary>
    /// Warns before leaving an online race: the main button exits anyway, the right button stays
    /// in the race.
    /// </summary>
    public class EndOnlineRaceConfirmationDialog : TwoButtonDialog
    {
        protected override UIButton CreateMainButton(Transform parent)
        {
            return ButtonFactory.CreateOrange(parent, I18n.Training.Get("exitAnywayButton"));
        }

        protected override UIButton CreateRightButton(Transform parent)
        {
            return ButtonFactory.CreateGreen(parent, I18n.Training.Get("continueButton"));
        }

        protected override string GetDialogTitle()
        {
            return I18n.Training.Get("doNotExitRaceTitle");
        }
    }
}
