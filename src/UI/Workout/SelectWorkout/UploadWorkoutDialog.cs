/*
 * Builds a fixed 429 by 624 dialog for uploading a workout, with three captioned sections stacked
 * top to bottom: a single-line title input, a multi-line description input, and a bordered box
 * holding a small workout profile plot. Initialize creates every child once. Set then fills the
 * inputs and draws the plot from a WorkoutData. LayoutChildren places the children at fixed
 * offsets and positions the two base buttons using the bottom insets. WorkoutTitle and
 * WorkoutDescription read back the current input text.
 */
using System;
using Sydenor.Backend.Workout;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Chart;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Workout.SelectWorkout
{
	public class UploadWorkoutDialog : BaseDialog
	{
		#region Private - Constants

		private const int DialogWidth = 429;
		private const int DialogHeight = 624;

		#endregion

		#region Private - Fields

		private UILabel workoutTitleLabel;
		private UILabel workoutDescriptionLabel;
		private UILabel workoutProfileLabel;

		private UIInputField workoutTitleInput;
		private UIInputField workoutDescriptionInput;

		private UIView workoutProfileView;
		private WorkoutPlotSmall workoutProfile;

		#endregion

		#region Public - Properties

		/// <summary>
		/// Returns null instead of throwing when read before Initialize has created the input.
		/// </summary>
		public string WorkoutTitle => workoutTitleInput == null
			? null
			: workoutTitleInput.Text;

		public string WorkoutDescription => workoutDescriptionInput == null
			? null
			: workoutDescriptionInput.Text;

		#endregion

		#region BaseDialog

		protected override void Initialize()
		{
			base.Initialize();

			// titleLabel is written right after this call, so the call has to come first.
			CreateTitleLabel();

			titleLabel.Text = I18n.Workout.Get("uploadWorkout").ToUpper();
			titleLabel.TrimSize(MaxWidth - Insets.leftRight);

			workoutTitleLabel = LabelFactory.Create(
				transform,
				fontSize: 16,
				font: Fonts.Workouts.Roboto400
			);
			workoutTitleLabel.name = nameof(workoutTitleLabel);
			workoutTitleLabel.Color = Colors.Workouts.Light;
			workoutTitleLabel.Alignment = TextAnchor.MiddleLeft;
			workoutTitleLabel.Text = I18n.Workout.Get("workoutTitle");
			workoutTitleLabel.TrimSize(MaxWidth - Insets.leftRight);

			workoutTitleInput = InputFieldFactory.Workouts.Create(transform);
			workoutTitleInput.name = nameof(workoutTitleInput);
			workoutTitleInput.Size = new Vector2(DialogWidth - Insets.leftRight, 56);

			workoutDescriptionLabel = LabelFactory.Create(
				transform,
				fontSize: 16,
				font: Fonts.Workouts.Roboto400
			);
			workoutDescriptionLabel.name = nameof(workoutDescriptionLabel);
			workoutDescriptionLabel.Color = Colors.Workouts.Light;
			workoutDescriptionLabel.Alignment = TextAnchor.MiddleLeft;
			workoutDescriptionLabel.Text = I18n.Workout.Get("workoutDescription");
			workoutDescriptionLabel.TrimSize(MaxWidth - Insets.leftRight);

			workoutDescriptionInput = InputFieldFactory.Workouts.Create(transform);
			workoutDescriptionInput.name = nameof(workoutDescriptionInput);
			// Several settings together turn the shared workout input style into a 160-pixel-high
			// text area: label and placeholder aligned upper left, lines wrapped, overflow
			// truncated, and the TMP line type set to MultiLineNewline so Enter inserts a line
			// break instead of submitting.
			workoutDescriptionInput.Label.Alignment = TextAnchor.UpperLeft;
			workoutDescriptionInput.Placeholder.Alignment = TextAnchor.UpperLeft;
			workoutDescriptionInput.Label.VerticalOverflow = VerticalWrapMode.Truncate;
			workoutDescriptionInput.Label.HorizontalOverflow = HorizontalWrapMode.Wrap;
			workoutDescriptionInput.InputFieldComponent.lineType = TMP_InputField.LineType.MultiLineNewline;
			workoutDescriptionInput.Size = new Vector2(DialogWidth - Insets.leftRight, 160);

			workoutProfileLabel = LabelFactory.Create(
				transform,
				fontSize: 16,
				font: Fonts.Workouts.Roboto400
			);
			workoutProfileLabel.name = nameof(workoutProfileLabel);
			workoutProfileLabel.Color = Colors.Workouts.Light;
			workoutProfileLabel.Alignment = TextAnchor.MiddleLeft;
			workoutProfileLabel.Text = I18n.Workout.Get("workoutProfile");
			workoutProfileLabel.TrimSize(MaxWidth - Insets.leftRight);

			// Rounded, bordered container for the plot; the plot is parented to it, so its layout
			// is computed inside this 88-high box rather than the whole dialog.
			workoutProfileView = UIView.Create<UIView>(transform);
			workoutProfileView.name = nameof(workoutProfileView);
			workoutProfileView.SetCornerRadius(8);
			workoutProfileView.BackgroundColor = Colors.Workouts.Surface;
			workoutProfileView.BorderColor = Colors.Workouts.White8;
			workoutProfileView.BorderWidth = 1f;
			workoutProfileView.Size = new Vector2(DialogWidth - Insets.leftRight, 88);

			workoutProfile = UIRect.Create<WorkoutPlotSmall>(workoutProfileView.transform, nameof(workoutProfile));
			// Set passes this size to Generate, so the plot is drawn at 317 by 40.
			workoutProfile.Size = new Vector2(317f, 40f);
		}

		/// <summary>
		/// Needs Initialize to have run and workout to be non-null; it overwrites anything already
		/// typed in both inputs.
		/// </summary>
		public void Set(WorkoutData workout)
		{
			workoutTitleInput.Text = workout.Name;
			workoutDescriptionInput.Text = workout.Description;
			workoutProfile.Generate(workout, (int)workoutProfile.Width, (int)workoutProfile.Height);
		}

		public override void SetPreferredSize()
		{
			Size = new Vector2(DialogWidth, DialogHeight);
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			// Each caption sits 24 above its control: the title input spans 128 to 184, the
			// description 232 to 392 and the profile box 440 to 528, leaving the last 96 of the
			// 624 height for the buttons.
			workoutTitleLabel.Position = new Vector2(Insets.left, 104);
			workoutTitleInput.Position = new Vector2(Insets.left, 128);

			workoutDescriptionLabel.Position = new Vector2(Insets.left, 208);
			workoutDescriptionInput.Position = new Vector2(Insets.left, 232);

			workoutProfileLabel.Position = new Vector2(Insets.left, 416);
			workoutProfileView.Position = new Vector2(Insets.left, 440);

			workoutProfile.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);

			// Indexes 0 and 1 need the base dialog to hold at least two buttons; the first uses
			// the left and bottom insets, the second the right and bottom ones.
			buttons[0].Layout(0f, 1f, 0f, 1f, Insets.left, 0, 0, Insets.bottom);
			buttons[1].Layout(1f, 1f, 1f, 1f, 0, 0, Insets.right, Insets.bottom);
		}

		#endregion
	}
}
