// Stands in for the ANT USB stick library (ANT_Managed_Library): one message received from the stick.
using System;

namespace ANT_Managed_Library
{
    /// <summary>
    /// messageContents starts with the channel number. A data message then carries the 8 payload
    /// bytes and, with extended messages on, the flag byte 0x80 followed by device number (LSB,
    /// MSB), device type and transmission type. A channel event carries the message id it answers
    /// (1 for an RF event) and the event code.
    /// </summary>
    public class ANT_Response
    {
        public byte antChannel;
        public DateTime timeReceived;
        public byte responseID;
        public byte[] messageContents;

        public ANT_Response(byte antChannel, byte responseID, byte[] messageContents)
        {
            this.antChannel = antChannel;
            this.responseID = responseID;
            this.messageContents = messageContents;
            timeReceived = DateTime.Now;
        }

        public ANT_ReferenceLibrary.ANTEventID getChannelEventCode()
        {
            if (responseID != (byte)ANT_ReferenceLibrary.ANTMessageID.RESPONSE_EVENT_0x40 || messageContents.Length < 3)
            {
                throw new ANT_Exception("Response is not a channel event");
            }

            return (ANT_ReferenceLibrary.ANTEventID)messageContents[2];
        }
    }
}
