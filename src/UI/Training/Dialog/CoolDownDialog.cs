using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog
{
	public class CoolDownDialog : TrainingDialog
	{
		protected override UIButton CreateMainButton(Transform parent)
		{
            // Small so it fits the fixed 68 minimum action slot, like the warm-up's start button.
            return ButtonFactory.CreateOrange(parent, I18n.Training.Get("finishButton"), null, ButtonSize.Small);
        }

		protected override string GetDialogFooterText()
		{
			return I18n.Training.Get("cooldownDialogFooter");
		}

		protected override string GetDialogTitle()
		{
			return I18n.Training.Get("cooldownDialogTitle");
		}
	}
}
