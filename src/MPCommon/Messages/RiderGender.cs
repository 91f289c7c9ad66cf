/*
 * A rider's gender, sent on the wire as one byte, with Male as 0 and Female as 1.
 */
namespace MPCommon.Messages
{
    public enum RiderGender : byte
    {
        Male,
        Female
    }
}
