/*
 * Detail tile whose content is a small workout plot, generated from a WorkoutData at the tile's
 * content size, 150 by 24 for the default 190-wide tile.
 */
using Sydenor.Backend.Workout;
using Sydenor.UI.Workout.Chart;
using PeldaRia.UI;

namespace Sydenor.UI.Workout.SelectWorkout
{
	public class WorkoutDetailChartView : WorkoutDetailInfoView<WorkoutData, WorkoutPlotSmall>
	{
		#region Public - Methods

		public override WorkoutPlotSmall CreateContentView()
		{
			return UIRect.Create<WorkoutPlotSmall>(transform);
		}

		public override void SetContent(WorkoutData workout)
		{
			content.Generate(workout, ContentWidth, ContentHeight);
		}

		#endregion
	}
}
