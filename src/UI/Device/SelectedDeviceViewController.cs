/*
 * Runs on the same object as a SelectedDeviceViewBase and does no layout. On each Update it reads
 * Device, shows or hides the disconnect and debug buttons when the device changes, and pushes the
 * name, hardware info, connection status, signal, battery and up to four formatted values into the
 * card. The scan screen sets the device with SetDevice; without one, Device falls back to the
 * active set's source of sourceType, so the same card can show an assigned source. Disconnect,
 * calibration and debug all act on the same Device.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using PeldaRia.UI;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Units;
using Sydenor.Backend;
using Sydenor.Backend.Device;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Training.Sample;
using Sydenor.Backend.User;

namespace Sydenor.UI.Device
{
    /// <summary>
    /// Fills a selected-device card each frame from its device: the one set with SetDevice, else
    /// the active device set's source of the card's type. Disconnect takes the device out of every
    /// source it fills.
    /// </summary>
    public class SelectedDeviceViewController : ViewController
    {
        private SelectedDeviceViewBase view;
        private DeviceSetManager deviceSetManager;
        private IUserManager userManager;
        private DeviceSourceType sourceType;
        private BaseDevice device;
        /// <summary>
        /// The last device the button visibility was set for, compared by reference in Update.
        /// </summary>
        private BaseDevice shownDevice;

        /// <summary>
        /// Read only when the device changes, so an action set later shows the debug button only at
        /// the next change.
        /// </summary>
        public Action<BaseDevice> ShowDebugScreenAction { get; set; }

        /// <summary>
        /// The device shown: the one set, else the first device of the source of the type.
        /// </summary>
        public BaseDevice Device => device ?? deviceSetManager.DeviceSet.GetSource(sourceType)?.SourceDevices.FirstOrDefault();

        protected override void Awake()
        {
            base.Awake();

            // The card must sit on the same object; its Awake adds this controller there.
            view = GetComponent<SelectedDeviceViewBase>();
            deviceSetManager = IoC.Get<DeviceSetManager>();
            userManager = IoC.Get<IUserManager>();
        }

        public void SetSourceType(DeviceSourceType type)
        {
            sourceType = type;
            view.SetSourceType(type);
        }

        public void SetDevice(BaseDevice value)
        {
            // Null makes Device fall back to the source of sourceType.
            device = value;
        }

        public void Disconnect()
        {
            var current = Device;
            if (current == null)
            {
                return;
            }

            var set = deviceSetManager.DeviceSet;
            // Every type the device fills is cleared, so a device assigned to two types leaves
            // both empty; a device picked on the scan screen but never assigned clears nothing.
            var types = set.GetSourceTypesDeviceIsAssignedTo(current);
            foreach (DeviceSourceType type in Enum.GetValues(typeof(DeviceSourceType)))
            {
                // None is skipped so it is never passed to SetSource.
                if (type != DeviceSourceType.None && types.HasFlag(type))
                {
                    set.SetSource(type, null);
                }
            }

            deviceSetManager.ReleaseRemovedDevices();
            // Cleared so Device falls back to the source, which for an assigned device is now
            // empty.
            device = null;
        }

        public void ShowCalibrationScreen()
        {
            var screen = UIScreen.CreateScreen<CalibrationScreen>();
            // Passes the device as it is at the moment of the click; the new screen is pushed onto
            // the scene's ScreensController.
            screen.Controller.SetDevice(Device);
            FindObjectOfType<ScreensController>().Push(screen);
        }

        public void ShowDebugScreen()
        {
            // Does nothing when no action is set, in which case the debug button stays hidden.
            ShowDebugScreenAction?.Invoke(Device);
        }

        protected void Update()
        {
            var current = Device;
            // Button visibility changes only when the device does; the texts below are rewritten
            // every frame because the values change while shown.
            if (current != shownDevice)
            {
                shownDevice = current;
                view.DisconnectButton.Hidden = current == null;
                view.DebugButton.Hidden = current == null || ShowDebugScreenAction == null;
            }

            // A device's pages can name it after it is chosen.
            view.SetName(current?.Name);
            view.InfoView.SetDevice(current);
            view.SetConnectionStatus(current?.ConnectionStatus);
            view.SetSignalStrength(current == null ? null : deviceSetManager.DeviceAdapter.SignalStrength(current.Address));
            view.SetBattery(current == null ? null : new DeviceInfoFormatter(current).GetBatteryStatus());

            // Keeps only the attributes that ToUiAttribute maps, in the device's order, at most
            // four; with no device the array is empty.
            var attributes = current?.SupportedAttributes.Where(a => ToUiAttribute(a) != null).Take(4).ToArray() ?? new SydenorAttribute[0];
            for (var i = 0; i < 4; i++)
            {
                // Slots past the found attributes get null and are cleared, so a device offering
                // HeartRate and Cadence fills slots 0 and 1 and blanks 2 and 3; current is never
                // null when i < attributes.Length, since no device gives no attributes.
                view.SetValueUnits(i, i < attributes.Length ? FormatSample(attributes[i], current.CurrentValue(attributes[i]), userManager.GetUser().UnitSystem) : null);
            }
        }

        /// <summary>
        /// Value and unit of a device's current sample; "--" while it has no valid one, null for
        /// an attribute that the cards do not show.
        /// </summary>
        public static string[] FormatSample(SydenorAttribute attribute, TrainingSample sample, UnitSystem unitSystem)
        {
            var uiAttribute = ToUiAttribute(attribute);
            if (uiAttribute == null)
            {
                return null;
            }

            // An invalid sample is formatted as 0 only to get the unit text, and its value part is
            // then replaced with "--".
            var parts = uiAttribute.Value.FormatAttributeParts(sample.IsValid() ? sample.Value : 0, unitSystem);
            return sample.IsValid() ? parts : new[] { "--", parts[1] };
        }

        private static UiSydenorAttribute? ToUiAttribute(SydenorAttribute attribute)
        {
            // The four attributes the cards show; anything else gives null and is left out of the
            // values row.
            switch (attribute)
            {
                case SydenorAttribute.Power:
                    return UiSydenorAttribute.Power;
                case SydenorAttribute.HeartRate:
                    return UiSydenorAttribute.HeartRate;
                case SydenorAttribute.Cadence:
                    return UiSydenorAttribute.Cadence;
                case SydenorAttribute.Speed:
                    return UiSydenorAttribute.Speed;
                default:
                    return null;
            }
        }
    }
}
