/*
 * Builds the in-ride workout screen on BaseTrainingScreen, whose factory overrides here supply the
 * controller, menu button, points view and level-up view. The controller drives the screen: it
 * calls SetWorkout once, then on each frame calls SetTrainingTime, SetPower, SetProgress and
 * SetInterval, and the screen only formats and places what it receives. SetWorkout and SetProgress
 * only store a value and flag a relayout. LayoutChildren then regenerates the chart when needed
 * and moves the progress marker. The pause and end buttons call the controller, and the end action
 * in either dialog finishes the training and then closes it.
 */
using Sydenor.Backend.Workout;
using Sydenor.UI.Career;
using Sydenor.UI.Dialog;
using Sydenor.UI.Factories;
using Sydenor.UI.Training;
using Sydenor.UI.Training.Dialog;
using Sydenor.UI.Workout.Career;
using Sydenor.UI.Workout.Chart;
using Sydenor.Utils;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using UnityEngine;

namespace Sydenor.UI.Workout.Training
{
    /// <summary>
    /// In-ride screen of a workout: the workout time, the current interval's target power and the
    /// time left in it, the rider's power, and the workout profile with a marker at the workout
    /// time; pause and end buttons with their dialogs. Mobile uses this class as it is.
    /// </summary>
    public class WorkoutTrainingScreenBase : BaseTrainingScreen
    {
        private const string MenuButtonIconPath = "Images/Icons/icon-cog";
        private const string PauseButtonIconPath = "Images/Icons/icon-pause";
        private const string StopButtonIconPath = "Images/Icons/icon-stop";
        private const float Margin = 24f;
        private const float ChartHeight = 200f;
        /// <summary>
        /// The chart is drawn this far inside the rounded chart view on every side; its size is the
        /// chart view's size less these insets.
        /// </summary>
        private static readonly Insets ChartInsets = new Insets(16, 16, 16, 16);

        private UILabel timeLabel;
        private UILabel targetLabel;
        private UILabel intervalTimeLabel;
        private UILabel powerLabel;
        private UIView chartView;
        private WorkoutEffortChart chart;
        private UIView progressMarker;
        private WorkoutData workout;
        /// <summary>
        /// Set by SetWorkout so the next layout regenerates the chart even when its width has not
        /// changed.
        /// </summary>
        private bool chartOutdated;
        /// <summary>
        /// Always within 0 to 1 once stored, because SetProgress clamps before storing.
        /// </summary>
        private float progress;

        protected UIButton pauseButton;
        protected UIButton endButton;
        protected DialogsView dialogsView;

        /// <summary>
        /// Hides the base property with the derived type; CreateController adds this controller
        /// type, so the cast finds a WorkoutTrainingScreenController.
        /// </summary>
        public new WorkoutTrainingScreenController Controller => controller as WorkoutTrainingScreenController;

        protected override BaseTrainingScreenController CreateController()
        {
            return AddComponent<WorkoutTrainingScreenController>();
        }

        protected override UIButton CreateMenuButton()
        {
            var button = ButtonFactory.CreateBlack(transform, null, Resources.Load<Sprite>(MenuButtonIconPath), ButtonSize.Plain, ButtonStyle.Round);
            button.name = "menuButton";
            // The cog icon is shown at half its native size, as is the pause icon below.
            button.Image.Size = button.Image.NativeSize / 2;
            return button;
        }

        protected override BaseTrainingSydenorPointsView CreateSydenorPointsView()
        {
            return UIRect.Create<WorkoutTrainingSydenorPointsView>(transform);
        }

