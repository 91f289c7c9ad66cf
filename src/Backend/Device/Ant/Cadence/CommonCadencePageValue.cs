/*
 * Reader for the cadence data pages; all parsing is left to the base class.
 */
using Sydenor.Backend.Device.Ant.Common;
using PeldaRia.Maths;

namespace Sydenor.Backend.Device.Ant.Cadence
{
    public class CommonCadencePageValue : BaseCadencePageValue
    {
        public CommonCadencePageValue(byte[] data) : base(data)
        {
        }
    }
}
