/*
 * Routes training samples from assigned devices into one set. Each source type maps to at most one
 * device, a device may fill several types, and the set subscribes once to each mapped device's
 * sample events. An incoming sample is kept only when its attribute maps to a source type whose
 * assigned device sent it and it passes validation against the clock. It is then stored as the
 * latest value for that attribute and raised again. Subclasses decide which attributes belong to
 * which type and call DoSetSource or TrySetSourceIfNotSetYet. Both go through SetSourceInternal,
 * which keeps subscriptions, stored values and the change event in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Autoscan;
using Sydenor.Backend.Device.ClassicTrainers;
using Sydenor.Backend.Device.Simulator;
using Sydenor.Backend.Device.LorvaVo;
using Sydenor.Backend.Training.Sample;
using Sydenor.UI.Device;
using PeldaRia.Utils;
using PeldaRia.Utils.Clocks;
using PeldaRia.Logging;
using AiUnity.NLog.Core;

namespace Sydenor.Backend.DeviceSet
{
    public abstract class BaseDeviceSet : ISampleSource, ISourceDevice, IDeviceSourceTypeProvider
    {
        public abstract SourceDeviceType Type { get; }
        public abstract Boolean ReadyForTraining { get; }
        
        /// <summary>
        /// union of source types
        /// </summary>
        public abstract DeviceSourceType SupportedSourceTypes { get; }

        /// <summary>
        /// Handlers are stored in the sampleChanged field and raised from DeviceSampleChanged once
        /// a sample has been accepted.
        /// </summary>
        public event EventHandler<TrainingSample> SampleChanged
        {
            add => sampleChanged += value;
            remove => sampleChanged -= value;
        }

        /// <summary>
        /// Raised by SetSourceInternal after every assignment or removal, even when the mapping did
        /// not change.
        /// </summary>
        public event EventHandler<BaseDeviceSet> DeviceSetChanged
        {
            add => deviceSetChanged += value;
            remove => deviceSetChanged -= value;
        }

        /// <summary>
        /// Flattens the underlying devices of every mapped source; a device mapped under several
        /// types is listed once.
        /// </summary>
        public virtual IEnumerable<BaseDevice> SourceDevices =>
            sampleSourceMapping.Values.SelectMany(s => s.SourceDevices).ToList().Distinct();

        /// <summary>
        /// union of supported attributes (all attributes from all devices with source type assigned)
        /// </summary>
        public IEnumerable<SydenorAttribute> SupportedAttributes => values.Keys;

        /// <summary>
        /// Copied to an array, so callers get a snapshot that later samples do not alter.
        /// </summary>
        public IEnumerable<TrainingSample> CurrentValues => values.Values.ToArray();
        /// <summary>
        /// When true, DoSetSource calls SetNullSources for each underlying device of a newly
        /// assigned non-null source.
        /// </summary>
        public Boolean SetMultipleSources { get; internal set; }

        /// <summary>
        /// Hook called for each underlying device after DoSetSource when SetMultipleSources is on;
        /// the base does nothing.
        /// </summary>
        protected virtual void SetNullSources(AbstractDevice device)
        {
        }
        
        /// <summary>
        /// Returns DeviceSourceType which have been assigned device with this SourceType.
        /// If device cannot provide attribute in type (for instance can be as a HeartRate but because of its supported attributes it cannot assigned to MoreAttributes) 
        /// is calculated by intersection these two types.
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public virtual DeviceSourceType GetSourceTypesDeviceIsAssignedTo(AbstractDevice device)
        {
            // ORs together every source type whose mapped device is the device itself or a
            // ResistanceController or SpeedToPowerDevice wrapping it. Example: a device mapped
            // directly under HeartRate and wrapped by a ResistanceController under a second type
            // yields HeartRate combined with that type; an unmapped device yields None.
            return sampleSourceMapping.Where(pair => pair.Value.Equals(device)
                                                     || pair.Value is ResistanceController resistanceController &&
                                                     resistanceController.Device.Equals(device)
                                                     || pair.Value is SpeedToPowerDevice speedToPowerDevice &&
                                                     speedToPowerDevice.Device.Equals(device))
                .Aggregate(DeviceSourceType.None, (current, pair) => current | pair.Key);
        }

        /// <summary>
        /// Returns the type's default when no accepted sample for the attribute has been stored
        /// yet.
        /// </summary>
        public TrainingSample CurrentValue(SydenorAttribute attribute) => values.GetValueOrDefault(attribute);

        public void UpdateSimulatorSettings(DeviceSetData deviceSetsData)
        {
            // Nothing is pushed while the simulator adapter is off, so devices keep their current
            // seed.
            if (!deviceSetsData.SimulatorAdapterOn)
            {
                return;
            }

            // Each distinct underlying device receives the power value; devices of other types are
            // ignored by TrySetSimulatorPowerSeed.
            SourceDevices.ForEach(device =>
                TrySetSimulatorPowerSeed(device, deviceSetsData.SimulatorPower));
        }

        /// <summary>
        /// The same device can appear more than once when it is mapped under several types.
        /// </summary>
        public List<AbstractDevice> GetSources() => sampleSourceMapping.Values.ToList();

        public AbstractDevice GetSource(DeviceSourceType type) => sampleSourceMapping.GetValueOrDefault(type);

        public abstract void SetSource(DeviceSourceType type, AbstractDevice source);

        protected void DoSetSource(DeviceSourceType type, AbstractDevice device)
        {
            // CanSetAsSource accepts null, so passing null clears the type instead of throwing; a
            // non-null device must list the type among its supported source types.
            if (!CanSetAsSource(device, type))
            {
                throw new ArgumentException(
                    $"Device {device.GetType().Name} not supported by {GetType().Name} " +
                    $"to be {type}. Supported: {device.SupportedSourceTypes}, " +
                    $"{string.Join(", ", device.SourceDevices.Select(baseDevice => baseDevice.SupportedAttributes))}");
            }

            (GetSource(type) as WrapperDevice)?.Release();

            // The wrapper previously at this type has just been released; this call replaces or
            // clears the mapping and raises DeviceSetChanged.
            SetSourceInternal(device, type);

            // Skipped for null devices and whenever SetMultipleSources is off.
            if (!CanSetMultipleSources(device))
            {
                return;
            }

            foreach (var baseDevice in device.SourceDevices)
            {
                SetNullSources(baseDevice);
            }
        }

        /// <summary>
        /// Replacing removes the old device first, which clears its stored values and unsubscribes
        /// it if no other type still maps it; only then is the new device added.
        /// </summary>
        protected void SetSourceInternal(AbstractDevice source, DeviceSourceType type)
        {
            if (source == null)
            {
                RemoveSourceInternal(GetSource(type), type);
            }
            else
            {
                if (sampleSourceMapping.ContainsKey(type))
                {
                    // The old source is unsubscribed unless it is mapped elsewhere.
                    RemoveSourceInternal(GetSource(type), type);
                }

                AddSourceInternal(source, type);
            }

            // Raised on every call, including when the type was already empty and source is null.
            SafeInvoke(deviceSetChanged, this);
        }

        private bool CanSetMultipleSources(AbstractDevice source)
            => this.SetMultipleSources && source != null;

        private void RemoveSourceInternal(AbstractDevice source, DeviceSourceType type)
        {
            if (source == null)
            {
                return;
            }

            // remove source and all of his attributes to be accessed as a sample source
            var sourceAttributes = this.values.Keys
                .Where(attribute => this.MapToSampleSourceType(attribute) == type)
                .ToList();

            // Attributes are gathered before this removal; when the type had no mapping, no values
            // are cleared and the subscription is left alone.
            if (!this.sampleSourceMapping.Remove(type))
            {
                return;
            }

            foreach (var attribute in sourceAttributes)
            {
                values.Remove(attribute);
            }

            // The device stays subscribed while another type still maps it, because one
            // subscription serves all of its mappings.
            if (this.sampleSourceMapping.ContainsValue(source))
            {
                return;
            }

            var sampleSource = source as ISampleSource;
            if (sampleSource != null)
            {
                sampleSource.SampleChanged -= DeviceSampleChanged;
            }
        }

        private void AddSourceInternal(AbstractDevice source, DeviceSourceType type)
        {
            if (source == null)
            {
                return;
            }

            // Checked before the assignment below, so a device already mapped under another type
            // is not given a second handler.
            bool firstTime = !this.sampleSourceMapping.ContainsValue(source);

            this.sampleSourceMapping[type] = source;

            if (firstTime)
            {
                // subscribe source to sample events
                var sampleSource = source as ISampleSource;
                if (sampleSource != null)
                {
                    sampleSource.SampleChanged += DeviceSampleChanged;
                }
            }
        }

        /// <summary>
        /// Only HeartRate is mapped here and every other attribute maps to None; overrides can map
        /// further attributes to their source types.
        /// </summary>
        protected virtual DeviceSourceType MapToSampleSourceType(SydenorAttribute type)
        {
            if (type == SydenorAttribute.HeartRate)
            {
                return DeviceSourceType.HeartRate;
            }

            return DeviceSourceType.None;
        }

        private void DeviceSampleChanged(object sender, TrainingSample sample)
        {
            // only respond to values coming from source which is mapped to DeviceSet
            if (!IsValidSourceForSample((ISampleSource)sender, sample.Type)
                || !TrainingSampleValidator.IsValid(sample, Clock.Now))
            {
                return;
            }

            // A later sample for the same attribute overwrites the earlier one.
            values[sample.Type] = sample;

            SafeInvoke(sampleChanged, this, sample);
        }

        /// <summary>
        /// Example: a HeartRate sample from a device mapped only under another type is rejected,
        /// even though the set is subscribed to that device.
        /// </summary>
        private bool IsValidSourceForSample(ISampleSource source, SydenorAttribute type)
        {
            var sourceType = MapToSampleSourceType(type);

            // if we have no mapping specified, we do not accept any values from DeviceSet
            return this.sampleSourceMapping.GetValueOrDefault(sourceType)?.Equals(source) == true;
        }

        protected static Boolean CanSetAsSource(ISourceDevice source, DeviceSourceType sourceType)
        {
            // Null is accepted so callers can clear a type; otherwise every flag in sourceType
            // must be among the device's supported types.
            return source == null || source.SupportedSourceTypes.HasFlag(sourceType);
        }
        
        protected void TrySetSourceIfNotSetYet(AbstractDevice device, 
            AbstractDevice currentSource, DeviceSourceType type)
        {
            // Unlike DoSetSource, this path neither releases a wrapper nor calls SetNullSources.
            // It does nothing when a source is already set or the device cannot fill the type.
            if (currentSource == null && device != null && CanSetAsSource(device, type))
            {
                SetSourceInternal(device, type);
            }
        }

        /// <summary>
        /// The set is passed as both the sender and the event argument.
        /// </summary>
        protected static void SafeInvoke(WeakEvent<EventHandler<BaseDeviceSet>> callback, BaseDeviceSet source) =>
            ExceptionUtils.SafeInvoke(callback, new object[] { source, source }, log);

        private static void SafeInvoke(WeakEvent<EventHandler<TrainingSample>> callback, BaseDeviceSet source, TrainingSample sample)
            => ExceptionUtils.SafeInvoke(callback, new object[] { source, sample }, log);

        private static void TrySetSimulatorPowerSeed(ISampleSource device, int powerSeed)
        {
            // Devices of any other type are left unchanged.
            switch (device)
            {
                case SimulatorDevice simulatorDevice:
                    simulatorDevice.PowerSeed = powerSeed;
                    break;
                case LorvaVoDevice lorvaVo:
                    lorvaVo.TrySetSimulatorPowerSeed(powerSeed);
                    break;
            }
        }

        /// <summary>
        /// Maps each source type to its assigned device; one device may appear under several keys.
        /// </summary>
        private readonly Dictionary<DeviceSourceType, AbstractDevice> sampleSourceMapping =
            new Dictionary<DeviceSourceType, AbstractDevice>();

        /// <summary>
        /// Holds the latest accepted sample per attribute; entries are removed when the attribute's
        /// source type loses its device.
        /// </summary>
        private readonly Dictionary<SydenorAttribute, TrainingSample> values = new Dictionary<SydenorAttribute, TrainingSample>();
        private WeakEvent<EventHandler<TrainingSample>> sampleChanged;
        protected WeakEvent<EventHandler<BaseDeviceSet>> deviceSetChanged;

        private static readonly NLogger log = SydenorLogger.GetLogger();

        public abstract Boolean IsDeviceSetComplete();
    }
}
