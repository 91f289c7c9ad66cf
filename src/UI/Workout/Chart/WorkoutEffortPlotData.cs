using System.Collections.Generic;

namespace Sydenor.UI.Workout.Chart
{
	/// <summary>
	/// What the rider rode over a workout, for the effort chart: one value a second from the start,
	/// in the unit of the workout's interval targets.
	/// </summary>
	public class WorkoutEffortPlotData
	{
		public List<float> Values = new List<float>();
	}
}
