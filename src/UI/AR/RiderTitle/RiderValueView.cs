/*
 * Initialize builds a 60 by 40 world-space canvas holding a dark bar with a fill child, a value
 * label and a unit label. SetValue and SetUnit request a relayout only when their text changes.
 * LayoutChildren trims both labels and places them right of the bar, value above the centre line
 * and unit below. SetProgress sizes and colours the fill directly, without a relayout.
 */
using Sydenor.UI.Factories;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.AR.RiderTitle
{
    /// <summary>
    /// The power readout beside an AR rider, on its own world-space canvas: value and unit over a
    /// bar filled by the progress (0 at 50 % FTP, 1 at 150 %), from green to red.
    /// </summary>
    public class RiderValueView : UIView
    {
        private const float BarWidth = 6f;
        private const float BarHeight = 40f;

        private UILabel valueLabel;
        private UILabel unitLabel;
        private UIView bar;
        private UIView barFill;

        public Canvas CanvasComponent { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();
            CanvasComponent = AddComponent<Canvas>();
            CanvasComponent.renderMode = RenderMode.WorldSpace;
            Size = new Vector2(60, BarHeight);

            bar = UIRect.Create<UIView>(transform, nameof(bar));
            bar.BackgroundColor = Colors.Black50;
            bar.Size = new Vector2(BarWidth, BarHeight);

            barFill = UIRect.Create<UIView>(bar.transform, nameof(barFill));
            // The fill starts empty; SetProgress gives it its height.
            barFill.Size = new Vector2(BarWidth, 0);

            valueLabel = LabelFactory.Create(transform, 16, FontTypeFace.Monospaced);
            valueLabel.name = nameof(valueLabel);
            valueLabel.Color = Colors.White;
            valueLabel.Alignment = TextAnchor.LowerLeft;

            unitLabel = LabelFactory.Create(transform, 12, FontTypeFace.Proportional);
            unitLabel.name = nameof(unitLabel);
            unitLabel.Color = Colors.White70;
            unitLabel.Alignment = TextAnchor.UpperLeft;
        }

        public void SetValue(string value)
        {
            // Setting the same text again triggers no relayout.
            if (valueLabel.Text != value)
            {
                valueLabel.Text = value;
                NeedsLayoutChildren = true;
            }
        }

        public void SetUnit(string unit)
        {
            if (unitLabel.Text != unit)
            {
                unitLabel.Text = unit;
                NeedsLayoutChildren = true;
            }
        }

        public void SetProgress(float progress)
        {
            // Out-of-range progress is clamped, so 1.3 draws a full bar.
            progress = Mathf.Clamp01(progress);
            // 0.25 gives a 10-unit fill.
            barFill.Height = progress * BarHeight;
            // Setting Bottom to the bar's height puts the fill's bottom edge on the bar's foot, so
            // the fill grows upward.
            barFill.Bottom = BarHeight;
            // Linear blend: 0.5 is halfway between green and red.
            barFill.BackgroundColor = Color.Lerp(Colors.Green, Colors.Red, progress);
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            valueLabel.TrimSize();
            unitLabel.TrimSize();
            // 4 units of gap between the bar and the text.
            valueLabel.Left = bar.Right + 4;
            valueLabel.Bottom = Height / 2f;
            unitLabel.Left = bar.Right + 4;
            unitLabel.Top = Height / 2f;
        }
    }
}
