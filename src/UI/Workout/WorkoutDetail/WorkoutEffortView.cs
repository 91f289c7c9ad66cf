/*
 * Card showing one past effort of a workout: its local date, start–end time, duration and
 * intensity factor, each as a caption over a value. Initialize builds the labels once, Set fills
 * them and flags a relayout, and LayoutChildren trims every label and places it at fixed offsets
 * inside the 72-unit-high card. A TSS label pair is created and filled but kept hidden.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils;
using PeldaRia.Utils.Formatters;
using AiUnity.Common.Utils.Time;
using Sydenor.Backend.Workout;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Workout.WorkoutDetail
{
    public class WorkoutEffortView : UIView
    {
        private const int ViewHeight = 72;

        private UILabel dateLabel;
        private UILabel dateValueLabel;
        private UILabel timeLabel;
        private UILabel timeValueLabel;
        private UILabel durationLabel;
        private UILabel durationValueLabel;
        private UILabel tssLabel;
        private UILabel tssValueLabel;
        private UILabel ifLabel;
        private UILabel ifValueLabel;

        /// <summary>
        /// Added so the card can serve as a node in a navigation graph.
        /// </summary>
        public Selectable SelectableComponent { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            BackgroundColor = Colors.Workouts.Surface;
            SetCornerRadius(16);
            Height = ViewHeight;

            dateLabel = LabelFactory.Create(transform, 14, Fonts.Workouts.Roboto400);
            dateLabel.name = "dateLabel";
            dateLabel.Color = Colors.Workouts.Light;
            dateLabel.Text = I18n.Workout.Get("date");

            dateValueLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto500);
            dateValueLabel.name = "dateValueLabel";
            dateValueLabel.Color = Colors.Workouts.White;

            timeLabel = LabelFactory.Create(transform, 14, Fonts.Workouts.Roboto400);
            timeLabel.name = "timeLabel";
            timeLabel.Color = Colors.Workouts.Light;
            timeLabel.Text = I18n.Workout.Get("time");

            timeValueLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto500);
            timeValueLabel.name = "timeValueLabel";
            timeValueLabel.Color = Colors.Workouts.White;

            tssLabel = LabelFactory.Create(transform, 14, Fonts.Workouts.Roboto400);
            tssLabel.name = "tssLabel";
            tssLabel.Color = Colors.Workouts.Light;
            tssLabel.Text = I18n.Workout.Get("tss").ToUpper();

            tssValueLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto500);
            tssValueLabel.name = "tssValueLabel";
            tssValueLabel.Color = Colors.Workouts.White;

            // TSS is not shown
            tssLabel.Hidden = true;
            tssValueLabel.Hidden = true;

            ifLabel = LabelFactory.Create(transform, 14, Fonts.Workouts.Roboto400);
            ifLabel.name = "ifLabel";
            ifLabel.Color = Colors.Workouts.Light;
            ifLabel.Text = I18n.Workout.Get("if").ToUpper();

            ifValueLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto500);
            ifValueLabel.name = "ifValueLabel";
            ifValueLabel.Color = Colors.Workouts.White;

            durationLabel = LabelFactory.Create(transform, 14, Fonts.Workouts.Roboto400);
            durationLabel.name = "durationLabel";
            durationLabel.Color = Colors.Workouts.Light;
            durationLabel.Text = I18n.Workout.Get("duration");

            durationValueLabel = LabelFactory.Create(transform, 18, Fonts.Workouts.Roboto500);
            durationValueLabel.name = "durationValueLabel";
            durationValueLabel.Color = Colors.Workouts.White;

            SelectableComponent = AddComponent<Selectable>();
        }

        public void Set(WorkoutEffortData effort)
        {
            // Date is converted to local time for both the date and the start of the time range.
            dateValueLabel.Text = effort.Date.ToLocalTime().ToShortDateString();

            var start = effort.Date.ToLocalTime().TimeOfDay;
            // end is the start time of day plus the duration, so an effort past midnight goes over
            // 24 hours. For example, 23:30 plus 1:00 is 24:30, or 88200 seconds, and how that
            // shows is up to TimeFormatter.
            var end = start.Add(effort.Duration);
            
            timeValueLabel.Text =
                $"{TimeFormatter.Format(start.TotalSeconds, TimeFormat.Style6)} - {TimeFormatter.Format(end.TotalSeconds, TimeFormat.Style6)}";
            // NaN marks a missing value and shows as a dash.
            tssValueLabel.Text =
                float.IsNaN(effort.Tss) ? "-" : TssFormatter.Format(effort.Tss, UnitFormat.Style1);
            // Two decimals in the current culture, so 0.8523 becomes 0.85.
            ifValueLabel.Text = float.IsNaN(effort.If) ? "-" : effort.If.ToString("0.00");
            
            durationValueLabel.Text = TimeFormatter.Format(effort.Duration.TotalSeconds, TimeFormat.Style1);
            
            // Labels are only resized and placed in LayoutChildren, so new text needs this flag.
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            // Trimming before positioning fits each label to its current text. The hidden TSS
            // labels are trimmed too but never positioned.
            dateLabel.TrimSize();
            dateValueLabel.TrimSize();
            timeLabel.TrimSize();
            timeValueLabel.TrimSize();
            tssLabel.TrimSize();
            tssValueLabel.TrimSize();
            ifLabel.TrimSize();
            ifValueLabel.TrimSize();
            durationLabel.TrimSize();
            durationValueLabel.TrimSize();

            dateLabel.Position = new Vector2(24, 16);
            dateValueLabel.Position = new Vector2(24, 32);
            
            timeLabel.Position = new Vector2(163, 16);
            timeValueLabel.Position = new Vector2(163, 32);
            
            ifLabel.Position = new Vector2(355, 16);
            ifValueLabel.Position = new Vector2(355, 32);

            // Duration is placed with Layout instead of a fixed Position like the other columns.
            durationLabel.Layout(1, 0, 1, 0, 0, 16, 24, 0);
            durationValueLabel.Layout(1, 0, 1, 0, 0, 32, 24, 0);
        }
    }
}
