using System;
using System.Linq;

namespace Sydenor.Backend.Device.Ant.HwInterface
{
    /// <summary>
    /// Copy of one message from the stick. The contents start with the channel number; a data
    /// message then has its 8 payload bytes and, when extended, the flag 0x80 and the sender's
    /// channel id (device number LSB, MSB, device type, transmission type). A channel event has
    /// the answered message id and the event code.
    /// </summary>
    public class AntResponse
    {
        private const int PayloadLength = 8;
        private const int ExtendedFlagIndex = 1 + PayloadLength;
        private const byte ChannelIdFlag = 0x80;

        public AntResponse(byte antChannel, DateTime timeReceived, byte responseId, byte[] messageContents)
        {
            AntChannel = antChannel;
            TimeReceived = timeReceived;
            ResponseId = (AntMessageId)responseId;
            MessageContents = messageContents ?? new byte[0];
        }

        public byte AntChannel { get; }
        public DateTime TimeReceived { get; }
        public AntMessageId ResponseId { get; }
        public byte[] MessageContents { get; }

        public AntEventId GetChannelEventCode()
        {
            if (ResponseId != AntMessageId.ResponseEvent0X40 || MessageContents.Length < 3)
            {
                throw new InvalidOperationException($"Response {ResponseId} is not a channel event");
            }

            return (AntEventId)MessageContents[2];
        }

        /// <summary>
        /// The 8 payload bytes of a data message.
        /// </summary>
        public byte[] GetData()
        {
            if (MessageContents.Length < 1 + PayloadLength)
            {
                throw new InvalidOperationException($"Response {ResponseId} carries no data page");
            }

            return MessageContents.Skip(1).Take(PayloadLength).ToArray();
        }

        /// <summary>
        /// The sender's channel id from the extended bytes, null when the message has none.
        /// </summary>
        public AntChannelId GetDeviceIdFromExt()
        {
            if (MessageContents.Length < ExtendedFlagIndex + 5 || (MessageContents[ExtendedFlagIndex] & ChannelIdFlag) == 0)
            {
                return null;
            }

            var deviceNumber = (ushort)(MessageContents[ExtendedFlagIndex + 1] | MessageContents[ExtendedFlagIndex + 2] << 8);
            return new AntChannelId(deviceNumber, MessageContents[ExtendedFlagIndex + 3], MessageContents[ExtendedFlagIndex + 4]);
        }
    }
}
