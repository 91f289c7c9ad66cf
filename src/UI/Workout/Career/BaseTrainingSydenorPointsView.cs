/*
 * Abstract points badge made of an animated coin, a points label and a radial progress ring.
 * Subclasses supply sizes and fonts through the abstract properties, which the create methods read
 * inside Initialize. SetProgress writes the formatted points, the ring's fill and its colour, and
 * spins the coin when points rise while AllowsCoinAutoRotation is on.
 */
using Sydenor.Backend.Career;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.Career
{
	public abstract class BaseTrainingSydenorPointsView : UIView
	{
		public bool AllowsCoinAutoRotation { get; set; }

		protected UILabel pointsLabel;
		protected AnimatedSydenorCoinView coinView;
		protected UIImage progressBarImage;

		/// <summary>
		/// -1 stands for "no points shown yet", so the first SetProgress never spins the coin.
		/// </summary>
		protected int lastPoints = -1;

		protected override void Initialize()
		{
			base.Initialize();

			// Creation order sets sibling order, so the label and the ring are drawn above the
			// coin.
			coinView = CreateCoinView();
			pointsLabel = CreatePointsLabel();
			progressBarImage = CreateProgressBarImage();
		}

		public virtual void SetProgress(int points, float levelProgress, Color currentLevelColor)
		{
			// The coin spins only on an increase. For example, going from 100 to 120 spins it,
			// while a repeat of 120 or a drop does not.
			if (AllowsCoinAutoRotation && lastPoints != -1 && points > lastPoints)
			{
				RotateCoin();
			}
			lastPoints = points;

			pointsLabel.Text = CareerHelper.FormatSydenorPoints(points);

			// The ring fills clockwise from its right-hand point, so a levelProgress of 0.25
			// covers a quarter turn.
			progressBarImage.FillAmount = levelProgress;
			progressBarImage.Color = currentLevelColor;
		}

		/// <summary>
		/// Plays one loop of the coin animation. It does nothing if the coin view was never
		/// created.
		/// </summary>
		public void RotateCoin()
		{
			if (coinView != null)
			{
				coinView.Play();
			}
		}

		protected AnimatedSydenorCoinView CreateCoinView()
		{
			var coinView = UIRect.Create<AnimatedSydenorCoinView>(transform);
			coinView.name = nameof(coinView);
			coinView.Size = CoinViewSize;
			return coinView;
		}

		protected UILabel CreatePointsLabel()
		{
			var label = LabelFactory.Create(transform, PointsLabelFontSize, PointsLabelFont);
			label.name = nameof(pointsLabel);
			label.Size = PointsLabelSize;
			label.HorizontalOverflow = HorizontalWrapMode.Overflow;
			label.Alignment = TextAnchor.MiddleLeft;
			return label;
		}

		protected UIImage CreateProgressBarImage()
		{
			var diameter = ProgressBarDiameter;
			var thickness = ProgressBarThickness;
			var diameterVector = new Vector2(diameter, diameter);
			var progressBarImage = UIRect.Create<UIImage>(transform);
			progressBarImage.name = nameof(progressBarImage);
			// The colour starts clear and the fill starts at 0, so the ring stays invisible until
			// SetProgress gives it a colour.
			progressBarImage.Color = Colors.Clear;
			progressBarImage.Size = diameterVector;
			progressBarImage.Sprite = PeldaRia.Utils.UIUtils.CreateSprite(diameter, diameter, Vector4.one * (diameter / 2.0f), thickness);
			progressBarImage.ImageType = Image.Type.Filled;
			progressBarImage.FillMethod = Image.FillMethod.Radial360;
			progressBarImage.FillOrigin = (int)Image.Origin360.Right;
			progressBarImage.FillClockwise = true;
			progressBarImage.FillAmount = 0;

			return progressBarImage;
		}

		/// <summary>
		/// These values are read while base Initialize runs, so overrides must not depend on fields
		/// that a subclass sets later.
		/// </summary>
		protected abstract Vector2 CoinViewSize { get; }
		protected abstract int ProgressBarDiameter { get; }
		protected abstract float ProgressBarThickness { get; }
		protected abstract Vector2 PointsLabelSize { get; }
		protected abstract TMP_FontAsset PointsLabelFont { get; }
		protected abstract int PointsLabelFontSize { get; }
	}
}
