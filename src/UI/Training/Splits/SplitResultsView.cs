/*
 * Fills and lays out the split panel: a name label and an info label on one line, with a stack of
 * ResultView rows under them. Awake adds a SplitResultsViewController to the same object and
 * exposes it as Controller. The Set methods only write texts and rows and mark the layout dirty.
 * LayoutChildren then stacks the active rows under the name label, makes the panel exactly as tall
 * as its content and centres it horizontally. RiderResultShown records whether the info label
 * holds the rider's rank and time rather than a distance. A new split name or a distance clears
 * it.
 */
using System.Collections.Generic;
using Sydenor.Backend.Route.Detail;
using Sydenor.UI.Factories;
using Sydenor.UI.Training.Dialog.Results;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;
using UnityEngine;

namespace Sydenor.UI.Training.Splits
{
    /// <summary>
    /// Split panel of the training screen, at the top centre of the area it is laid out over: the
    /// split's name, the distance left to it or the rider's rank and time there, and the best
    /// results at the split.
    /// </summary>
    public class SplitResultsView : UIView
    {
        /// <summary>
        /// The panel keeps this fixed width whatever the view's width, and is centred in it.
        /// </summary>
        private const float PanelWidth = 368f;
        private const float Inset = 8f;

        private UIView panel;
        private UILabel splitNameLabel;
        private UILabel infoLabel;
        private readonly List<ResultView> resultViews = new List<ResultView>();

        public SplitResultsViewController Controller { get; private set; }

        public bool RiderResultShown { get; private set; }

        protected override void Awake()
        {
            base.Awake();
            Controller = AddComponent<SplitResultsViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();
            // Neither the view nor its panel takes pointer raycasts, so clicks pass through to
            // whatever lies under the overlay.
            RaycastTarget = false;

            panel = UIRect.Create<UIView>(transform, "panel");
            panel.BackgroundColor = Colors.Black80;
            panel.SetCornerRadius(8);
            panel.RaycastTarget = false;

            splitNameLabel = LabelFactory.Create(panel.transform, 19, FontTypeFace.Proportional);
            splitNameLabel.name = nameof(splitNameLabel);
            splitNameLabel.Color = Colors.White;
            splitNameLabel.Alignment = TextAnchor.MiddleLeft;

            infoLabel = LabelFactory.Create(panel.transform, 19, FontTypeFace.Monospaced);
            infoLabel.name = nameof(infoLabel);
            infoLabel.Color = Colors.White;
            infoLabel.Alignment = TextAnchor.MiddleRight;
        }

        public void SetSplitName(string splitName)
        {
            // A repeated call with the same name leaves RiderResultShown alone; only a change of
            // split clears it.
            if (splitNameLabel.Text != splitName)
            {
                splitNameLabel.Text = splitName;
                RiderResultShown = false;
            }
        }

        public void SetDistanceLeft(string distance)
        {
            RiderResultShown = false;
            infoLabel.Text = distance;
        }

        public void SetRiderResult(int rank, double time)
        {
            RiderResultShown = true;
            // For example, rank 3 gives "3. " followed by the time formatted in Style13.
            infoLabel.Text = $"{rank}. {TimeFormatter.Format(time, TimeFormat.Style13)}";
        }

        /// <summary>
        /// Shows the first count results (they come sorted by time), with their gaps to the first.
        /// </summary>
        public void SetResults(List<UserSplitResultData> results, int count)
        {
            // Null results show no rows; a count above the list size is capped to it, and a zero
            // or negative count hides every row.
            int shown = results == null ? 0 : Mathf.Min(count, results.Count);
            // Rows are made only when more are needed and never destroyed; surplus ones are
            // deactivated, so the pool grows to the largest count shown.
            while (resultViews.Count < shown)
            {
                ResultView resultView = UIRect.Create<ResultView>(panel.transform, "resultView");
                resultViews.Add(resultView);
            }
            for (int i = 0; i < resultViews.Count; i++)
            {
                resultViews[i].Active = i < shown;
                if (i < shown)
                {
                    UserSplitResultData result = results[i];
                    double time = result.Time.TotalSeconds;
                    // Rows alternate Black25 and Black50 and show rank i + 1; the gap is taken
                    // from results[0], so a first time of 120.0 s and a third of 125.5 s give the
                    // third row a gap of 5.5 and the first row 0.
                    resultViews[i].Set(i % 2 == 0 ? Colors.Black25 : Colors.Black50, i + 1, Colors.White, result.UserAvatarUrl,
                        result.NameShort, time, time - results[0].Time.TotalSeconds);
                }
            }
            // The active row count sets the panel height, so layout must run again.
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Three insets (left, middle, right) leave (368 − 24) / 2 = 172 for each of the two
            // labels.
            float labelWidth = (PanelWidth - 3 * Inset) / 2f;
            splitNameLabel.Size = new Vector2(labelWidth, 36);
            splitNameLabel.Left = Inset;
            infoLabel.Size = new Vector2(labelWidth, 36);
            infoLabel.Right = PanelWidth - Inset;

            // Rows stack from the bottom of the name label down, each directly under the last,
            // with no spacing.
            float top = splitNameLabel.Bottom;
            foreach (ResultView resultView in resultViews)
            {
                if (!resultView.Active)
                {
                    continue;
                }
                resultView.Top = top;
                // Rows start at the panel's left edge, not at the inset.
                resultView.Left = 0;
                top = resultView.Bottom;
            }

            // The panel ends at the last active row, or at the label line when no rows are shown.
            panel.Size = new Vector2(PanelWidth, top);
            panel.CenterX = Width / 2f;
            panel.Top = 0;
        }
    }
}
