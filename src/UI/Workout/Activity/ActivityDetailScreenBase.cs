/*
 * Builds and lays out the post-workout summary inside one vertically scrolling content area: a
 * title, save and discard buttons, a row of stat tiles, a row of career point tiles and an effort
 * chart. Initialize creates every view once. Set and SetSydenorPoints, called through the
 * controller, then fill in values and show or hide tiles, and LayoutChildren places whatever is
 * visible. The button and dialog handlers act through the ActivityDetailScreenController added in
 * Awake, and each dialog is kept in a field so that a repeat request does nothing while it is set.
 */
using System;
using Sydenor.Backend.Workout;
using Sydenor.UI.Factories;
using Sydenor.UI.Workout.Common;
using Sydenor.UI.Workout.SelectWorkout;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using UnityEngine;

namespace Sydenor.UI.Workout.Activity
{
    // AKA Post-workout screen
    public class ActivityDetailScreenBase : BaseWorkoutScreen
    {
        /// <summary>
        /// Width given to every stat tile and every career tile in Initialize.
        /// </summary>
        private const int InfoViewWidth = 224;
        /// <summary>
        /// Chart size passed to the chart in Set; LayoutChildren later sets the chart's width to
        /// the screen width minus 320.
        /// </summary>
        private const int WorkoutChartWidth = 1600;
        private const int WorkoutChartHeight = 457;
        /// <summary>
        /// Horizontal gap between neighbouring tiles, in both the stat row and the career row.
        /// </summary>
        private const int TileSpacing = 24;

        protected UIScrollView contentScrollView;

        protected UIButton discardButton;
        protected UIButton saveButton;

        /// <summary>
        /// Set when the matching dialog is first shown; the Show methods return early while it is
        /// set, and the desktop subclass checks it to move navigation into the dialog.
        /// </summary>
        protected BaseDialog discardWorkoutDialog;
        protected BaseDialog updateFtpDialog;

        private UILabel titleLabel;
        private UILabel descriptionLabel;

        private UILabel careerLabel;

        private WorkoutDetailLabelView effortView;
        private WorkoutDetailLabelView durationView;
        private WorkoutDetailLabelView powerView;
        private WorkoutDetailLabelView cadenceView;
        private WorkoutDetailLabelView heartRateView;

        private CareerPointsGainView totalPointsGainedView;
        private CareerPointsGainView ridePointsGainedView;
        private CareerPointsGainView bonusPointsGainedView;

        private Common.TabBar.TabBarView tabBarView;
        protected WorkoutEffortView workoutEffortChart;

        public ActivityDetailScreenController Controller { get; private set; }

        public override Common.TopBar.BreadCrumbNavigationMode BreadCrumbNavigationMode
        {
            get { return Common.TopBar.BreadCrumbNavigationMode.TopMost; }
        }

