using System.Collections.Generic;
using Caliburn.Micro;
using Sydenor.Backend.DeviceSet;

namespace Sydenor.Backend.Device.LorvaVo
{
    /// <summary>
    /// Adapter of the partner's device interface (LorvaVo).
    /// </summary>
    public abstract class BaseLorvaVoDeviceAdapter : BaseDeviceAdapter
    {
        protected BaseLorvaVoDeviceAdapter(IEventAggregator messenger) : base(messenger)
        {
        }

        /// <summary>
        /// Device sets of the partner app: empty, with the simulator off and its power seed 0,
        /// since the partner's device measures the rider itself. A new instance on each call.
        /// </summary>
        public static DeviceSetData DefaultDeviceSetData => new DeviceSetData { SimulatorPower = 0 };

        public override IEnumerable<ConnectionInterface> Interfaces => new[] { ConnectionInterface.LorvaVo };
    }
}
