/*
 * Checks that clicking an outdoor achievement's card opens its detail only when the achievement is
 * done. Each achievement is shown alone, and the recorded ids show which clicks opened a detail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeldaRia.UI;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Achievements;
using Sydenor.Backend.Settings;
using Sydenor.Tests.PeldaRia.UI;
using Sydenor.UI.UserProfile.Career.Achievement;
using UnityEngine;
using Xunit;

namespace Sydenor.Tests.UI.UserProfile
{
    [Collection(ServerCollection.Name)]
    public class AchievementsListViewTests : UITest
    {
        public AchievementsListViewTests(ServerFixture server)
        {
            server.UseServerIni();
        }

        /// <summary>
        /// A done outdoor achievement opens its detail; the in-progress one shown next on the same
        /// card opens none.
        /// </summary>
        [Fact]
        public void OnlyADoneOutdoorAchievementOpensItsDetail()
        {
            var list = UIRect.Create<AchievementsListView>(screen.transform, "achievements");
            list.Size = new Vector2(1600f, 3000f);
            var opened = new List<string>();
            // Records the id of every achievement whose detail the list asks to open.
            list.DisplayDetailedAchievement = achievement => opened.Add(achievement.Id);
            FrameRunner.RunFrame();

            // The first is unlocked now and counts as done; the second has DateTime.MinValue as
            // its unlock time and counts as in progress.
            foreach (CareerAchievementData achievement in new[] { Outdoor("alps", DateTime.UtcNow), Outdoor("everest", DateTime.MinValue) })
            {
                // Each achievement is set alone, so exactly one outdoor view exists for Single to
                // find and click.
                list.SetData(null, null, new[] { achievement });
                FrameRunner.RunFrame();
                Click(list.GetComponentsInChildren<OutdoorAchievementView>().Single().gameObject);
            }

            // Only the done achievement opened a detail; the click on the in-progress one added
            // nothing.
            Assert.Equal(new[] { "alps" }, opened);
        }

        private static CareerAchievementData Outdoor(string id, DateTime unlockedAt)
        {
            // Both achievements started a day ago and use a badge image under the CDN URL.
            return new CareerAchievementData
            {
                Id = id, Title = id, IsOutdoor = true, StartedAt = DateTime.UtcNow.AddDays(-1), UnlockedAt = unlockedAt,
                Badge = new CareerBadgeData { Url = AppConfig.CdnUrl + "/career/badges/first-ride.png" }
            };
        }
    }
}
