/*
 * Shows the elapsed training time in a pill, with an optional lap indicator on its left and an
 * optional time-gap badge on its right. Callers push values through SetTrainingTime and
 * SetLapIndicator. Any change to which parts are shown sets NeedsLayoutChildren. LayoutChildren
 * then recomputes the total width and anchors the pieces so that neighbours overlap by 10 units.
 */
using UnityEngine;
using Sydenor.UI.Factories;
using Sydenor.UI.Training.MultiLap;
using PeldaRia.UI;
using PeldaRia.Utils.Formatters;

namespace Sydenor.UI.Training
{
    public class TrainingTimeView : UIView
    {
        private const int BackgroundWidth = 280;
        private const int BackgroundHeight = 33;
        
        private CurrentLapIndicatorView lapIndicatorView;
        private UIView trainingTimeBackground;
        private UILabel trainingTimeLabel;
        private UIView gapBackground;
        private UILabel gapLabel;

        /// <summary>
        /// Compared in the setter, so relayout is requested only when the gap badge is actually
        /// shown or hidden.
        /// </summary>
        private bool timeGapActive;

        private bool TimeGapActive
        {
            get => gapBackground.Active;
            set
            {
                if (timeGapActive == value)
                {
                    return;
                }
                timeGapActive = value;
                gapBackground.Active = value;
                NeedsLayoutChildren = true;
            }
        }

        protected override void Initialize()
        {
            base.Initialize();

            // Starting size. LayoutChildren later replaces Width with the sum of the visible
            // parts.
            Size = new Vector2(BackgroundWidth, BackgroundHeight);
            
            // Creation order sets sibling order. The time background is created last, so it draws
            // over the gap badge and lap indicator where they overlap.
            gapBackground = UIRect.Create<UIView>(transform, "gapBackground");
            gapBackground.Size = new Vector2(105, BackgroundHeight);
            gapBackground.CornerRadius = new Vector4(0, 0, 16, 0);
            gapBackground.BackgroundColor = Colors.Blue;

            gapLabel = LabelFactory.Create(gapBackground.transform, "+00:00", 16, FontTypeFace.Monospaced);
            gapLabel.name = "gapLabel";
            gapLabel.Size = gapBackground.Size;
            gapLabel.Color = Colors.White;
            gapBackground.Active = false;
            
            lapIndicatorView = UIRect.Create<CurrentLapIndicatorView>(transform);
            lapIndicatorView.Active = false;
            
            trainingTimeBackground = UIRect.Create<UIView>(transform, "trainingTimeBackground");
            trainingTimeBackground.Size = new Vector2(100, BackgroundHeight);
            trainingTimeBackground.CornerRadius = new Vector4(0, 0, 16, 16);
            trainingTimeBackground.BackgroundColor = Colors.Black;
            
            trainingTimeLabel = LabelFactory.Create(trainingTimeBackground.transform, "00:00:00", 16, FontTypeFace.Monospaced);
            trainingTimeLabel.name = "trainingTimeLabel";
            trainingTimeLabel.Size = trainingTimeBackground.Size;
            trainingTimeLabel.Color = Colors.White;
        }

        /// <summary>
        /// double.MinValue works as "no gap": any larger value shows the badge. For example,
        /// SetTrainingTime(125) hides it, while SetTrainingTime(125, -3) shows -3 in the gap
        /// format.
        /// </summary>
        public void SetTrainingTime(double time, double gap = double.MinValue)
        {
            trainingTimeLabel.Text = TimeFormatter.Format(time, TimeFormat.Style1);
            
            TimeGapActive = gap > double.MinValue;
            if (TimeGapActive)
            {
                gapLabel.Text = TimeFormatter.Format(gap, TimeFormat.Style12);
            }
        }

        public void ShowLapIndicator(bool show)
        {
            lapIndicatorView.Active = show;
            NeedsLayoutChildren = true;
        }

        public void SetLapIndicator(int currentLap, int totalLaps)
        {
            ShowLapIndicator(true);
            lapIndicatorView.Set(currentLap, totalLaps);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Each extra part adds its width minus the 10-unit overlap. For example, time plus gap
            // gives 100 + (105 - 10) = 195.
            Width = trainingTimeBackground.Width
                    + (lapIndicatorView.Active? lapIndicatorView.Width - 10 : 0)
                    + (TimeGapActive ? gapBackground.Width - 10 : 0);

            trainingTimeLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);

            if (TimeGapActive)
            {
                gapBackground.Layout(1, 0.5f, 1, 0.5f, 0, 0, 0, 0);
                // The gap text is shifted 20 units right of center, toward the side the time
                // background does not cover.
                gapLabel.Layout(0.5f, 0.5f, 0.5f, 0.5f, 20, 0, 0, 0);
            }
            
            if (lapIndicatorView.Active)
            {
                lapIndicatorView.Layout(0, 0.5f, 0, 0.5f, 0, 0, 0, 0);
            }

            // When both extras or neither are shown, the time pill is centered. With only the gap,
            // it anchors to the left edge. With only the lap indicator, it anchors to the right
            // edge.
            if (lapIndicatorView.Active == TimeGapActive)
            {
                trainingTimeBackground.Layout(0.5f, 0.5f, 0.5f, 0.5f, 0, 0, 0, 0);
            }
            else
            {
                var anchorX = TimeGapActive ? 0 : 1;
                trainingTimeBackground.Layout(anchorX, 0.5f, anchorX, 0.5f, 0, 0, 0, 0);
            }
        }
    }
}
