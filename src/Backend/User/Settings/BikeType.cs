/*
 * Default shares value 1 with Road, so the two compare equal and are interchangeable.
 */
namespace Sydenor.Backend.User.Settings
{
    public enum BikeType
    {
        Road = 1,
        TimeTrial = 2,
        Default = 1
    }
}
