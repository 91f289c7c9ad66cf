/*
 * Card that shows a title and a workout effort chart. Set generates the chart into the space left
 * after subtracting ChartInsets from the given size, clamping each dimension at zero, and then
 * resizes the card. LayoutChildren repeats the same clamped sizing on every layout pass and places
 * the chart at the inset offset, with the title fixed near the top-left corner.
 */
using Sydenor.Backend.Workout;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Chart;
using PeldaRia.UI;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.Activity
{
	public class WorkoutEffortView : UIView
	{
		public const int DefaultWidth = 1600;
		public const int DefaultHeight = 457;

		public Selectable SelectableComponent { get; private set; }
		private static readonly Insets ChartInsets = new Insets(32, 126, 48, 32);

		UILabel titleLabel;
		WorkoutEffortChart workoutEffortChart;

		protected override void Initialize()
		{
			base.Initialize();

			BackgroundColor = Colors.Workouts.Surface;
			SetCornerRadius(16);

			titleLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto500);
			titleLabel.name = nameof(titleLabel);
			titleLabel.Color = Colors.Workouts.Light;
			titleLabel.Alignment = TextAnchor.MiddleLeft;
			titleLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
			titleLabel.Text = I18n.Workout.Get("workoutProfile") + " / " + I18n.Workout.Get("effort").ToLower();
			titleLabel.TrimSize();
			// The height is forced to 24 after TrimSize, and horizontal overflow lets a long title
			// run past the label's width instead of wrapping.
			titleLabel.Height = 24; // overflow, expand

			workoutEffortChart = UIRect.Create<WorkoutEffortChart>(transform);
			workoutEffortChart.name = nameof(workoutEffortChart);

			// Exposed through SelectableComponent so other code can reach the card's Selectable.
			SelectableComponent = this.AddComponent<Selectable>();
		}

		/// <summary>
		/// A size smaller than the insets gives a zero chart dimension rather than a negative one.
		/// valueFunc is passed through to the chart unchanged, including when it is null.
		/// </summary>
		public void Set(WorkoutData workout, WorkoutEffortPlotData effortData, float width, float height, Func<WorkoutIntervalData, float> valueFunc = null)
		{
			float chartWidth = width - ChartInsets.leftRight;
			if (chartWidth < 0)
			{
				chartWidth = 0;
			}
			float chartHeight = height - ChartInsets.topBottom;
			if (chartHeight < 0)
			{
				chartHeight = 0;
			}

			workoutEffortChart.Generate(workout, effortData, chartWidth, chartHeight, valueFunc);
			// The card is resized only after the chart is generated, so the layout pass it
			// triggers works with a chart that already has content.
			Size = new Vector2(width, height);
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			titleLabel.Position = new Vector2(24, 16);

			workoutEffortChart.Width = Mathf.Max(0, Width - ChartInsets.leftRight);
			workoutEffortChart.Height = Mathf.Max(0, Height - ChartInsets.topBottom);
			workoutEffortChart.Position = new Vector2(ChartInsets.left, ChartInsets.top);
		}
	}
}
