/*
 * Draws the left part of the workout top bar: a network status icon, a trainer-ready icon, and
 * heart rate, power and cadence icons with optional value text. SensorsViewController, added in
 * Awake, polls every half second and calls UpdateNetworkConnection, UpdateTrainerReady and
 * UpdateSensorIcon. Those sensor calls move each label between three lists (disconnected,
 * connected without reading, connected with a value) and flag a relayout when a label changes
 * list. LayoutChildren then lays the lists out left to right and stretches a transparent button
 * over the sensor area that opens the sensors screen. If the running profile is selected at
 * initialization, every item except the network icon is hidden.
 */
using System.Collections.Generic;
using System.Linq;
using Sydenor.UI.Device;
using Sydenor.UI.Factories;
using PeldaRia.UI;
using PeldaRia.Utils.Units;
using UnityEngine;

namespace Sydenor.UI.Workout.Common.TopBar
{
    /// <summary>
    /// Handles all sensors (HR, P, C) status indicators including network connection and trainer ready status.
    /// </summary>
    public class SensorsView : UIRect
    {
        #region Constants

        /// <summary>
        /// Gap between neighbouring icons and groups, also used by GetItemsWidth between items
        /// inside a group.
        /// </summary>
        private const int IconsSpacing = 24;
        private const int LeftOffset = 32;

        private const string NetworkConnectedIconPath = "Images/Workouts/Icons/icon-network-connected";
        private const string NetworkDisconnectedIconPath = "Images/Workouts/Icons/icon-network-disconnected";
        private const string TrainerReadyIconPath = "Images/Workouts/Icons/icon-trainer-ready";
        private const string TrainerNotReadyIconPath = "Images/Workouts/Icons/icon-trainer-not-ready";
        private const string HeartRateIconPath = "Images/Workouts/Icons/icon-hr";
        private const string CadenceIconPath = "Images/Workouts/Icons/icon-cadence";
        private const string PowerIconPath = "Images/Workouts/Icons/icon-power";

        #endregion

        #region Private Fields

        /// <summary>
        /// Each sensor label is in exactly one of these three lists at a time: all start in
        /// disconnectedDevices, and every move removes the label from the other two lists before
        /// appending it at the end of its new one. LayoutChildren draws them in this order:
        /// disconnected, connected, with value.
        /// </summary>
        private readonly List<UIImageLabel> disconnectedDevices = new List<UIImageLabel>();
        private readonly List<UIImageLabel> connectedDevices = new List<UIImageLabel>();
        private readonly List<UIImageLabel> devicesWithValue = new List<UIImageLabel>();
        /// <summary>
        /// Filled only with HeartRate, Power and Cadence in InitializeSensorDictionary.
        /// </summary>
        private readonly Dictionary<UiSydenorAttribute, UIImageLabel> sensorLabels = new Dictionary<UiSydenorAttribute, UIImageLabel>();

        private UIImage networkConnectionStatusIcon;
        private UIImage trainerConnectionStatusIcon;
        private UIImageLabel heartRateLabel;
        private UIImageLabel powerLabel;
        private UIImageLabel cadenceLabel;
        private UIImage sensorsSeparator;
        private UIImage disconnectedSensorsSeparator;
        private UIButton devicesFakeButton;
        private Sprite networkConnectedSprite;
        private Sprite networkDisconnectedSprite;
        private Sprite trainerReadySprite;
        private Sprite trainerNotReadySprite;

        /// <summary>
        /// Last applied states; both start false to match the disconnected and not-ready sprites
        /// set at initialization, so an update with an unchanged value returns early.
        /// </summary>
        private bool networkConnected;
        private bool trainerReady;
        private SensorsViewController controller;

        #endregion

        #region Lifecycle

        protected override void Awake()
        {
            base.Awake();

            // Initialize reads the controller for IsRunningSelected and to wire GoToSensorsScreen,
            // so it must be created here first.
            controller = AddComponent<SensorsViewController>();
        }

        protected override void Initialize()
        {
            base.Initialize();

            InitializeNetworkConnectionIcon();
            InitializeTrainerConnectionIcon();
            InitializeSensorLabels();
            InitializeSeparators();
            InitializeDevicesButton();
            InitializeSensorDictionary();

            // For running, the trainer and sensor items are hidden from the start; the controller
            // also skips their updates in that case.
            if (controller.IsRunningSelected)
                SetDevicesHidden();
        }

