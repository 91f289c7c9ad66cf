/*
 * Fixed-height rounded card that asks the user to rate a workout. It holds a title, a description,
 * a status label and an interactive rating row. Rating changes from the row are routed through
 * RatingChanged, which hides the status text once a rating above zero exists and passes the value
 * on to RatingChangedAction.
 */
using PeldaRia.UI;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common;
using System;
using UnityEngine;

namespace Sydenor.UI.Workout.Activity
{
	public class FeedbackView : UIView
	{
		/// <summary>
		/// Receives every rating value that passes through RatingChanged. It may be left null.
		/// </summary>
		public Action<int> RatingChangedAction { get; set; }

		private const int ViewHeight = 72;
		UILabel titleLabel;
		UILabel descriptionLabel;
		UILabel statusLabel;
		InteractiveRatingView ratingView;

		protected override void Initialize()
		{
			base.Initialize();

			Height = ViewHeight;
			SetCornerRadius(16);
			BackgroundColor = Colors.Workouts.Surface;

			titleLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto500);
			titleLabel.name = nameof(titleLabel);
			titleLabel.Color = Colors.Workouts.White;
			titleLabel.Text = I18n.Workout.Get("rateWorkout");
			titleLabel.TrimSize();

			descriptionLabel = LabelFactory.Create(transform, 14, Fonts.Workouts.Roboto400);
			descriptionLabel.name = nameof(descriptionLabel);
			descriptionLabel.Color = Colors.Workouts.Light;
			descriptionLabel.Text = I18n.Workout.Get("rateWorkoutDescription");
			descriptionLabel.TrimSize();

			statusLabel = LabelFactory.Create(transform, 14, Fonts.Workouts.Roboto400);
			statusLabel.name = nameof(statusLabel);
			statusLabel.Color = Colors.Workouts.Light;
			statusLabel.Text = I18n.Workout.Get("noRatingYet");
			statusLabel.TrimSize();

			ratingView = UIRect.Create<InteractiveRatingView>(transform);
			ratingView.name = nameof(ratingView);
			ratingView.IconSize = new Vector2(24, 24);
			ratingView.TrimSize();
			// The rating row reports changes through RatingChanged, so the status label and the
			// outside callback stay in step.
			ratingView.RatingChangedAction = RatingChanged;
		}

		/// <summary>
		/// Any rating of 0 or below shows the status text again. The callback runs for every value,
		/// including 0.
		/// </summary>
		public void RatingChanged(int rating)
		{
			statusLabel.Hidden = rating > 0;
			RatingChangedAction?.Invoke(rating);
		}

		/// <summary>
		/// The order matters: descriptionLabel reads titleLabel.Right, and statusLabel reads
		/// ratingView.Left, so each must be laid out after the label or row it depends on.
		/// </summary>
		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			titleLabel.Layout(0, 0.5f, 0, 0.5f, 24, 0, 0, 0);
			descriptionLabel.Layout(0, 0.5f, 0, 0.5f, titleLabel.Right + 24);
			ratingView.Layout(1, 0.5f, 1, 0.5f, 0, 0, 24);
			// Width minus ratingView.Left is the distance from the rating row's left edge to this
			// view's right edge. Adding 24 keeps the status text that far clear of the row.
			statusLabel.Layout(1, 0.5f, 1, 0.5f, 0, 0, Width - ratingView.Left + 24);
		}
	}
}
