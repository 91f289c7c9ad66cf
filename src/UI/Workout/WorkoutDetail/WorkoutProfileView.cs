using Sydenor.Backend.Workout;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Chart;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.WorkoutDetail
{
	/// <summary>
	/// Card with the workout's profile chart under a one-line title, before the workout is ridden
	/// (the post-workout WorkoutEffortView adds the ridden effort). It can be selected through
	/// SelectableComponent.
	/// </summary>
	public class WorkoutProfileView : UIView
	{
		private static readonly Insets ChartInsets = new Insets(32, 126, 48, 32);

		private UILabel titleLabel;
		private WorkoutEffortChart chart;

		public Selectable SelectableComponent { get; private set; }

		protected override void Initialize()
		{
			base.Initialize();

			BackgroundColor = Colors.Workouts.Surface;
			SetCornerRadius(16);

			titleLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto500);
			titleLabel.name = nameof(titleLabel);
			titleLabel.Color = Colors.Workouts.Light;
			titleLabel.Alignment = TextAnchor.MiddleLeft;
			titleLabel.Text = I18n.Workout.Get("workoutProfile");
			titleLabel.TrimSize();

			chart = UIRect.Create<WorkoutEffortChart>(transform, nameof(chart));

			SelectableComponent = this.AddComponent<Selectable>();
		}

		/// <summary>
		/// The chart gets the card size minus ChartInsets, clamped at zero.
		/// </summary>
		public void Set(WorkoutData workout, float width, float height)
		{
			chart.Generate(workout, null, Mathf.Max(0, width - ChartInsets.leftRight), Mathf.Max(0, height - ChartInsets.topBottom));
			Size = new Vector2(width, height);
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			titleLabel.Position = new Vector2(24, 16);

			chart.Width = Mathf.Max(0, Width - ChartInsets.leftRight);
			chart.Height = Mathf.Max(0, Height - ChartInsets.topBottom);
			chart.Position = new Vector2(ChartInsets.left, ChartInsets.top);
		}
	}
}
