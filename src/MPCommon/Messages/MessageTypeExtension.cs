namespace MPCommon.Messages
{
    public static class MessageTypeExtension
    {
        /// <summary>
        /// Bytes a message of this type has before its records: the type byte, and for
        /// RidersRuntimeData also the record count byte.
        /// </summary>
        public static int HeaderSize(this MessageType type)
        {
            return type == MessageType.RidersRuntimeData ? 2 : 1;
        }
    }
}
