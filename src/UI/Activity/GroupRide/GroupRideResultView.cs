/*
 * Shows a group-ride performance card with the average power on the left and the power-savings
 * percentage on the right. GroupRideResultData bundles these values with optional series arrays.
 * The view creates its labels in Initialize, with a fixed width of 214 and the height taken from
 * ViewHeight. Set writes the formatted values and marks the view for layout. LayoutChildren then
 * trims the labels and anchors each caption above its value at the bottom corners. The mobile
 * subclass shrinks the fonts and moves the values closer to the bottom edge, with each caption
 * resting directly on top of its value.
 */
using Sydenor.UI.Factories;
using Sydenor.Utils;
using PeldaRia.UI;
using UnityEngine;

namespace Sydenor.UI.Activity.GroupRide{
    /// <summary>
    /// Holds the values for one result. The setters are private, so the values are fixed after
    /// construction. The arrays default to null and are stored as references.
    /// </summary>
    public class GroupRideResultData
    {
        public double AveragePower { get; private set; }

        public double TotalPowerSavings { get; private set; }

        public double[] PowerData { get; private set; }

        public double[] SavingsData { get; private set; }

        public GroupRideResultData(double averagePower, double totalPowerSavings, double[] powerData = null, double[] savingsData = null)
        {
            AveragePower = averagePower;
            TotalPowerSavings = totalPowerSavings;
            PowerData = powerData;
            SavingsData = savingsData;
        }
    }

    public class GroupRideResultViewBase : UIView
    {
        protected UILabel titleLabel;
        
        protected UILabel averagePowerValueLabel;

        protected UILabel averagePowerLabel;

        protected UILabel powerSavingsValueLabel;

        protected UILabel powerSavingsLabel;

        /// <summary>
        /// Read in Initialize for the card height. The mobile subclass overrides it with 140.
        /// </summary>
        protected virtual int ViewHeight { get; } = 186;

        protected override void Initialize()
        {
            base.Initialize();

            Size = new Vector2(214, ViewHeight);

            BackgroundColor = Colors.DarkGray;
            SetCornerRadius(16);

            titleLabel = LabelFactory.Create(transform, 25, Fonts.WorkSansBlack);
            titleLabel.Color = Colors.White;
            titleLabel.Alignment = TextAnchor.MiddleLeft;
            titleLabel.Text = I18n.Other.Get("gorupRidePerformanceTitle");

            averagePowerValueLabel = LabelFactory.Create(transform, 25, Fonts.WorkSansBlack);
            averagePowerValueLabel.Color = Colors.Yellow;
            averagePowerValueLabel.Alignment = TextAnchor.MiddleLeft;

            averagePowerLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
            averagePowerLabel.Color = Colors.Yellow;
            averagePowerLabel.Alignment = TextAnchor.MiddleLeft;
            averagePowerLabel.Text = I18n.Other.Get("groupRideAveragePowerLabel");

            powerSavingsValueLabel = LabelFactory.Create(transform, 25, Fonts.WorkSansBlack);
            powerSavingsValueLabel.Color = Colors.White;
            powerSavingsValueLabel.Alignment = TextAnchor.MiddleRight;
            
            powerSavingsLabel = LabelFactory.Create(transform, 14, Fonts.WorkSansBold);
            powerSavingsLabel.Color = Colors.White;
            powerSavingsLabel.Alignment = TextAnchor.MiddleRight;
            powerSavingsLabel.Text = I18n.Other.Get("groupRidePowerSavingsLabel");
        }

        /// <summary>
        /// Average power is formatted through Units.FormatPower. The savings value is printed with
        /// default double formatting followed by " %", so 12.5 becomes "12.5 %", using the current
        /// culture's decimal separator. Flagging a layout pass makes the labels be re-trimmed to
        /// the new text.
        /// </summary>
        public void Set(double averagePower, double totalPowerSavings, double[] powerData = null, double[] savingsData = null)
        {
            averagePowerValueLabel.Text = Units.FormatPower(averagePower);
            powerSavingsValueLabel.Text = $"{totalPowerSavings} %";
            
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Each caption is limited to half the width minus 15, which is 92 for the 214-wide card,
        /// so the left and right columns cannot run into each other. The title is limited to the
        /// width minus its 15 margins on both sides, which is 184.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            titleLabel.TrimSize(Width - 30);
            titleLabel.Layout(anchX: 0, anchY: 0, x: 0, y: 0, marginX: 15, marginY: 20);
            
            averagePowerLabel.TrimSize(Width / 2 - 15);
            averagePowerLabel.Layout(anchX: 0, anchY: 1, x: 0, y: 1, marginX: 15, marginY: 0, bottom: 62);
            
            averagePowerValueLabel.TrimSize();
            averagePowerValueLabel.Layout(anchX: 0, anchY: 1, x: 0, y: 1, marginX: 15, marginY: 0, bottom: 20);
            
            powerSavingsLabel.TrimSize(Width / 2 - 15);
            // The right column is anchored to the right edge with a 15 margin, mirroring the left
            // column's offsets of 62 and 20.
            powerSavingsLabel.Layout(anchX: 1, anchY: 1, x: 1, y: 1, marginX: 0, marginY: 0, right: 15, bottom: 62);
            
            powerSavingsValueLabel.TrimSize();
            powerSavingsValueLabel.Layout(anchX: 1, anchY: 1, x: 1, y: 1, marginX: 0, marginY: 0, right: 15, bottom: 20);
        }
    }

    public class GroupRideResultViewMobile : GroupRideResultViewBase
    {
        protected override int ViewHeight => 140;

        /// <summary>
        /// The labels exist only after base.Initialize, so the smaller font sizes must be applied
        /// afterwards.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
            
            titleLabel.FontSize = 19;
            averagePowerValueLabel.FontSize = 19;
            powerSavingsValueLabel.FontSize = 19;
            averagePowerLabel.FontSize = 12;
            powerSavingsLabel.FontSize = 12;
        }

        /// <summary>
        /// Runs the base layout and then overrides the value positions. Each value drops to 10
        /// above the bottom of the 140-high card instead of 20.
        /// </summary>
        protected override void LayoutChildren()
        {
            base.LayoutChildren();
            
            averagePowerValueLabel.Layout(anchX: 0, anchY: 1, x: 0, y: 1, marginX: 15, marginY: 0, bottom: 10);
            // The caption's bottom edge is set to the value's top edge, so it must follow the
            // value's Layout call.
            averagePowerLabel.Bottom = averagePowerValueLabel.Top;
            
            powerSavingsValueLabel.Layout(anchX: 1, anchY: 1, x: 1, y: 1, marginX: 0, marginY: 0, right: 15, bottom: 10);
            powerSavingsLabel.Bottom = powerSavingsValueLabel.Top;
        }
    }
}
