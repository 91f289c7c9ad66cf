/*
 * Shows the trial challenge as a card with the current task's badge in the middle and the previous
 * and next tasks' badges and arrows on either side. Its behaviour comes from the
 * TrialChallengeViewController on the same GameObject. Initialize wires the start and detail
 * buttons to it, UpdateView reads its remaining days and tasks, and LayoutChildren places the row
 * around the logo. The buttons stay hidden until UpdateView has received trial data with a task
 * list.
 */
using Sydenor.UI.Common;
using Sydenor.UI.RemoteAnalytics;
using PeldaRia.UI;
using TMPro;
using UnityEngine;

namespace Sydenor.UI.Dashboard.Challenge
{
    public class TrialChallengeView: ChallengeView
    {
        private const string NextChallengeArrowPath = "Images/Icons/arrow_next";
        private const string PlaceholderIconPath    = "Images/Icons/tpch_placeholder";

        private UICachedImageView previousChallengeImage;
        private UIImage           previousChallengeArrowImage;

        private UICachedImageView nextChallengeImage;
        private UIImage nextChallengeArrowImage;

        /// <summary>
        /// Set once UpdateView has trial data with tasks; LayoutChildren shows the buttons only
        /// after that.
        /// </summary>
        private bool correctlySet;

        public TrialChallengeViewController Controller { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            // This must be resolved before the button listeners below, which bind to the
            // controller's methods.
            Controller = GetComponent<TrialChallengeViewController>();

            // The base card's description, progress and points elements are not used on this card.
            descriptionLabel.Hidden = true;

            descriptionLabel.Hidden  = true;
            progressInfoLabel.Hidden = true;
            sydenorPointsImage.Hidden  = true;
            sydenorPointsLabel.Hidden  = true;
            timeInfoLabel.HorizontalAlignment = HorizontalAlignmentOptions.Center;
            // Placeholder sprites are shown until a task image URL is assigned.
            logoImage.Sprite = Resources.Load<Sprite>(PlaceholderIconPath);

            // --- arrows ----
            previousChallengeArrowImage = Create<UIImage>(transform);
            previousChallengeArrowImage.name = "previousChallengeArrowImage";
            previousChallengeArrowImage.Sprite = Resources.Load<Sprite>(NextChallengeArrowPath);
            previousChallengeArrowImage.Size = new Vector2(16, 16);

            nextChallengeArrowImage = Create<UIImage>(transform);
            nextChallengeArrowImage.name = "nextChallengeArrowImage";
            nextChallengeArrowImage.Sprite = Resources.Load<Sprite>(NextChallengeArrowPath);
            nextChallengeArrowImage.Size = new Vector2(16, 16);

            // --- task ---
            previousChallengeImage = Create<UICachedImageView>(transform);
            previousChallengeImage.Sprite = Resources.Load<Sprite>(PlaceholderIconPath);
            previousChallengeImage.name = "previousChallengeImage";
            previousChallengeImage.Size = new Vector2(56, 56);

            nextChallengeImage = Create<UICachedImageView>(transform);
            nextChallengeImage.Sprite = Resources.Load<Sprite>(PlaceholderIconPath);

            nextChallengeImage.name = "nextChallengeImage";
            nextChallengeImage.Size = new Vector2(56, 56);

            // --- buttons ---
            JoinButton.Text = I18n.Dashboard.Get("startRide");
            JoinButton.BackgroundColor = Colors.Workouts.Jonquil;
            JoinButton.Label.Color = Colors.Black;
            // Existing listeners are removed so that clicks go only to the controller's
            // current-task actions.
            JoinButton.OnClick.RemoveAllListeners();
            JoinButton.OnClick.AddListener(Controller.CurrentTaskStart);
            JoinButton.Hidden = true;

            DetailButton.OnClick.RemoveAllListeners();
            DetailButton.OnClick.AddListener(Controller.CurrentTaskDetailOpen);
            // The analytics content comes from GetCurrentContent, which reads the current task's
            // detail URL.
            DetailButton.GetAnalytics().Init("TrialChallenge_ShowDetail", "TrialChallengeView_DetailButton")
                .WithContent(GetCurrentContent);
            DetailButton.Hidden = true;
        }

