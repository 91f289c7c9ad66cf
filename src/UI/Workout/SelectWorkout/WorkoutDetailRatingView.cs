/*
 * Detail tile showing an integer rating through a RatingView drawn with 24 by 24 icons.
 */
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.SelectWorkout
{
	public class WorkoutDetailRatingView : WorkoutDetailInfoView<int, RatingView>
	{
		public override RatingView CreateContentView()
		{
			var view = UIRect.Create<RatingView>(transform);
			view.IconSize = new Vector2(24f, 24f);
			return view;
		}
		public override void SetContent(int rating)
		{
			content.SetRating(rating);
		}
	}
}
