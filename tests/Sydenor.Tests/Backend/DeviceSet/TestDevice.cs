/*
 * A BaseDevice that advertises the given source types and attributes but supports no commands and
 * holds no current values. Tests push samples through Send, which raises the base class's sample
 * event with a sample stamped with Clock.Now. Anything listening, such as a device set, only
 * learns values from those events.
 */
using System.Collections.Generic;
using PeldaRia.Utils.Clocks;
using Sydenor.Backend;
using Sydenor.Backend.Device;
using Sydenor.Backend.Device.Commands;
using Sydenor.Backend.Training.Sample;
using Sydenor.UI.Device;

namespace Sydenor.Tests.Backend.DeviceSet
{
    /// <summary>
    /// A device that can be the given sources and sends the samples a test hands it.
    /// </summary>
    internal sealed class TestDevice : BaseDevice
    {
        public TestDevice(string address, DeviceSourceType sourceTypes, params SydenorAttribute[] attributes)
            : base(new DeviceInfo.DeviceInfoBuilder(ConnectionInterface.ANT, address).Name(address)
                .AddAttributes(attributes).AddSourceTypes(sourceTypes).Build(), DeviceEnvironment.GetInstance())
        {
        }

        public override CommandType SupportedCommands => CommandType.None;

        public override IEnumerable<TrainingSample> CurrentValues => new TrainingSample[0];

        /// <summary>
        /// With no stored value, a consumer can only see what arrives through Send.
        /// </summary>
        public override TrainingSample CurrentValue(SydenorAttribute attribute) => null;

        public override bool SendCommand(Command command) => false;

        public void Send(SydenorAttribute attribute, double value)
        {
            // The sample is raised synchronously, so the listeners have handled it when Send
            // returns.
            sampleChanged.Call(this, new TrainingSample(attribute, value, Clock.Now));
        }
    }
}
