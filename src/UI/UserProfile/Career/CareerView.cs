/*
 * Builds the career summary card. It holds a title with the current level badge, a details button,
 * and the current and next main level, each with image, name and points. A segmented progress view
 * sits between the two levels, with a points-to-go line below it. The Set methods each update one
 * child and mostly request a relayout, and LayoutChildren then places everything inward from the
 * card edges with 32-unit margins. Level images stay cleared and tinted in the card color until
 * their texture loads, when a Loaded callback turns them white.
 */
using System;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.Events;

namespace Sydenor.UI.UserProfile.Career
{
	public class CareerView : UIView
	{
		private const float ReferenceWidth = 976;
		private const float ReferenceHeight = 350;

		private UILabel titleLabel;
		private UICachedRawImageView currentLevelImage;
		private UICachedRawImageView currentMainLevelImage;
		private UILabel currentMainLevelNameLabel;
		private SydenorPointsView currentMainLevelSydenorPointsView;
		private UICachedRawImageView nextMainLevelImage;
		private UILabel nextMainLevelNameLabel;
		private SydenorPointsView nextMainLevelSydenorPointsView;
		private CareerProgressView careerProgressView;
		private UILabel pointsToNextLevelLabel;

		public UIButton DetailsButton { get; private set; }
		
		/// <summary>
		/// Read at click time, so it can be assigned or replaced any time after Initialize; a click
		/// does nothing while it is null.
		/// </summary>
		public Action CareerDetailAction { get; set; }

		protected override void Initialize()
		{
			base.Initialize();

			Size = new Vector2(ReferenceWidth, ReferenceHeight);
			BackgroundColor = Colors.Workouts.Surface;
			SetCornerRadius(16);
			
			titleLabel = LabelFactory.Create(transform);
			titleLabel.name = nameof(titleLabel);
			titleLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
			titleLabel.VerticalOverflow = VerticalWrapMode.Overflow;
			titleLabel.Alignment = TextAnchor.MiddleLeft;
			titleLabel.Font = Fonts.Workouts.BarlowCondensed500;
			titleLabel.FontSize = 40;
			titleLabel.Color = Colors.Workouts.White;
			titleLabel.Text = I18n.Other.Get("profileCareer").ToUpper();
			
			currentLevelImage = UIRect.Create<UICachedRawImageView>(transform);
			currentLevelImage.name = nameof(currentLevelImage);
			currentLevelImage.Size = new Vector2(48, 48);
			// Each image is painted once now, before anything has loaded, and again from its
			// Loaded callback.
			currentLevelImage.Loaded = () => UpdateCachedRawImageColor(currentLevelImage);
			UpdateCachedRawImageColor(currentLevelImage);
			
			DetailsButton = ButtonFactory.Workouts.CreateMalachite(transform, I18n.Other.Get("profileDetails"));
			DetailsButton.name = nameof(DetailsButton);
			DetailsButton.OnClick.AddListener(() => CareerDetailAction?.Invoke());
			
			currentMainLevelImage = CreateMainLevelImage();
			currentMainLevelImage.name = nameof(currentMainLevelImage);
			currentMainLevelImage.Loaded = () => UpdateCachedRawImageColor(currentMainLevelImage);
			UpdateCachedRawImageColor(currentMainLevelImage);
			
			currentMainLevelNameLabel = CreateCareerLevelLabel();
			currentMainLevelNameLabel.name = nameof(currentMainLevelNameLabel);
			
			currentMainLevelSydenorPointsView = CreateCareerLevelSydenorPointsView();
			currentMainLevelSydenorPointsView.name = nameof(currentMainLevelSydenorPointsView);
			
			nextMainLevelImage = CreateMainLevelImage();
			nextMainLevelImage.name = nameof(nextMainLevelImage);
			nextMainLevelImage.Loaded = () => UpdateCachedRawImageColor(nextMainLevelImage);
			UpdateCachedRawImageColor(nextMainLevelImage);
			
			nextMainLevelNameLabel = CreateCareerLevelLabel();
			nextMainLevelNameLabel.name = nameof(nextMainLevelNameLabel);
			nextMainLevelNameLabel.Color = Colors.Workouts.White40;
			
			nextMainLevelSydenorPointsView = CreateCareerLevelSydenorPointsView();
			nextMainLevelSydenorPointsView.name = nameof(nextMainLevelSydenorPointsView);
			
			careerProgressView = UIRect.Create<CareerProgressView>(transform);
			careerProgressView.name = nameof(careerProgressView);
			
			pointsToNextLevelLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto400);
			pointsToNextLevelLabel.name = nameof(pointsToNextLevelLabel);
			// Rich text lets the localized string carry markup around the number.
			pointsToNextLevelLabel.RichText = true;
		}

