/*
 * Shown while a training is paused: a "continue" main button, an "end training" right button, and
 * a description line placed just above the buttons, with the dialog height grown to fit that
 * description.
 */
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog
{
	public class TrainingPausedDialog : TwoButtonDialog
	{
		private const int Spacing = 4;

        private UILabel descriptionLabel;

        protected override void Initialize()
		{
            // descriptionLabel is built ahead of base.Initialize so that it already exists for
            // GetDialogSize and LayoutChildren whenever the base class calls them.
            descriptionLabel = LabelFactory.Create(transform, 12);
            descriptionLabel.name = nameof(descriptionLabel);
            descriptionLabel.Text = I18n.Training.Get("trainingPausedDialogDescription");
			descriptionLabel.Color = Colors.White;

			base.Initialize();
		}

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
			return I18n.Training.Get("trainingPausedDialogTitle");
		}

		protected override Vector2 GetDialogSize()
		{
			// Trimmed to 348 pixels, 20 less than the 368-pixel dialog width.
			descriptionLabel.TrimSize(348);

			// The height grows with the description: a 30-pixel description gives 95 + 30 + 4 =
			// 129.
			return new Vector2(368, 95 + descriptionLabel.Height + Spacing);
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			// The description sits 8 pixels above the buttons and shares the title's horizontal
			// center.
			descriptionLabel.Bottom = MainButton.Top - Spacing * 2;
            descriptionLabel.CenterX = dialogTitleLabel.CenterX;
		}
	}
}
