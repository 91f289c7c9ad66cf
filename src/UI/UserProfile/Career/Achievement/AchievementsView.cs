/*
 * A card that shows a title, a show-all button and the newest achievement badges in a single row,
 * or an empty-state message when there are none. DisplayBadges destroys and recreates the badge
 * views from the data and then requests a layout. LayoutChildren works out how many badges fit the
 * width, their width and the spacing between them, and deactivates any badge beyond that count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.Common.Extensions;
using Sydenor.Backend.Career.Achievements;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using PeldaRia.UI.ListView;
using UnityEngine;
using AchievementData = Sydenor.UI.UserProfile.ProfileScreenController.AchievementBadgeData;

namespace Sydenor.UI.UserProfile.Career.Achievement
{
	public class AchievementsView : UIView
	{
		/// <summary>
		/// Initial card size applied in Initialize; the layout math uses the current Width.
		/// </summary>
		private const float ReferenceWidth = 976f;
		private const float ReferenceHeight = 328f;
		private const int ReferenceBadgeSpace = 32;
		private const int SideInset = 48;
		private const int MaxBadgeCount = 6;

		private const int MinBadgeWidth = 100;
		private const int MaxBadgeWidth = 140;

		public UIButton ShowAllButton { get; private set; }

		private readonly List<AchievementBadgeView> badges = new();

		private UILabel titleLabel;
		private NoDataView emptyView;

		protected override void Initialize()
		{
			base.Initialize();

			Size = new Vector2(ReferenceWidth, ReferenceHeight);
			BackgroundColor = Colors.Workouts.Surface;
			SetCornerRadius(16f);

			titleLabel = Factories.LabelFactory.Create(transform, 16);
			titleLabel.name = "titleLabel";
			titleLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
			titleLabel.VerticalOverflow = VerticalWrapMode.Overflow;
			titleLabel.Alignment = TextAnchor.MiddleLeft;
			titleLabel.Font = Fonts.Workouts.BarlowCondensed500;
			titleLabel.FontSize = 40f;
			titleLabel.Color = Colors.Workouts.White;
			titleLabel.Text = I18n.Other.Get("profileAchievementsTitle").ToUpper();

			ShowAllButton = Factories.ButtonFactory.Workouts.CreateMalachite(transform, I18n.Other.Get("profileShowAll"),
				null, Factories.ButtonSize.Small, Factories.ButtonFactory.Workouts.ButtonStyle.Plain, IconPosition.Left);
			ShowAllButton.name = "ShowAllButton";

			emptyView = Create<NoDataView>(transform);
			emptyView.SetLabel(I18n.Other.Get("noAchievementsLabel"));
			emptyView.name = "emptyView";
			emptyView.Hidden = true;
		}

		/// <summary>
		/// A null or empty list switches to the empty state, which hides the show-all button and
		/// shows the message.
		/// </summary>
		public void DisplayBadges(List<AchievementData> achievements)
		{
			ClearBadges();

			if (achievements.IsNullOrEmpty())
			{
				SetEmptyState(true);
			}
			else
			{
				SetEmptyState(false);

				// Newest first by Date, keeping at most six.
				foreach (var achievement in achievements.OrderByDescending(c => c.Date).Take(MaxBadgeCount))
				{
					var badge = Create<AchievementBadgeView>(transform);
					badge.Set(achievement.LogoUrl, achievement.Date);
					badges.Add(badge);
				}
			}

			NeedsLayoutChildren = true;
		}

		private void ClearBadges()
		{
			foreach (var badge in badges)
			{
				Destroy(badge.gameObject);
			}

			badges.Clear();
		}

		private void SetEmptyState(bool empty)
		{
			emptyView.Hidden = !empty;
			ShowAllButton.Hidden = empty;
		}

		/// <summary>
		/// Rounds the number of minimum-width badges, with reference gaps, that fit the inner
		/// width, then clamps it to 1..6. Example: width 976 gives inner width 880; (880 + 32) /
		/// 132 = 6.9, which rounds to 7 and is clamped to 6.
		/// </summary>
		private int GetBadgeCount()
		{
			float hintWidth = GetBadgesRectWidth() + ReferenceBadgeSpace;
			int calculatedBadgeCount = Mathf.RoundToInt(hintWidth / (MinBadgeWidth + ReferenceBadgeSpace));
			return Mathf.Clamp(calculatedBadgeCount, 1, MaxBadgeCount);
		}

		/// <summary>
		/// Splits the inner width minus the gaps evenly and clamps the result to 100..140. Example:
		/// 6 columns at 880 give (880 − 160) / 6 = 120.
		/// </summary>
		private float GetBadgeWidth(int columnCount)
		{
			return Mathf.Clamp((GetBadgesRectWidth() - (columnCount - 1) * ReferenceBadgeSpace) / columnCount, MinBadgeWidth, MaxBadgeWidth);
		}

		/// <summary>
		/// Spreads the leftover width across the gaps so the row spans the inner width. Example:
		/// (880 − 6 × 120) / 5 = 32. A single column falls back to 32.
		/// </summary>
		private float GetBadgeSpace(int columnCount, float itemWidth)
		{
			return columnCount > 1 ? (GetBadgesRectWidth() - (columnCount * itemWidth)) / (columnCount - 1) : ReferenceBadgeSpace;
		}

		private float GetBadgesRectWidth()
		{
			return Width - (2 * SideInset);
		}

		protected override void LayoutChildren()
		{
			base.LayoutChildren();

			ShowAllButton.Right = Width - 32f;
			ShowAllButton.Top = 32f;
			titleLabel.TrimSize();

			// The title may use only the space left of the button, and never a negative width.
			float titleWidth = ShowAllButton.Left - 32f;
			titleWidth = Mathf.Max(0, titleWidth);
			titleLabel.Width = Mathf.Clamp(titleLabel.Width, 0, titleWidth);
			titleLabel.Position = new Vector2(32f, 32f);

			int columnCount = GetBadgeCount();
			float badgeWidth = GetBadgeWidth(columnCount);
			float spacing = GetBadgeSpace(columnCount, badgeWidth);

			float badgeLeft = SideInset;
			// Badges are centered vertically between the bottom of the title and the bottom of the
			// card.
			float badgesCenterY = (titleLabel.Bottom + Height) / 2f;

			for (int i = 0; i < badges.Count; i++)
			{
				AchievementBadgeView badge = badges[i];
				badge.Width = badgeWidth;
				badge.TrimHeight();
				badge.Left = badgeLeft;
				badge.CenterY = badgesCenterY;
				badgeLeft = badge.Right + spacing;
				// Badges beyond the column count are still positioned but made inactive.
				badge.Active = i < columnCount;
			}

			emptyView.MaxWidth = Width - 2 * SideInset;
			emptyView.TrimSize();
			emptyView.CenterX = Width / 2f;
			emptyView.Top = 112f;
		}
	}
}
