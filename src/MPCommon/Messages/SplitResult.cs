namespace MPCommon.Messages
{
    /// <summary>
    /// A rider's time at one split of a race, in milliseconds from the race start.
    /// </summary>
    public class SplitResult
    {
        public int UserId { get; set; }
        public uint Time { get; set; }
    }
}
