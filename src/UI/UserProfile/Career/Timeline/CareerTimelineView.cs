/*
 * Builds and lays out the career timeline from CareerManager. SetTimelineData throws away the old
 * rows. It then makes one button per main level, with title and history labels, and hidden
 * sublevel row views as its children. Main rows and their sublevel rows are kept in two lists
 * indexed alike. A row's click flips its sublevel rows. LayoutChildren grows each main row to hold
 * its visible sublevel rows and stacks the main rows with spacing. SetPreferredHeight runs that
 * layout at once and takes the height from the result. Both a rebuild and a toggle raise
 * ItemsChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Career;
using Sydenor.Backend.Career.Levels;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Sydenor.UI.UserProfile.Career.Timeline
{
    /// <summary>
    /// The level history: one row a main level, in career order, with the date it was reached and
    /// the days it took (levels not reached yet are dimmed). A click on a row shows or hides the
    /// rows of its sublevels; ItemsChanged tells the screen that the rows changed.
    /// </summary>
    public class CareerTimelineView : UIView
    {
        private const float MainRowHeight = 96f;
        private const float SublevelRowHeight = 56f;
        private const float RowSpacing = 16f;
        private const float SideInset = 32f;

        /// <summary>
        /// sublevelRows[i] holds the sublevel views of mainLevelRows[i]; the two lists must stay in
        /// step, since click handlers and layout look rows up by that index.
        /// </summary>
        private readonly List<UIButton> mainLevelRows = new List<UIButton>();
        private readonly List<List<UIView>> sublevelRows = new List<List<UIView>>();

        public Action ItemsChanged { get; set; }

        public void SetTimelineData(CareerManager careerManager)
        {
            foreach (var row in mainLevelRows)
            {
                // Sublevel rows are children of their main row, so destroying the main row's
                // GameObject removes them too.
                Destroy(row.gameObject);
            }
            mainLevelRows.Clear();
            sublevelRows.Clear();

            var mainLevels = careerManager.GetMainLevels() ?? new List<CareerMainLevelData>();
            // Counts sublevels across the whole career without restarting per main level: a first
            // level with 3 sublevels and a second with 2 label them 1–3 and 4–5.
            var levelNumber = 0;
            foreach (var mainLevel in mainLevels)
            {
                var history = careerManager.GetLevelHistory(mainLevel.Id);
                var row = Create<UIButton>(transform, "mainLevelRow" + mainLevelRows.Count);
                row.BackgroundColor = Colors.Workouts.Surface;
                row.SetCornerRadius(16);
                row.Height = MainRowHeight;
                // A non-null history is what counts as reached: only then does the title take the
                // level's own colour.
                AddLabel(row, "titleLabel", mainLevel.Title?.ToUpper(), 40, history != null ? mainLevel.GetColor() : Colors.Workouts.Light);
                AddLabel(row, "historyLabel", FormatHistory(history), 18, Colors.Workouts.White);

                var sublevels = new List<UIView>();
                foreach (var sublevel in mainLevel.Sublevels ?? new List<CareerLevelData>())
                {
                    levelNumber++;
                    var sublevelHistory = careerManager.GetLevelHistory(sublevel.Id);
                    var sublevelRow = Create<UIView>(row.transform, "sublevelRow" + levelNumber);
                    sublevelRow.Height = SublevelRowHeight;
                    // Every rebuild starts with all sublevels collapsed; earlier expand state is
                    // lost.
                    sublevelRow.Hidden = true;
                    AddLabel(sublevelRow, "levelLabel", levelNumber.ToString(), 24, sublevelHistory != null ? Colors.Workouts.White : Colors.Workouts.Light);
                    AddLabel(sublevelRow, "historyLabel", FormatHistory(sublevelHistory), 16, Colors.Workouts.Light);
                    sublevels.Add(sublevelRow);
                }

                // The position is copied into a local so each click handler keeps its own row
                // index; it equals the index the row gets on the next lines.
                var index = mainLevelRows.Count;
                row.OnClick.AddListener(() => ToggleSublevels(index));
                mainLevelRows.Add(row);
                sublevelRows.Add(sublevels);
            }

            NeedsLayoutChildren = true;
            ItemsChanged?.Invoke();
        }

        public IEnumerable<Button> GetNavigationButtons()
        {
            // Only the main rows' buttons, in row order; sublevel rows are plain views and cannot
            // be navigated to.
            return mainLevelRows.Select(r => r.ButtonComponent);
        }

        /// <summary>
        /// Sets the height to what the rows take, the shown sublevel rows included.
        /// </summary>
        public void SetPreferredHeight()
        {
            // Layout runs now rather than on the next layout pass, so the last row's Bottom
            // already counts expanded sublevels; the height ends at that row, with no trailing
            // spacing.
            LayoutChildren();
            Height = mainLevelRows.Count == 0 ? 0 : mainLevelRows.Last().Bottom;
        }

        private void ToggleSublevels(int index)
        {
            foreach (var sublevelRow in sublevelRows[index])
            {
                // Each row is flipped on its own; as all start hidden and flip together, they stay
                // in step.
                sublevelRow.Hidden = !sublevelRow.Hidden;
            }
            NeedsLayoutChildren = true;
            ItemsChanged?.Invoke();
        }

        private static string FormatHistory(CareerLevelCompletionData history)
        {
            if (history == null)
            {
                return "";
            }

            // Days are rounded up: a Duration of 2.1 days shows 3, exactly 2.0 shows 2; without a
            // Duration only the reached date is shown.
            var text = string.Format(I18n.Other.Get("careerLevelReachedOn"), CareerHelper.FormatDate(history.ReachedAt));
            if (history.Duration.HasValue)
            {
                text += "   " + I18n.Other.Get("careerDaysToComplete") + ": " + (int) Math.Ceiling(history.Duration.Value.TotalDays);
            }
            return text;
        }

        private static void AddLabel(UIRect parent, string name, string text, int fontSize, Color color)
        {
            // A null text, such as a level without a title, becomes an empty label.
            var label = LabelFactory.Create(parent.transform, text ?? "", fontSize, Fonts.Workouts.Roboto500);
            label.name = name;
            label.Color = color;
            label.Alignment = TextAnchor.MiddleLeft;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            var top = 0f;
            for (var i = 0; i < mainLevelRows.Count; i++)
            {
                var row = mainLevelRows[i];
                var rowHeight = MainRowHeight;
                // Visible sublevels sit below the 96-unit main band at 96, 152, 208 and so on,
                // inset 32 on each side; three visible sublevels make the row 96 + 3 × 56 = 264
                // high.
                foreach (var sublevelRow in sublevelRows[i].Where(r => !r.Hidden))
                {
                    sublevelRow.Width = Width - SideInset * 2;
                    sublevelRow.Position = new Vector2(SideInset, rowHeight);
                    LayoutRowLabels(sublevelRow, SublevelRowHeight);
                    rowHeight += SublevelRowHeight;
                }

                // The main row is sized only after its sublevel rows are counted, so it wraps
                // them.
                row.Size = new Vector2(Width, rowHeight);
                row.Position = new Vector2(0, top);
                // Main labels are centred on the 96-unit band, not on the whole expanded row.
                LayoutRowLabels(row, MainRowHeight);
                // The next main row starts 16 below this one's bottom.
                top = row.Bottom + RowSpacing;
            }
        }

        private static void LayoutRowLabels(UIRect row, float height)
        {
            // Only labels directly under this row are taken, so a main row does not also lay out
            // the labels of its sublevel rows.
            var labels = row.GetComponentsInChildren<UILabel>().Where(l => l.transform.parent == row.transform).ToArray();
            var left = SideInset;
            foreach (var label in labels)
            {
                // Each label is shrunk to its text and placed left to right with a 32-unit gap,
                // starting at the inset.
                label.TrimSize();
                label.Left = left;
                label.CenterY = height / 2;
                left = label.Right + SideInset;
            }
        }
    }
}
