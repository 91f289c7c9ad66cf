/*
 * Owns the bike and run device sets and a working DeviceSetData copy that mirrors what is stored.
 * Load reads the store, or a default, and ApplySources fills the sets. ApplySources clears both
 * sets, then fills them either from a simulator adapter or from the saved descriptors through the
 * main adapter, and finally releases devices no set uses. While it runs, the restoring flag makes
 * DeviceSetChanged ignore the events it causes. Other set changes are turned into DeviceSourceData
 * and saved, always as a clone. UseSimulators and SimulatorPower also save. SetStorage swaps the
 * store and loads again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AiUnity.NLog.Core;
using Caliburn.Micro;
using PeldaRia.Configurations;
using PeldaRia.Logging;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.LorvaVo;
using Sydenor.Backend.Device.Simulator;
using Sydenor.Backend.Logging;
using Sydenor.Backend.User;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Device;

namespace Sydenor.Backend.DeviceSet
{
    /// <summary>
    /// The user's bike and run device sets: which device is the source of what. The choice is
    /// saved on every change and made again from the saved descriptors on the next start (the
    /// adapter connects them). With UseSimulators on, the simulator device takes every source
    /// instead and the saved choice stays untouched until the simulators are off again.
    /// </summary>
    public class DeviceSetManager : IDisposable
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(DeviceSetManager));

        private readonly DeviceEnvironment environment;
        private readonly MainDeviceAdapter mainDeviceAdapter;
        private readonly IUserManager userManager;
        private readonly DeviceSetData defaultData;
        /// <summary>
        /// Not readonly because SetStorage swaps it.
        /// </summary>
        private IDeviceSetsDao dao;
        /// <summary>
        /// The working copy; every save passes a clone, so the store never holds this instance.
        /// </summary>
        private DeviceSetData data;
        private SportProfile activeSportProfile;
        /// <summary>
        /// True only inside ApplySources.
        /// </summary>
        private bool restoring;
        private bool disposed;

        public DeviceSetManager(IDeviceSetsDao dao, DeviceEnvironment environment, MainDeviceAdapter mainDeviceAdapter,
            IUserManager userManager, bool setSourcesTogether, DeviceSetData defaultData)
        {
            // The store is required; the environment and the default data fall back to shared
            // instances.
            this.dao = dao ?? throw new ArgumentNullException(nameof(dao));
            this.environment = environment ?? DeviceEnvironment.GetInstance();
            this.mainDeviceAdapter = mainDeviceAdapter ?? throw new ArgumentNullException(nameof(mainDeviceAdapter));
            this.userManager = userManager;
            this.defaultData = defaultData ?? DeviceSetData.DefaultDeviceSetsData;

            var user = userManager?.GetUser();
            // Only a positive weight is passed on; zero, a negative weight or no user keeps the
            // environment's value.
            if (user != null && user.Weight > 0)
            {
                this.environment.UserWeight = user.Weight;
            }

            // Goes through the setter so the environment gets the profile too; Cycling is used
            // when there is no user manager, no settings or no selection.
            ActiveSportProfile = userManager?.GetSettings()?.SelectedSportProfile ?? SportProfile.Cycling;

            BikeDeviceSet = new BikeDeviceSet { SetMultipleSources = setSourcesTogether };
            RunDeviceSet = new RunDeviceSet { SetMultipleSources = setSourcesTogether };
            // Subscribed before Load; the events Load causes are ignored because of the restoring
            // flag.
            BikeDeviceSet.DeviceSetChanged += DeviceSetChanged;
            RunDeviceSet.DeviceSetChanged += DeviceSetChanged;

            // Must come last: it needs the sets and sets data, which UseSimulators and
            // DeviceAdapter read.
            Load();
        }

        public BikeDeviceSet BikeDeviceSet { get; }

        public RunDeviceSet RunDeviceSet { get; }

        /// <summary>
        /// The set of the active sport.
        /// </summary>
        public BaseDeviceSet DeviceSet => ActiveSportProfile == SportProfile.Running ? (BaseDeviceSet)RunDeviceSet : BikeDeviceSet;

        public SportProfile ActiveSportProfile
        {
            get => activeSportProfile;
            set
            {
                // No equality check, so the environment is updated even when the value is the
                // same.
                activeSportProfile = value;
                environment.SportProfile = value;
            }
        }

        /// <summary>
        /// The adapter the sets' devices come from: the simulator's while simulators are on.
        /// </summary>
        public BaseDeviceAdapter DeviceAdapter =>
            UseSimulators ? (BaseDeviceAdapter)LorvaVoSimulatorDeviceAdapter ?? (BaseDeviceAdapter)SimulatorDeviceAdapter ?? mainDeviceAdapter : mainDeviceAdapter;

        /// <summary>
        /// Exists while simulators are on.
        /// </summary>
        public SimulatorDeviceAdapter SimulatorDeviceAdapter { get; private set; }

        /// <summary>
        /// Exists while simulators are on in the partner app.
        /// </summary>
        public LorvaVoSimulatorDeviceAdapter LorvaVoSimulatorDeviceAdapter { get; private set; }

        /// <summary>
        /// Only users who may use simulators (UserData.CanUseSimulators) can turn them on.
        /// </summary>
        public bool UseSimulators
        {
            // Reads the working data, so it is only valid after Load.
            get => data.SimulatorAdapterOn;
            set
            {
                // An unchanged value neither refills the sets nor saves.
                if (data.SimulatorAdapterOn == value)
                {
                    return;
                }

                var user = userManager?.GetUser();
                // With no user manager or no user, simulators are allowed; turning them off is
                // always allowed.
                if (value && user != null && !user.CanUseSimulators())
                {
                    log.Warn("Simulators are not allowed for this user");
                    return;
                }

                data.SimulatorAdapterOn = value;
                log.Info($"UseSimulators: {value}");
                // The saved sources are not rewritten while simulators are on, so turning them off
                // restores the old choice from data.
                ApplySources();
                dao.Save(data.Clone());
            }
        }

        /// <summary>
        /// Watts the simulator device rides at.
        /// </summary>
        public int SimulatorPower
        {
            get => data.SimulatorPower;
            set
            {
                // No equality or range check; every set pushes to both sets and saves.
                data.SimulatorPower = value;
                BikeDeviceSet.UpdateSimulatorSettings(data);
                RunDeviceSet.UpdateSimulatorSettings(data);
                dao.Save(data.Clone());
            }
        }

        /// <summary>
        /// Changed only by the four training methods.
        /// </summary>
        public bool TrainingRunning { get; private set; }

        /// <summary>
        /// Sets the source of the active set; null clears it.
        /// </summary>
        public void SetSource(DeviceSourceType type, AbstractDevice device)
        {
            // Goes to the active sport's set; the change event that follows saves the sets.
            DeviceSet.SetSource(type, device);
        }

        /// <summary>
        /// Releases every device the adapters made that no set uses any more.
        /// </summary>
        public void ReleaseRemovedDevices()
        {
            // Includes devices wrapped by wrappers, since SourceDevices is taken from each set.
            var used = new HashSet<BaseDevice>(BikeDeviceSet.SourceDevices.Concat(RunDeviceSet.SourceDevices));
            foreach (var adapter in Adapters())
            {
                // The list is taken in full before any device is released.
                foreach (var device in adapter.GetDevices().Where(d => !used.Contains(d)).ToList())
                {
                    adapter.ReleaseDevice(device);
                }
            }
        }

        /// <summary>
        /// Switches to other saved device sets (per user or for the whole app) and takes them up.
        /// </summary>
        public void SetStorage(IDeviceSetsDao deviceSetsDao)
        {
            // Null or the current store is ignored, with no reload.
            if (deviceSetsDao == null || ReferenceEquals(deviceSetsDao, dao))
            {
                return;
            }

            dao = deviceSetsDao;
            // Replaces the data with the new store's and refills both sets from it.
            Load();
        }

        /// <summary>
        /// Puts the names of the active set's sources into the crash reports' metadata.
        /// </summary>
        public void UpdateCrashReports()
        {
            // Distinct lists a device that serves several sources once; two devices with the same
            // name also appear once.
            var names = DeviceSet.GetSources().Where(device => device != null).Select(device => device.Name).Distinct();
            IoC.Get<ILoggingManager>().SetUserMetadata("devices", string.Join(", ", names));
        }

        public void StartTraining()
        {
            TrainingRunning = true;
        }

        public void PauseTraining()
        {
            TrainingRunning = false;
        }

        public void ResumeTraining()
        {
            TrainingRunning = true;
        }

        public void StopTraining()
        {
            TrainingRunning = false;
            // Only LorvaVo devices of the active set get their distance reset.
            foreach (var device in DeviceSet.SourceDevices.OfType<LorvaVoDevice>())
            {
                device.SetDistanceToDevice(0);
            }
        }

        public void Dispose()
        {
            // A second Dispose does nothing.
            if (disposed)
            {
                return;
            }

            disposed = true;
            // Unsubscribing before clearing keeps the stored sets from being overwritten by the
            // empty ones.
            BikeDeviceSet.DeviceSetChanged -= DeviceSetChanged;
            RunDeviceSet.DeviceSetChanged -= DeviceSetChanged;
            ClearSources(BikeDeviceSet);
            ClearSources(RunDeviceSet);
            // The sets are empty now, so every device the adapters made is released.
            ReleaseRemovedDevices();
            StopSimulators();
        }

        private void Load()
        {
            // Cloned, so the loaded object and the shared default are never changed through data.
            data = dao.Load()?.Clone() ?? defaultData.Clone();
            // Null lists become empty so Restore can iterate them.
            data.BikeSources = data.BikeSources ?? new List<DeviceSourceData>();
            data.RunSources = data.RunSources ?? new List<DeviceSourceData>();
            ApplySources();
        }

        /// <summary>
        /// Fills the sets from the simulators while they are on, otherwise from the saved sources.
        /// </summary>
        private void ApplySources()
        {
            restoring = true;
            try
            {
                // A different bike type raises a change event, which the restoring flag makes this
                // class ignore.
                BikeDeviceSet.BikeType = data.BikeType;
                environment.BikeWeight = data.BikeType.BikeWeight();
                // Both sets are cleared before filling, so no old source survives a switch.
                ClearSources(BikeDeviceSet);
                ClearSources(RunDeviceSet);

                if (data.SimulatorAdapterOn)
                {
                    // Existing simulator adapters are kept; only missing ones are made.
                    StartSimulators();
                }
                else
                {
                    // Simulator adapters are disposed before the saved sources come back from the
                    // main adapter.
                    StopSimulators();
                    Restore(BikeDeviceSet, data.BikeSources);
                    Restore(RunDeviceSet, data.RunSources);
                }

                // For example, when simulators start, the main adapter's devices that were the
                // saved sources are released here.
                ReleaseRemovedDevices();
            }
            finally
            {
                // Reset in finally, so a failing refill does not leave saving switched off for
                // good.
                restoring = false;
            }
        }

        private void StartSimulators()
        {
            // The partner app gets separate bike and treadmill simulator devices; otherwise one
            // simulator device serves both sets.
            if (BuildConfig.GetInstance().IsLorvavoApp)
            {
                LorvaVoSimulatorDeviceAdapter = LorvaVoSimulatorDeviceAdapter ?? new LorvaVoSimulatorDeviceAdapter(environment, null);
                SetAll(BikeDeviceSet, LorvaVoSimulatorDeviceAdapter.CreateDevice(LorvaVoSimulatorDeviceAdapter.BikeInfo));
                SetAll(RunDeviceSet, LorvaVoSimulatorDeviceAdapter.CreateDevice(LorvaVoSimulatorDeviceAdapter.TreadmillInfo));
            }
            else
            {
                SimulatorDeviceAdapter = SimulatorDeviceAdapter ?? new SimulatorDeviceAdapter(environment, null);
                // CreateDevice may give null; SetAll then does nothing.
                var simulator = SimulatorDeviceAdapter.CreateDevice(SimulatorDeviceAdapter.SimulatorDeviceInfo);
                SetAll(BikeDeviceSet, simulator);
                SetAll(RunDeviceSet, simulator);
            }

            // Simulator settings such as the power are pushed after the sources are set.
            BikeDeviceSet.UpdateSimulatorSettings(data);
            RunDeviceSet.UpdateSimulatorSettings(data);
        }

        private void StopSimulators()
        {
            // Disposed and set to null, so DeviceAdapter falls back and Adapters skips them.
            SimulatorDeviceAdapter?.Dispose();
            SimulatorDeviceAdapter = null;
            LorvaVoSimulatorDeviceAdapter?.Dispose();
            LorvaVoSimulatorDeviceAdapter = null;
        }

        private static void SetAll(BaseDeviceSet set, BaseDevice device)
        {
            if (device == null)
            {
                return;
            }

            // Example: the simulator supports CyclingPower, CyclingCadence, HeartRate and
            // CyclingControllable among others, so the bike set gets those four types, in enum
            // order.
            foreach (var type in SingleTypes(set.SupportedSourceTypes).Where(t => device.SupportedSourceTypes.HasFlag(t)))
            {
                // Skipped because setting speed-to-power would clear the power source the same
                // device just took.
                if (type == DeviceSourceType.CyclingSpeedToPower)
                {
                    continue;
                }

                set.SetSource(type, device);
            }
        }

        /// <summary>
        /// Sets the saved sources one by one, without filling other sources along, so the set is
        /// as it was saved. A device that its adapter cannot make any more is left out.
        /// </summary>
        private void Restore(BaseDeviceSet set, IEnumerable<DeviceSourceData> sources)
        {
            // Filling together is turned off so a restored device does not take other empty
            // sources, and restored in finally.
            var together = set.SetMultipleSources;
            set.SetMultipleSources = false;
            try
            {
                foreach (var source in sources)
                {
                    // Saved descriptors are always made through the main adapter, never a
                    // simulator adapter.
                    var device = mainDeviceAdapter.CreateDevice(source.ToDeviceInfo());
                    // Skipped when the adapter gives no device or the device no longer supports
                    // the saved type.
                    if (device == null || !device.SupportedSourceTypes.HasFlag(source.SourceType))
                    {
                        log.Warn($"Saved {source.SourceType} source {source.Address} not restored");
                        continue;
                    }

                    set.SetSource(source.SourceType, device);
                }
            }
            finally
            {
                set.SetMultipleSources = together;
            }
        }

        private static void ClearSources(BaseDeviceSet set)
        {
            // Each cleared type raises a change event; callers here run while restoring or after
            // disposal, so nothing is saved.
            foreach (var type in SingleTypes(set.SupportedSourceTypes).Where(t => set.GetSource(t) != null))
            {
                set.SetSource(type, null);
            }
        }

        private void DeviceSetChanged(object sender, BaseDeviceSet set)
        {
            // Ignored while restoring, after disposal and while simulators are on, so the saved
            // choice stays untouched.
            if (restoring || disposed || data.SimulatorAdapterOn)
            {
                return;
            }

            // Both sets are written in full, not only the one that changed.
            data.BikeType = BikeDeviceSet.BikeType;
            data.BikeSources = ToSourceData(BikeDeviceSet);
            data.RunSources = ToSourceData(RunDeviceSet);
            dao.Save(data.Clone());
        }

        private static List<DeviceSourceData> ToSourceData(BaseDeviceSet set)
        {
            // For a wrapper such as ResistanceController, the first underlying device is saved, so
            // a restore makes the real device and SetSource wraps it again.
            return SingleTypes(set.SupportedSourceTypes)
                .Select(type => (type, device: set.GetSource(type)?.SourceDevices.FirstOrDefault()))
                .Where(pair => pair.device != null)
                .Select(pair => DeviceSourceData.From(pair.type, pair.device.DeviceInfo))
                .ToList();
        }

        private IEnumerable<BaseDeviceAdapter> Adapters()
        {
            // Adapters that do not exist are left out.
            return new BaseDeviceAdapter[] { mainDeviceAdapter, SimulatorDeviceAdapter, LorvaVoSimulatorDeviceAdapter }.Where(a => a != null);
        }

        private static IEnumerable<DeviceSourceType> SingleTypes(DeviceSourceType types)
        {
            // None is excluded because HasFlag of zero is always true.
            return Enum.GetValues(typeof(DeviceSourceType)).Cast<DeviceSourceType>()
                .Where(t => t != DeviceSourceType.None && types.HasFlag(t));
        }
    }
}