        protected override LevelUpRenderedTextureModelAnimatorView CreateLevelUpView()
        {
            return UIRect.Create<LevelUpRenderedTextureModelAnimatorView>(transform);
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Starts with a zero time so that TrimSize fits the label to a time-shaped text before
            // the first SetTrainingTime.
            timeLabel = LabelFactory.Create(transform, "00:00:00", 56, Fonts.Workouts.BarlowCondensed600);
            timeLabel.name = nameof(timeLabel);
            timeLabel.Color = Colors.Workouts.White;
            timeLabel.TrimSize();

            targetLabel = LabelFactory.Create(transform, null, 56, Fonts.Workouts.BarlowCondensed600);
            targetLabel.name = nameof(targetLabel);
            targetLabel.Color = Colors.Workouts.Jonquil;
            targetLabel.Alignment = TextAnchor.MiddleCenter;

            intervalTimeLabel = LabelFactory.Create(transform, null, 18, Fonts.Workouts.Roboto500);
            intervalTimeLabel.name = nameof(intervalTimeLabel);
            intervalTimeLabel.Color = Colors.Workouts.Light;
            intervalTimeLabel.Alignment = TextAnchor.MiddleCenter;

            powerLabel = LabelFactory.Create(transform, null, 56, Fonts.Workouts.BarlowCondensed600);
            powerLabel.name = nameof(powerLabel);
            powerLabel.Color = Colors.Workouts.White;
            powerLabel.Alignment = TextAnchor.MiddleRight;

            chartView = UIRect.Create<UIView>(transform, nameof(chartView));
            chartView.BackgroundColor = Colors.Workouts.Surface;
            chartView.SetCornerRadius(16);
            chart = UIRect.Create<WorkoutEffortChart>(chartView.transform, nameof(chart));
            // The marker is a child of the chart view, like the chart, so both share the chart
            // view's coordinates in LayoutChildren.
            progressMarker = UIRect.Create<UIView>(chartView.transform, nameof(progressMarker));
            progressMarker.BackgroundColor = Colors.Workouts.White;

            pauseButton = ButtonFactory.CreateBlack(transform, null, Resources.Load<Sprite>(PauseButtonIconPath));
            pauseButton.name = nameof(pauseButton);
            pauseButton.Image.Size = pauseButton.Image.NativeSize / 2;
            pauseButton.OnClick.AddListener(() => Controller.PauseOrResume());

            endButton = ButtonFactory.CreateBlack(transform, I18n.Workout.Get("exitWorkout"), Resources.Load<Sprite>(StopButtonIconPath));
            endButton.name = nameof(endButton);
            endButton.SetPreferredWidth();
            endButton.OnClick.AddListener(() => Controller.EndRide());

            // Dialogs go last so they draw above every view of the screen.
            dialogsView = UIRect.Create<DialogsView>(transform, nameof(dialogsView));
            // The full-size dialogs container does not itself catch pointer input, so the views
            // beneath stay clickable when no dialog is shown.
            dialogsView.RaycastTarget = false;
        }

        /// <summary>
        /// The workout whose profile the chart draws (at the next layout); the marker then follows
        /// SetProgress.
        /// </summary>
        public void SetWorkout(WorkoutData workout)
        {
            this.workout = workout;
            chartOutdated = true;
            NeedsLayoutChildren = true;
        }

        public void SetTrainingTime(double time)
        {
            timeLabel.Text = TimeFormatter.Format(time, TimeFormat.Style1);
        }

        /// <summary>
        /// The current interval's target power and the seconds left in it.
        /// </summary>
        public void SetInterval(double targetPower, double remainingTime)
        {
            targetLabel.Text = Units.FormatPower(targetPower);
            // A localized prefix followed by the remaining interval time.
            intervalTimeLabel.Text = I18n.Workout.Get("intervalEndTime") + " " + TimeFormatter.Format(remainingTime, TimeFormat.Style3);
        }

        public void SetPower(double power)
        {
            powerLabel.Text = Units.FormatPower(power);
        }

        /// <summary>
        /// Part of the workout ridden, 0 at the start and 1 at the end.
        /// </summary>
        public void SetProgress(float value)
        {
            value = Mathf.Clamp01(value);
            // An unchanged value skips the relayout; for example, a progress that stays clamped at
            // 1 after the end triggers no further layout.
            if (progress == value)
            {
                return;
            }
            progress = value;
            NeedsLayoutChildren = true;
        }

