/*
 * A screen that hosts the achievements list below its top bar and opens a detail dialog when a
 * challenge or achievement cell is clicked. Awake attaches the controller, which loads the data
 * and pushes it in through SetData; Initialize builds the list and wires its back, detail and
 * support callbacks to this screen and to the controller. Subclasses can hook
 * ChangeNavigationToAchievementDetail to act on the dialog's close button.
 */
using System.Collections.Generic;
using Sydenor.Backend.Career.Achievements;
using Sydenor.Backend.Challenge;
using Sydenor.UI.Factories;
using Sydenor.UI.UserProfile.Career.Achievement.Challenge;
using Sydenor.UI.Workout.Common;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career.Achievement
{
    public class AchievementsScreenBase : BaseWorkoutScreen
    {
        private AchievementsScreenController controller;
        protected AchievementsListView achievementsList;

        protected override void Awake()
        {
            base.Awake();

            // Initialize binds controller.RedirectToSupport, so the controller has to exist by
            // then.
            controller = AddComponent<AchievementsScreenController>();
        }

        public override string DisplayName => I18n.Other.Get("profileAchievementsTitle");

        public override UIScrollView GetMainScrollView()
        {
            return achievementsList;
        }

        protected override void Initialize()
        {
            base.Initialize();

            CloseOnEscape = true;

            achievementsList = Create<AchievementsListView>(transform);
            achievementsList.name = "achievementsList";

            ScrollViewFactory.SetStyle(achievementsList);

            // Vertical-only scrolling; the horizontal bar object is removed below.
            achievementsList.Horizontal = false;

            Destroy(achievementsList.HorizontalScrollBar.gameObject);

            achievementsList.HeaderView.BackButtonAction = Close;

            achievementsList.DisplayDetailedAchievement = ShowAchievementDetail;
            achievementsList.DisplayDetailedChallenge = ShowAchievementDetail;
            achievementsList.SupportLinkButtonAction = controller.RedirectToSupport;
        }


        public void ShowAchievementDetail(CareerAchievementData data)
        {
            // A null item opens nothing.
            if (data == null)
            {
                return;
            }

            var achievementDetail = Create<AchievementDetailDialog>();
            achievementDetail.HideDialogAction = dialog => HideDialog(dialog);
            achievementDetail.Set(data);
            // Sized after Set, so the size reflects the filled dialog.
            achievementDetail.SetPreferredSize();

            ShowDialog(achievementDetail);
            // Runs after ShowDialog, so an override receives the close button of a dialog already
            // shown.
            ChangeNavigationToAchievementDetail(achievementDetail.CloseButton);
        }

        public void ShowAchievementDetail(ChallengeData data)
        {
            if (data == null)
            {
                return;
            }

            var achievementDetail = Create<AchievementDetailDialog>();
            achievementDetail.HideDialogAction = dialog => HideDialog(dialog);
            achievementDetail.Set(data);
            achievementDetail.SetPreferredSize();

            ShowDialog(achievementDetail);
            ChangeNavigationToAchievementDetail(achievementDetail.CloseButton);
        }

        /// <summary>
        /// Does nothing here; subclasses override it to react to the detail dialog's close button.
        /// </summary>
        protected virtual void ChangeNavigationToAchievementDetail(UIButton closeButton)
        {
        }

        public void SetData(IEnumerable<ChallengeData> completedChallenges, 
            IEnumerable<CareerAchievementData> lifetimeAchievements, 
            IEnumerable<CareerAchievementData> outdoorAchievements)
        {
            achievementsList.SetData(completedChallenges, lifetimeAchievements, outdoorAchievements);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The list fills the full width and the space from the top bar's bottom to the
            // screen's bottom.
            achievementsList.Size = new Vector2(Width, Height - topBar.Bottom);
            achievementsList.CenterX = Width / 2;
            achievementsList.Top = topBar.Bottom;
        }
    }
}
