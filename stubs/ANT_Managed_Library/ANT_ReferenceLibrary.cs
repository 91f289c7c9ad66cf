// Stands in for the ANT USB stick library (ANT_Managed_Library): its reference enums of channel types, message and event ids.
namespace ANT_Managed_Library
{
    public static class ANT_ReferenceLibrary
    {
        public enum ChannelType : byte
        {
            ADV_TxRx_Only_or_RxAlwaysWildCard_0x40 = 0x40
        }

        /// <summary>
        /// ALWAYS_RX_WILD_CARD_SEARCH_ID makes a background scanning channel that hears every device
        /// that matches its (wildcard) channel id.
        /// </summary>
        public enum ChannelTypeExtended : byte
        {
            ALWAYS_RX_WILD_CARD_SEARCH_ID = 0x01
        }

        public enum ANTMessageID : byte
        {
            RESPONSE_EVENT_0x40 = 0x40,
            BROADCAST_DATA_0x4E = 0x4E,
            ACKNOWLEDGED_DATA_0x4F = 0x4F,
            BURST_DATA_0x50 = 0x50,
            EXT_BROADCAST_DATA_0x5D = 0x5D,
            EXT_ACKNOWLEDGED_DATA_0x5E = 0x5E,
            EXT_BURST_DATA_0x5F = 0x5F
        }

        public enum ANTEventID : byte
        {
            EVENT_RX_SEARCH_TIMEOUT_0x01 = 0x01,
            EVENT_RX_FAIL_0x02 = 0x02,
            EVENT_TX_0x03 = 0x03,
            EVENT_TRANSFER_RX_FAILED_0x04 = 0x04,
            EVENT_TRANSFER_TX_COMPLETED_0x05 = 0x05,
            EVENT_TRANSFER_TX_FAILED_0x06 = 0x06,
            EVENT_CHANNEL_CLOSED_0x07 = 0x07,
            EVENT_RX_FAIL_GO_TO_SEARCH_0x08 = 0x08,
            EVENT_CHANNEL_COLLISION_0x09 = 0x09,
            EVENT_TRANSFER_TX_START_0x0A = 0x0A
        }

        public enum MessagingReturnCode : byte
        {
            Fail = 0,
            Pass = 1,
            InvalidParams = 4
        }
    }
}
