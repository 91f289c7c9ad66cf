/*
 * Card view for one device source slot: a rounded panel showing the source's type, device name,
 * connection status, a value and unit readout, and a Change button. Setting the source type,
 * connection status or value text updates colours and labels and marks the layout dirty.
 * LayoutChildren then positions everything, using a taller arrangement for cycling power that
 * leaves room for a trainer row. The Change button stays hidden until SetConnectButton receives
 * non-empty text, and a click passes the current Type to ChangeDeviceAction.
 */
using PeldaRia.UI;
using System;
using Sydenor.UI.Factories;
using UnityEngine;

namespace Sydenor.UI.Device
{
    public class DeviceSourceViewBase : BaseDeviceView
    {
        protected const int ValueWidth = 64;
        protected const int NameWidth = 250;

        protected UILabel valueLabel;
        protected UILabel unitLabel;

        /// <summary>
        /// SetSourceType sets this for sensor-like types. It decides the Change button's colour
        /// when no connection status applies: black when set, green otherwise.
        /// </summary>
        private bool hasSecondaryColor;

        /// <summary>
        /// Only the click listener reads this property, so it can be assigned at any time; while it
        /// is null, clicks do nothing.
        /// </summary>
        public Action<DeviceSourceType> ChangeDeviceAction { private get; set; }
        public UIButton ChangeButton { get; private set; }

        protected override void Initialize()
        {
            base.Initialize();

            SetCornerRadius(16f);

            // The type label shrinks its text to fit 250 by 30, capped at size 25, with text
            // wrapped horizontally and truncated vertically.
            typeLabel.FontSize = 25;
            typeLabel.HorizontalOverflow = HorizontalWrapMode.Wrap;
            typeLabel.VerticalOverflow = VerticalWrapMode.Truncate;
            typeLabel.FontSizeMax = 25;
            typeLabel.EnableAutoSizing = true;
            typeLabel.Height = 30;
            typeLabel.Width = NameWidth;

            nameLabel.Width = NameWidth;
            nameLabel.Height = 30;

            connectionStatusLabel.Height = 30;
            connectionStatusLabel.Label.Alignment = TextAnchor.MiddleRight;

            valueLabel = LabelFactory.Create(transform, 25, FontTypeFace.Monospaced);
            valueLabel.name = nameof(valueLabel);
            valueLabel.Color = Colors.Black;
            valueLabel.Width = ValueWidth;
            valueLabel.Height = 30;
            valueLabel.Alignment = TextAnchor.MiddleLeft;

            unitLabel = LabelFactory.Create(transform, 16, FontTypeFace.Proportional);
            unitLabel.name = nameof(unitLabel);
            unitLabel.Color = Colors.Black;
            unitLabel.Width = ValueWidth;
            unitLabel.Height = 30;
            unitLabel.Alignment = TextAnchor.MiddleLeft;

            // The button starts hidden. SetConnectButton shows it once there is text, and
            // SetPreferredWidth sizes it from a minimum width of 148.
            ChangeButton = ButtonFactory.CreateBlack25(transform, null, null, ButtonSize.Plain, ButtonStyle.Plain);
            ChangeButton.name = nameof(ChangeButton);
            ChangeButton.MinWidth = 148f;
            ChangeButton.Height = 44f;
            ChangeButton.OnClick.AddListener(() =>
            {
                ChangeDeviceAction?.Invoke(Type);
            });
            ChangeButton.Hidden = true;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            iconImage.Left = 25f;
            iconImage.CenterY = Height * 0.5f;

            valueLabel.Left = 25;
            valueLabel.CenterY = 40;
            // The unit label follows the value label's trimmed width plus 5; with a value width of
            // 40 it starts at 70.
            unitLabel.Left = 25 + valueLabel.Width + 5;
            unitLabel.CenterY = 40;

            typeLabel.Left = 138f;

            // Cycling power pushes the type and name labels down, to 70 and 130 instead of 40 and
            // 70, so the trainer row at 100 fits between them.
            if (Type == DeviceSourceType.CyclingPower)
            {
                typeLabel.CenterY = 70f;
            }
            else
            {
                typeLabel.CenterY = 40f;
            }

            nameLabel.Left = 138f;
            nameLabel.CenterY = Type == DeviceSourceType.CyclingPower ? 130 : 70;

            if (ShowTrainer)
            {
                classicTrainerLabel.Left = 140;
                classicTrainerLabel.CenterY = 100;

                tireSizeLabel.Left = 163;
                tireSizeLabel.CenterY = 100 + (classicTrainerLabel.Height / 2f);
            }

            signalImageView.Left = 25;
            signalImageView.Bottom = Height - 20;

            // The status label is trimmed first, so its width is known when it is right-aligned 25
            // left of the Change button.
            connectionStatusLabel.TrimSize();
            // The status label sits next to the signal icon when that icon is active, and is
            // otherwise right-aligned against the Change button.
            if (signalImageView.isActiveAndEnabled)
            {
                connectionStatusLabel.Left = signalImageView.Right + 15;
            }
            else
            {
                connectionStatusLabel.Right = ChangeButton.Left - 25f;
            }
            connectionStatusLabel.CenterY = signalImageView.CenterY;

            // The Change button sits 25 from the right edge and 20 from the bottom, level with the
            // signal icon's bottom edge.
            ChangeButton.Right = Width - 25f;
            ChangeButton.Bottom = Height - 20;
        }