		public void SetPointsToNextLevel(int pointsToNextLevel)
		{
			// A zero or negative count clears the text instead of formatting it.
			if (pointsToNextLevel > 0)
			{
				pointsToNextLevelLabel.Text = string.Format(I18n.Other.Get("pointsToNextLevel"), pointsToNextLevel);
			}
			else
			{
				pointsToNextLevelLabel.Text = string.Empty;
			}
			pointsToNextLevelLabel.TrimSize();
			
			NeedsLayoutChildren = true;
		}

		/// <summary>
		/// The image size is fixed, so only its color is refreshed and no relayout is requested.
		/// </summary>
		public void SetCurrentLevelImage(string url)
		{
			currentLevelImage.Url = url;
			UpdateCachedRawImageColor(currentLevelImage);
		}
		
		public void SetCurrentMainLevelImage(string url)
		{
			currentMainLevelImage.Url = url;
			UpdateCachedRawImageColor(currentMainLevelImage);
		}

		public void SetCurrentMainLevelName(string name)
		{
			currentMainLevelNameLabel.Text = name;
			NeedsLayoutChildren = true;
		}

		public void SetCurrentMainLevelSydenorPoints(int points)
		{
			currentMainLevelSydenorPointsView.SetPoints(points);
			NeedsLayoutChildren = true;
		}
		
		public void SetNextMainLevelImage(string url)
		{
			nextMainLevelImage.Url = url;
			UpdateCachedRawImageColor(nextMainLevelImage);
		}
		
		public void SetNextMainLevelName(string name)
		{
			nextMainLevelNameLabel.Text = name;
			NeedsLayoutChildren = true;
		}

		public void SetNextMainLevelSydenorPoints(int points)
		{
			nextMainLevelSydenorPointsView.SetPoints(points);
			NeedsLayoutChildren = true;
		}

		public void SetCareerProgress(int count, float progress)
		{
			// The count is set before the value because SetValue clamps to the current bar count.
			careerProgressView.ProgressBarCount = count;
			careerProgressView.SetValue(progress);
		}
		
		/// <summary>
		/// Only hides elements; nothing is repositioned, so the current level keeps its place on
		/// the left.
		/// </summary>
		public void SetLastMainLevelMode(bool lastLevel)
		{
			pointsToNextLevelLabel.Hidden = lastLevel;
			nextMainLevelImage.Hidden = lastLevel;
			nextMainLevelNameLabel.Hidden = lastLevel;
			nextMainLevelSydenorPointsView.Hidden = lastLevel;
			careerProgressView.Hidden = lastLevel;
		}

		private UICachedRawImageView CreateMainLevelImage()
		{
			var image = UIRect.Create<UICachedRawImageView>(transform);
			image.Size = new Vector2(128, 128);
			return image;
		}

		private UILabel CreateCareerLevelLabel()
		{
			var label = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
			label.HorizontalOverflow = HorizontalWrapMode.Overflow;
			label.VerticalOverflow = VerticalWrapMode.Overflow;
			label.Alignment = TextAnchor.MiddleCenter;
			label.Font = Fonts.Workouts.BarlowCondensed600;
			label.FontSize = 24;
			label.Color = Colors.Workouts.Jonquil;
			return label;
		}

