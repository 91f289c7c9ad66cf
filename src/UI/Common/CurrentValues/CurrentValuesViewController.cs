/*
 * Drives the CurrentValuesViewBase on the same GameObject. More than half a second after the
 * previous refresh, Update refreshes the overlay state and units and then pushes each live
 * attribute into the view. Values come from the assigned Rider, with the current user passed for a
 * RealRider, or from the DeviceSetManager when no rider is set. Settings and UI-scale messages
 * update the cached power unit and the view scale. Start applies both once, so the view component
 * must already exist when Start runs.
 */
using Caliburn.Micro;
using PeldaRia.UI.Controller;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend.Device;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Device;
using Sydenor.UI.Device.Extensions;
using Sydenor.UI.Menu.Settings;
using Sydenor.UI.Training;
using Sydenor.UI.Training.Extensions;

namespace Sydenor.UI.Common.CurrentValues
{
    public class CurrentValuesViewController : ViewController,
        IHandle<UserSettingsChangedMessage>,
        IHandle<UIScaleChangedMessage>
    {
        public Rider Rider { get; set; }
        public bool SpectatorMode { get; set; }

        private PowerUnit powerDisplayMode;

        private DeviceSetManager deviceSetManager;
        private IUserManager userManager;
        private CurrentValuesViewBase view;

        /// <summary>
        /// Clock time of the last refresh; Update refreshes only once more than 0.5 seconds have
        /// passed since it.
        /// </summary>
        private System.TimeSpan updateValueTimestamp;

        protected override void Awake()
        {
            base.Awake();

            deviceSetManager = IoC.Get<DeviceSetManager>();
            userManager = IoC.Get<IUserManager>();
        }

        protected override void Start()
        {
            base.Start();

            // The view is fetched in Start, not Awake, and every later call in Update relies on
            // it.
            view = GetComponent<CurrentValuesViewBase>();

            UpdateUserSettings(userManager.GetSettings());
            UpdateState();
            UpdateScale();
        }

        protected void Update()
        {
            if (Clock.SecondsSince(updateValueTimestamp) > 0.5)
            {
                UpdateState();

                UpdateValue(UiSydenorAttribute.Power);
                UpdateValue(UiSydenorAttribute.PowerZone);
                UpdateValue(UiSydenorAttribute.Speed);
                UpdateValue(UiSydenorAttribute.Cadence);
                UpdateValue(UiSydenorAttribute.HeartRate);
                UpdateValue(UiSydenorAttribute.HeartRateZone);
                UpdateValue(UiSydenorAttribute.Distance);

                // Only one of Ftp and WKG is sent per refresh, chosen by the power unit from the
                // user settings.
                if (powerDisplayMode == PowerUnit.Ftp)
                {
                    UpdateValue(UiSydenorAttribute.Ftp);
                }
                else
                {
                    UpdateValue(UiSydenorAttribute.WKG);
                }

                updateValueTimestamp = Clock.Now;
            }
        }

        protected void UpdateUserSettings(UserSettingsData settingsData)
        {
            powerDisplayMode = settingsData.PowerUnit;
        }

        private void UpdateState()
        {
            // Spectators never get the overlay. Otherwise a bike power source or a run speed
            // source counts as a device, and a missing device set counts as none.
            var hasDevice = SpectatorMode ||
                            (deviceSetManager.BikeDeviceSet?.PowerSource != null ||
                             deviceSetManager.RunDeviceSet?.SpeedSource != null);

            view.ShowConnectButton(!hasDevice);

            view.SetUnits(userManager.GetUser().UnitSystem);

            // Only the cycling view takes the power unit; other views skip this step.
            if (view is CurrentValuesViewCycling viewCycling)
            {
                viewCycling.SetPowerUnit(powerDisplayMode);
            }
        }

        /// <summary>
        /// Distance is read only from a RealRider and is always passed as supported; for any other
        /// rider, or no rider, the Distance label is left unchanged. Other attributes pass the
        /// source's support flag through to the view.
        /// </summary>
        private void UpdateValue(UiSydenorAttribute attribute)
        {
            bool support;
            double value;
            if (attribute == UiSydenorAttribute.Distance)
            {
                if (Rider is RealRider realRider)
                {
                    view.UpdateValue(attribute, realRider.Distance, true);
                    return;
                }
            }
            else
            {
                if (Rider is RealRider realRider)
                {
                    value = realRider.GetCurrentValue(attribute, userManager.GetUser(), out support);
                }
                else if (Rider != null)
                {
                    value = Rider.GetCurrentValue(attribute, out support);
                }
                else
                {
                    value = deviceSetManager.GetCurrentValue(attribute, userManager.GetUser(), out support);
                }

                view.UpdateValue(attribute, value, support);
            }
        }

        private void UpdateScale()
        {
            // A view inside a TrainingScreenBase uses scale 1; standalone it uses the user's
            // UIScale. Example: UIScale 1.25 gives 1.25 outside training and 1 inside.
            var isSingleMode = GetComponentInParent<TrainingScreenBase>() == null;
            var scale = isSingleMode
                ? userManager.GetSettings().UIScale
                : 1;
            
            view.SetScaleXY(scale);
        }

        /// <summary>
        /// Only caches the power unit; the view picks it up at the next refresh through
        /// UpdateState.
        /// </summary>
        public void Handle(UserSettingsChangedMessage message)
        {
            UpdateUserSettings(message.Data);
        }

        public void Handle(UIScaleChangedMessage message)
        {
            UpdateScale();
        }
    }
}
