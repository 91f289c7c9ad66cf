using System;
using System.Collections.Generic;
using PeldaRia.Utils;
using Sydenor.Backend.Training.Sample;
using Sydenor.UI.Device;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Anything a device set can take as a source: a single device, or a wrapper that adds a role
    /// (resistance control, power from speed) to one.
    /// </summary>
    public abstract class AbstractDevice : ISampleSource
    {
        protected WeakEvent<EventHandler<TrainingSample>> sampleChanged;

        public event EventHandler<TrainingSample> SampleChanged
        {
            add => sampleChanged += value;
            remove => sampleChanged -= value;
        }

        public abstract string Name { get; }

        public abstract DeviceSourceType SupportedSourceTypes { get; }

        public abstract IEnumerable<BaseDevice> SourceDevices { get; }

        public abstract SourceDeviceType Type { get; }

        public abstract IEnumerable<SydenorAttribute> SupportedAttributes { get; }

        public abstract IEnumerable<TrainingSample> CurrentValues { get; }

        public abstract TrainingSample CurrentValue(SydenorAttribute attribute);

        public override string ToString() => $"{GetType().Name} \"{Name}\"";
    }
}
