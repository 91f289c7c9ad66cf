/*
 * Extends the achievement badge so that an in-progress outdoor achievement shows a fixed
 * placeholder image from the CDN, a "next achievement" label and no hover effect.
 * ShowsInProgressAchievement records this case for other code to read.
 */
using Sydenor.Backend.Career.Achievements;
using Sydenor.Backend.Settings;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career.Achievement
{
	public class OutdoorAchievementView : AchievementView
	{
		private static readonly string AchievementInProgressPolygonUrl =
			$"{AppConfig.CdnUrl}/career/achievements/badges/outdoor_achievement_in_progress.png";

		public bool ShowsInProgressAchievement { get; private set; }

		public override void Set(CareerAchievementData data)
		{
			base.Set(data);
			// The flag is cleared on every Set, so setting a finished achievement after an
			// in-progress one does not leave it true.
			ShowsInProgressAchievement = false;

			if (data.IsInProgress())
			{
				ShowsInProgressAchievement = true;
				allowsHoverEffect = false;
				logo.Url = AchievementInProgressPolygonUrl;
				logo.Size = new Vector2(130f, 148f);
				nameLabel.Text = I18n.Other.Get("nextAchievementLabel");
			}
			NeedsLayoutChildren = true;
		}
	}
}
