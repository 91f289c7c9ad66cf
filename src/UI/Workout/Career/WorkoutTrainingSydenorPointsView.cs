/*
 * Larger badge variant. The view is a 71-unit square matching the ring diameter, the ring sits at
 * the left edge with the coin centred inside it, and the points label starts just past the ring.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.Career
{
	public class WorkoutTrainingSydenorPointsView : BaseTrainingSydenorPointsView
	{
		const float CoinSize = 49;
		const int DefaultProgressBarDiameter = 71;
		const float DefaultProgressBarThickness = 6;
		private const float LabelIndent = 8;

		protected override Vector2 CoinViewSize => new Vector2(CoinSize, CoinSize);

		protected override int ProgressBarDiameter => DefaultProgressBarDiameter;

		protected override float ProgressBarThickness => DefaultProgressBarThickness;

		protected override Vector2 PointsLabelSize => new Vector2(0, 34);

		protected override TMP_FontAsset PointsLabelFont => Fonts.Workouts.FiraSansCondensed800;

		protected override int PointsLabelFontSize => 28;

		protected override void Initialize()
		{
			base.Initialize();

			// The square covers only the ring. The label lies outside the view's bounds, and its
			// text overflows horizontally.
			Size = Vector2.one * ProgressBarDiameter;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			var halfHeight = Height * 0.5f;

			progressBarImage.Left = 0;
			progressBarImage.CenterY = halfHeight;

			// The ring is 71 wide, so the label starts at 71 + 8 = 79.
			pointsLabel.Left = progressBarImage.Right + LabelIndent;
			pointsLabel.CenterY = halfHeight;

			// The coin is placed after the ring so that it reads the ring's final centre.
			coinView.Center = progressBarImage.Center;
		}
	}
}
