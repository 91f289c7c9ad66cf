/*
 * Draws a rounded dark card with a title, the best lap time on the left and the average lap time
 * on the right, each with a small caption. Initialize builds the labels and sizes the card from
 * ViewHeight. Set formats the two times. LayoutChildren trims and places everything against the
 * card's edges.
 */
using PeldaRia.UI;

using UnityEngine;

namespace Sydenor.UI.Activity.MultiLap
{
    public class MultiLapResultViewBase : UIView
    {
        protected UILabel titleLabel;

        protected UILabel bestLapLabel;
        protected UILabel bestLapValue;

        protected UILabel averageLapLabel;
        protected UILabel averageLapValue;

        /// <summary>
        /// Read during Initialize to size the card, so a subclass override must return its value
        /// without relying on state that is set later.
        /// </summary>
        protected virtual int ViewHeight { get; } = 186;

        protected override void Initialize()
        {
            base.Initialize();

            Size = new Vector2(214f, ViewHeight);
            BackgroundColor = Colors.DarkGray;
            SetCornerRadius(16f);

            titleLabel = Factories.LabelFactory.Create(transform, 25, Fonts.WorkSansBlack);
            titleLabel.Color = Colors.White;
            titleLabel.Alignment = TextAnchor.MiddleLeft;
            titleLabel.Text = I18n.Other.Get("multiLapPerformanceLabel");

            bestLapValue = Factories.LabelFactory.Create(transform, 25, Fonts.WorkSansBold);
            bestLapValue.Color = Colors.Yellow;
            bestLapValue.Alignment = TextAnchor.MiddleLeft;

            bestLapLabel = Factories.LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
            bestLapLabel.Alignment = TextAnchor.MiddleLeft;
            bestLapLabel.Color = Colors.Yellow;
            bestLapLabel.Text = I18n.Other.Get("myBestLapLabel");

            averageLapValue = Factories.LabelFactory.Create(transform, 25, Fonts.WorkSansBold);
            averageLapValue.Color = Colors.White;
            averageLapValue.Alignment = TextAnchor.MiddleRight;

            averageLapLabel = Factories.LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
            averageLapLabel.Alignment = TextAnchor.MiddleRight;
            averageLapLabel.Color = Colors.White;
            averageLapLabel.Text = I18n.Other.Get("myAverageLapLabel");
        }

        /// <summary>
        /// Both times use Style3 formatting; layout is flagged because the new text changes the
        /// trimmed value widths.
        /// </summary>
        public void Set(double bestLap, double averageLap)
        {
            bestLapValue.Text = PeldaRia.Utils.Formatters.TimeFormatter.Format(bestLap, PeldaRia.Utils.Formatters.TimeFormat.Style3);
            averageLapValue.Text = PeldaRia.Utils.Formatters.TimeFormatter.Format(averageLap, PeldaRia.Utils.Formatters.TimeFormat.Style3);

            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // The title may use the card width less 30, which is 184 for the default 214 width.
            titleLabel.TrimSize(Width - 30f);
            titleLabel.Layout(0, 0, 0, 0, 15f, 20, 0, 0);

            // Each caption is capped at half the width less 15, which is 92 on a 214 wide card, so
            // the left and right columns cannot overlap.
            bestLapLabel.TrimSize(Width / 2f - 15);
            bestLapLabel.Layout(0f, 1f, 0f, 1f, 15f, 0f, 0f, 62f);

            // Values are trimmed to their text with no width cap.
            bestLapValue.TrimSize();
            bestLapValue.Layout(0f, 1f, 0f, 1f, 15, 0f, 0f, 20f);

            averageLapLabel.TrimSize(Width / 2f - 15f);
            averageLapLabel.Layout(1f, 1f, 1f, 1f, 0f, 0f, 15f, 62f);

            averageLapValue.TrimSize();
            averageLapValue.Layout(1f, 1f, 1f, 1f, 0f, 0f, 15f, 20f);
        }
    }
}
