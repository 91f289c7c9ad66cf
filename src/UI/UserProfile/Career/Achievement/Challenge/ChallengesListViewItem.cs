/*
 * A list row type whose entries are ChallengeView cards, built on the shared item base.
 */
using Sydenor.Backend.Challenge;
using Sydenor.UI.UserProfile.Career.Achievement;

namespace Sydenor.UI.UserProfile.Career.Achievement.Challenge
{
	public class ChallengesListViewItem : AchievementsListViewItemBase<ChallengeView> {}
}
