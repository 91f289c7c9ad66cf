/*
 * Renders one challenge as a dashboard card. Initialize builds the labels, logo, points icon and
 * the two buttons once, UpdateView copies a ChallengeData record into them, and LayoutChildren
 * positions them. UpdateView only stores values and then sets NeedsLayoutChildren, so positions
 * that depend on trimmed label sizes are worked out on the next layout pass. Clicks on the two
 * buttons are forwarded through RegisterButtonClicked and OpenDetailButtonClicked with the
 * ChallengeId stored by the most recent UpdateView call, so a reused card reports the challenge it
 * currently shows.
 */
using System;
using Sydenor.Backend.Career;
using Sydenor.UI.Common;
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.UI.Util;
using UnityEngine;
using UnityEngine.UI;
using static Sydenor.Backend.Challenge.ChallengeStatus;
using I18n = Sydenor.I18n;

namespace Sydenor.UI.Dashboard.Challenge
{
    public class ChallengeView : UIView
    {
        private const string SydenorPointsImagePath = "Images/Workouts/sydenor-coin";
        
        /// <summary>
        /// Receives ChallengeId when JoinButton is clicked; while it is null, a click does nothing
        /// because of the ?.Invoke in the listener.
        /// </summary>
        public Action<int> RegisterButtonClicked { get; set; }
        
        public Action<int> OpenDetailButtonClicked { get; set; }
        
        protected UILabel titleLabel;
        
        protected UILabel descriptionLabel;
        
        protected UILabel timeInfoLabel;
        
        protected UILabel progressInfoLabel;
        protected UICachedImageView logoImage;

        protected UIImage sydenorPointsImage;

        protected UILabel sydenorPointsLabel;

        public int ChallengeId { get; private set; }

        public UIButton JoinButton { get; private set; }

        public UIButton DetailButton { get; private set; }

        #region Overrides

        protected override void Initialize()
        {
            base.Initialize();
            BackgroundColor = Colors.Black80;

            #region Create Views

            titleLabel = LabelFactory.Create(transform, 25);
            titleLabel.name = "titleLabel";
            titleLabel.Color = Colors.White;
            titleLabel.Size = new Vector2(260f, 45f);
            titleLabel.Alignment = TextAnchor.MiddleLeft;
            titleLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            titleLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            // With auto sizing between 19 and 25, a long title first shrinks toward 19 inside the
            // 260×45 box, and only then is it truncated.
            titleLabel.EnableAutoSizing = true;
            titleLabel.FontSizeMax = 25;
            titleLabel.FontSizeMin = 19;

            descriptionLabel = LabelFactory.Create(transform, 16);
            descriptionLabel.name = "descriptionLabel";
            descriptionLabel.Color = Colors.LightGray;
            descriptionLabel.Size = new Vector2(224, 60);
            descriptionLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            descriptionLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            descriptionLabel.Alignment = TextAnchor.UpperLeft;

            DetailButton = ButtonFactory.CreateWhite25(transform, I18n.Dashboard.Get("challengeDetail"));
            DetailButton.name = "DetailButton";
            // The lambda reads ChallengeId when the click happens, not when the listener is added,
            // so it follows later UpdateView calls on the same card.
            DetailButton.OnClick.AddListener(() => OpenDetailButtonClicked?.Invoke(ChallengeId));

            JoinButton = ButtonFactory.CreateWhite25(transform, I18n.Dashboard.Get("joinButton"));
            JoinButton.name = "JoinButton";
            JoinButton.OnClick.AddListener(() => RegisterButtonClicked?.Invoke(ChallengeId));

            logoImage = UIRect.Create<UICachedImageView>(transform, "logoImage");
            logoImage.Size = new Vector2(82f, 87f);

            timeInfoLabel = LabelFactory.Create(transform, 19);
            timeInfoLabel.name = "timeInfoLabel";
            timeInfoLabel.Color = Colors.LightGray;
            timeInfoLabel.Size = new Vector2(110f, 18f);

            // Created hidden with the registered text; UpdateView replaces the text and shows the
            // label only for completed or signed challenges.
            progressInfoLabel = LabelFactory.Create(transform, I18n.Dashboard.Get("challengesYouAreRegistered"), 16);
            progressInfoLabel.name = "progressInfoLabel";
            progressInfoLabel.Color = Colors.White;
            progressInfoLabel.Hidden = true;

            sydenorPointsImage = UIRect.Create<UIImage>(transform);
            sydenorPointsImage.name = "sydenorPointsImage";
            sydenorPointsImage.Sprite = Resources.Load<Sprite>(SydenorPointsImagePath);
            sydenorPointsImage.Size = new Vector2(22, 24);

            sydenorPointsLabel = LabelFactory.Create(transform, 19, Fonts.WorkSansBlack);
            sydenorPointsLabel.name = "sydenorPointsLabel";
            sydenorPointsLabel.Color = Colors.White;

            #endregion
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            titleLabel.Layout(0.37f, 0.08f, 0, 0, 0, 0, 0, 0);
            descriptionLabel.Layout(0.37f, 0.27f, 0, 0, 0, 0, 0, 0);
            DetailButton.Layout(0.06f, 0.725f, 0, 0, 0, 0, 0, 0);
            // Recomputed on every layout pass, so the detail button stays hidden on tvOS even
            // after UpdateView.
            DetailButton.Hidden = UIScreenUtil.Platform() == PlatformType.TvOS;
            // Anchored bottom-right with margins 25 and 20. progressInfoLabel below uses the same
            // anchors and margins, so both sit in the same place, and UpdateView shows only one of
            // them at a time.
            JoinButton.Layout(1f, 1f, 1f, 1f, 0, 0, 25, 20);
            JoinButton.Label.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            logoImage.Layout(0.13f, 0.08f, 0, 0, 0, 0, 0, 0);
            timeInfoLabel.CenterX = logoImage.CenterX;
            timeInfoLabel.CenterY = 140;
            progressInfoLabel.Layout(1, 1, 1, 1, 0, 0, 25, 20);
            // Trimmed to its current text before centring on DetailButton, because its size
            // depends on which status text UpdateView set.
            progressInfoLabel.TrimSize();
            progressInfoLabel.CenterY = DetailButton.CenterY;

            // The label is trimmed first so its width fits the formatted points. The icon goes 8
            // units below the description, and the label goes 8 units to the icon's right, centred
            // on it vertically.
            sydenorPointsLabel.TrimSize();
            sydenorPointsImage.Top = descriptionLabel.Bottom + 8;
            sydenorPointsImage.Left = descriptionLabel.Left;
            sydenorPointsLabel.CenterY = sydenorPointsImage.CenterY;
            sydenorPointsLabel.Left = sydenorPointsImage.Right + 8;
        }

