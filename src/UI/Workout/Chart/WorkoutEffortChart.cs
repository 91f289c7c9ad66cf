using System;
using System.Collections.Generic;
using Sydenor.Backend.Workout;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.Chart
{
	/// <summary>
	/// The workout's profile (one bar per interval, as WorkoutPlotSmall) with the ridden effort
	/// over it as a line of one-second points. Both share one scale: the highest of the targets and
	/// the ridden values. valueFunc gives an interval's target, its PrimaryValue by default.
	/// </summary>
	public class WorkoutEffortChart : UIView
	{
		private readonly List<UIView> parts = new List<UIView>();

		public void Generate(WorkoutData workout, WorkoutEffortPlotData effortData, float width, float height, Func<WorkoutIntervalData, float> valueFunc = null)
		{
			foreach (var part in parts)
			{
				Destroy(part.gameObject);
			}
			parts.Clear();
			Size = new Vector2(width, height);

			if (workout == null || workout.Intervals == null)
			{
				return;
			}
			if (valueFunc == null)
			{
				valueFunc = interval => interval.PrimaryValue;
			}

			float totalDuration = 0;
			float maxValue = 0;
			foreach (var interval in workout.Intervals)
			{
				totalDuration += interval.Duration;
				maxValue = Mathf.Max(maxValue, valueFunc(interval));
			}
			var values = effortData == null ? new List<float>() : effortData.Values;
			foreach (var value in values)
			{
				maxValue = Mathf.Max(maxValue, value);
			}
			if (totalDuration <= 0 || maxValue <= 0)
			{
				return;
			}

			float left = 0;
			foreach (var interval in workout.Intervals)
			{
				var bar = Create<UIView>(transform, "bar");
				bar.BackgroundColor = Colors.Workouts.White16;
				bar.Size = new Vector2(interval.Duration / totalDuration * width, Mathf.Max(0, valueFunc(interval)) / maxValue * height);
				bar.Position = new Vector2(left, height - bar.Height);
				left = bar.Right;
				parts.Add(bar);
			}

			float pointWidth = width / totalDuration;
			for (int i = 0; i < values.Count && i < totalDuration; i++)
			{
				var point = Create<UIView>(transform, "effort");
				point.BackgroundColor = Colors.Workouts.Jonquil;
				point.Size = new Vector2(pointWidth, 2);
				point.Position = new Vector2(i * pointWidth, height - Mathf.Max(0, values[i]) / maxValue * height);
				parts.Add(point);
			}
		}
	}
}
