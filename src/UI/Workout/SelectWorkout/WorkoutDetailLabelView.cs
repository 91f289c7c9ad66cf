/*
 * Detail tile showing a single bold 24-point text value; ContentHeight is 30 instead of 24, and
 * one SetContent overload also recolours the text before setting it.
 */
using Sydenor.UI.Workout.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Workout.SelectWorkout
{
	public class WorkoutDetailLabelView : WorkoutDetailInfoView<string, UILabel>
	{
		#region WorkoutDetailInfoView

		protected override int ContentHeight => 30;

		public override UILabel CreateContentView()
		{
			var label = LabelFactory.Create(transform, fontSize: 24, font: Fonts.Workouts.Roboto700);
			label.Color = Colors.Workouts.White;
			label.Alignment = TextAnchor.MiddleLeft;
			return label;
		}

		public override void SetContent(string text)
		{
			content.Text = text;
		}

		public void SetContent(string text, Color color)
		{
			content.Color = color;
			content.Text = text;
		}

		#endregion
	}
}
