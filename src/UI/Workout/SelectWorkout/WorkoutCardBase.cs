/*
 * Shared base for workout cards: subclasses set isPlaceholder in Set and draw placeholders in the
 * common surface colour.
 */
using Sydenor.Backend.Workout;
using Sydenor.UI.Workout.Common;
using UnityEngine;

namespace Sydenor.UI.Workout.SelectWorkout
{
	public abstract class WorkoutCardBase : UICard
	{
		#region Private - Fields

		protected bool isPlaceholder;

		#endregion

		#region Abstract

		public abstract void Set(WorkoutData workout, int index);

		#endregion

		#region Public - Properties

		public bool IsPlaceholder => isPlaceholder;
		protected static Color PlaceholderColor => Colors.Workouts.Surface;

		#endregion
	}
}