        protected override void Awake()
        {
            base.Awake();

            // The controller sits on the same GameObject, so its own Awake finds this screen with
            // GetComponent.
            Controller = this.AddComponent<ActivityDetailScreenController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            contentScrollView = ScrollViewFactory.Create(transform);
            contentScrollView.name = nameof(contentScrollView);
            contentScrollView.Horizontal = false;
            // Only vertical scrolling is allowed, and the vertical scroll bar is removed, so the
            // content scrolls with no visible bar.
            Destroy(contentScrollView.VerticalScrollBar.gameObject);

            titleLabel = LabelFactory.Create(contentScrollView.Content.transform, 80, Fonts.Workouts.BarlowCondensed600);
            titleLabel.name = (nameof(titleLabel));
            titleLabel.Text = I18n.Workout.Get("workoutSummary").ToUpper();
            titleLabel.Color = Colors.Workouts.White;
            titleLabel.Alignment = TextAnchor.MiddleLeft;
            titleLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            titleLabel.TrimSize();
            
            // Guests get a Close button in place of Discard and never see the save button;
            // LayoutChildren then moves the discard button into the save button's slot.
            var isB2BGuest = Sydenor.Backend.LorvaVo.TgManager.IsB2BGuest();

            if (isB2BGuest)
            {
                discardButton = ButtonFactory.Workouts.CreateBlack(
                    contentScrollView.Content.transform,
                    I18n.General.Get("closeButton"),
                    null,
                    ButtonSize.Plain, ButtonFactory.Workouts.ButtonStyle.Plain, iconPosition: IconPosition.Left);
                // For guests there is no confirmation: the workout is discarded and the screen
                // closes straight away.
                discardButton.OnClick.AddListener(() =>
                {
                    Controller.DiscardWorkout();
                    
                    Close();
                });
            }
            else
            {
                discardButton = ButtonFactory.Workouts.CreateBlack(
                    contentScrollView.Content.transform,
                    I18n.Workout.Get("discard"),
                    null,
                    ButtonSize.Plain, ButtonFactory.Workouts.ButtonStyle.Plain, iconPosition: IconPosition.Left);
                // Non-guests must confirm the discard through a dialog first.
                discardButton.OnClick.AddListener(ShowDiscardWorkoutDialog);
            }
            discardButton.name = nameof(discardButton);
            discardButton.SetPreferredWidth();

            saveButton = ButtonFactory.Workouts.CreateMalachite(
                contentScrollView.Content.transform,
                I18n.Workout.Get("saveAndClose"),
                null,
                ButtonSize.Plain, ButtonFactory.Workouts.ButtonStyle.Plain, iconPosition: IconPosition.Left);
            saveButton.name = nameof(saveButton);
            saveButton.Hidden = isB2BGuest;
            // After a save, a successful FTP test opens the update-FTP dialog, whose actions close
            // the screen themselves; in every other case the screen closes at once.
            saveButton.OnClick.AddListener(() =>
            {
                Controller.SaveWorkout();

                if (Controller.ActivityFtpTestResult is { Success: true })
                {
                    ShowUpdateFtpDialog(Controller.ActivityFtpTestResult.NewValue);
                }
                else
                {
                    Close();
                }
            });
            saveButton.SetPreferredWidth();

            descriptionLabel = LabelFactory.Create(contentScrollView.Content.transform, 18, Fonts.Workouts.Roboto400);
            descriptionLabel.name = (nameof(descriptionLabel));
            descriptionLabel.Color = Colors.Workouts.Light;
            descriptionLabel.Text = I18n.Workout.Get("workoutSummaryDescription");
            descriptionLabel.Alignment = TextAnchor.MiddleLeft;
            descriptionLabel.TrimSize();
            
            // Every stat tile but duration starts hidden; Set reveals effort, power, cadence and
            // heart rate only when it has something to show for them.
            effortView = UIRect.Create<WorkoutDetailLabelView>(contentScrollView.Content.transform);
            effortView.name = nameof(effortView);
            effortView.Width = InfoViewWidth;
            effortView.Hidden = true;

            durationView = UIRect.Create<WorkoutDetailLabelView>(contentScrollView.Content.transform);
            durationView.name = nameof(durationView);
            durationView.Width = InfoViewWidth;

            powerView = UIRect.Create<WorkoutDetailLabelView>(contentScrollView.Content.transform);
            powerView.name = nameof(powerView);
            powerView.Width = InfoViewWidth;
            powerView.Hidden = true;

            cadenceView = UIRect.Create<WorkoutDetailLabelView>(contentScrollView.Content.transform);
            cadenceView.name = nameof(cadenceView);
            cadenceView.Width = InfoViewWidth;
            cadenceView.Hidden = true;

            heartRateView = UIRect.Create<WorkoutDetailLabelView>(contentScrollView.Content.transform);
            heartRateView.name = nameof(heartRateView);
            heartRateView.Width = InfoViewWidth;
            heartRateView.Hidden = true;
            
            careerLabel = LabelFactory.Create(contentScrollView.Content.transform, 56, Fonts.Workouts.BarlowCondensed500);
            careerLabel.name = (nameof(careerLabel));
            careerLabel.Text = I18n.General.Get("career").ToUpper();
            careerLabel.Color = Colors.Workouts.White;
            careerLabel.Alignment = TextAnchor.MiddleLeft;
            careerLabel.HorizontalOverflow = HorizontalWrapMode.Overflow;
            careerLabel.TrimSize();

            totalPointsGainedView = UIRect.Create<CareerPointsGainView>(contentScrollView.Content.transform);
            totalPointsGainedView.name = nameof(totalPointsGainedView);
            totalPointsGainedView.Width = InfoViewWidth;

            ridePointsGainedView = UIRect.Create<CareerPointsGainView>(contentScrollView.Content.transform);
            ridePointsGainedView.name = nameof(ridePointsGainedView);
            ridePointsGainedView.Width = InfoViewWidth;
            
            bonusPointsGainedView = UIRect.Create<CareerPointsGainView>(contentScrollView.Content.transform);
            bonusPointsGainedView.name = nameof(bonusPointsGainedView);
            bonusPointsGainedView.Width = InfoViewWidth;

            // The tab bar gets a single effort tab and is hidden, so LayoutChildren puts the chart
            // where the tab bar would start.
            tabBarView = UIRect.Create<Common.TabBar.TabBarView>(contentScrollView.Content.transform);
            tabBarView.name = nameof(tabBarView);
            tabBarView.SetTabs(new [] { I18n.Workout.Get("effort").ToUpper() });
            tabBarView.SelectTab(0);
            tabBarView.Hidden = true;

            workoutEffortChart = UIRect.Create<WorkoutEffortView>(contentScrollView.Content.transform);
        }

