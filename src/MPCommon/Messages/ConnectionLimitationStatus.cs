/*
 * Status of a connection limitation; None is its only value.
 */
namespace MPCommon.Messages
{
    public enum ConnectionLimitationStatus
    {
        None
    }
}
