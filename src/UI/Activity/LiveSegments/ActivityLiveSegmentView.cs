/*
 * Draws one row of the live segment results list: a rule, an optional KOM/PR icon, the segment
 * name and time, the differences against the user's PR and the best time, and the length, ascent
 * and grade. Initialize builds the labels at fixed sizes. Set fills them from a LiveSegmentResult
 * and a unit system and marks the view for layout. LayoutChildren then copies each column position
 * from the shared Header, so Header must be assigned before layout runs.
 */
using Sydenor.Backend;
using Sydenor.UI.Factories;
using Sydenor.UI.Training.LiveSegment;
using PeldaRia.Utils.Formatters;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.Activity.LiveSegments
{
    public class ActivityLiveSegmentView : UIView
    {
        /// <summary>
        /// Shown when the segment time is NaN or when no difference against a competitor time can
        /// be produced.
        /// </summary>
        private const string InvalidTime = "--:--";
        /// <summary>
        /// Row height that LayoutChildren forces on every layout pass.
        /// </summary>
        public const int ItemSize = 50;

        private const string IconPrPath = "Images/Strava/icon-live-segment-pr";
        private const string IconKomPath = "Images/Strava/icon-live-segment-kom";

        public UIView HorizontalLine { get; private set; }

        public UIImage Icon { get; private set; }
        public UILabel NameLabel { get; private set; }
        public UILabel TimeLabel { get; private set; }

        public UILabel PrLabel { get; private set; }
        public UILabel BestLabel { get; private set; }

        public UILabel LengthLabel { get; private set; }
        public UILabel AscentLabel { get; private set; }
        public UILabel AverageGradeLabel { get; private set; }

        public Selectable SelectableComponent { get; private set; }

        /// <summary>
        /// Supplies the column positions and the full width for the row; a null Header makes
        /// LayoutChildren fail on its first access.
        /// </summary>
        public ActivityLiveSegmentsListHeaderView Header { get; set; }

        protected override void Initialize()
        {
            base.Initialize();

            HorizontalLine = UIRect.Create<UIView>(transform);
            HorizontalLine.name = nameof(HorizontalLine);
            HorizontalLine.Height = 1f;
            HorizontalLine.BackgroundColor = Colors.Gray33;

            Icon = UIRect.Create<UIImage>(transform);
            Icon.Size = new Vector2(22f, 22f);
            // Stays hidden until Set finds a KOM or PR result to mark.
            Icon.Hidden = true;

            NameLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
            NameLabel.name = nameof(NameLabel);
            NameLabel.Size = new Vector2(260f, 24f);
            NameLabel.Color = Colors.Workouts.White;
            NameLabel.Alignment = TextAnchor.MiddleLeft;

            TimeLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBlack);
            TimeLabel.name = nameof(TimeLabel);
            TimeLabel.Size = new Vector2(55f, 24f);
            TimeLabel.Color = Colors.Workouts.White;
            TimeLabel.Alignment = TextAnchor.MiddleRight;

            PrLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBlack);
            PrLabel.name = nameof(PrLabel);
            PrLabel.Size = new Vector2(60f, 24f);
            PrLabel.Color = Colors.Workouts.White;
            PrLabel.Alignment = TextAnchor.MiddleRight;

            BestLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBlack);
            BestLabel.name = nameof(BestLabel);
            BestLabel.Size = new Vector2(60f, 24f);
            BestLabel.Color = Colors.Workouts.White;
            BestLabel.Alignment = TextAnchor.MiddleRight;

            LengthLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
            LengthLabel.name = nameof(LengthLabel);
            LengthLabel.Size = new Vector2(90f, 24f);
            LengthLabel.Color = Colors.Workouts.White;
            LengthLabel.Alignment = TextAnchor.MiddleRight;

            AscentLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
            AscentLabel.name = nameof(AscentLabel);
            AscentLabel.Size = new Vector2(80f, 24f);
            AscentLabel.Color = Colors.Workouts.White;
            AscentLabel.Alignment = TextAnchor.MiddleRight;

            AverageGradeLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
            AverageGradeLabel.name = nameof(AverageGradeLabel);
            AverageGradeLabel.Size = new Vector2(90f, 24f);
            AverageGradeLabel.Color = Colors.Workouts.White;
            AverageGradeLabel.Alignment = TextAnchor.MiddleRight;

            SelectableComponent = this.AddComponent<Selectable>();
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            var midY = Height / 2f;

            // The rule spans the header width less 30 and is centred on the row, so an 800 wide
            // header gives a 770 wide line with 15 spare on each side.
            HorizontalLine.Width = Header.Width - 30f;
            HorizontalLine.CenterX = Width / 2f;
            HorizontalLine.Top = 0f;

            Icon.Left = 25f;
            Icon.CenterY = midY;

            NameLabel.Left = Header.NameLabel.Left;
            NameLabel.CenterY = midY;
            // The shortening estimates about 7 units per character and keeps 3 characters' room
            // for the ellipsis: a 260 wide label keeps (int)(260 / 7 - 3) = 34 characters plus
            // "...". Taking the Min with the text length keeps Substring inside the string.
            if (NameLabel.GetTrimmedSize().x > NameLabel.Width)
            {
                var maxChars = Mathf.Min(NameLabel.Width / 7f - 3f, NameLabel.Text.Length);
                var shortName = NameLabel.Text.Substring(0, (int)maxChars) + "...";
                NameLabel.Text = shortName;
            }

            TimeLabel.Left = Header.TimeLabel.Left;
            TimeLabel.CenterY = midY;

            // The row's PR and best labels are 60 wide while the header's are 25 and 38, so their
            // right edges are matched instead of their left edges to line up the right-aligned
            // text.
            PrLabel.Right = Header.PrLabel.Right;
            PrLabel.CenterY = midY;

            BestLabel.Right = Header.BestLabel.Right;
            BestLabel.CenterY = midY;

            LengthLabel.Left = Header.LengthLabel.Left;
            LengthLabel.CenterY = midY;

            AscentLabel.Left = Header.AscentLabel.Left;
            AscentLabel.CenterY = midY;

            AverageGradeLabel.Left = Header.AverageGradeLabel.Left;
            AverageGradeLabel.CenterY = midY;

            Height = ItemSize;
            Width = Header.Width;
        }

        public void Set(LiveSegmentResult segment, UnitSystem unitSystem, bool limited = false)
        {
            NameLabel.Text = segment.Name;
            // NaN marks a missing time and gets the placeholder instead of a formatted value.
            TimeLabel.Text = !double.IsNaN(segment.Time) ? TimeFormatter.Format(segment.Time, TimeFormat.Style3) : InvalidTime;

            LengthLabel.Text = Sydenor.Utils.Units.FormatDistance(segment.LengthMeters, unitSystem);
            AscentLabel.Text = Sydenor.Utils.Units.FormatClimb(segment.AscentMeters, unitSystem);
            // The grade is printed with its default number formatting, with no rounding applied
            // here.
            AverageGradeLabel.Text = $"{segment.AverageGrade} %";

            // In limited mode the PR and best columns are hidden and no icon is picked.
            if (!limited)
            {
                // Both differences are computed before the icon check so both labels always get
                // their text; the KOM icon wins over the PR icon when both report true.
                var pr = SetDifferenceTime(PrLabel, segment.Time, segment.TimePr);
                var kom = SetDifferenceTime(BestLabel, segment.Time, segment.TimeBest);
                if (kom)
                {
                    Icon.Sprite = Resources.Load<Sprite>(IconKomPath);
                    Icon.Hidden = false;
                }
                else if (pr)
                {
                    Icon.Sprite = Resources.Load<Sprite>(IconPrPath);
                    Icon.Hidden = false;
                }
            }
            else
            {
                PrLabel.Hidden = true;
                BestLabel.Hidden = true;
            }

            // New text can change the name's width, so layout must run again to reapply the
            // truncation and column positions.
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Writes the formatted difference into the label and returns true only when the helper
        /// produced text and reported it as positive; a null result writes the placeholder and
        /// returns false.
        /// </summary>
        private bool SetDifferenceTime(UILabel label, double time, double competitorTime)
        {
            var diff = LiveSegmentResultHelper.GetDifferenceTime(time, competitorTime, TimeFormat.Style16, out var isPositive);
            if (diff == null)
            {
                label.Text = InvalidTime;
                return false;
            }
            else
            {
                label.Text = diff;
                return isPositive;
            }
        }
    }
}
