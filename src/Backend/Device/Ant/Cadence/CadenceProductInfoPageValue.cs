/*
 * Reads the cadence sensor product page, building a ProductInfo from bytes 1, 2 and 3.
 */
using Sydenor.Backend.Device.Ant.HeartRate;

namespace Sydenor.Backend.Device.Ant.Cadence
{
    public class CadenceProductInfoPageValue : BaseCadencePageValue
    {
        public CadenceProductInfoPageValue(byte[] data) : base(data)
        {
            ProductInfo = new ProductInfo(data[1], data[2], data[3]);
        }

        public ProductInfo ProductInfo { get; }
    }
}
