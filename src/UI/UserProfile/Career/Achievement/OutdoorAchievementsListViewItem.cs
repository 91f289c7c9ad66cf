/*
 * A list row type whose entries are OutdoorAchievementView badges.
 */
namespace Sydenor.UI.UserProfile.Career.Achievement
{
	public class OutdoorAchievementsListViewItem : AchievementsListViewItemBase<OutdoorAchievementView> {}
}
