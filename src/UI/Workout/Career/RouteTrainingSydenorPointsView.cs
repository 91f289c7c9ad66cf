/*
 * Compact, right-aligned badge variant with a black rounded background placed behind the content.
 * SetProgress trims the label to its new text and requests a layout. LayoutChildren then sizes the
 * background to fit the label and lays the coin, ring and label out from right to left.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Workout.Career
{
	public class RouteTrainingSydenorPointsView : BaseTrainingSydenorPointsView
	{
		const float DefaultHeight = 44;
		const float HorizontalInset = 8.5f;
		const float HorizontalSpacer = 10;

		const float CoinSize = 28;
		const int DefaultProgressBarDiameter = 40;
		const float DefaultProgressBarThickness = 3;

		protected override Vector2 CoinViewSize => new Vector2(CoinSize, CoinSize);

		protected override int ProgressBarDiameter => DefaultProgressBarDiameter;

		protected override float ProgressBarThickness => DefaultProgressBarThickness;

		protected override Vector2 PointsLabelSize => Vector2.zero;

		protected override TMP_FontAsset PointsLabelFont => Fonts.WorkSansBold;

		protected override int PointsLabelFontSize => 19;

		UIView backgroundView;

		protected override void Initialize()
		{
			base.Initialize();

			// Only the height is fixed. Layout anchors everything to Width, so the content grows
			// leftwards from the right edge.
			Size = new Vector2(0, DefaultHeight);

			// Background
			backgroundView = UIRect.Create<UIView>(transform);
			backgroundView.BackgroundColor = Colors.Black;
			backgroundView.Height = Height;
			backgroundView.SetCornerRadius(float.MaxValue);
			// The background is created after the base class's elements, so it is moved first to
			// be drawn behind them.
			backgroundView.SetAsFirstSibling();
		}

		public override void SetProgress(int points, float levelProgress, Color currentLevelColor)
		{
			base.SetProgress(points, levelProgress, currentLevelColor);

			pointsLabel.TrimSize();
			// A new number can change the label's width, so the background width and the positions
			// must be recomputed.
			NeedsLayoutChildren = true;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			// For example, with a label 50 wide: 8.5 + 8.5 + 10 + 40 + 50 gives a background 117
			// wide.
			backgroundView.Width = HorizontalInset + HorizontalInset + HorizontalSpacer + progressBarImage.Width + pointsLabel.Width;

			var halfHeight = Height * 0.5f;

			backgroundView.Right = Width;

			coinView.CenterY = halfHeight;
			coinView.Right = Width - HorizontalInset;

			progressBarImage.Center = coinView.Center;

			pointsLabel.CenterY = halfHeight;
			// The 28-wide coin sits 8.5 from the right, and the 40-wide ring is centred on it, so
			// the ring ends 2.5 from the right. The label's right edge is therefore 52.5 from the
			// right, and 14.5 of background remains to the label's left.
			pointsLabel.Right = progressBarImage.Left - HorizontalSpacer;
		}
	}
}
