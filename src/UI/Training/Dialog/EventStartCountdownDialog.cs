using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog
{
	/// <summary>
	/// Countdown to the start of an online race, or of a group ride after SetGroupRide: a title and
	/// the time left, without buttons.
	/// </summary>
	public class EventStartCountdownDialog : BaseDialog
	{
		private const int Spacing = 8;

		private UILabel titleLabel;
		private UILabel countdownLabel;

		protected override void Initialize()
		{
			// Created before base.Initialize, which lays the dialog out.
			titleLabel = LabelFactory.Create(transform, I18n.Training.Get("onlineRaceCountdownDialogTitle"), 16);
			titleLabel.name = nameof(titleLabel);
			titleLabel.Color = Colors.White;
			titleLabel.Alignment = TextAnchor.MiddleCenter;

			countdownLabel = LabelFactory.Create(transform, "00:00", 32, FontTypeFace.Monospaced);
			countdownLabel.name = nameof(countdownLabel);
			countdownLabel.Color = Colors.White;
			countdownLabel.Alignment = TextAnchor.MiddleCenter;

			base.Initialize();
		}

		public void SetGroupRide()
		{
			titleLabel.Text = I18n.Training.Get("groupRideCountDownDialogTitle");
			NeedsLayoutChildren = true;
		}

		public void SetCountdownValue(string value)
		{
			countdownLabel.Text = value;
		}

		protected override Vector2 GetDialogSize()
		{
			return new Vector2(280, 96);
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			titleLabel.Size = new Vector2(Width - 2 * Spacing, 24);
			titleLabel.CenterX = Width / 2f;
			titleLabel.Top = Spacing * 2;
			countdownLabel.Size = new Vector2(Width - 2 * Spacing, 40);
			countdownLabel.CenterX = Width / 2f;
			countdownLabel.Top = titleLabel.Bottom + Spacing;
		}
	}
}
