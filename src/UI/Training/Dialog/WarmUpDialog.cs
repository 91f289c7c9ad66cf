/*
 * A training dialog for the warm-up with a small green start button, a warm-up title and no footer
 * text.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;

namespace Sydenor.UI.Training.Dialog
{
	public class WarmUpDialog : TrainingDialog
	{
		protected override UIButton CreateMainButton(UnityEngine.Transform parent)
		{
            return ButtonFactory.CreateGreen(parent, I18n.Training.Get("startButton"), null, ButtonSize.Small);
        }

		protected override string GetDialogFooterText()
		{
			return null;
		}

		protected override string GetDialogTitle()
		{
			return I18n.Training.Get("warmUpDialogTitle");
		}
	}
}
