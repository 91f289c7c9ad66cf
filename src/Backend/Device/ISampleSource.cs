namespace Sydenor.Backend.Device
{
    using System;
    using System.Collections.Generic;

    using Backend.Training.Sample;

    /// <summary>
    /// Device that emits training samples for the attributes it supports.
    /// </summary>
    public interface ISampleSource : ISourceDevice
    {
        /// <summary>
        /// Returns a collection representing all supported attributes being by device.
        /// </summary>
        IEnumerable<SydenorAttribute> SupportedAttributes { get; }

        /// <summary>
        /// This event is fired whenever a source device is able to produce a new sample from any of its sources.
        /// </summary>
        event EventHandler<TrainingSample> SampleChanged;

        /// <summary>
        /// Returns a collection of current sample values for all supported attributes.
        /// </summary>
        IEnumerable<TrainingSample> CurrentValues { get; }

        /// <summary>
        /// Returns a current value for the specified attribute or <see langword="null"/> if the attribute isn't supported.
        /// </summary>
        /// <param name="attribute">attribute specifying a sample whose value is to be returned.</param>
        /// <returns>Current value of the specified attribute or <see langword="null"/> if the attribute isn't supported.</returns>
        TrainingSample CurrentValue(SydenorAttribute attribute);
    }
}