        /// <summary>
        /// Fills the stat tiles from the activity and the main rider's sample buffers, then hands
        /// the workout and plot data to the chart. The power, cadence and heart rate tiles are only
        /// ever switched on here, so a tile with no buffer stays hidden from Initialize.
        /// </summary>
        public void Set(Backend.Training.Riders.WorkoutRider mainRider, Sydenor.UI.Activity.IActivityDataViewModel activity, Backend.Workout.WorkoutData workout, Chart.WorkoutEffortPlotData effortData)
        {
            // For an FTP test, the effort tile shows the new FTP value only when the test
            // succeeded, and it is hidden otherwise.
            if (workout.IsFtpTest())
            {
                if (activity.FtpTestResult.Success)
                {
                    effortView.Hidden = false;
                    var color = Colors.Workouts.White;
                    effortView.SetTitles(I18n.Workout.Get("newFtpValue"), I18n.Workout.Get("basedOnYourPerformance"));
                    effortView.SetContent(Units.FormatPower(activity.FtpTestResult.NewValue), color);
                }
                else
                {
                    effortView.Hidden = true;
                }
            }
            else
            {
                var workoutEffort = 87;
                var color = Colors.Workouts.Malachite;
                effortView.SetTitles(I18n.Workout.Get("effort"), I18n.Workout.Get("basedOnYourPerformance"));
                effortView.SetContent($"{workoutEffort} %", color);
            }

            durationView.SetTitles(I18n.Workout.Get("duration"), "");
            // Elapsed seconds are formatted with TimeFormat.Style1; this tile is never hidden.
            durationView.SetContent(TimeFormatter.Format(activity.ElapsedTimeInSeconds, TimeFormat.Style1));

            // When the rider has no buffer for an attribute, its tile is left hidden; the cadence
            // and heart rate blocks below follow the same pattern.
            var powerBuffer = mainRider.GetSamplesBuffer(Backend.SydenorAttribute.Power);
            if (powerBuffer != null)
            {
                var average = powerBuffer.Average;
                var max = powerBuffer.Maximum;
                powerView.Hidden = false;
                SetValueView(powerView, I18n.Workout.Get("averagePower"), average, max, Units.FormatPower);
            }
            
            var cadenceBuffer = mainRider.GetSamplesBuffer(Backend.SydenorAttribute.Cadence);
            if (cadenceBuffer != null)
            {
                var average = cadenceBuffer.Average;
                var max = cadenceBuffer.Maximum;
                cadenceView.Hidden = false;
                SetValueView(cadenceView, I18n.Workout.Get("averageCadence"), average, max, Units.FormatCadence);
            }

            var heartRateBuffer = mainRider.GetSamplesBuffer(Backend.SydenorAttribute.HeartRate);
            if (heartRateBuffer != null)
            {
                var average = heartRateBuffer.Average;
                var max = heartRateBuffer.Maximum;
                heartRateView.Hidden = false;
                SetValueView(heartRateView, I18n.Workout.Get("averageHeartRate"), average, max, Units.FormatHeartRate);
            }

            workoutEffortChart.Set(workout, effortData, WorkoutChartWidth, WorkoutChartHeight);
        }

