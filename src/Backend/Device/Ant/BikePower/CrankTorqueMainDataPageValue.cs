/*
 * Reader for crank torque page 0x12: the base parses the shared torque layout, and this class
 * checks the page number and exposes the torque.
 */
using Sydenor.Backend.Device.Ant.Common;
using PeldaRia.Utils;

namespace Sydenor.Backend.Device.Ant.BikePower
{
    public class CrankTorqueMainDataPageValue : BaseTorqueMainDataPageValue
    {
        public CrankTorqueMainDataPageValue(byte[] data) : base(data)
        {
            CheckPage(BikePowerPage.CrankTorqueMainData0x12);
        }

        public Torque CrankTorque => torque;
    }
}
