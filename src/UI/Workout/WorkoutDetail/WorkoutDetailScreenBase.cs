/*
 * Builds and lays out a workout detail screen inside a vertical scroll view: title, description,
 * an optional target FTP entry, duration and TSS views, route info with start and change-route
 * buttons, a workout profile, and optional effort history and similar-workout sections. Initialize
 * creates the fixed children, while SetWorkout, SetWorkoutEfforts and SetSimilarWorkouts fill or
 * rebuild content and set NeedsLayoutChildren so LayoutChildren repositions everything and sizes
 * the scroll content. Button clicks, FTP edits and card clicks go to the
 * WorkoutDetailScreenController added in Awake. The two dialogs are kept in fields that are
 * cleared when they are hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.Common.Extensions;
using Sydenor.UI.Dialog.Marketing;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common;
using Sydenor.UI.Workout.SelectWorkout;
using PeldaRia.UI;
using PeldaRia.UI.Dialogs;
using PeldaRia.Utils.Formatters;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Subscription;
using Sydenor.Backend.Workout;
using Sydenor.UI.Utils;
using Sydenor.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.WorkoutDetail
{
    public class WorkoutDetailScreenBase : BaseWorkoutScreen
    {
        /// <summary>
        /// Resources path of the sprite shown to the right of the start button's text.
        /// </summary>
        private const string ChevronIconPath = "Images/Workouts/Icons/icon-chevron";
        /// <summary>
        /// Width limit passed to TrimSize so long descriptions wrap instead of stretching across
        /// the screen.
        /// </summary>
        private const int DescriptionLabelMaxWidth = 800;

        /// <summary>
        /// Horizontal gap between the duration view and the TSS view placed to its right.
        /// </summary>
        private const int InfoViewsSpacing = 24;
        private const int VerticalSpacing = 80;
        private const int SimilarWorkoutsGridVerticalSpacing = 48;
        /// <summary>
        /// Also used by the column-count and card-width calculations, so changing it changes how
        /// many cards fit in a row.
        /// </summary>
        private const int SimilarWorkoutsGridHorizontalSpacing = 48;

        protected UIIconButton backButton;
        protected UIScrollView contentScrollView;
        protected UIButton startWorkoutButton;
        protected UIButton changeRouteButton;
        protected UIInputField targetFtpInputField;
        protected RouteInfoView routeInfoView;
        protected WorkoutProfileView workoutProfileView;
        /// <summary>
        /// Non-null only while the dialog is open, which stops ShowNotEnoughSpaceDialog from
        /// opening a second one.
        /// </summary>
        protected BaseDialog notEnoughSpaceDialog;
        /// <summary>
        /// Set when the limited-access dialog is shown and reset to null when it is closed.
        /// </summary>
        protected MarketingDialogBase LimitedAccessDialog;

        public WorkoutDetailScreenController Controller { get; private set; }

        private UILabel titleLabel;
        private UILabel descriptionLabel;
        private WorkoutDetailLabelView workoutDurationView;
        private WorkoutDetailLabelView workoutTssView;
        private UILabel targetFtpLabel;
        private UILabel targetFtpErrorMessageLabel;
        /// <summary>
        /// Rebuilt by SetWorkoutEfforts and stacked vertically by LayoutChildren.
        /// </summary>
        protected readonly List<WorkoutEffortView> effortViews = new List<WorkoutEffortView>();
        private UILabel effortHistoryLabel;
        /// <summary>
        /// Rebuilt by SetSimilarWorkouts and arranged as a grid by LayoutChildren.
        /// </summary>
        protected readonly List<WorkoutCardSmall> similarWorkoutsCards = new List<WorkoutCardSmall>();
        private UILabel similarWorkoutsLabel;

        public override string DisplayName => I18n.Workout.Get("detail").ToUpper();

        protected override void Awake()
        {
            base.Awake();

            // Initialize dereferences Controller when it wires the change-route button and hands
            // over the route info controller, so Controller must exist before Initialize runs.
            Controller = this.AddComponent<WorkoutDetailScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            CloseOnEscape = true;

            contentScrollView = ScrollViewFactory.Create(transform);
            contentScrollView.name = nameof(contentScrollView);
            contentScrollView.Horizontal = false;
            // Only the scroll bar object is removed; the content can still be scrolled.
            Destroy(contentScrollView.VerticalScrollBar.gameObject);

            titleLabel = LabelFactory.Create(contentScrollView.Content.transform, 80,
                Fonts.Workouts.BarlowCondensed600);
            titleLabel.name = nameof(titleLabel);
            titleLabel.Color = Colors.Workouts.White;
            titleLabel.Alignment = TextAnchor.MiddleLeft;
            // The title wraps onto more lines within the width given in LayoutChildren (Width -
            // 320) and is cut off rather than overflowing vertically.
            titleLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            titleLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;

            backButton = ButtonFactory.CreateIconButton(contentScrollView.Content.transform, Resources.Load<Sprite>(BackButtonPath));
            backButton.name = nameof(backButton);
            backButton.OnClick.AddListener(Close);

            descriptionLabel = LabelFactory.Create(contentScrollView.Content.transform,
                18, Fonts.Workouts.Roboto400);
            descriptionLabel.name = nameof(descriptionLabel);
            descriptionLabel.Color = Colors.Workouts.Light;
            descriptionLabel.Alignment = TextAnchor.UpperLeft;

            targetFtpLabel = LabelFactory.Create(contentScrollView.Content.transform, 18, Fonts.Workouts.Roboto400);
            targetFtpLabel.name = nameof(targetFtpLabel);
            targetFtpLabel.Text = I18n.Workout.Get("targetFtp");
            targetFtpLabel.Color = Colors.Workouts.Light;
            targetFtpLabel.TrimSize();
            // Stays hidden unless SetWorkout receives an FTP test workout together with a target
            // FTP.
            targetFtpLabel.Hidden = true;

            targetFtpInputField = InputFieldFactory.Workouts.Create(contentScrollView.Content.transform);
            targetFtpInputField.name = nameof(targetFtpInputField);
            // Integer-only entry still allows text such as an empty string, which the change
            // handler maps to -1.
            targetFtpInputField.ContentType = TMP_InputField.ContentType.IntegerNumber;
            targetFtpInputField.Size = new Vector2(365, 56);
            targetFtpInputField.OnValueChanged.AddListener(OnTargetFtpInputFieldValueChanged);
            targetFtpInputField.Hidden = true;

            targetFtpErrorMessageLabel = LabelFactory.Create(contentScrollView.Content.transform, 18,
                Fonts.Workouts.Roboto400);
            targetFtpErrorMessageLabel.name = nameof(targetFtpErrorMessageLabel);
            // The message is filled with the allowed range UserData.MmdFtp.Min and Max; it is
            // shown only through ShowTargetFtpErrorMessage.
            targetFtpErrorMessageLabel.Text = string.Format(I18n.Workout.Get("targetFtpOutOfRangeErrorMessage"),
                UserData.MmdFtp.Min, UserData.MmdFtp.Max);
            targetFtpErrorMessageLabel.Color = Colors.Workouts.ImperialRed;
            targetFtpErrorMessageLabel.TrimSize();
            targetFtpErrorMessageLabel.Hidden = true;

            workoutDurationView =
                Create<WorkoutDetailLabelView>(contentScrollView.Content.transform);

            workoutTssView =
                Create<WorkoutDetailLabelView>(contentScrollView.Content.transform);
            // Starts hidden; SetWorkout fills its content but does not change its visibility.
            workoutTssView.Hidden = true;

            startWorkoutButton =
                ButtonFactory.Workouts.CreateMalachite(contentScrollView.Content.transform,
                    I18n.Workout.Get("startWorkout"),
                    Resources.Load<Sprite>(ChevronIconPath),
                    ButtonSize.Plain, ButtonFactory.Workouts.ButtonStyle.Plain, IconPosition.Right);
            startWorkoutButton.name = nameof(startWorkoutButton);
            startWorkoutButton.Image.Color = Colors.Workouts.Black;
            startWorkoutButton.Image.Size = new Vector2(24, 24);
            startWorkoutButton.Space = 8;
            startWorkoutButton.LeftInset = 16;
            startWorkoutButton.SetPreferredWidth();
            // The button is disabled for the whole awaited check so repeated clicks cannot start
            // it twice; the finally block re-enables it even if the check throws.
            startWorkoutButton.OnClick.AddListener(async () =>
            {
                startWorkoutButton.Interactable = false;
                try
                {
                    await Controller.CheckAndShowWorkoutTrainingScreen();
                }
                finally
                {
                    // The screen may be torn down while the await is pending, so a destroyed
                    // button is left alone.
                    if (!startWorkoutButton.IsDestroyed())
                    {
                        startWorkoutButton.Interactable = true;
                    }
                }
            });

            changeRouteButton =
                ButtonFactory.Workouts.CreateBlack(contentScrollView.Content.transform,
                    I18n.Workout.Get("changeRoute"), null,
                    ButtonSize.Plain, ButtonFactory.Workouts.ButtonStyle.Plain, IconPosition.Left);
            changeRouteButton.name = nameof(changeRouteButton);
            changeRouteButton.SetPreferredWidth();
            changeRouteButton.OnClick.AddListener(Controller.ChangeRoute);

            routeInfoView = Create<RouteInfoView>(contentScrollView.Content.transform);
            routeInfoView.name = nameof(routeInfoView);
            // The route info view reports a lack of storage through this callback, and its
            // controller is shared with the screen controller.
            routeInfoView.Controller.NotEnoughSpaceForVideoDownloadAction = ShowNotEnoughSpaceDialog;
            Controller.RouteInfoViewController = routeInfoView.Controller;

            workoutProfileView = Create<WorkoutProfileView>(contentScrollView.Content.transform, nameof(workoutProfileView));
        }

        /// <summary>
        /// Fills the fixed views from the workout and asks for a new layout; a null targetFtp, or a
        /// workout that is not an FTP test, leaves the FTP label and field as they were.
        /// </summary>
        public void SetWorkout(WorkoutData workout, int? targetFtp)
        {
            titleLabel.Text = workout.Name;
            titleLabel.TrimSize();
            descriptionLabel.Text = workout.Description;
            descriptionLabel.TrimSize(DescriptionLabelMaxWidth);

            if (workout.IsFtpTest() && targetFtp != null)
            {
                targetFtpLabel.Hidden = false;
                targetFtpInputField.Hidden = false;
                targetFtpInputField.Text = targetFtp.Value.ToString();
            }

            workoutDurationView.SetTitles(I18n.Workout.Get("duration"), I18n.Workout.Get("withoutCooldownLabel"));
            workoutDurationView.SetContent(TimeFormatter.Format(workout.Duration, TimeFormat.Style1));

            workoutTssView.SetTitles(I18n.Workout.Get("tss").ToUpper(), I18n.Workout.Get("trainingStressScore"));
            workoutTssView.SetContent(Sydenor.Utils.Units.TssFormatter.Format(workout.Tss));

            // LayoutChildren later overrides the profile's width with Width - 320.
            workoutProfileView.Set(workout, 1600, 457);

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Replaces the effort history section: previous views are destroyed first, and a null or
        /// empty list leaves no header and no effort views.
        /// </summary>
        public virtual void SetWorkoutEfforts(List<WorkoutEffortData> efforts)
        {
            ClearEffortsViews();

            if (efforts.IsNullOrEmpty())
                return;

            effortHistoryLabel = LabelFactory.Create(contentScrollView.Content.transform, 56,
                Fonts.Workouts.BarlowCondensed500);
            effortHistoryLabel.name = nameof(effortHistoryLabel);
            effortHistoryLabel.Color = Colors.White;
            effortHistoryLabel.Text = I18n.Workout.Get("effortHistory").ToUpper();
            effortHistoryLabel.TrimSize();

            foreach (var effort in efforts)
            {
                // One view per effort, in list order, which is the order LayoutChildren stacks
                // them.
                var effortView = Create<WorkoutEffortView>(contentScrollView.Content.transform);
                effortView.Set(effort);
                effortViews.Add(effortView);
            }

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Shows or hides the FTP range error and colours the field border red or White24 to match.
        /// </summary>
        public void ShowTargetFtpErrorMessage(bool show)
        {
            if (show)
            {
                targetFtpInputField.BorderColor = Colors.Workouts.ImperialRed;
            }
            else
            {
                targetFtpInputField.BorderColor = Colors.Workouts.White24;
            }

            targetFtpErrorMessageLabel.Active = show;
            // The deselect listener captures this call's show value and sets the border width to 1
            // when the error is shown and to 0 otherwise.
            targetFtpInputField.OnDeselected.AddListener(i => i.BorderWidth = show ? 1 : 0);
        }

        #region Not enough space dialog

        /// <summary>
        /// Opens the dialog at most once; Cancel just hides it, while Manage first opens the video
        /// manager through the route info controller and then hides it.
        /// </summary>
        public virtual void ShowNotEnoughSpaceDialog()
        {
            if (notEnoughSpaceDialog != null)
                return;

            notEnoughSpaceDialog = Create<BaseDialog>();
            notEnoughSpaceDialog.SetTitle(I18n.Other.Get("videoNotEnoughSpaceDialogTitle").ToUpper());
            notEnoughSpaceDialog.SetMessage(I18n.Other.Get("videoNotEnoughSpaceDialogText"));
            var cancelAction = new DialogAction(I18n.Workout.Get("cancel"), DialogActionStyle.Cancel,
                HideNotEnoughSpaceDialog);
            var selectVideosAction =
                new DialogAction(I18n.General.Get("manageButton"), DialogActionStyle.Default, () =>
                {
                    routeInfoView.Controller.ShowVideoManager();
                    HideNotEnoughSpaceDialog();
                });
            notEnoughSpaceDialog.AddAction(cancelAction);
            notEnoughSpaceDialog.AddAction(selectVideosAction);
            notEnoughSpaceDialog.SetPreferredSize();
            ShowDialog(notEnoughSpaceDialog);
        }

        /// <summary>
        /// The dialog comes from CreateMarketingDialog, which returns null in this class, so a
        /// subclass must override it; the dialog is shown first and then given its data and button
        /// callbacks.
        /// </summary>
        public virtual void ShowLimitedAccessDialog(LimitedAccessType limitedAccessType)
        {
            var marketingDialogViewModel = BasicMarketingDialogViewModel.CreateLimitedAccessDialog(limitedAccessType);

            LimitedAccessDialog = CreateMarketingDialog();
            ShowDialog(LimitedAccessDialog);
            LimitedAccessDialog.SetData(marketingDialogViewModel);
            LimitedAccessDialog.PrimaryButton = LimitedAccessDialogOnPrimaryButtonClick;
            LimitedAccessDialog.CloseButton = LimitedAccessDialogOnClosed;
        }

        /// <summary>
        /// Hook for subclasses to supply the concrete marketing dialog.
        /// </summary>
        protected virtual MarketingDialogBase CreateMarketingDialog()
        {
            return null;
        }

        /// <summary>
        /// Lets the controller handle the primary action, then closes the dialog the same way the
        /// close button does.
        /// </summary>
        private void LimitedAccessDialogOnPrimaryButtonClick(MarketingDialogBase dialog)
        {
            Controller.LimitedAccessDialogOnPrimaryButtonClick(dialog);
            LimitedAccessDialogOnClosed(dialog);
        }

        /// <summary>
        /// Hides the dialog and clears the field so a later call creates a fresh one.
        /// </summary>
        protected virtual void LimitedAccessDialogOnClosed(MarketingDialogBase dialogDesktop)
        {
            HideDialog(dialogDesktop);
            LimitedAccessDialog = null;
        }

        /// <summary>
        /// Clearing the field here is what allows ShowNotEnoughSpaceDialog to open the dialog again
        /// later.
        /// </summary>
        protected virtual void HideNotEnoughSpaceDialog()
        {
            HideDialog(notEnoughSpaceDialog);
            notEnoughSpaceDialog = null;
        }

        #endregion

        #region Efforts

        /// <summary>
        /// Destroys the header label and every effort view and empties the list, so the next fill
        /// starts from nothing.
        /// </summary>
        private void ClearEffortsViews()
        {
            if (effortHistoryLabel != null)
            {
                Destroy(effortHistoryLabel.gameObject);
            }

            foreach (var effortView in effortViews)
            {
                Destroy(effortView.gameObject);
            }

            effortViews.Clear();
        }

        #endregion

        #region Similar Workouts

        /// <summary>
        /// Replaces the similar-workouts section; a null or empty list leaves no header and no
        /// cards, and each card gets its index in the list.
        /// </summary>
        public virtual void SetSimilarWorkouts(List<WorkoutData> workouts)
        {
            ClearSimilarWorkouts();

            if (workouts.IsNullOrEmpty())
                return;

            similarWorkoutsLabel = LabelFactory.Create(contentScrollView.Content.transform, 56,
                Fonts.Workouts.BarlowCondensed500);
            similarWorkoutsLabel.name = nameof(similarWorkoutsLabel);
            similarWorkoutsLabel.Color = Colors.White;
            similarWorkoutsLabel.Text = I18n.Workout.Get("similarWorkouts").ToUpper();
            similarWorkoutsLabel.TrimSize();

            for (int i = 0; i < workouts.Count; i++)
            {
                var workout = workouts[i];
                var similarWorkoutCard = Create<WorkoutCardSmall>(contentScrollView.Content.transform);
                similarWorkoutCard.Set(workout, i);
                // workout is declared inside the loop, so each card's click handler captures its
                // own workout.
                similarWorkoutCard.OnClick.AddListener(() => Controller.ChangeWorkout(workout));
                similarWorkoutsCards.Add(similarWorkoutCard);
            }

            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Destroys the header label and every card and empties the list before new cards are
        /// built.
        /// </summary>
        private void ClearSimilarWorkouts()
        {
            if (similarWorkoutsLabel != null)
            {
                Destroy(similarWorkoutsLabel.gameObject);
            }

            foreach (var similarWorkoutCard in similarWorkoutsCards)
            {
                Destroy(similarWorkoutCard.gameObject);
            }

            similarWorkoutsCards.Clear();
        }

        /// <summary>
        /// Example: Width 1920 gives (1920 - 320 + 48) / 412 = 4 columns; very narrow widths still
        /// give at least 1.
        /// </summary>
        protected int GetSimilarWorkoutsColumnCount()
        {
            var columnCount =
                Mathf.RoundToInt((Width - 320 + SimilarWorkoutsGridHorizontalSpacing) / 412f);
            return Mathf.Max(1, columnCount);
        }

        /// <summary>
        /// Splits the content width (Width - 320) among the columns after removing the gaps between
        /// them; with Width 1920 and 4 columns, (1600 - 3 * 48) / 4 = 364.
        /// </summary>
        private float GetSimilarWorkoutCardWidth(int columnCount)
        {
            return (Width - 320 - (columnCount - 1) * SimilarWorkoutsGridHorizontalSpacing) / columnCount;
        }

        #endregion

        /// <summary>
        /// Text that is not an integer, including an empty field, is passed to the controller as
        /// -1.
        /// </summary>
        private void OnTargetFtpInputFieldValueChanged(string s)
        {
            if (int.TryParse(s, out var ftp))
            {
                Controller.SetTargetFtp(ftp);
            }
            else
            {
                Controller.SetTargetFtp(-1);
            }
        }

        /// <summary>
        /// Every content element uses a 160 px left margin and a content width of Width - 320;
        /// elements are placed top to bottom, and bottomPadding tracks the lowest one to size the
        /// scroll content.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The scroll view fills the screen below the top bar.
            contentScrollView.Size = new Vector2(Width, Height - topBar.Bottom);
            contentScrollView.Content.Width = Width;
            contentScrollView.Layout(0.5f, 0, 0.5f, 0, 0, topBar.Bottom, 0, 0);

            titleLabel.TrimSize(Width - 320);
            titleLabel.Position = new Vector2(160, 80);
            // The back button is vertically centred on the title and placed 51 px to its left.
            backButton.CenterY = titleLabel.CenterY;
            backButton.Right = titleLabel.Left - 51;

            // Reused below as a running top position for the next row, not only as the
            // description's top.
            var descriptionLabelTopPadding = titleLabel.Bottom + 48;

            descriptionLabel.Left = 160;
            descriptionLabel.Top = descriptionLabelTopPadding;

            //Target FTP view
            if (targetFtpLabel != null && !targetFtpLabel.Hidden)
            {
                // The cursor moves 90 px below the error label even when that label is inactive,
                // so showing the error does not shift the rows below.
                targetFtpLabel.Left = 160;
                targetFtpLabel.Top = descriptionLabel.Bottom + 69;

                targetFtpInputField.Left = 160;
                targetFtpInputField.Top = targetFtpLabel.Bottom + 8;

                targetFtpErrorMessageLabel.Left = 160;
                targetFtpErrorMessageLabel.Top = targetFtpInputField.Bottom + 8;
                descriptionLabelTopPadding = targetFtpErrorMessageLabel.Bottom + 90;
            }
            else
            {
                // Without the FTP block the info row sits 48 px under the description.
                descriptionLabelTopPadding = descriptionLabel.Bottom + 48;
            }

            workoutDurationView.Left = 160;
            workoutDurationView.Top = descriptionLabelTopPadding;

            // TSS is bottom-aligned with duration and placed to its right.
            workoutTssView.Bottom = workoutDurationView.Bottom;
            workoutTssView.Left = workoutDurationView.Right + InfoViewsSpacing;
            
            // The route info view is laid out before being sized so its preferred size is current,
            // then right-aligned 160 px from the content's right edge on the info row.
            routeInfoView.LayoutChildrenIfNeeded();
            routeInfoView.SetPrefferedSize();
            routeInfoView.Right = contentScrollView.Content.Right - 160;
            routeInfoView.Bottom = workoutTssView.Bottom;

            startWorkoutButton.SetPreferredWidth();
            // The start button is never narrower than 220 px, even with a short label.
            if (startWorkoutButton.Width < 220)
            {
                startWorkoutButton.Width = 220;
            }

            startWorkoutButton.Right = routeInfoView.Right;
            // Start sits 28 px above the route info, and change route sits 24 px to the left of
            // start on the same bottom line.
            startWorkoutButton.Bottom = routeInfoView.Top - 28;

            changeRouteButton.Bottom = startWorkoutButton.Bottom;
            changeRouteButton.Right = startWorkoutButton.Left - 24;

            workoutProfileView.Width = Width - 320;
            workoutProfileView.Left = 160;
            workoutProfileView.Top = workoutDurationView.Bottom + 48;

            // The bottom of whichever section is lowest, plus 80 px, becomes the content height.
            var bottomPadding = workoutProfileView.Bottom + 80;

            //Effort history
            if (effortHistoryLabel != null)
            {
                effortHistoryLabel.Left = 160;
                effortHistoryLabel.Top = workoutProfileView.Bottom + 80;

                var viewTopPadding = effortHistoryLabel.Bottom + 48;

                foreach (var effortView in effortViews)
                {
                    effortView.Width = Width - 320;
                    effortView.Position = new Vector2(160, viewTopPadding);
                    viewTopPadding = effortView.Bottom + 24;
                }

                // Last() is reached only when the header label exists, which SetWorkoutEfforts
                // creates only for a non-empty list.
                bottomPadding = effortViews.Last().Bottom + 80;
            }

            //Similar workout
            if (similarWorkoutsLabel != null)
            {
                similarWorkoutsLabel.Left = 160;
                // Placed 80 px below the last effort view, or below the profile when there are no
                // efforts.
                similarWorkoutsLabel.Top =
                    (effortViews.Count == 0 ? workoutProfileView.Bottom : effortViews.Last().Bottom) + 80;

                var columnCount = GetSimilarWorkoutsColumnCount();
                var cardWidth = GetSimilarWorkoutCardWidth(columnCount);

                foreach (var card in similarWorkoutsCards)
                {
                    // Every card gets the same width so the grid columns line up.
                    card.Width = cardWidth;
                }

                // The cards are arranged from the grid origin 48 px under the header, using both
                // grid spacings and the column count computed above.
                similarWorkoutsCards.LayoutGroup(
                    new Vector2(160, similarWorkoutsLabel.Bottom + 48),
                    SimilarWorkoutsGridHorizontalSpacing,
                    SimilarWorkoutsGridVerticalSpacing,
                    columnCount);

                bottomPadding = similarWorkoutsCards.Last().Bottom + 80;
            }

            // Sizing the content to the lowest element plus padding sets how far the view can
            // scroll.
            contentScrollView.Content.Height = bottomPadding;
        }
    }
}