		private SydenorPointsView CreateCareerLevelSydenorPointsView()
		{
			var pointsView = UIRect.Create<SydenorPointsView>(transform);
			pointsView.SetStyle(SydenorPointsView.StyleType.Medium);
			return pointsView;
		}
		
		/// <summary>
		/// Without a loaded texture, the image is emptied and painted in the card's background
		/// color so it reads as blank card. Once a texture loads, the white tint shows its own
		/// colors.
		/// </summary>
		private void UpdateCachedRawImageColor(UICachedRawImageView image)
		{
			if (image.IsLoaded)
			{
				image.Color = Color.white;
			}
			else
			{
				image.Texture = null;
				image.Color = BackgroundColor;
			}
		}

		/// <summary>
		/// Order matters: the title is placed before the badge that follows it, and images before
		/// the points views centered under them. Points views come before the names stacked 8 units
		/// above them.
		/// </summary>
		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			DetailsButton.Right = Width - 32;
			DetailsButton.Top = 32;
			
			titleLabel.TrimSize();
			// Caps the title so that the title at x 32, a 32 gap, the badge and a 32 gap before
			// the button all fit. With the 48-unit badge this is button left - 144, and no room at
			// all becomes 0.
			float maxTitleWidth = DetailsButton.Left - 32 - (64 + currentLevelImage.Width);
			maxTitleWidth = Mathf.Max(0, maxTitleWidth);
			titleLabel.Width = Mathf.Clamp(titleLabel.Width, 0, maxTitleWidth);
			titleLabel.Position = new Vector2(32, 32);
			
			currentLevelImage.Left = titleLabel.Right + 32;
			currentLevelImage.CenterY = titleLabel.CenterY;
			
			currentMainLevelImage.Left = 32 + 28;
			currentMainLevelImage.CenterY = Height / 2.0f;
			
			nextMainLevelImage.Right = Width - 32 - 28;
			nextMainLevelImage.CenterY = Height / 2.0f;
			
			currentMainLevelSydenorPointsView.TrimSize();
			currentMainLevelSydenorPointsView.CenterX = currentMainLevelImage.CenterX;
			currentMainLevelSydenorPointsView.Bottom = Height - 32;
			
			nextMainLevelSydenorPointsView.TrimSize();
			nextMainLevelSydenorPointsView.CenterX = nextMainLevelImage.CenterX;
			nextMainLevelSydenorPointsView.Bottom = Height - 32;

			currentMainLevelNameLabel.TrimSize();
			currentMainLevelNameLabel.CenterX = currentMainLevelImage.CenterX;
			// Names are centered under their images but pushed inward so they never cross the
			// 32-unit side margins.
			currentMainLevelNameLabel.Left = Mathf.Max(32, currentMainLevelNameLabel.Left);
			currentMainLevelNameLabel.Bottom = currentMainLevelSydenorPointsView.Top - 8;
			
			nextMainLevelNameLabel.TrimSize();
			nextMainLevelNameLabel.CenterX = nextMainLevelImage.CenterX;
			nextMainLevelNameLabel.Right = Mathf.Min(nextMainLevelNameLabel.Right, Width - 32);
			nextMainLevelNameLabel.Bottom = nextMainLevelSydenorPointsView.Top - 8;
			
			careerProgressView.Height = 8;
			// Spans the gap between the two main images minus 24 on each side. At the 976
			// reference width this is 976 - 2 * (60 + 128) - 48 = 552, and centering on the card
			// works because both images are inset equally.
			careerProgressView.Width = Mathf.Max(0, nextMainLevelImage.Left - currentMainLevelImage.Right - 48);
			careerProgressView.Center = Size / 2;

			pointsToNextLevelLabel.CenterX = careerProgressView.CenterX;
			pointsToNextLevelLabel.Top = careerProgressView.Bottom + 24;
		}
	}
}
