using LiteNetLib;
using MPCommon;
using MPCommon.Messages;
using System;

namespace Sydenor.Backend.Network
{
    /// <summary>
    /// Sizes how many runtime data records fit in one unreliable packet and how often the remaining
    /// riders are refreshed.
    /// </summary>
    public class NetworkRuntimeDataUpdatePeriod
    {
        public const int HighRatePacketCount = 5;

        private const int DefaultHighRatePeriod = 1;
        private const int RuntimeDataSize = 18; // id + power +  cadence + distance + speed 

        public NetworkRuntimeDataUpdatePeriod()
        {
            RuntimeDataPacketHeaderSize = DeliveryMethod.Unreliable.UdpHeaderSize() + MessageType.RidersRuntimeData.HeaderSize();
            HighRatePeriod = DefaultHighRatePeriod;
        }

        private int RuntimeDataPacketHeaderSize { get; }
        public int HighRatePeriod { get; }
        public int LowRatePeriod { get; private set; }
        public int DataCountPerPacket { get; private set; }

        public void UpdateLowRatePeriod(int mtuSize, int ridersCount, int highRatePacketCount)
        {
            // Records that fit after the UDP and message headers, using integer division.
            int maxCountPerPacket = (mtuSize - RuntimeDataPacketHeaderSize) / RuntimeDataSize;
            // Riders left after the high-rate packets, spread over full packets, with a minimum
            // period of 1. With 40 records per packet, 300 riders and 5 packets: (300-200+39)/40 =
            // 3.
            LowRatePeriod = Math.Max((ridersCount - highRatePacketCount * maxCountPerPacket + maxCountPerPacket - 1) / maxCountPerPacket, 1);
            DataCountPerPacket = maxCountPerPacket;
        }
    }
}