        /// <summary>
        /// The total tile always shows ride plus bonus, and the breakdown tiles appear only when
        /// bonus is above zero. Example: ride 40 and bonus 10 give a total of 50 with the detail
        /// "40 + 10" and both extra tiles active. Ride 40 and bonus 0 give 40 with an empty detail,
        /// and the extra tiles are deactivated before the early return.
        /// </summary>
        public void SetSydenorPoints(int ridePoints, int bonusPoints)
        {
            var hasBonus = bonusPoints > 0;
            var detail = hasBonus ? $"{ridePoints} + {bonusPoints}" : "";
            totalPointsGainedView.SetTitles(I18n.Other.Get("sydenorCoinsAllTitle"), detail);
            totalPointsGainedView.SetContent(ridePoints + bonusPoints, Colors.Workouts.Jonquil);

            ridePointsGainedView.Active = hasBonus;
            bonusPointsGainedView.Active = hasBonus;
            
            if (hasBonus == false)
                return;
            
            ridePointsGainedView.SetTitles(I18n.Other.Get("sydenorCoinsRideTitle"), I18n.Other.Get("sydenorCoinsRideDescription"));
            ridePointsGainedView.SetContent(ridePoints);

            bonusPointsGainedView.SetTitles(I18n.Other.Get("sydenorCoinsBonusTitle"), I18n.Other.Get("sydenorCoinsBonusDescription"));
            bonusPointsGainedView.SetContent(bonusPoints);
        }
        
        /// <summary>
        /// Formats the average and the maximum with the given formatter and uppercases them,
        /// showing N/A for a NaN value. The maximum goes into the subtitle through the localized
        /// maximumValueFormat string, and the average becomes the tile's main content.
        /// </summary>
        private void SetValueView(WorkoutDetailLabelView view, string title, double average, double max, Func<double, string> valueFormatFunc)
        {
            var averagePower = double.IsNaN(average) ? "N/A" : valueFormatFunc(average).ToUpper();
            var maxPower = double.IsNaN(max) ? "N/A" : valueFormatFunc(max).ToUpper();
            view.SetTitles(title, string.Format(I18n.Workout.Get("maximumValueFormat"), maxPower));
            view.SetContent(averagePower);
        }
        
        public virtual void ShowDiscardWorkoutDialog()
        {
            // Repeated calls do nothing while the dialog field is set.
            if (discardWorkoutDialog != null)
                return;

            discardWorkoutDialog = UIRect.Create<BaseDialog>(null);
            discardWorkoutDialog.SetTitle(I18n.Workout.Get("discardWorkoutDialogTitle").ToUpper());
            discardWorkoutDialog.SetMessage(I18n.Workout.Get("discardWorkoutDialogDescription"));
            // Cancel goes through HideDiscardWorkoutDialog, which also clears the field so the
            // dialog can be opened again.
            var action = new PeldaRia.UI.Dialogs.DialogAction(I18n.Workout.Get("cancel"), PeldaRia.UI.Dialogs.DialogActionStyle.Cancel, HideDiscardWorkoutDialog);
            var discard = new PeldaRia.UI.Dialogs.DialogAction(I18n.Workout.Get("discard"), PeldaRia.UI.Dialogs.DialogActionStyle.Destructive, () =>
            {
                Controller.DiscardWorkout();
                HideDialog(discardWorkoutDialog);
                Close();
            });
            discardWorkoutDialog.AddAction(action);
            discardWorkoutDialog.AddAction(discard);
            discardWorkoutDialog.SetPreferredSize();
            ShowDialog(discardWorkoutDialog);
        }

        /// <summary>
        /// Hides the discard dialog if there is one and clears the field, so the next
        /// ShowDiscardWorkoutDialog builds a fresh dialog.
        /// </summary>
        protected virtual void HideDiscardWorkoutDialog()
        {
            if (discardWorkoutDialog == null)
                return;

            HideDialog(discardWorkoutDialog);
            discardWorkoutDialog = null;
        }