        public override void Clear()
        {
            base.Clear();

            SetValueUnits(null, null);
            // Clearing resets the readout and restores the button to the type's default text,
            // which hides the button when the type has none.
            SetConnectButton(Type.DisplayButtonText());
        }

        public override void SetConnectionStatus(Backend.Device.DeviceConnectionStatus? value)
        {
            base.SetConnectionStatus(value);

            // Connected, and connecting or disconnected, return early with fixed colours. Null, or
            // any other status, falls through to the dark gray default.
            if (value != null)
            {
                switch (value.Value)
                {
                    case Sydenor.Backend.Device.DeviceConnectionStatus.Connected:
                        BackgroundColor = Colors.Yellow;
                        ChangeButton.BackgroundColor = Colors.Black;
                        return;
                    case Sydenor.Backend.Device.DeviceConnectionStatus.Connecting:
                    case Sydenor.Backend.Device.DeviceConnectionStatus.Disconnected:
                        BackgroundColor = Colors.LightGray;
                        ChangeButton.BackgroundColor = Colors.Black;
                        return;
                }
            }

            BackgroundColor = Colors.DarkGray;
            ChangeButton.BackgroundColor = hasSecondaryColor ? Colors.Black : Colors.Green;
        }

        public void SetValueUnits(string[] valueUnit)
        {
            // The array must hold the value at index 0 and the unit at index 1. A null array
            // clears both labels, while an array with fewer than two items throws.
            SetValueUnits(valueUnit?[0], valueUnit?[1]);
        }

        public virtual void SetValueUnits(string value, string units)
        {
            valueLabel.Text = value ?? "";
            // Null inputs become empty text, and units are shown in upper case.
            unitLabel.Text = units?.ToUpper() ?? "";

            valueLabel.TrimSize();

            // A relayout is needed because the unit label's position depends on the value label's
            // new trimmed width.
            NeedsLayoutChildren = true;
        }

        public override void SetSourceType(DeviceSourceType value)
        {
            base.SetSourceType(value);

            switch (Type)
            {
                case DeviceSourceType.HeartRate:
                case DeviceSourceType.CyclingCadence:
                case DeviceSourceType.CyclingControllable:
                case DeviceSourceType.RunningCadence:
                    // The flag lets SetConnectionStatus choose black later. The green check below
                    // recolours a button that already received the green default.
                    hasSecondaryColor = true;

                    // Update default button color
                    if (ChangeButton.BackgroundColor == Colors.Green)
                    {
                        ChangeButton.BackgroundColor = Colors.Black;
                    }

                    NeedsLayoutChildren = true;
                    break;
            }
        }

        public void SetConnectButton(string value)
        {
            // Null or empty text hides the button and returns early, leaving its previous text in
            // place.
            if (string.IsNullOrEmpty(value))
            {
                ChangeButton.Hidden = true;
                return;
            }
            else
            {
                ChangeButton.Hidden = false;
            }

            ChangeButton.Text = value;
            // The label is trimmed before SetPreferredWidth, so the button's width follows the new
            // text.
            ChangeButton.Label.TrimSize();
            ChangeButton.SetPreferredWidth();
            ChangeButton.NeedsLayoutChildren = true;
        }
    }
}
