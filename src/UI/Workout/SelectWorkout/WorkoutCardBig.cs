/*
 * Renders one large 1024 by 400 workout card, or a faded empty placeholder when Set receives null.
 * Initialize builds the title, a wrapped description and three detail tiles on the foreground
 * layer. Set fills them and forces an immediate relayout, and LayoutChildren places the tiles in a
 * row below the description. The profile tile's footnote is a min-max range of the intervals'
 * primary values plus the unit for the workout type.
 */
using System;
using System.Linq;
using Sydenor.Backend.Workout;
using Sydenor.UI.Workout.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using UnityEngine;

namespace Sydenor.UI.Workout.SelectWorkout
{
	public class WorkoutCardBig : WorkoutCardBase
	{
		#region UICard

		public override Color BackgroundBorderColor => Colors.Workouts.White24;
		public override Color ForegroundBorderColor => Colors.Workouts.White16;
		public override float BorderThickness => 1f;

		#endregion

		#region Private - Constants

		private const int InfoViewsSpacing = 16;

		#endregion

		#region Public - Constants

		public const int CardWidth = 1024;
		public const int CardHeight = 400;

		#endregion

		#region Private - Fields

		private UILabel titleLabel;
		private UILabel descriptionLabel;

		private WorkoutDetailLabelView workoutDurationView;
		private WorkoutDetailChartView workoutChartView;
		private WorkoutDetailLabelView workoutTssView;

		#endregion

		#region BaseWorkoutCard

		protected override void Initialize()
		{
			base.Initialize();
			Size = new Vector2(CardWidth, CardHeight);
			titleLabel = LabelFactory.Create(
				foreground.transform,
				fontSize: 56,
				font: Fonts.Workouts.BarlowCondensed500
			);
			titleLabel.name = nameof(titleLabel);
			titleLabel.Color = Colors.Workouts.White;
			titleLabel.Alignment = TextAnchor.MiddleLeft;

			descriptionLabel = LabelFactory.Create(
				foreground.transform,
				fontSize: 18,
				font: Fonts.Workouts.Roboto400
			);
			descriptionLabel.VerticalOverflow = VerticalWrapMode.Truncate;
			descriptionLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
			descriptionLabel.name = nameof(descriptionLabel);
			descriptionLabel.Color = Colors.Workouts.Light;
			descriptionLabel.Alignment = TextAnchor.MiddleLeft;

			workoutDurationView = UIView.Create<WorkoutDetailLabelView>(foreground.transform);
			workoutDurationView.name = nameof(workoutDurationView);

			workoutChartView = UIView.Create<WorkoutDetailChartView>(foreground.transform);
			workoutChartView.name = nameof(workoutChartView);

			workoutTssView = UIView.Create<WorkoutDetailLabelView>(foreground.transform);
			workoutTssView.name = nameof(workoutTssView);
		}

		public override void Set(WorkoutData workout, int index)
		{
			isPlaceholder = workout == null;

			if(isPlaceholder)
			{
				var c = PlaceholderColor;
				// Placeholders fade with their position: index 0 gives alpha 1, index 2 gives 0.7,
				// index 6 gives 0.1, and index 7 or later clamps to 0.
				c.a = Mathf.Clamp01(1f - index * 0.15f);
				BackgroundColor = c;
				BorderWidth = 0f;
				// Hiding the foreground keeps the previous workout's text out of view, since the
				// labels are not cleared.
				foreground.Hidden = true;
			}
			else
			{
				BackgroundColor = Colors.Workouts.Black;
				BorderWidth = BorderThickness;
				foreground.Hidden = false;

				titleLabel.Text = workout.Name;
				descriptionLabel.Text = workout.Description;

				workoutDurationView.SetTitles(I18n.Workout.Get("duration"), I18n.Workout.Get("withoutCooldownLabel"));
				workoutDurationView.SetContent(TimeFormatter.Format(workout.Duration, TimeFormat.Style1));

				workoutChartView.SetTitles(I18n.Workout.Get("profile"), CreateMinMaxLabel(workout.Intervals, workout.Type));
				workoutChartView.SetContent(workout);

				workoutTssView.SetTitles(I18n.Workout.Get("tss").ToUpper(), I18n.Workout.Get("trainingStressScore"));
				workoutTssView.SetContent(TssFormatter.Format(workout.Tss, UnitFormat.Style1));
				// The TSS tile is still filled but stays hidden, so only the duration and profile
				// tiles show.
				workoutTssView.Hidden = true;

				// Flagging and then laying out at once lets the title trim to its new text
				// straight away.
				NeedsLayoutChildren = true;
				LayoutChildrenIfNeeded();
			}

			// Placeholders get no hover pointer; the null check covers a card whose
			// mouseOverPointer is unset.
			if(mouseOverPointer != null)
			{
				mouseOverPointer.enabled = !isPlaceholder;
			}
		}

		/// <summary>
		/// Example: primary values 120, 250 and 180 give "120 - 250" followed by the formatted
		/// unit. A null list makes Min throw, and so does an empty one when PrimaryValue is a
		/// non-nullable number.
		/// </summary>
		private string CreateMinMaxLabel(System.Collections.Generic.List<WorkoutIntervalData> intervalData, WorkoutType workoutType)
		{
			var min = intervalData.Min(id => id.PrimaryValue);
			var max = intervalData.Max(id => id.PrimaryValue);
			return string.Format("{0} - {1} {2}", min, max, UnitFormatter.FormatUnit(WorkoutHelper.GetUnitFormatter(workoutType).Unit));
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			titleLabel.TrimSize(Width - 96);
			titleLabel.Left = 56;
			titleLabel.CenterY = 84;

			descriptionLabel.Size = new Vector2(760, 72);
			descriptionLabel.Position = new Vector2(56, 136);

			// Tiles are 190 wide with 16 between them: the description ends at 208, so the row
			// starts at 232, and the tiles span 56-246, 262-452 and 468-658.
			workoutDurationView.Left = 56;
			workoutDurationView.Top = descriptionLabel.Bottom + 24;

			workoutChartView.Left = workoutDurationView.Right + 16;
			workoutChartView.Top = workoutDurationView.Top;

			workoutTssView.Left = workoutChartView.Right + 16;
			workoutTssView.Top = workoutDurationView.Top;
		}

		#endregion
	}
}