        /// <summary>
        /// Reached from the save button after a successful FTP test, with newValue shown in the
        /// message formatted as power. Both actions close the screen, but only the update action
        /// writes the new FTP through the controller.
        /// </summary>
        public virtual void ShowUpdateFtpDialog(int newValue)
        {
            if (updateFtpDialog != null)
                return;

            updateFtpDialog = UIRect.Create<BaseDialog>(null);
            updateFtpDialog.SetTitle(I18n.Workout.Get("updateFtpDialogTitle").ToUpper());
            updateFtpDialog.SetMessage(string.Format(I18n.Workout.Get("updateFtpDialogMessage"), Units.FormatPower(newValue)));
            var updateAction = new PeldaRia.UI.Dialogs.DialogAction(I18n.Workout.Get("updateFtpDialogUpdateButton"), PeldaRia.UI.Dialogs.DialogActionStyle.Default, () =>
            {
                Controller.UpdateFtp();
                HideDialog(updateFtpDialog);
                Close();
            });
            var dismissAction = new PeldaRia.UI.Dialogs.DialogAction(I18n.Workout.Get("updateFtpDialogDiscardButton"), PeldaRia.UI.Dialogs.DialogActionStyle.Cancel, () =>
            {
                HideDialog(updateFtpDialog);
                Close();
            });
            updateFtpDialog.AddAction(dismissAction);
            updateFtpDialog.AddAction(updateAction);
            updateFtpDialog.SetPreferredSize();
            ShowDialog(updateFtpDialog);
        }

        /// <summary>
        /// Places everything from the top bar down, using a left margin of 160, and finally sizes
        /// the scroll content to end 96 below the chart.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The scroll view fills the screen below the top bar.
            contentScrollView.Size = new Vector2(Width, Height - topBar.Bottom);
            contentScrollView.Content.Width = Width;
            contentScrollView.Layout(0.5f, 0, 0.5f, 0, 0, topBar.Bottom, 0, 0);
            
            titleLabel.Position = new Vector2(160, 80);
            
            // With save hidden, discard takes the same anchor save would use; otherwise discard
            // sits 24 to the left of save, centred on it vertically.
            if (saveButton.Hidden)
            {
                discardButton.Layout(1, 0, 1, 0, 0, 92, 160, 0);
            }
            else
            {
                saveButton.Layout(1, 0, 1, 0, 0, 92, 160, 0);
                discardButton.CenterY = saveButton.CenterY;
                discardButton.Right = saveButton.Left - 24;
            }

            descriptionLabel.Position = new Vector2(160, 208);

            // The stat row starts 80 below the description. A hidden tile still gets the current x
            // but does not advance it, so the next visible tile takes its place. Example: with
            // effort hidden, duration lands at x = 160 and power at duration's right edge plus 24.
            var y = descriptionLabel.Bottom + 80.0f;
            var x = 160f;

            effortView.Position = new Vector2(x, y);
            if (effortView.Hidden == false)
                x = effortView.Right + TileSpacing;
            
            durationView.Position = new Vector2(x, y);
            if (durationView.Hidden == false)
                x = durationView.Right + TileSpacing;

            powerView.Position = new Vector2(x, y);
            if (powerView.Hidden == false)
                x = powerView.Right + TileSpacing;

            cadenceView.Position = new Vector2(x, y);
            if (cadenceView.Hidden == false)
                x = cadenceView.Right + TileSpacing;

            heartRateView.Position = new Vector2(x, y);
            
            careerLabel.Left = 160;
            // The career heading is placed from the effort tile's bottom whether or not that tile
            // is visible.
            careerLabel.Top = effortView.Bottom + 96.0f;
            
            // The career tiles get fixed positions in one row, whether or not the ride and bonus
            // tiles are active.
            y = careerLabel.Bottom + 48.0f;
            x = 160f;
            totalPointsGainedView.Position = new Vector2(x, y);
            x = totalPointsGainedView.Right + TileSpacing;
            ridePointsGainedView.Position = new Vector2(x, y);
            x = ridePointsGainedView.Right + TileSpacing;
            bonusPointsGainedView.Position = new Vector2(x, y);

            tabBarView.Left = 160;
            tabBarView.Top = totalPointsGainedView.Bottom + 120;
            
            // The chart spans the screen width minus the 160 margin on each side.
            workoutEffortChart.Width = Width - 320;
            workoutEffortChart.Left = 160;
            // With the tab bar hidden, the chart moves up to where the tab bar starts.
            if (tabBarView.Hidden == false)
            {
                workoutEffortChart.Top = tabBarView.Bottom + 48;
            }
            else
            {
                workoutEffortChart.Top = tabBarView.Top;
            }
            
            // The content ends 96 below the chart, so the whole chart can be scrolled into view.
            contentScrollView.Content.Height = workoutEffortChart.Bottom + 96;
        }
    }
}
