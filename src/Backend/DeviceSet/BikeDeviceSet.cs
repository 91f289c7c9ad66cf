/*
 * Keeps the bike's sources and routes samples between them. Every device given as a source is
 * wrapped for its type before it is stored. A real power source and a speed-to-power source push
 * each other out. PowerSource prefers the real one. When one device fills empty sources together,
 * it goes through TogetherSourceTypes in order. Power, speed and balance samples go to the
 * speed-to-power source whenever one is set. BikeType changes raise the same change event as
 * source changes, so listeners save both.
 */
using System.Collections.Generic;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.ClassicTrainers;
using Sydenor.Backend.User.Settings;
using Sydenor.UI.Device;

namespace Sydenor.Backend.DeviceSet
{
    /// <summary>
    /// The bike: power (from a power source or from speed through a classic trainer), cadence,
    /// heart rate and the trainer that controls resistance. Speed and pedal balance come from the
    /// power source. A device set as controllable source is wrapped in a ResistanceController, a
    /// speed sensor set as speed-to-power source in a SpeedToPowerDevice.
    /// </summary>
    public class BikeDeviceSet : BaseDeviceSet
    {
        /// <summary>
        /// DeviceSetManager splits these flags into single types to clear, save and restore the
        /// set.
        /// </summary>
        private const DeviceSourceType BikeSourceTypes = DeviceSourceType.CyclingPower | DeviceSourceType.CyclingSpeedToPower |
                                                         DeviceSourceType.CyclingCadence | DeviceSourceType.HeartRate |
                                                         DeviceSourceType.CyclingControllable;

        /// <summary>
        /// Sources a device fills by itself, in this order, when sources are set together.
        /// </summary>
        private static readonly DeviceSourceType[] TogetherSourceTypes =
        {
            DeviceSourceType.CyclingPower, DeviceSourceType.CyclingCadence, DeviceSourceType.HeartRate, DeviceSourceType.CyclingControllable
        };

        private BikeType bikeType = BikeType.Road;

        public override SourceDeviceType Type => SourceDeviceType.BikeDeviceSet;

        public override DeviceSourceType SupportedSourceTypes => BikeSourceTypes;

        public BikeType BikeType
        {
            get => bikeType;
            set
            {
                // An unchanged value raises no change event, so nothing is saved.
                if (bikeType == value)
                {
                    return;
                }

                bikeType = value;
                // DeviceSetManager listens to this event and saves the whole set.
                SafeInvoke(deviceSetChanged, this);
            }
        }

        /// <summary>
        /// A CyclingPower source wins; normally only one of the two is set, because SetSource
        /// clears the other.
        /// </summary>
        public AbstractDevice PowerSource => GetSource(DeviceSourceType.CyclingPower) ?? GetSource(DeviceSourceType.CyclingSpeedToPower);

        public AbstractDevice CadenceSource => GetSource(DeviceSourceType.CyclingCadence);

        public AbstractDevice HeartRateSource => GetSource(DeviceSourceType.HeartRate);

        /// <summary>
        /// The cast gives null when the controllable source is not a ResistanceController, for
        /// instance a device that Wrap returned unchanged because it is not a BaseDevice.
        /// </summary>
        public ResistanceController ResistanceController => GetSource(DeviceSourceType.CyclingControllable) as ResistanceController;

        public bool IsPowerFromSpeed => PowerSource is SpeedToPowerDevice;

        /// <summary>
        /// Only power is needed to train; cadence, heart rate and the trainer are optional.
        /// </summary>
        public override bool ReadyForTraining => PowerSource != null;

        public override bool IsDeviceSetComplete() =>
            PowerSource != null && CadenceSource != null && HeartRateSource != null && ResistanceController != null;

        /// <summary>
        /// A power source and a speed-to-power source exclude each other.
        /// </summary>
        public override void SetSource(DeviceSourceType type, AbstractDevice source)
        {
            // Wrap passes null through, so a null source clears the type.
            DoSetSource(type, Wrap(type, source));

            // Clearing one power type leaves the other as it is.
            if (source == null)
            {
                return;
            }

            // Example: a speed sensor is the speed-to-power source and a power meter is now set as
            // CyclingPower; the SpeedToPowerDevice wrapper is released and that source is cleared.
            if (type == DeviceSourceType.CyclingPower && GetSource(DeviceSourceType.CyclingSpeedToPower) != null)
            {
                ClearSource(DeviceSourceType.CyclingSpeedToPower);
            }
            else if (type == DeviceSourceType.CyclingSpeedToPower && GetSource(DeviceSourceType.CyclingPower) != null)
            {
                ClearSource(DeviceSourceType.CyclingPower);
            }
        }

        protected override void SetNullSources(AbstractDevice device)
        {
            foreach (var type in TogetherSourceTypes)
            {
                // A speed-to-power source counts as power here, so a device filling sources
                // together never adds a power source next to it.
                var current = type == DeviceSourceType.CyclingPower ? PowerSource : GetSource(type);
                if (current == null && CanSetAsSource(device, type))
                {
                    // Speed-to-power is not in TogetherSourceTypes, so only the controllable type
                    // gets wrapped on this path.
                    TrySetSourceIfNotSetYet(Wrap(type, device), null, type);
                }
            }
        }

        protected override DeviceSourceType MapToSampleSourceType(SydenorAttribute type)
        {
            switch (type)
            {
                case SydenorAttribute.Power:
                case SydenorAttribute.Speed:
                case SydenorAttribute.PowerBalance:
                    // Example: with a speed sensor as the speed-to-power source, a Speed sample
                    // maps to CyclingSpeedToPower; without one, it maps to CyclingPower.
                    return GetSource(DeviceSourceType.CyclingSpeedToPower) != null
                        ? DeviceSourceType.CyclingSpeedToPower
                        : DeviceSourceType.CyclingPower;
                case SydenorAttribute.Cadence:
                    return DeviceSourceType.CyclingCadence;
                default:
                    return base.MapToSampleSourceType(type);
            }
        }

        private void ClearSource(DeviceSourceType type)
        {
            (GetSource(type) as WrapperDevice)?.Release();
            // Goes straight to SetSourceInternal, so the clearing does not run through SetSource
            // and its exclusion checks again.
            SetSourceInternal(null, type);
        }

        private static AbstractDevice Wrap(DeviceSourceType type, AbstractDevice source)
        {
            // Null and non-BaseDevice sources are returned unchanged.
            if (!(source is BaseDevice device))
            {
                return source;
            }

            switch (type)
            {
                case DeviceSourceType.CyclingControllable:
                    return new ResistanceController(device);
                case DeviceSourceType.CyclingSpeedToPower:
                    return new SpeedToPowerDevice(device);
                default:
                    return source;
            }
        }
    }
}
