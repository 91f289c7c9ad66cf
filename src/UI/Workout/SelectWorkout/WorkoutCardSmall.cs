/*
 * Renders one small 364 by 176 workout card, or a faded placeholder when Set receives null.
 * Initialize creates a wrapped title, caption and value labels for duration and TSS, and a thin
 * profile plot. Set fills them, draws the plot and relays out at once. The TSS caption and value
 * are created and filled but hidden from the start, so only the duration column shows.
 */
using Sydenor.Backend.Workout;
using Sydenor.UI.Workout.Chart;
using Sydenor.UI.Workout.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using UnityEngine;

namespace Sydenor.UI.Workout.SelectWorkout
{
	public class WorkoutCardSmall : WorkoutCardBase
	{
		public const float CardWidth = 364;
		public const float CardHeight = 176;

		#region UICard

		public override Color BackgroundBorderColor => Colors.Workouts.White24;
		public override Color ForegroundBorderColor => Colors.Workouts.White16;
		public override float BorderThickness => 1f;

		#endregion

		#region Private - Fields

		private UILabel titleLabel;

		private UILabel durationLabel;
		private UILabel durationValueLabel;

		private UILabel tssLabel;
		private UILabel tssValueLabel;

		private WorkoutPlotSmall plot;

		#endregion

		#region BaseWorkoutCard

		protected override void Initialize()
		{
			base.Initialize();
			// Size is set first because the plot's size below is derived from Width: 364 minus 48
			// gives 316 by 32.
			Size = new Vector2(CardWidth, CardHeight);

			titleLabel = LabelFactory.Create(
				foreground.transform,
				fontSize: 24,
				font: Fonts.Workouts.BarlowCondensed500
			);
			titleLabel.name = nameof(titleLabel);
			titleLabel.Alignment = TextAnchor.MiddleLeft;
			titleLabel.VerticalOverflow = VerticalWrapMode.Truncate;
			titleLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
			titleLabel.Color = Colors.Workouts.White;

			durationLabel = LabelFactory.Create(
				foreground.transform,
				I18n.Workout.Get("duration"),
				14,
				Fonts.Workouts.Roboto400
			);
			durationLabel.name = nameof(durationLabel);
			durationLabel.Alignment = TextAnchor.MiddleLeft;
			durationLabel.Color = Colors.Workouts.Light;

			tssLabel = LabelFactory.Create(
				foreground.transform,
				I18n.Other.Get("activityDetailTSSLabel"),
				14,
				Fonts.Workouts.Roboto400
			);
			tssLabel.name = nameof(tssLabel);
			tssLabel.Alignment = TextAnchor.MiddleLeft;
			tssLabel.Color = Colors.Workouts.Light;

			durationValueLabel = LabelFactory.Create(
				foreground.transform,
				fontSize: 16,
				font: Fonts.Workouts.Roboto700
			);
			durationValueLabel.name = nameof(durationValueLabel);
			durationValueLabel.Alignment = TextAnchor.MiddleLeft;
			durationValueLabel.Color = Colors.Workouts.White;

			tssValueLabel = LabelFactory.Create(
				foreground.transform,
				fontSize: 16,
				font: Fonts.Workouts.Roboto700
			);
			tssValueLabel.name = nameof(tssValueLabel);
			tssValueLabel.Alignment = TextAnchor.MiddleLeft;
			tssValueLabel.Color = Colors.Workouts.White;

			tssLabel.Hidden = true;
			tssValueLabel.Hidden = true;

			plot = UIRect.Create<WorkoutPlotSmall>(foreground.transform, nameof(plot));
			plot.Size = new Vector2(Width - 48f, 32f);
		}

		public override void Set(WorkoutData workout, int index)
		{
			isPlaceholder = workout == null;

			if(isPlaceholder)
			{
				var c = PlaceholderColor;
				// Same fade as the large card: alpha drops 0.15 per index, so index 4 gives 0.4
				// and index 7 onward is fully transparent.
				c.a = Mathf.Clamp01(1f - index * 0.15f);
				BackgroundColor = c;
				BorderWidth = 0f;
				foreground.Hidden = true;
			}
			else
			{
				BackgroundColor = Colors.Workouts.Black;
				BorderWidth = BorderThickness;
				foreground.Hidden = false;

				titleLabel.Text = workout.Name;
				durationValueLabel.Text = TimeFormatter.Format(workout.Duration, TimeFormat.Style1);
				tssValueLabel.Text = TssFormatter.Format(workout.Tss, UnitFormat.Style1);
				// Drawn at the plot's current integer size, 316 by 32 unless the card has been
				// resized.
				plot.Generate(workout, (int)plot.Width, (int)plot.Height);

				NeedsLayoutChildren = true;
				LayoutChildrenIfNeeded();
			}

			if(mouseOverPointer != null)
			{
				mouseOverPointer.enabled = !isPlaceholder;
			}
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			// The title box is fixed at 284 by 30, so long names wrap inside it and anything below
			// is truncated.
			titleLabel.Size = new Vector2(284, 30);
			titleLabel.Position = new Vector2(24, 24);

			durationLabel.TrimSize();
			durationLabel.Position = new Vector2(24, 64);

			durationValueLabel.TrimSize();
			durationValueLabel.Position = new Vector2(24, 84);

			tssLabel.TrimSize();
			// The TSS column starts at x 113, 89 to the right of the duration column, with
			// captions at y 64 and values 20 below.
			tssLabel.Position = new Vector2(113, 64);

			tssValueLabel.TrimSize();
			tssValueLabel.Position = new Vector2(113, 84);

			// Width is refreshed before anchoring so the plot follows the card width and sits 24
			// above the bottom edge, centred horizontally.
			plot.Width = Width - 48f;
			plot.Layout(0.5f, 1f, 0.5f, 1f, 0, 0, 0, 24f);
		}

		#endregion
	}
}