        public override void UpdateView(Backend.Challenge.ChallengeData challenge)
        {
            // The title and remaining-days text are set even when the challenge passed in is not
            // trial data.
            titleLabel.Text = I18n.Dashboard.Get("welcomeChallenge");

            var days = Controller.TrialRemainingDays;
            // More than one day selects the plural key; 1 or 0 days use the singular one.
            timeInfoLabel.Text = I18n.Dashboard.Get(days > 1 ? "challengesDaysLeft" : "challengesDayLeft", days);

            NeedsLayoutChildren = true;

            // Anything other than trial data with a task list leaves the badges and buttons
            // unchanged.
            if (!(challenge is Backend.TrialChallenge.Model.TrialChallengeData data))
                return;
            if (data.Tasks == null)
                return;

            correctlySet = true;
            logoImage.Url = Controller.CurrentTask.ImageUrl;

            // Each button is as wide as its trimmed label plus 16 on each side.
            DetailButton.Width = DetailButton.Label.GetTrimmedSize().x + 32;
            JoinButton.Width = JoinButton.Label.GetTrimmedSize().x + 32;

            SetNotCurrentTasksView(Controller.PreviousTask, previousChallengeImage, previousChallengeArrowImage);
            SetNotCurrentTasksView(Controller.NextTask, nextChallengeImage, nextChallengeArrowImage);
        }

        /// <summary>
        /// A missing neighbouring task hides both its badge and its arrow, which happens at the
        /// first and the last task.
        /// </summary>
        private void SetNotCurrentTasksView(Backend.TrialChallenge.Model.TrialChallengeTaskData task, UICachedImageView badge, UIImage arrow)
        {
            if (task != null)
            {
                badge.Url = task.ImageUrl;
                badge.Hidden = false;
                arrow.Hidden = false;
            }
            else
            {
                badge.Hidden = true;
                arrow.Hidden = true;
            }
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            DetailButton.CenterY = JoinButton.CenterY;

            logoImage.CenterY = CenterY;
            logoImage.CenterX = CenterX;

            // The row is built outward from the centred logo with 20-unit gaps. With 16-wide
            // arrows and 56-wide badges, the previous badge ends 56 units to the left of the logo.
            previousChallengeArrowImage.CenterY = CenterY;
            previousChallengeArrowImage.Right = logoImage.Left - 20f;

            previousChallengeImage.CenterY = CenterY;
            previousChallengeImage.Right = previousChallengeArrowImage.Left - 20f;

            nextChallengeArrowImage.CenterY = CenterY;
            nextChallengeArrowImage.Left = logoImage.Right + 20f;

            nextChallengeImage.CenterY = CenterY;
            nextChallengeImage.Left = nextChallengeArrowImage.Right + 20f;

            titleLabel.TrimSize();
            titleLabel.CenterX = CenterX;

            // The days label is centred in the gap between the two buttons and trimmed to 10 less
            // than that gap. A gap from 150 to 350 gives a label up to 190 wide, centred at 250.
            var availableSize = JoinButton.Left - DetailButton.Right;

            timeInfoLabel.TrimSize(availableSize - 10);
            timeInfoLabel.CenterX = DetailButton.Right + availableSize / 2;
            timeInfoLabel.CenterY = JoinButton.CenterY;

            JoinButton.Hidden = !correctlySet;
            DetailButton.Hidden = !correctlySet;
        }

        /// <summary>
        /// Returns the detail URL of whichever task is current at the moment it is called.
        /// </summary>
        private object GetCurrentContent()
        {
            return Controller.CurrentTask.DetailUrl;
        }
    }
}
