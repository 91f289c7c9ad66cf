/*
 * Reader for heart-rate pages whose only useful content is the common fields decoded by the base.
 */
using Sydenor.Backend.Utils.IO;

namespace Sydenor.Backend.Device.Ant.HeartRate
{
    public class CommonHeartRatePage : BaseHeartRatePageValue
    {
        public CommonHeartRatePage(byte[] data) : base(data)
        {
        }
    }
}
