using LiteNetLib;

namespace MPCommon
{
    public static class DeliveryMethodExtension
    {
        /// <summary>
        /// Bytes LiteNetLib puts before the data of a packet sent this way: unreliable packets
        /// have the plain header, the others a channeled one with sequence number.
        /// </summary>
        public static int UdpHeaderSize(this DeliveryMethod method)
        {
            return method == DeliveryMethod.Unreliable ? NetConstants.HeaderSize : NetConstants.ChanneledHeaderSize;
        }
    }
}
