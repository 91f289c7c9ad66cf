/*
 * Gathers the data for the achievements screen and pushes it to the screen on the same GameObject.
 * Managers are resolved through IoC in Awake, the first load runs in Start, and each challenges or
 * career achievements refresh message triggers a full reload. Outdoor achievements place one
 * in-progress achievement ahead of the completed ones.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Achievements;
using Sydenor.Backend.Challenge;
using PeldaRia.Utils;

namespace Sydenor.UI.UserProfile.Career.Achievement
{
    public class AchievementsScreenController : BaseViewController, IHandle<CareerAchievementsRefreshedMessage>, IHandle<ChallengesRefreshedMessage>
    {
        private IChallengeManager challengeManager;
        private CareerManager careerManager;
        private AchievementsScreenBase screen;

        protected override void Awake()
        {
            base.Awake();

            screen = GetComponent<AchievementsScreenBase>();
            challengeManager = IoC.Get<IChallengeManager>();
            careerManager = IoC.Get<CareerManager>();
        }

        protected override void Start()
        {
            base.Start();

            LoadData();
        }

        private void LoadData()
        {
            // The filter stays lazy here; the list view evaluates it when it copies the data.
            var completedChallenges = challengeManager.GetChallenges().Where(c => c.IsCompleted);
            var lifetimeAchievements = GetLifetimeAchievementsToDisplay();
            var outdorAchievements = GetOutdoorAchievementsToDisplay();
            screen.SetData(completedChallenges, lifetimeAchievements, outdorAchievements);
        }

        private IEnumerable<CareerAchievementData> GetLifetimeAchievementsToDisplay()
        {
            // Lifetime excludes outdoor and notification-only achievements.
            return careerManager.GetCareerAchievements(c => !c.NotificationOnly && c.IsCompleted() && !c.IsOutdoor);
        }

        private IEnumerable<CareerAchievementData> GetOutdoorAchievementsToDisplay()
        {
            var achievements = careerManager.GetCareerAchievements(a => a.IsOutdoor && a.IsCompleted());
            // If the manager returns null for completed outdoor achievements, the whole section is
            // null and no in-progress one is shown either.
            if (achievements is null)
                return null;

            // Newest unlock first.
            var sorted = achievements.OrderByDescending(a => a.UnlockedAt).ToList();

            var inProgressAchievements = careerManager.GetCareerAchievements(a => a.IsOutdoor && a.IsInProgress());
            // Example: in-progress items at 0.3 and 0.7 progress with completed A (newer) and B
            // give [0.7 item, A, B]; the list view skips click handling for cells showing an
            // in-progress achievement.
            var firstInProgress = inProgressAchievements?.MaxBy(a => a.GetProgress());
            if (firstInProgress != null)
                sorted.Insert(0, firstInProgress);

            return sorted;
        }
        public void RedirectToSupport()
        {
            UIUtils.OpenUrl("https://bit.ly/KBsupport");
        }

        public void Handle(CareerAchievementsRefreshedMessage message)
        {
            LoadData();
        }

        public void Handle(ChallengesRefreshedMessage message)
        {
            LoadData();
        }
    }
}
