/*
 * Keeps the treadmill run's sources. Only the controllable source is wrapped, in a
 * ResistanceController. No two types exclude each other here, unlike the bike set. When one device
 * fills empty sources together, it goes through TogetherSourceTypes in order. Speed, cadence and
 * power samples map to the running types.
 */
using Sydenor.Backend.Device;
using Sydenor.UI.Device;

namespace Sydenor.Backend.DeviceSet
{
    /// <summary>
    /// The treadmill run: speed, cadence, heart rate, power and the treadmill that controls
    /// resistance (wrapped in a ResistanceController).
    /// </summary>
    public class RunDeviceSet : BaseDeviceSet
    {
        /// <summary>
        /// RunningControllable and RunningPower are supported but not needed by ReadyForTraining or
        /// IsDeviceSetComplete.
        /// </summary>
        private const DeviceSourceType RunSourceTypes = DeviceSourceType.RunningSpeed | DeviceSourceType.RunningCadence |
                                                        DeviceSourceType.HeartRate | DeviceSourceType.RunningPower |
                                                        DeviceSourceType.RunningControllable;

        /// <summary>
        /// The order in which one device fills empty sources when sources are set together.
        /// </summary>
        private static readonly DeviceSourceType[] TogetherSourceTypes =
        {
            DeviceSourceType.RunningSpeed, DeviceSourceType.RunningCadence, DeviceSourceType.HeartRate,
            DeviceSourceType.RunningPower, DeviceSourceType.RunningControllable
        };

        public override SourceDeviceType Type => SourceDeviceType.RunDeviceSet;

        public override DeviceSourceType SupportedSourceTypes => RunSourceTypes;

        public AbstractDevice SpeedSource => GetSource(DeviceSourceType.RunningSpeed);

        public AbstractDevice CadenceSource => GetSource(DeviceSourceType.RunningCadence);

        public AbstractDevice HeartRateSource => GetSource(DeviceSourceType.HeartRate);

        /// <summary>
        /// Only a speed source is needed to train.
        /// </summary>
        public override bool ReadyForTraining => SpeedSource != null;

        public override bool IsDeviceSetComplete() => SpeedSource != null && CadenceSource != null && HeartRateSource != null;

        public override void SetSource(DeviceSourceType type, AbstractDevice source)
        {
            // No exclusion check; a null source passes Wrap unchanged and clears the type.
            DoSetSource(type, Wrap(type, source));
        }

        protected override void SetNullSources(AbstractDevice device)
        {
            foreach (var type in TogetherSourceTypes)
            {
                // Only empty sources the device can serve are filled; set ones are never replaced.
                if (GetSource(type) == null && CanSetAsSource(device, type))
                {
                    TrySetSourceIfNotSetYet(Wrap(type, device), null, type);
                }
            }
        }

        protected override DeviceSourceType MapToSampleSourceType(SydenorAttribute type)
        {
            switch (type)
            {
                case SydenorAttribute.Speed:
                    return DeviceSourceType.RunningSpeed;
                case SydenorAttribute.Cadence:
                    return DeviceSourceType.RunningCadence;
                case SydenorAttribute.Power:
                    return DeviceSourceType.RunningPower;
                default:
                    return base.MapToSampleSourceType(type);
            }
        }

        private static AbstractDevice Wrap(DeviceSourceType type, AbstractDevice source)
        {
            // Example: a treadmill set as RunningSpeed stays as it is, while the same treadmill
            // set as RunningControllable is wrapped in a ResistanceController.
            return type == DeviceSourceType.RunningControllable && source is BaseDevice device
                ? new ResistanceController(device)
                : source;
        }
    }
}
