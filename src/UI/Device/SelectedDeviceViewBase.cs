/*
 * Creates the card's controls once in Initialize and places them in LayoutChildren from the top
 * down, each row measured from the bottom of the one above, with the buttons anchored to the
 * bottom edge. Its SelectedDeviceViewController is added in Awake, receives the button clicks and
 * pushes new texts every frame through SetBattery, SetValueUnits and the base view's setters.
 * Platform cards change the spacing by overriding the margin properties.
 */
using PeldaRia.UI;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Device
{
    /// <summary>
    /// Card of one chosen device: icon, name, type and connection status at the top, the battery
    /// and up to four current values in the middle, its hardware info at the bottom, and the
    /// disconnect, calibration and debug buttons. Its SelectedDeviceViewController fills it.
    /// </summary>
    public class SelectedDeviceViewBase : BaseDeviceView
    {
        /// <summary>
        /// SelectedDeviceViewController fills exactly this many slots, and SetValueUnits ignores
        /// any other index.
        /// </summary>
        protected const int ValueCount = 4;

        protected UILabel batteryLabel;
        protected UILabel batteryValueLabel;
        protected UIView valuesView;

        /// <summary>
        /// One value label and one unit label per column, both children of valuesView.
        /// </summary>
        private readonly UILabel[] valueLabels = new UILabel[ValueCount];
        private readonly UILabel[] unitLabels = new UILabel[ValueCount];
        private UIButton calibrationButton;

        public SelectedDeviceViewController Controller { get; private set; }

        public UIButton DisconnectButton { get; private set; }

        public UIButton DebugButton { get; private set; }

        public HWInfoView InfoView { get; private set; }

        /// <summary>
        /// The three margins are virtual so platform cards can change the spacing; LayoutChildren
        /// reads them on every pass.
        /// </summary>
        protected virtual int TopMargin => 30;

        protected virtual int BottomMargin => 30;

        protected virtual int SideMargin => 30;

        public virtual bool ShowCrank { get; set; }

        public virtual bool ShowDebugSupportsGearing { get; set; }

        public virtual bool ShowCalibration { get; set; }

        protected override void Awake()
        {
            base.Awake();

            // Added before Initialize, whose buttons call it.
            Controller = AddComponent<SelectedDeviceViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            SetCornerRadius(16f);
            BackgroundColor = Colors.LightGray;

            batteryLabel = LabelFactory.Create(transform, 16);
            batteryLabel.name = nameof(batteryLabel);
            batteryLabel.Text = I18n.Settings.Get("deviceDetailBatteryLabel");
            batteryLabel.Color = Colors.Black;
            // Trimmed to its text so the battery value can start 8 past its right edge.
            batteryLabel.TrimSize();

            batteryValueLabel = LabelFactory.Create(transform, 16, FontTypeFace.Monospaced);
            batteryValueLabel.name = nameof(batteryValueLabel);
            batteryValueLabel.Color = Colors.Black;
            // Fixed width and a monospaced font, so changing digits do not shift the row.
            batteryValueLabel.Size = new Vector2(80, 30);
            batteryValueLabel.Alignment = TextAnchor.MiddleLeft;

            valuesView = UIRect.Create<UIView>(transform, nameof(valuesView));
            for (var i = 0; i < ValueCount; i++)
            {
                valueLabels[i] = LabelFactory.Create(valuesView.transform, 25, FontTypeFace.Monospaced);
                valueLabels[i].name = "valueLabel" + i;
                valueLabels[i].Color = Colors.Black;
                valueLabels[i].Alignment = TextAnchor.MiddleRight;
                unitLabels[i] = LabelFactory.Create(valuesView.transform, 16);
                unitLabels[i].name = "unitLabel" + i;
                unitLabels[i].Color = Colors.Black;
                unitLabels[i].Alignment = TextAnchor.MiddleLeft;
            }

            InfoView = UIRect.Create<HWInfoView>(transform, nameof(InfoView));

            DisconnectButton = ButtonFactory.CreateBlack(transform, I18n.Settings.Get("deviceDetailDisconnectButton"));
            DisconnectButton.name = nameof(DisconnectButton);
            DisconnectButton.OnClick.AddListener(Controller.Disconnect);
            // Starts hidden; the controller shows it once there is a device.
            DisconnectButton.Hidden = true;

            calibrationButton = ButtonFactory.CreateBlack(transform, I18n.Settings.Get("deviceCalibrationButton"));
            calibrationButton.name = nameof(calibrationButton);
            calibrationButton.OnClick.AddListener(Controller.ShowCalibrationScreen);
            calibrationButton.Hidden = true;

            DebugButton = ButtonFactory.CreateBlack25(transform, "Debug");
            DebugButton.name = nameof(DebugButton);
            DebugButton.OnClick.AddListener(Controller.ShowDebugScreen);
            // The controller shows it only when there is a device and a debug action is set.
            DebugButton.Hidden = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            iconImage.Left = SideMargin;
            iconImage.Top = TopMargin;

            nameLabel.Size = new Vector2(Width * 0.5f, 30);
            nameLabel.Left = iconImage.Right + 15;
            nameLabel.Top = TopMargin;
            typeLabel.Width = nameLabel.Width;
            typeLabel.Left = nameLabel.Left;
            typeLabel.Top = nameLabel.Bottom;

            // Trimmed again on each pass because the status text changes; this keeps the label
            // right-aligned at the margin with the signal badge 10 to its left.
            connectionStatusLabel.TrimSize();
            connectionStatusLabel.Right = Width - SideMargin;
            connectionStatusLabel.Top = TopMargin;
            signalImageView.Right = connectionStatusLabel.Left - 10;
            signalImageView.CenterY = connectionStatusLabel.CenterY;

            batteryLabel.Left = SideMargin;
            // The battery row starts 15 below whichever is lower, the icon or the type label.
            batteryLabel.Top = Mathf.Max(iconImage.Bottom, typeLabel.Bottom) + 15;
            batteryValueLabel.Left = batteryLabel.Right + 8;
            batteryValueLabel.CenterY = batteryLabel.CenterY;

            valuesView.Size = new Vector2(Width - 2 * SideMargin, 40);
            valuesView.Left = SideMargin;
            valuesView.Top = batteryLabel.Bottom + 15;
            // Each of the four slots gets a column; on a 600-wide card with 30 margins the row is
            // 540 wide and each column 135.
            float columnWidth = valuesView.Width / ValueCount;
            for (var i = 0; i < ValueCount; i++)
            {
                valueLabels[i].Size = new Vector2(columnWidth * 0.5f, valuesView.Height);
                // The value is right-aligned to end 2 left of the column's centre and the unit
                // starts 2 right of it; for column 0 of 135 that is 65.5 and 69.5, leaving a 4
                // gap.
                valueLabels[i].Right = (i + 0.5f) * columnWidth - 2;
                unitLabels[i].Size = valueLabels[i].Size;
                unitLabels[i].Left = (i + 0.5f) * columnWidth + 2;
            }

            // The buttons share one bottom line: disconnect in the right corner, calibration 16 to
            // its left and debug at the left margin.
            DisconnectButton.Right = Width - SideMargin;
            DisconnectButton.Bottom = Height - BottomMargin;
            calibrationButton.Right = DisconnectButton.Left - 16;
            calibrationButton.Bottom = DisconnectButton.Bottom;
            DebugButton.Left = SideMargin;
            DebugButton.Bottom = DisconnectButton.Bottom;

            // Laid out only while the card is still its parent; once it has been moved elsewhere,
            // its new parent places it.
            if (InfoView.Parent == transform)
            {
                // Fills the space between the values row and the buttons with 15 free above and
                // below, so its bottom lands at DisconnectButton.Top - 15.
                InfoView.Size = new Vector2(Width - 2 * SideMargin, DisconnectButton.Top - valuesView.Bottom - 30);
                InfoView.Left = SideMargin;
                InfoView.Top = valuesView.Bottom + 15;
            }
        }

        public void SetBattery(string value)
        {
            // Hidden for devices that report no battery level.
            batteryLabel.Hidden = value == null;
            batteryValueLabel.Hidden = value == null;
            // An empty string keeps both labels visible with a blank value.
            batteryValueLabel.Text = value ?? "";
        }

        public virtual void SetValueUnits(int index, string[] valueUnit)
        {
            // Takes a value and unit pair as FormatSample returns it; a null array clears the
            // slot, and an array must have at least two entries.
            SetValueUnits(index, valueUnit?[0], valueUnit?[1]);
        }

        public virtual void SetValueUnits(int index, string value, string units)
        {
            // Out-of-range indexes are logged and skipped instead of throwing.
            if (index < 0 || index >= ValueCount)
            {
                log.Warn($"Index {index} out of bounds, should be <0;{ValueCount}), ignoring");
                return;
            }

            // Nulls show as empty text.
            valueLabels[index].Text = value ?? "";
            // Units are shown in capitals, so bpm appears as BPM.
            unitLabels[index].Text = units?.ToUpper() ?? "";
        }
    }
}