        #endregion

        #region Initialization

        private void InitializeNetworkConnectionIcon()
        {
            networkConnectionStatusIcon = Create<UIImage>(transform);
            networkConnectionStatusIcon.name = "networkConnectionStatusIcon";

            networkConnectedSprite = Resources.Load<Sprite>(NetworkConnectedIconPath);
            networkDisconnectedSprite = Resources.Load<Sprite>(NetworkDisconnectedIconPath);

            networkConnectionStatusIcon.Sprite = networkDisconnectedSprite;
            // Icons are drawn at half their native sprite size, as are the sensor icons.
            networkConnectionStatusIcon.Size = networkConnectionStatusIcon.NativeSize / 2;
            networkConnectionStatusIcon.Color = Colors.Workouts.ImperialRed;
        }

        private void InitializeTrainerConnectionIcon()
        {
            trainerConnectionStatusIcon = Create<UIImage>(transform);
            trainerConnectionStatusIcon.name = "trainerConnectionStatusIcon";

            trainerReadySprite = Resources.Load<Sprite>(TrainerReadyIconPath);
            trainerNotReadySprite = Resources.Load<Sprite>(TrainerNotReadyIconPath);

            trainerConnectionStatusIcon.Sprite = trainerNotReadySprite;
            trainerConnectionStatusIcon.Size = trainerConnectionStatusIcon.NativeSize / 2;
            trainerConnectionStatusIcon.Color = Colors.Workouts.ImperialRed;
        }

        private void InitializeSensorLabels()
        {
            // Each label starts with empty, hidden text and a dim icon, the disconnected look.
            heartRateLabel = ImageLabelFactory.Create(transform, Resources.Load<Sprite>(HeartRateIconPath), string.Empty, 18, Fonts.Workouts.Roboto700);
            heartRateLabel.name = "heartRateLabel";
            heartRateLabel.Image.Size = heartRateLabel.Image.NativeSize / 2;
            heartRateLabel.Image.Color = Colors.Workouts.White24;
            heartRateLabel.Label.Color = Colors.Workouts.Malachite;
            heartRateLabel.Label.Hidden = true;

            cadenceLabel = ImageLabelFactory.Create(transform, Resources.Load<Sprite>(CadenceIconPath), string.Empty, 18, Fonts.Workouts.Roboto700);
            cadenceLabel.name = "cadenceLabel";
            cadenceLabel.Image.Size = cadenceLabel.Image.NativeSize / 2;
            cadenceLabel.Image.Color = Colors.Workouts.White24;
            cadenceLabel.Label.Color = Colors.Workouts.Malachite;
            cadenceLabel.Label.Hidden = true;

            powerLabel = ImageLabelFactory.Create(transform, Resources.Load<Sprite>(PowerIconPath), string.Empty, 18, Fonts.Workouts.Roboto700);
            powerLabel.name = "powerLabel";
            powerLabel.Image.Size = powerLabel.Image.NativeSize / 2;
            powerLabel.Image.Color = Colors.Workouts.White24;
            powerLabel.Label.Color = Colors.Workouts.Malachite;
            powerLabel.Label.Hidden = true;
        }

        private void InitializeSeparators()
        {
            sensorsSeparator = CreateSeparatorImage();
            disconnectedSensorsSeparator = CreateSeparatorImage();
            // Stays hidden until LayoutChildren finds at least one disconnected sensor.
            disconnectedSensorsSeparator.Hidden = true;
        }

        private void InitializeDevicesButton()
        {
            // Transparent, untitled button; LayoutChildren stretches it from the first separator
            // to the end of the last sensor group, so a tap anywhere there opens the sensors
            // screen.
            devicesFakeButton = ButtonFactory.Create(transform, string.Empty, null,
                ButtonSize.Plain, ButtonStyle.Plain);
            devicesFakeButton.name = "devicesFakeButton";
            devicesFakeButton.BackgroundColor = Colors.Clear;
            devicesFakeButton.OnClick.AddListener(controller.GoToSensorsScreen);
        }

