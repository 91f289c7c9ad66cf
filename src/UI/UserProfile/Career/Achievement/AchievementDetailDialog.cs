/*
 * Shows a detail card for either a career achievement or a challenge: a logo, a title, an optional
 * description, and a bottom row holding points plus either a progress bar or a completion date.
 * Initialize builds every child view once. One of the two Set overloads fills the views, switches
 * their Hidden flags and asks for a relayout. SetPreferredSize sizes the card from those same
 * flags and the wrapped label heights, and LayoutChildren stacks the views with the same gaps, so
 * the two methods must change together. Closing, by the button or by Escape, only calls
 * HideDialogAction, which the caller supplies.
 */
using System;
using System.Linq;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Achievements;
using Sydenor.Backend.Challenge;
using Sydenor.UI;
using Sydenor.UI.Workout.Common;
using Sydenor.UI.Factories;
using Sydenor.UI.Common;
using UnityEngine;

namespace Sydenor.UI.UserProfile.Career.Achievement
{
    public class AchievementDetailDialog : BaseDialog 
    {
        const string CloseImagePath = "Images/Common/close-segmentation";
        const int CardWidth = 400;
        const int Inset = 24;
        const int LogoSize = 262;
        const int LogoInset = 40;
        UIProgressBar progressBar;
        UILabel nameLabel;
        UILabel descriptionLabel;
        UILabel endDateLabel;
        UILabel completedLabel;
        UICachedRawImageView logo;
        public UIButton CloseButton { get; private set; }
        public Action<UIDialog> HideDialogAction { get; set; }
        SydenorPointsView pointsView;
        
        protected override void Initialize()
        {
            base.Initialize();
            
            nameLabel = LabelFactory.Create(transform, 32, Fonts.Workouts.Roboto700);
            nameLabel.name = "nameLabel";
            nameLabel.Color = Colors.Workouts.White;
            nameLabel.Alignment = TextAnchor.MiddleCenter;
            
            descriptionLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto400);
            descriptionLabel.name = "descriptionLabel";
            descriptionLabel.Alignment = TextAnchor.MiddleCenter;
            descriptionLabel.Color = Colors.Workouts.Light;
            
            completedLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto700);
            completedLabel.name = "completedLabel";
            completedLabel.Color = Colors.Workouts.White40;
            completedLabel.Alignment = TextAnchor.MiddleRight;
            completedLabel.Text = I18n.Other.Get("achievementCompleted");
            completedLabel.Hidden = true;
            // The completed text never changes, so it is trimmed once here; LayoutChildren only
            // positions it.
            completedLabel.TrimSize();
            
            endDateLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto700);
            endDateLabel.name = "endDateLabel";
            endDateLabel.Color = Colors.Workouts.White;
            endDateLabel.Alignment = TextAnchor.MiddleRight;
            // Overflow lets a long date draw past the label's width instead of wrapping;
            // SetPreferredSize still trims the label to its text.
            endDateLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            endDateLabel.Hidden = true;

            logo = UIRect.Create<UICachedRawImageView>(transform);
            logo.name = "logo";
            // The logo is tinted with the dialog background until its image arrives; OnLogoLoaded
            // then switches it to white so the texture shows in its own colors.
            logo.Color = BackgroundColor;
            logo.Size = new Vector2(LogoSize, LogoSize);
            logo.Loaded = OnLogoLoaded;
            
            pointsView = UIRect.Create<SydenorPointsView>(transform);
            pointsView.name = "pointsView";
            pointsView.ShowSign = true;
            pointsView.SetStyle(SydenorPointsView.StyleType.Medium);
            
            progressBar = UIRect.Create<UIProgressBar>(transform);
            progressBar.Size = new Vector2(85, 8);
            progressBar.SetCornerRadius(4f);
            progressBar.FillView.SetCornerRadius(4f);
            progressBar.BackgroundColor = Colors.Workouts.White24;
            progressBar.FillView.BackgroundColor = Colors.Workouts.Jonquil;
            
            CloseButton =
                ButtonFactory.CreateIconButton(transform, Resources.Load<Sprite>(CloseImagePath));
            CloseButton.name = nameof(CloseButton);
            CloseButton.Size = new Vector2(48, 48);
            CloseButton.Image.Size = new Vector2(14, 14);
            CloseButton.SetCornerRadius(float.MaxValue);
            // Select makes the close button the selected object, so keyboard or controller focus
            // starts on it.
            CloseButton.ButtonComponent.Select();
            
            // The button never hides the dialog by itself; it hands the dialog to
            // HideDialogAction, and if no action is set a click does nothing.
            CloseButton.OnClick.AddListener(() => { HideDialogAction?.Invoke(this); });
        }

        public void Set(CareerAchievementData data)
        {
            logo.Url = data.Badge.Url;
            nameLabel.Text = data.Badge.Title;
            descriptionLabel.Text = data.Description;
            descriptionLabel.Hidden = string.IsNullOrEmpty(descriptionLabel.Text);
            
            pointsView.Hidden = false;
            pointsView.SetPoints(data.SydenorPointsReward);

            // For a completed achievement, the completed label and the unlock date replace the
            // progress bar; the points view stays visible in both branches.
            if (data.IsCompleted())
            {
                progressBar.Hidden = true;
                completedLabel.Hidden = false;
                endDateLabel.Hidden = false;
                endDateLabel.Text = CareerHelper.FormatDate(data.UnlockedAt);
            }
            else
            {
                progressBar.Hidden = false;
                    
                // Progress is the sum of all progress values over the sum of all goal values. For
                // example, goals 10 and 5 with progress 6 and 3 give 9 / 15 = 0.6 on the bar.
                var goalsDefinitionSum = data.GoalsDefinitions.Sum(g => g.Value);
                var goalsProgressSum = data.GoalsProgress.Sum(p => p.Value);
                // The cast comes after the division, so the division runs in the sums' own type.
                progressBar.Value = (float)(goalsProgressSum / goalsDefinitionSum);
                completedLabel.Hidden = true;
                endDateLabel.Hidden = true;
            }

            // Visibility may have changed, so a relayout is requested for LayoutChildren to place
            // only the views now shown.
            NeedsLayoutChildren = true;
        }
        
        /// <summary>
        /// A challenge never shows progress or the completed text. Points are hidden when
        /// CareerPoints is 0. The date text is filled from DateTo but stays hidden.
        /// </summary>
        public void Set(ChallengeData data)
        {
            logo.Url = data.LogoUrl;
            nameLabel.Text = data.Title;
            descriptionLabel.Text = data.Descshort;
            descriptionLabel.Hidden = string.IsNullOrEmpty(data.Descshort);
            
            pointsView.Hidden = data.CareerPoints == 0;
            pointsView.SetPoints(data.CareerPoints);

            completedLabel.Hidden = true;
            endDateLabel.Hidden = true;
            endDateLabel.Text = CareerHelper.FormatDate(data.DateTo);
            progressBar.Hidden = true;

            NeedsLayoutChildren = true;
        }
		
		/// <summary>
		/// Width is fixed at 400. Height adds 40 + 262 + 16 = 318 for the logo, then name height +
		/// 32, then description height + 32 if shown, then 56 for a bottom row. For example, with a
		/// name of 40, a description of 50 and points shown: 318 + 72 + 82 + 56 = 528.
		/// </summary>
		public override void SetPreferredSize()
        {
            var preferredWidth = CardWidth;
            var preferredHeight = LogoInset + logo.Height + 16;
            
            // Labels wrap to the card width minus both insets, 400 - 48 = 352.
            nameLabel.TrimSize(preferredWidth - Inset * 2);
            preferredHeight += nameLabel.Height + 32;
            
            if (!descriptionLabel.Hidden)
            {
                descriptionLabel.TrimSize(preferredWidth - Inset * 2);
                preferredHeight += descriptionLabel.Height + 32;
            }
            
            if (!endDateLabel.Hidden)
            {
                endDateLabel.TrimSize();
            }
            
            if (!pointsView.Hidden)
            {
                pointsView.TrimSize();
            }
            
            // completedLabel is not checked, because the Set methods only show it together with
            // endDateLabel.
            if (!pointsView.Hidden || !progressBar.Hidden || !endDateLabel.Hidden)
            {
                preferredHeight += 56;
            }
            
            Size = new Vector2(preferredWidth, preferredHeight);
        }
        
        /// <summary>
        /// Escape hides the dialog through the same HideDialogAction as the close button.
        /// </summary>
        public override void OnEscape()
        {
            base.OnEscape();
            HideDialogAction?.Invoke(this);
        }

        void OnLogoLoaded()
        {
            // If loading ends without an image, the background tint is kept.
            logo.Color = logo.IsLoaded ? Color.white : BackgroundColor;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            logo.CenterX = Width / 2f;
            logo.Top = LogoInset;

            nameLabel.CenterX = logo.CenterX;
            // The 16 and 32 gaps here must match the amounts SetPreferredSize adds for the name
            // and the description.
            nameLabel.Top = logo.Bottom + 16;

            var closeButtonInset = 7;
            CloseButton.Top = closeButtonInset;
            CloseButton.Right = Width - closeButtonInset;
            
            if (!descriptionLabel.Hidden)
            {
                descriptionLabel.CenterX = logo.CenterX;
                descriptionLabel.Top = nameLabel.Bottom + 32;
            }
            
            // The bottom row is centred 44 above the bottom edge, inside the 56 that
            // SetPreferredSize reserves. A card height of 528 puts the row centre at 484.
            var bottomStackInset = Height - 44f;
            if (!endDateLabel.Hidden)
            {
                endDateLabel.Right = Width - Inset;
                endDateLabel.CenterY = bottomStackInset;
                // The completed text sits 5 units to the left of the date, on the same row.
                completedLabel.Right = endDateLabel.Left - 5;
                completedLabel.CenterY = bottomStackInset;
            }
            
            if (!pointsView.Hidden)
            {
                pointsView.CenterY = bottomStackInset;
                pointsView.Left = Inset;
            }
            
            // The Set methods never show the progress bar and the date at once, so both can use
            // the same right-hand slot.
            if (!progressBar.Hidden)
            {
                progressBar.CenterY = bottomStackInset;
                progressBar.Right = Width - Inset;
            }
        }
    }
}
