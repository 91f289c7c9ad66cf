/*
 * Reads the heart-rate product information page. Bytes 1, 2 and 3 go into a ProductInfo value as
 * the hardware, software and model numbers, which HeartRateDevice turns into model and revision
 * strings.
 */
using Sydenor.Backend.Utils.IO;

namespace Sydenor.Backend.Device.Ant.HeartRate
{
    public readonly struct ProductInfo
    {
        public ProductInfo(byte hwNumber, byte swNumber, byte modelNumber)
        {
            HwNumber = hwNumber;
            SwNumber = swNumber;
            ModelNumber = modelNumber;
        }

        public byte HwNumber { get; }
        public byte SwNumber { get; }
        public byte ModelNumber { get; }
    }

    public class HeartRateProductInfoPageValue : BaseHeartRatePageValue
    {
        public ProductInfo ProductInfo { get; }

        public HeartRateProductInfoPageValue(byte[] data) : base(data)
        {
            CheckPage(HeartRatePage.ProductInfo0X03);
            ProductInfo = new ProductInfo(data[1], data[2], data[3]);
        }
    }
}
