/*
 * Shows seven hardware properties of a device as caption/value pairs in a grid. Initialize creates
 * a caption and an empty value label for each property. SetDevice fills the values through
 * DeviceInfoFormatter and shows the grid, or hides it through ShowEmpty when there is no device.
 * ShowEmpty, SetFontSize and LayoutChildren each read the Layout property afresh. Subclasses can
 * override Layout, ColumnPercentileWidths and the colours to rearrange or restyle the grid. Layout
 * builds its arrays from the label fields, so it must only be read after Initialize.
 */
using System.Linq;
using PeldaRia.UI;
using Sydenor.Backend.Device;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Device
{
    /// <summary>
    /// Hardware details of a device (manufacturer, model, serial, sensor location, firmware,
    /// software and hardware revisions) as label/value pairs laid out in rows and columns.
    /// </summary>
    public class HWInfoView : UIView
    {
        /// <summary>
        /// Columns alternate caption and value, and the last column takes whatever width is left.
        /// </summary>
        private static readonly float[] columnPercentileWidths = { 0.2f, 0.3f, 0.2f, 0.0f };

        protected UILabel manufactureLabel;
        protected UILabel manufactureValueLabel;
        protected UILabel modelLabel;
        protected UILabel modelValueLabel;
        protected UILabel serialLabel;
        protected UILabel serialValueLabel;
        protected UILabel sensorLocationLabel;
        protected UILabel sensorLocationValueLabel;
        protected UILabel firmwareLabel;
        protected UILabel firmwareValueLabel;
        protected UILabel softwareLabel;
        protected UILabel softwareValueLabel;
        protected UILabel hardwareLabel;
        protected UILabel hardwareValueLabel;

        /// <summary>
        /// Share of the width of each column; 0 takes the rest of the row.
        /// </summary>
        protected virtual float[] ColumnPercentileWidths => columnPercentileWidths;

        /// <summary>
        /// Read when the labels are created in Initialize; value labels then switch to ValueColor.
        /// </summary>
        protected virtual Color LabelColor => Colors.Black50;

        protected virtual Color ValueColor => Colors.Black;

        /// <summary>
        /// The rows, each a label/value pair followed by another.
        /// </summary>
        protected new virtual UILabel[][] Layout => new[] {
            new[] {manufactureLabel, manufactureValueLabel, modelLabel, modelValueLabel},
            new[] {serialLabel, serialValueLabel, sensorLocationLabel, sensorLocationValueLabel},
            new[] {firmwareLabel, firmwareValueLabel, softwareLabel, softwareValueLabel},
            new[] {hardwareLabel, hardwareValueLabel},
        };

        protected override void Initialize()
        {
            base.Initialize();

            // Each caption gets its localized text now, and each value label starts empty.
            manufactureLabel = CreateLabel(nameof(manufactureLabel), I18n.Settings.Get("deviceManufacturerNameLabel"));
            manufactureValueLabel = CreateValueLabel(nameof(manufactureValueLabel));
            modelLabel = CreateLabel(nameof(modelLabel), I18n.Settings.Get("deviceModelNumberLabel"));
            modelValueLabel = CreateValueLabel(nameof(modelValueLabel));
            serialLabel = CreateLabel(nameof(serialLabel), I18n.Settings.Get("deviceSerialNumberLabel"));
            serialValueLabel = CreateValueLabel(nameof(serialValueLabel));
            sensorLocationLabel = CreateLabel(nameof(sensorLocationLabel), I18n.Settings.Get("deviceSensorLocationLabel"));
            sensorLocationValueLabel = CreateValueLabel(nameof(sensorLocationValueLabel));
            firmwareLabel = CreateLabel(nameof(firmwareLabel), I18n.Settings.Get("deviceFirmwareRevisionLabel"));
            firmwareValueLabel = CreateValueLabel(nameof(firmwareValueLabel));
            softwareLabel = CreateLabel(nameof(softwareLabel), I18n.Settings.Get("deviceSoftwareRevisionLabel"));
            softwareValueLabel = CreateValueLabel(nameof(softwareValueLabel));
            hardwareLabel = CreateLabel(nameof(hardwareLabel), I18n.Settings.Get("deviceHardwareRevisionLabel"));
            hardwareValueLabel = CreateValueLabel(nameof(hardwareValueLabel));
        }

        /// <summary>
        /// Fills the values from the device's hardware data; a null device shows the empty view.
        /// </summary>
        public void SetDevice(BaseDevice device)
        {
            if (device == null)
            {
                ShowEmpty();
                return;
            }

            // All seven values come from one formatter built for this device.
            var formatter = new DeviceInfoFormatter(device);
            manufactureValueLabel.Text = formatter.GetManufacturer();
            modelValueLabel.Text = formatter.GetModel();
            serialValueLabel.Text = formatter.GetSerial();
            sensorLocationValueLabel.Text = formatter.GetLocation();
            firmwareValueLabel.Text = formatter.GetFwRevision();
            softwareValueLabel.Text = formatter.GetSwRevision();
            hardwareValueLabel.Text = formatter.GetHwRevision();
            // Unhides every label, including captions that an earlier empty state hid.
            ShowEmpty(false);
        }

        /// <summary>
        /// With showEmpty, clears the values and hides every label; otherwise shows them all.
        /// </summary>
        public virtual void ShowEmpty(bool showEmpty = true)
        {
            foreach (UILabel[] row in Layout)
            {
                for (var column = 0; column < row.Length; column++)
                {
                    // Odd columns hold the values.
                    if (showEmpty && column % 2 == 1)
                    {
                        row[column].Text = "";
                    }
                    // Captions keep their text while hidden, so showing the grid again needs only
                    // the values refilled.
                    row[column].Hidden = showEmpty;
                }
            }
        }

        public void SetFontSize(int size)
        {
            // Captions and values get the same size.
            foreach (UILabel label in Layout.SelectMany(row => row))
            {
                label.FontSize = size;
            }
            NeedsLayoutChildren = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            UILabel[][] rows = Layout;
            // Rows share the height equally, so a 120 px view with four rows gets 30 px rows.
            float rowHeight = Height / rows.Length;
            for (var row = 0; row < rows.Length; row++)
            {
                float left = 0f;
                for (var column = 0; column < rows[row].Length; column++)
                {
                    // A share of 0 takes the rest of the row: in a 500 px row after 100+150+100
                    // px, the share is 1-350/500 = 0.3, or 150 px. The two-label last row uses
                    // only the first two widths.
                    float share = ColumnPercentileWidths[column] > 0f ? ColumnPercentileWidths[column] : 1f - left / Width;
                    UILabel label = rows[row][column];
                    label.Size = new Vector2(Width * share, rowHeight);
                    label.Left = left;
                    label.Top = row * rowHeight;
                    // Columns are placed one after another from x = 0, each starting where the
                    // previous label ends.
                    left += label.Width;
                }
            }
        }

        private UILabel CreateLabel(string labelName, string text)
        {
            UILabel label = LabelFactory.Create(transform, 16);
            label.name = labelName;
            label.Text = text;
            label.Color = LabelColor;
            label.Alignment = TextAnchor.MiddleLeft;
            return label;
        }

        private UILabel CreateValueLabel(string labelName)
        {
            UILabel label = CreateLabel(labelName, "");
            // Captions keep LabelColor, and value labels replace it with ValueColor.
            label.Color = ValueColor;
            return label;
        }
    }
}
