using System.Collections.Generic;
using Sydenor.Backend;
using Sydenor.Backend.Device;
using Sydenor.Backend.Training.Sample;

namespace Sydenor.Tests.Backend.Device
{
    /// <summary>
    /// The values of one attribute a sample source sends from now on. It is the subscriber
    /// itself, as sample events hold their subscribers weakly.
    /// </summary>
    internal sealed class RecordedValues : List<double>
    {
        private readonly SydenorAttribute attribute;

        public RecordedValues(ISampleSource source, SydenorAttribute attribute)
        {
            this.attribute = attribute;
            source.SampleChanged += SampleChanged;
        }

        private void SampleChanged(object sender, TrainingSample sample)
        {
            if (sample.Type == attribute)
            {
                Add(sample.Value);
            }
        }
    }
}