        public void ShowTrainingPausedDialog()
        {
            if (dialogsView.IsDialogDisplayed<TrainingPausedDialog>())
            {
                return;
            }

            // Any open end confirmation is hidden first, so the paused dialog replaces it instead
            // of stacking on it.
            dialogsView.HideDialog<EndTrainingConfirmationDialog>();
            var dialog = dialogsView.ShowDialog<TrainingPausedDialog>();
            dialog.MainButtonClickAction = () => Controller.ResumeTraining();
            dialog.RightButtonClickAction = EndTraining;
        }

        public void HideTrainingPausedDialog()
        {
            dialogsView.HideDialog<TrainingPausedDialog>();
        }

        public void ShowEndTrainingConfirmationDialog()
        {
            if (dialogsView.IsDialogDisplayed<EndTrainingConfirmationDialog>())
            {
                return;
            }

            var dialog = dialogsView.ShowDialog<EndTrainingConfirmationDialog>();
            dialog.RightButtonClickAction = EndTraining;
        }

        public override void OnEscape()
        {
            // Escape does nothing while another screen is above this one or while a dialog is
            // open, so the menu never opens over a dialog.
            if (!IsOnTop || dialogsView.IsAnyDialogDisplayed)
            {
                return;
            }

            Controller.ShowMenu();
        }

        protected override void Update()
        {
            base.Update();

            // Re-evaluated every frame: pausing is possible only while the training runs and no
            // dialog is open.
            pauseButton.Interactable = Controller.TrainingRunning && !dialogsView.IsAnyDialogDisplayed;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            dialogsView.Size = Size;

            timeLabel.Position = new Vector2(Margin, Margin);
            if (sydenorPointsView != null)
            {
                sydenorPointsView.Position = new Vector2(Margin, timeLabel.Bottom + Margin);
            }

            // The pause button is placed from the menu button's left edge and the end button from
            // the pause button's, so the buttons line up leftwards from the right; the pause
            // button must be laid out first.
            pauseButton.Layout(1, 0, 1, 0, 0, 10, Width - menuButton.Left + 10, 0);
            endButton.Layout(1, 0, 1, 0, 0, 10, Width - pauseButton.Left + 10, 0);

            targetLabel.Size = new Vector2(400, 64);
            // A fixed 400-pixel-wide label centred horizontally, with the interval time label
            // directly below it.
            targetLabel.CenterX = Width / 2;
            targetLabel.Top = Margin;
            intervalTimeLabel.Size = new Vector2(400, 24);
            intervalTimeLabel.CenterX = Width / 2;
            intervalTimeLabel.Top = targetLabel.Bottom;

            // The chart view spans the width less both margins and sits Margin above the bottom;
            // Mathf.Max keeps the width at zero or more on a narrow screen.
            chartView.Size = new Vector2(Mathf.Max(0, Width - 2 * Margin), ChartHeight);
            chartView.Position = new Vector2(Margin, Height - Margin - ChartHeight);
            // The profile is drawn again only when its width changes, not on each progress step.
            var chartWidth = Mathf.Max(0, chartView.Width - ChartInsets.leftRight);
            if (chartOutdated || chart.Width != chartWidth)
            {
                // Regenerated at the chart view's inner size; for example, Width 1920 gives a
                // 1872-pixel chart view and a 1840-pixel chart with 16-pixel side insets.
                chart.Generate(workout, null, chartWidth, ChartHeight - ChartInsets.topBottom);
                chartOutdated = false;
            }
            chart.Position = new Vector2(ChartInsets.left, ChartInsets.top);
            progressMarker.Size = new Vector2(2, chart.Height);
            // Progress 0.25 on a 1000-pixel chart puts the 2-pixel marker 250 pixels right of the
            // chart's left edge.
            progressMarker.Position = new Vector2(chart.Left + progress * chart.Width, chart.Top);

            powerLabel.Size = new Vector2(300, 64);
            powerLabel.Left = Width - Margin - powerLabel.Width;
            // The power label is right-aligned at the right margin, one margin above the chart
            // view.
            powerLabel.Bottom = chartView.Top - Margin;
        }

        private void EndTraining()
        {
            // FinishTraining comes before Close because the controller's Close builds the summary
            // from the finished training.
            Controller.FinishTraining();
            Controller.Close();
        }
    }
}