        private void InitializeSensorDictionary()
        {
            sensorLabels.Add(UiSydenorAttribute.HeartRate, heartRateLabel);
            // Adding order sets the first layout order: heart rate, power, cadence, which differs
            // from the creation order in InitializeSensorLabels.
            disconnectedDevices.Add(heartRateLabel);

            sensorLabels.Add(UiSydenorAttribute.Power, powerLabel);
            disconnectedDevices.Add(powerLabel);

            sensorLabels.Add(UiSydenorAttribute.Cadence, cadenceLabel);
            disconnectedDevices.Add(cadenceLabel);
        }

        private void SetDevicesHidden()
        {
            trainerConnectionStatusIcon.Hidden = true;
            heartRateLabel.Hidden = true;
            cadenceLabel.Hidden = true;
            powerLabel.Hidden = true;
            sensorsSeparator.Hidden = true;
            disconnectedSensorsSeparator.Hidden = true;
            devicesFakeButton.Hidden = true;
        }

        private UIImage CreateSeparatorImage()
        {
            var separatorImage = Create<UIImage>(transform, "separator");
            separatorImage.Size = new Vector2(1, 48);
            separatorImage.Color = Colors.Workouts.White16;
            return separatorImage;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Updates sensor icon (Hr, P, C) state and value. Moves icons between connected, disconnected and with values groups.
        /// </summary>
        public void UpdateSensorIcon(UiSydenorAttribute attribute, bool connected, double value)
        {
            var label = GetSensorLabelForAttribute(attribute);

            if (label == null)
                return;

            // Three cases: not connected goes to the disconnected group; connected with NaN goes
            // to the connected group as an icon alone; connected with a number goes to the value
            // group and refreshes the text on every call.
            if (!connected)
            {
                UpdateSensorIconDisconnected(label);
                return;
            }

            if (double.IsNaN(value))
            {
                UpdateSensorIconValueNaN(label);
                return;
            }

            UpdateSensorIconValueValid(attribute, value, label);
        }

        public void UpdateNetworkConnection(bool connected)
        {
            if (connected == networkConnected)
                return;

            networkConnectionStatusIcon.Sprite = connected ? networkConnectedSprite : networkDisconnectedSprite;
            networkConnectionStatusIcon.Color = connected ? Colors.Workouts.Malachite : Colors.Workouts.ImperialRed;
            networkConnected = connected;
        }

        public void UpdateTrainerReady(bool ready)
        {
            if (ready == trainerReady)
                return;

            trainerConnectionStatusIcon.Sprite = ready ? trainerReadySprite : trainerNotReadySprite;
            trainerConnectionStatusIcon.Color = ready ? Colors.Workouts.Malachite : Colors.Workouts.ImperialRed;
            trainerReady = ready;
        }

        #endregion

        #region Private Methods

        private void UpdateSensorIconDisconnected(UIImageLabel label)
        {
            // The move runs only when the label is in another group, so repeated reports of the
            // same state cause no relayout.
            if (!disconnectedDevices.Contains(label))
            {
                connectedDevices.Remove(label);
                devicesWithValue.Remove(label);
                disconnectedDevices.Add(label);

                NeedsLayoutChildren = true;

                label.Image.Color = Colors.Workouts.White24;
                label.Text = string.Empty;
                label.Label.Hidden = true;
                // Shrinks the label to the icon now that its text is empty, so GetItemsWidth sees
                // the smaller width.
                label.TrimSize();
            }
        }

        private void UpdateSensorIconValueNaN(UIImageLabel label)
        {
            if (!connectedDevices.Contains(label))
            {
                disconnectedDevices.Remove(label);
                devicesWithValue.Remove(label);
                connectedDevices.Add(label);

                NeedsLayoutChildren = true;

                // Green icon without text marks a connected sensor that has no reading.
                label.Image.Color = Colors.Workouts.Malachite;
                label.Text = string.Empty;
                label.Label.Hidden = true;
                label.TrimSize();
            }
        }

        private void UpdateSensorIconValueValid(UiSydenorAttribute attribute, double value, UIImageLabel label)
        {
            // Group change and relayout happen only on entry; after that only the text below is
            // refreshed.
            if (!devicesWithValue.Contains(label))
            {
                disconnectedDevices.Remove(label);
                connectedDevices.Remove(label);
                devicesWithValue.Add(label);

                NeedsLayoutChildren = true;

                label.Image.Color = Colors.Workouts.Malachite;
                label.Label.Hidden = false;
                // The label's own children are relaid out so the now visible text is placed next
                // to the icon.
                label.NeedsLayoutChildren = true;
            }

            SetLabelValue(label, attribute, value);
        }

        private void SetLabelValue(UIImageLabel label, UiSydenorAttribute attribute, double value)
        {
            // Always metric; part 0 and part 1 are joined by a space with part 1 upper-cased, then
            // the label is trimmed to the new text.
            var stringParts = attribute.FormatAttributeParts(value, UnitSystem.Metric);
            label.Text = stringParts[0] + " " + stringParts[1].ToUpper();
            label.TrimSize();
        }

        private float GetItemsWidth(List<UIImageLabel> items)
        {
            // Sum of widths plus one spacing per pair, e.g. widths 20, 20 and 60 give 100 + 2 * 24
            // = 148; an empty list gives 0.
            return items.Sum(i => i.Width) + (items.Count > 0 ? (items.Count - 1) * IconsSpacing : 0);
        }

        private UIImageLabel GetSensorLabelForAttribute(UiSydenorAttribute attribute)
        {
            return sensorLabels[attribute];
        }

        #endregion

        #region Layout

        /// <summary>
        /// Patch for the TopBarView to properly calculate the button size (buyBottom needs correct dimensions of this
        /// view to set value for its left/right displacement to the dissapearing icons group).
        /// </summary>
        public void SetPrefferedWidth()
        {
            // Lays out first so devicesFakeButton.Right reflects the current groups, then uses it
            // as this view's width; TopBarView calls this before placing the breadcrumb after it.
            LayoutChildren();

            Width = devicesFakeButton.Right;
        }

        protected override void LayoutChildren()
        {
            base.LayoutChildren();

            // Fixed chain: network icon at 32, then the trainer icon and the first separator, each
            // 24 right of the item before.
            networkConnectionStatusIcon.Left = LeftOffset;
            networkConnectionStatusIcon.CenterY = CenterY;

            trainerConnectionStatusIcon.Left = networkConnectionStatusIcon.Right + IconsSpacing;
            trainerConnectionStatusIcon.CenterY = CenterY;

            sensorsSeparator.CenterY = CenterY;
            sensorsSeparator.Left = trainerConnectionStatusIcon.Right + IconsSpacing;

            devicesFakeButton.Height = Height;
            devicesFakeButton.Left = sensorsSeparator.Right;

            var left = sensorsSeparator.Right + IconsSpacing;
            var width = GetItemsWidth(disconnectedDevices);

            HorizontalLayout.LayoutGroup(disconnectedDevices, new Rect(left, 0, width, Height), IconsSpacing);

            // The second separator appears only when disconnected sensors exist, dividing them
            // from the rest, and stays hidden for running even then.
            if (disconnectedDevices.Count > 0)
            {
                disconnectedSensorsSeparator.Hidden = controller.IsRunningSelected;
                
                disconnectedSensorsSeparator.CenterY = CenterY;
                disconnectedSensorsSeparator.Left = left + width + IconsSpacing;

                left = disconnectedSensorsSeparator.Right + IconsSpacing;
            }
            else
            {
                disconnectedSensorsSeparator.Hidden = true;
            }

            width = GetItemsWidth(connectedDevices);

            HorizontalLayout.LayoutGroup(connectedDevices, new Rect(left, 0, width, Height), IconsSpacing);

            // left moves past a group only when it has items, so an empty group takes no space.
            if (connectedDevices.Count > 0)
                left += width + IconsSpacing;

            width = GetItemsWidth(devicesWithValue);

            HorizontalLayout.LayoutGroup(devicesWithValue, new Rect(left, 0, width, Height), IconsSpacing);

            if (devicesWithValue.Count > 0)
                left += width + IconsSpacing;

            // Ends past the last non-empty group plus one spacing, e.g. separator ending at 120
            // and one value label 60 wide: the group starts at 144, left ends at 228 and the
            // button is 108 wide.
            devicesFakeButton.Width = left - devicesFakeButton.Left;
        }

        #endregion
    }
}
