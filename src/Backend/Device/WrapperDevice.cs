using System;
using System.Collections.Generic;
using Sydenor.Backend.Training.Sample;
using Sydenor.UI.Device;

namespace Sydenor.Backend.Device
{
    /// <summary>
    /// Gives one device another role in a device set. The wrapper passes the device's samples on
    /// as its own; Release stops that, and the device set releases a wrapper it drops.
    /// </summary>
    public abstract class WrapperDevice : AbstractDevice
    {
        protected WrapperDevice(BaseDevice device)
        {
            Device = device ?? throw new ArgumentNullException(nameof(device));
            Device.SampleChanged += DeviceSampleChanged;
        }

        public BaseDevice Device { get; }

        public bool Released { get; private set; }

        public override string Name => Device.Name;

        public override DeviceSourceType SupportedSourceTypes => Device.SupportedSourceTypes;

        public override IEnumerable<BaseDevice> SourceDevices => Device.SourceDevices;

        public override IEnumerable<SydenorAttribute> SupportedAttributes => Device.SupportedAttributes;

        public override IEnumerable<TrainingSample> CurrentValues => Device.CurrentValues;

        public override TrainingSample CurrentValue(SydenorAttribute attribute) => Device.CurrentValue(attribute);

        public void Release()
        {
            if (Released)
            {
                return;
            }

            Released = true;
            Device.SampleChanged -= DeviceSampleChanged;
            sampleChanged?.RemoveAllHandlers();
        }

        protected virtual void DeviceSampleChanged(object sender, TrainingSample sample)
        {
            sampleChanged.Call(this, sample);
        }
    }
}
