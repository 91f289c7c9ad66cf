/*
 * Renders the selected-device card for Lorvavo hardware: a logo, a connection status pill, and
 * four value/unit columns separated by thin divider lines, with an optional InfoView at the
 * bottom. Initialize hides the base view's name, type, signal, battery, values and disconnect
 * elements and creates the extra labels and dividers. LayoutChildren stacks everything from the
 * top down, each block positioned from the one above. SetConnectionStatus and SetValueUnits change
 * text and colours between layouts, while the optional-component flags always read false and
 * ignore writes.
 */
using System;
using Sydenor.Backend.Device;
using PeldaRia.UI;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Device.Lorvavo {
    public class SelectedDeviceViewLorvavo : SelectedDeviceViewBase {

        #region Constants

        private const string TgIconFile = "Images/Icons/logo-tg";

        #endregion
        
        #region UI Elements
        
        /// <summary>
        /// One value label per column, index 0 to 3; the same index in unitLabels holds that
        /// column's unit, and SetValueUnits range-checks against this count of 4.
        /// </summary>
        private readonly UILabel[] valueLabels = new UILabel[4];
        
        private readonly UILabel[] unitLabels = new UILabel[4];

        /// <summary>
        /// Horizontal dividers H1 to H3 separate the icon, status row and value row; vertical
        /// dividers V1 to V3 split the value row into four columns.
        /// </summary>
        private UIView dividerH1;
        private UIView dividerH2;
        private UIView dividerH3;
        private UIView dividerV1;
        private UIView dividerV2;
        private UIView dividerV3;

        #endregion
        
        #region Sizes

        protected override int TopMargin => 25;
        protected override int BottomMargin => 25;

        #endregion
        
        #region Optional Components
        
        /// <summary>
        /// Each optional component reports false and discards any assignment, so callers setting
        /// these flags have no effect on this view.
        /// </summary>
        public override bool ShowCrank {
            get => false;
            set { }
        }

        public override bool ShowCalibration {
            get => false;
            set { }
        }

        public override bool ShowDebugSupportsGearing {
            get => false;
            set { }
        }

        public override bool ShowTrainer {
            get => false;
            set { }
        }
        
        #endregion

        #region Initialize
        
        protected override void Initialize() {
            base.Initialize();

            SetCornerRadius(8.0f);
            BackgroundColor = Colors.LorvavoGrayBackground;

            nameLabel.Color = Colors.White;
            nameLabel.Text = "Lorvavo Controllable";
            nameLabel.EnableAutoSizing = false;
            nameLabel.FontSize = 16;
            nameLabel.Hidden = true;

            iconImage.Sprite = Resources.Load<Sprite>(TgIconFile);
            iconImage.Size = iconImage.NativeSize;
            iconImage.Color = Colors.White;
            
            connectionStatusLabel.Label.FontSize = 16;
            connectionStatusLabel.SetCornerRadius(4.0f);
            
            typeLabel.Hidden = true;
            signalImageView.Hidden = true;
            batteryValueLabel.Hidden = true;
            batteryLabel.Hidden = true;
            valuesView.Hidden = true;

            // Both arrays are filled in the same pass, so every index has a value and a unit label
            // before LayoutChildren reads them.
            for (var i = 0; i < valueLabels.Length; i++) {
                valueLabels[i] = LabelFactory.Create(transform, 19, FontTypeFace.Monospaced);
                unitLabels[i] = LabelFactory.Create(transform, 19, FontTypeFace.Monospaced);
            }
            
            foreach (UILabel label in valueLabels) {
                label.Color = Colors.White;
                label.FontSize = 19;
                label.Font = Fonts.GetFont(19, FontTypeFace.Monospaced);
            }
            
            foreach (UILabel unit in unitLabels) {
                unit.Color = Colors.White;
                unit.FontSize = 19;
                unit.Alignment = TextAnchor.MiddleLeft;
                unit.Font = Fonts.GetFont(19, FontTypeFace.Monospaced);
            }
            
            DisconnectButton.Hidden = true;

            dividerH1 = UIRect.Create<UIView>(transform, "dividerH1");
            dividerH1.Height = 1.0f;
            dividerH1.BackgroundColor = Colors.White15;

            dividerH2 = UIRect.Create<UIView>(transform, "dividerH2");
            dividerH2.Height = 1.0f;
            dividerH2.BackgroundColor = Colors.White15;
            
            dividerH3 = UIRect.Create<UIView>(transform, "dividerH3");
            dividerH3.Height = 1.0f;
            dividerH3.BackgroundColor = Colors.White15;
            
            dividerV1 = UIRect.Create<UIView>(transform, "dividerV1");
            dividerV1.Width = 1.0f;
            dividerV1.BackgroundColor = Colors.White15;
            
            dividerV2 = UIRect.Create<UIView>(transform, "dividerV2");
            dividerV2.Width = 1.0f;
            dividerV2.BackgroundColor = Colors.White15;
            
            dividerV3 = UIRect.Create<UIView>(transform, "dividerV3");
            dividerV3.Width = 1.0f;
            dividerV3.BackgroundColor = Colors.White15;
        }

        #endregion

        #region Layout

        /// <summary>
        /// Order matters: icon, divider H1 25 below it, the status row 16 below that, H2, the value
        /// row, then H3, so moving one block shifts every block after it.
        /// </summary>
        protected override void LayoutChildren() {
            base.LayoutChildren();

            iconImage.Top = TopMargin;
            iconImage.CenterX = Width * 0.5f;
            
            dividerH1.Width = Width - 2 * SideMargin;
            dividerH1.CenterX = Width * 0.5f;
            dividerH1.CenterY = iconImage.Bottom + 25;

            float padding = 16.0f;
            
            nameLabel.Height = 24f;
            nameLabel.Left = SideMargin;
            nameLabel.Top = dividerH1.Bottom + padding;

            // The pill is shrunk to its text, then widened by 16 for padding; this is why a status
            // change must trigger a new layout.
            connectionStatusLabel.TrimSize();
            connectionStatusLabel.Width += 16f;
            connectionStatusLabel.Height = 24;
            connectionStatusLabel.Right = Width - SideMargin;
            connectionStatusLabel.Top = dividerH1.Bottom + padding;

            dividerH2.Width = Width - 2 * SideMargin;
            dividerH2.CenterX = Width * 0.5f;
            dividerH2.CenterY = nameLabel.Bottom + padding;

            float valuesTop = dividerH2.Bottom + padding;
            // Four equal columns across the inner width. Example: Width 640 and SideMargin 20 give
            // columnWidth 150; column 0 centres at x 95, so its value ends at 93 and its unit
            // starts at 97, and divider V1 sits at x 170.
            float columnWidth = (Width - 2 * SideMargin) / 4f;

            for (var i = 0; i < 4; i++) {
                float x = SideMargin + (i + 0.5f) * columnWidth;
                valueLabels[i].Right = x - 2;
                valueLabels[i].Top = valuesTop;
                unitLabels[i].Left = x + 2;
                unitLabels[i].Top = valuesTop;
            }
            
            dividerH3.Width = Width - 2 * SideMargin;
            dividerH3.CenterX = Width * 0.5f;
            dividerH3.CenterY = unitLabels[0].Bottom + padding;
            
            // The vertical dividers span exactly the gap between the bottom of H2 and the top of
            // H3.
            float verticalDividerHeight = dividerH3.Top - dividerH2.Bottom;
            float verticalDividerCenterY = (dividerH3.Top + dividerH2.Bottom) * 0.5f;

            dividerV1.Height = verticalDividerHeight;
            dividerV1.CenterX = SideMargin + columnWidth;
            dividerV1.CenterY = verticalDividerCenterY;
            
            dividerV2.Height = verticalDividerHeight;
            dividerV2.CenterX = SideMargin + columnWidth * 2;
            dividerV2.CenterY = verticalDividerCenterY;
            
            dividerV3.Height = verticalDividerHeight;
            dividerV3.CenterX = SideMargin + columnWidth * 3;
            dividerV3.CenterY = verticalDividerCenterY;
            
            // It may be moved to InfoView, but needs to be fixed when the parent has different Height/Width
            if (InfoView.Parent == transform) {
                InfoView.Size = new Vector2(Width - 2 * SideMargin, 75);
                InfoView.Bottom = Height - BottomMargin;
            }
        }

        #endregion
        
        #region SelectedDeviceViewBase Implementation

        /// <summary>
        /// Last status passed to SetConnectionStatus, compared so that repeated identical calls do
        /// nothing.
        /// </summary>
        private DeviceConnectionStatus? deviceConnectionStatus;

        public override void SetConnectionStatus(DeviceConnectionStatus? value) {
            // Nullable comparison: two nulls count as equal, so a repeated null also returns early
            // without touching the label or the layout.
            if (deviceConnectionStatus == value) {
                return;
            }

            deviceConnectionStatus = value;
            
            // Connected, Connecting and Disconnected get localised upper-case text with green,
            // grey or red styling; null or any other status falls back to SetStatusForType.
            if (value != null) {
                switch (value) {
                    case DeviceConnectionStatus.Connected:
                        connectionStatusLabel.Text = I18n.Settings.Get("devicesConnected").ToUpper();
                        connectionStatusLabel.BackgroundColor = Colors.LorvavoGreen;
                        connectionStatusLabel.Label.Color = Colors.LorvavoGrayBackground;
                        break;
                    case DeviceConnectionStatus.Connecting:
                        connectionStatusLabel.Text = I18n.Settings.Get("devicesConnecting").ToUpper();
                        connectionStatusLabel.BackgroundColor = Colors.LorvavoGrayBackground;
                        connectionStatusLabel.Label.Color = Colors.LorvavoGreen;
                        break;
                    case DeviceConnectionStatus.Disconnected:
                        connectionStatusLabel.Text = I18n.Settings.Get("devicesDisconnected").ToUpper();
                        connectionStatusLabel.BackgroundColor = Colors.LorvavoRed;
                        connectionStatusLabel.Label.Color = Colors.LorvavoGrayBackground;
                        break;
                    default:
                        SetStatusForType();
                        break;
                }
            } else {
                SetStatusForType();
            }
            
            // The text width may have changed, and the pill's width is only recomputed in
            // LayoutChildren.
            NeedsLayoutChildren = true;
        }

        /// <summary>
        /// Styling keyed on the source Type when there is no connection status: heart rate, cycling
        /// cadence, controllable cycling and running cadence show a localised optional tag in black
        /// on a clear background; other types get empty text coloured like the card background.
        /// </summary>
        private void SetStatusForType() {
            switch (Type) {
                case DeviceSourceType.HeartRate:
                case DeviceSourceType.CyclingCadence:
                case DeviceSourceType.CyclingControllable:
                case DeviceSourceType.RunningCadence:
                    connectionStatusLabel.Text = I18n.Settings.Get("optional");
                    connectionStatusLabel.Label.Color = Colors.Black;
                    connectionStatusLabel.BackgroundColor = Colors.Clear;
                    break;
                default:
                    connectionStatusLabel.Text = "";
                    connectionStatusLabel.BackgroundColor = Colors.LorvavoGrayBackground;
                    connectionStatusLabel.Label.Color = Colors.LorvavoGrayBackground;
                    break;
            }
        }

        /// <summary>
        /// Splits a pair into value (element 0) and unit (element 1); a null array passes two
        /// nulls, which clears both labels.
        /// </summary>
        public override void SetValueUnits(int index, string[] valueUnit) {
            SetValueUnits(index, valueUnit?[0], valueUnit?[1]);
        }

        public override void SetValueUnits(int index, string value, string units) {
            // Only indexes 0 to 3 map to a column; anything else is logged as a warning and
            // dropped. A null value or unit clears its label, and units are upper-cased, so km/h
            // shows as KM/H.
            if (index < 0 || index >= 4) {
                log.Warn($"Index {index} out of bounds, should be <0;{4}), ignoring");
                return;
            }

            valueLabels[index].Text = value ?? "";
            unitLabels[index].Text = units?.ToUpper() ?? "";
        }

        public override void SetSignalStrength(SignalStrength signalStrength) {
            // left for future
        }

        public override void SetSourceType(DeviceSourceType value) {
            // left for future
        }

        public override void SetName(string value) {
            // left for future
        }

        #endregion
    }
}
