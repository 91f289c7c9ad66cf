/*
 * A results dialog that creates its title, the user's-result label and the user's row in
 * Initialize, then hands itself to a new ResultsDialogController. SetResults reuses or adds row
 * views for up to five leading results and hides the rest. It fills the user's row, resizes the
 * dialog to the rows shown and flags a layout. LayoutChildren then stacks the visible rows under
 * the title, with the user's label and row below them.
 */
using System.Collections.Generic;
using Sydenor.Backend.Route.Detail;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Training.Dialog.Results
{
    /// <summary>
    /// Race results: a title, the leading results one row each, and below them the user's own
    /// result. It has no buttons; <see cref="Controller"/> fills it.
    /// </summary>
    public class ResultsDialog : BaseDialog
    {
        public const int MaxShownResults = 5;
        private const int RowHeight = 44;
        private const int TitleHeight = 36;

        private UILabel titleLabel;
        private UILabel myResultLabel;
        private ResultView myResultView;
        private readonly List<ResultView> resultViews = new List<ResultView>();

        public ResultsDialogController Controller { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            titleLabel = LabelFactory.Create(transform, I18n.Training.Get("resultsResultsDialogTitleLabel"), 16);
            titleLabel.Color = Colors.White;
            titleLabel.name = nameof(titleLabel);

            myResultLabel = LabelFactory.Create(transform, I18n.Training.Get("resultsResultsDialogMyResultLabel"), 12);
            myResultLabel.Color = Colors.LightGray;
            myResultLabel.name = nameof(myResultLabel);

            myResultView = UIRect.Create<ResultView>(transform, nameof(myResultView));

            Controller = new ResultsDialogController(this);
        }

        /// <summary>
        /// Shows the first results (at most <see cref="MaxShownResults"/>) with their gap to the
        /// first one, and the user's result, if any, with its gap to the same leader.
        /// </summary>
        public void SetResults(List<UserSplitResultData> results, UserSplitResultData userResult)
        {
            int shown = results == null ? 0 : Mathf.Min(MaxShownResults, results.Count);
            // Row views are only ever added, never destroyed, so later calls with fewer results
            // reuse them and hide the surplus.
            while (resultViews.Count < shown)
            {
                resultViews.Add(UIRect.Create<ResultView>(transform, "resultView"));
            }

            // The leader's time is row 0's time; with no results it is 0, and no leading row is
            // drawn.
            double leaderTime = shown > 0 ? results[0].Time.TotalSeconds : 0;
            for (int i = 0; i < resultViews.Count; i++)
            {
                resultViews[i].Active = i < shown;
                if (i < shown)
                {
                    // Rows alternate between two backgrounds, starting with Black25 on the first
                    // row.
                    SetRow(resultViews[i], i % 2 == 0 ? Colors.Black25 : Colors.Black50, results[i], leaderTime);
                }
            }

            myResultLabel.Active = userResult != null;
            myResultView.Active = userResult != null;
            if (userResult != null)
            {
                // With no leading results, the user's gap is measured against their own time, so
                // it comes out as zero.
                SetRow(myResultView, Colors.Black25, userResult, shown > 0 ? leaderTime : userResult.Time.TotalSeconds);
            }

            // Height is the title, plus one row per shown result and one for the user's row, plus
            // 20 for the user label and a 10 pixel margin. Example: 5 results and a user result
            // give 36 + 6 * 44 + 20 + 10 = 330.
            Size = new Vector2(368, TitleHeight + (shown + (userResult != null ? 1 : 0)) * RowHeight + (userResult != null ? 20 : 0) + 10);
            NeedsLayoutChildren = true;
        }

        private static void SetRow(ResultView view, Color background, UserSplitResultData result, double leaderTime)
        {
            double time = result.Time.TotalSeconds;
            // The gap passed to the row is time minus leaderTime, so the leader's own row gets
            // zero.
            view.Set(background, result.Position, Colors.White, result.UserAvatarUrl, result.NameShort, time, time - leaderTime);
        }

        protected override Vector2 GetDialogSize()
        {
            return new Vector2(368, TitleHeight);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleLabel.Size = new Vector2(Width, TitleHeight);
            titleLabel.Layout(0.5f, 0, 0.5f, 0, 0, 0, 0, 0);

            float top = TitleHeight;
            foreach (ResultView view in resultViews)
            {
                if (view.Active)
                {
                    view.Left = 0;
                    view.Top = top;
                    top += RowHeight;
                }
            }

            myResultLabel.Size = new Vector2(Width, 20);
            myResultLabel.Left = 0;
            // The user's label goes right under the last visible row, and is placed there even
            // while hidden.
            myResultLabel.Top = top;
            myResultView.Left = 0;
            myResultView.Top = top + 20;
        }
    }
}
