/*
 * Asks whether to skip the tutorial, with "yes" on the main green button and "no" on the orange
 * right button.
 */
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;

namespace Sydenor.UI.Training.Dialog
{
	public class SkipTutorialDialog : TwoButtonDialog
	{
		protected override UIButton CreateMainButton(UnityEngine.Transform parent)
		{
            return ButtonFactory.CreateGreen(parent, I18n.General.Get("yesButton"));
        }

        protected override UIButton CreateRightButton(UnityEngine.Transform parent)
		{
            return ButtonFactory.CreateOrange(parent, I18n.General.Get("noButton"));
        }

		protected override string GetDialogTitle()
		{
			return I18n.Training.Get("skipTutorialDialogTitle");
		}
	}
}
