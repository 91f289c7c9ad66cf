/*
 * Card for the user's current career level. The logo sits on the left, followed by the level name
 * in the level's color and then the level number, with the date the level was reached underneath.
 * Set fills every child at once and requests a relayout. LayoutChildren scales the two large fonts
 * with width and narrows the name so the number still fits before the right inset. The logo stays
 * blank in the card color until its texture loads.
 */
using System;
using Sydenor.Backend.Career;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career
{
	public class CurrentCareerLevelView: UIView
	{
		public const int ReferenceWidth = 784;
		public const int ReferenceHeight = 240;

		private const int LogoSize = 160;
		private const int SideInset = 40;

		private const int ReferenceCareerLevelFontSize = 56;

		private UICachedRawImageView careerLevelImage;
		private UILabel careerLevelNameLabel;
		private UILabel careerLevelLabel;
		private UILabel careerInfoLabel;

		protected override void Initialize()
		{
			base.Initialize();

			Size = new Vector2(ReferenceWidth, ReferenceHeight);
			SetCornerRadius(16);
			BackgroundColor = Colors.Workouts.Surface;

			careerLevelImage = UIRect.Create<UICachedRawImageView>(transform);
			careerLevelImage.name = nameof(careerLevelImage);
			careerLevelImage.Size = new Vector2(LogoSize, LogoSize);
			careerLevelImage.Loaded = UpdateCareerLevelImageColor;
			UpdateCareerLevelImageColor();
			
			careerLevelNameLabel = LabelFactory.Create(transform, ReferenceCareerLevelFontSize, Fonts.Workouts.BarlowCondensed500);
			careerLevelNameLabel.name = nameof(careerLevelNameLabel);
			careerLevelNameLabel.Alignment = TextAnchor.MiddleLeft;
			careerLevelNameLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
			
			careerLevelLabel = LabelFactory.Create(transform, ReferenceCareerLevelFontSize, Fonts.Workouts.BarlowCondensed500);
			careerLevelLabel.name = nameof(careerLevelLabel);
			careerLevelLabel.Color = Colors.Workouts.White;
			careerLevelLabel.Alignment = TextAnchor.MiddleCenter;
			
			careerInfoLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto500);
			careerInfoLabel.name = nameof(careerInfoLabel);
			careerInfoLabel.Color = Colors.Workouts.White;
			careerInfoLabel.Alignment = TextAnchor.MiddleLeft;
			careerInfoLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
		}

		public void Set(string logoUrl, string levelName, int level, Color levelColor, DateTime? completionDateUtc)
		{
			careerLevelImage.Url = logoUrl;
			UpdateCareerLevelImageColor();

			careerLevelNameLabel.Text = levelName;
			careerLevelNameLabel.Color = levelColor;
			
			careerLevelLabel.Text = level.ToString();

			// Without a completion date the info line is emptied rather than hidden.
			if (completionDateUtc.HasValue)
			{
				string completionDateFormat = CareerHelper.FormatDate(completionDateUtc.Value);
				careerInfoLabel.Text = string.Format(I18n.Other.Get("careerLevelReachedOn"), completionDateFormat);
			}
			else
			{
				careerInfoLabel.Text = "";
			}
			
			NeedsLayoutChildren = true;
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			careerLevelImage.Left = SideInset;
			careerLevelImage.CenterY = Height / 2;

			// The font scales with width relative to 784 but stays between half and full size: 784
			// gives 56, 392 gives 28, and narrower cards stay at 28.
			int careerLevelFontSize = (int) (Mathf.Clamp(Width / (float) ReferenceWidth, 0.5f, 1) * ReferenceCareerLevelFontSize);
			careerLevelLabel.FontSize = careerLevelFontSize;
			careerLevelNameLabel.FontSize = careerLevelFontSize;

			careerLevelLabel.TrimSize();

			const float levelLabelInset = 12;
			// Room for the name between its left edge (logo right 200 + 40 = 240 at reference) and
			// the number with its 12-unit gap and the 40-unit right inset. For example, at 784
			// wide with a 30-unit number: 784 - 40 - 30 - 12 - 240 = 462.
			float levelNameMaxWidth = Width - SideInset - careerLevelLabel.Width - levelLabelInset - (careerLevelImage.Right + SideInset);
			careerLevelNameLabel.TrimSize();
			// The name is first trimmed to its natural width and only capped when that exceeds the
			// room.
			if (careerLevelNameLabel.Width > levelNameMaxWidth)
			{
				careerLevelNameLabel.TrimSize(levelNameMaxWidth);
			}
			careerLevelNameLabel.Left = careerLevelImage.Right + SideInset;
			careerLevelNameLabel.CenterY = 0.43f * Height;
			
			careerLevelLabel.Left = careerLevelNameLabel.Right + levelLabelInset;
			careerLevelLabel.CenterY = careerLevelNameLabel.CenterY;
			
			float infoLabelLeft = careerLevelNameLabel.Left;
			// The info line starts under the name and may use the width up to the right inset.
			careerInfoLabel.TrimSize(Width - SideInset - infoLabelLeft);
			careerInfoLabel.Left = infoLabelLeft;
			careerInfoLabel.Top = careerLevelNameLabel.Bottom + 8;
		}

		private void UpdateCareerLevelImageColor()
		{
			if (careerLevelImage.IsLoaded)
			{
				careerLevelImage.Color = Color.white;
			}
			else
			{
				careerLevelImage.Texture = null;
				careerLevelImage.Color = BackgroundColor;
			}
		}
	}
}
