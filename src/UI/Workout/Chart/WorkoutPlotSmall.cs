using System.Collections.Generic;
using Sydenor.Backend.Workout;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Chart
{
	/// <summary>
	/// Small profile chart of a workout: one bar per interval, as wide as its share of the total
	/// duration and as high as its target relative to the highest target, standing on the bottom
	/// edge. Generate builds the bars for a given pixel size; they don't follow later resizes.
	/// </summary>
	public class WorkoutPlotSmall : UIView
	{
		private readonly List<UIView> bars = new List<UIView>();

		/// <summary>
		/// A workout without intervals, or one whose intervals last nothing, gives no bars.
		/// </summary>
		public void Generate(WorkoutData workout, int width, int height)
		{
			foreach (var bar in bars)
			{
				Destroy(bar.gameObject);
			}
			bars.Clear();

			if (workout == null || workout.Intervals == null)
			{
				return;
			}

			float totalDuration = 0;
			float maxValue = 0;
			foreach (var interval in workout.Intervals)
			{
				totalDuration += interval.Duration;
				maxValue = Mathf.Max(maxValue, interval.PrimaryValue);
			}
			if (totalDuration <= 0 || maxValue <= 0)
			{
				return;
			}

			float left = 0;
			foreach (var interval in workout.Intervals)
			{
				var bar = Create<UIView>(transform, "bar");
				bar.BackgroundColor = Colors.Workouts.Light;
				bar.Size = new Vector2(interval.Duration / totalDuration * width, Mathf.Max(0, interval.PrimaryValue) / maxValue * height);
				bar.Position = new Vector2(left, height - bar.Height);
				left = bar.Right;
				bars.Add(bar);
			}
		}
	}
}
