/*
 * Row type for lifetime achievements, laying out plain AchievementView cells.
 */
namespace Sydenor.UI.UserProfile.Career.Achievement
{
    public class AchievementsListViewItem : AchievementsListViewItemBase<AchievementView>
    {
    }
}