        #endregion

        public virtual void UpdateView(Backend.Challenge.ChallengeData challenge)
        {
            ChallengeId = challenge.Id;
            logoImage.Url = challenge.LogoUrl;
            titleLabel.Text = challenge.Title;
            // Only a non-null short description is written, and its HTML tags are stripped before
            // display.
            if (challenge.Descshort != null)
            {
                descriptionLabel.Text = HtmlUtils.StripHtml(challenge.Descshort);
            }

            if (challenge.Status == Upcoming)
            {
                // TimeSpan.Days truncates toward zero. A start 2.5 days away gives 2 and the
                // plural key, 1.9 days gives 1 and the singular key, and 0 or a negative value
                // also picks the singular key.
                int diffInDays = challenge.DateFrom.Subtract(DateTime.Now).Days;
                timeInfoLabel.Text = I18n.Dashboard.Get(diffInDays > 1 ? "challengesStartInDays" :
                    "challengesStartInDay", diffInDays);
            }
            else
            {
                // Any status other than Upcoming counts down to DateTo instead of DateFrom, using
                // the same truncation and the same singular/plural choice.
                int diffInDays = challenge.DateTo.Subtract(DateTime.Now).Days;
                timeInfoLabel.Text = I18n.Dashboard.Get(diffInDays > 1 ? "challengesDaysLeft" : "challengesDayLeft",
                    diffInDays);
            }

            timeInfoLabel.TrimSize(110f);

            // Completed is checked before signed, so a completed challenge shows the completed
            // text even if it is also signed. Both cases hide JoinButton. Only an unsigned,
            // uncompleted challenge shows JoinButton.
            if (challenge.IsCompleted)
            {
                progressInfoLabel.Active = true;
                progressInfoLabel.Hidden = false;
                progressInfoLabel.Text = I18n.Dashboard.Get("challengesChallengeCompleted");
                JoinButton.Active = false;
                JoinButton.Hidden = true;
            }
            else if (challenge.IsSigned)
            {
                progressInfoLabel.Active = true;
                progressInfoLabel.Hidden = false;
                progressInfoLabel.Text = I18n.Dashboard.Get("challengesYouAreRegistered");
                JoinButton.Active = false;
                JoinButton.Hidden = true;
            }
            else
            {
                progressInfoLabel.Hidden = true;
                JoinButton.Active = true;
                JoinButton.Hidden = false;
            }

            // The icon and the label are hidden when CareerPoints is 0; the text is still written,
            // so it is ready if a later update brings non-zero points.
            sydenorPointsImage.Hidden = challenge.CareerPoints == 0;
            sydenorPointsLabel.Hidden = challenge.CareerPoints == 0;
            sydenorPointsLabel.Text = $"{CareerHelper.FormatSydenorPoints(challenge.CareerPoints)}";

            // Requests a layout pass so the trimmed label sizes and positions follow the new
            // texts.
            NeedsLayoutChildren = true;
        }
    }
}
