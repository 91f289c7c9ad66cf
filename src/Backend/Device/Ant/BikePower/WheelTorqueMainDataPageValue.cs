/*
 * Wheel torque main data page. After the base parsing, the constructor requires page id
 * WheelTorqueMainData0x11, and WheelTorque exposes the inherited torque field.
 */
using Sydenor.Backend.Device.Ant.Common;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.BikePower
{
    public class WheelTorqueMainDataPageValue : BaseTorqueMainDataPageValue
    {
        public Torque WheelTorque => torque;

        public WheelTorqueMainDataPageValue(byte[] data)
            : base(data)
        {
            CheckPage(BikePowerPage.WheelTorqueMainData0x11);
        }
    }
}
