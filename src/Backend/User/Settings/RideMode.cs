/*
 * Ride modes, with Unset as the zero default before any choice.
 */
namespace Sydenor.Backend.User.Settings
{
    public enum RideMode
    {
        Unset,
        JustRide,
        TimeTrial
    }
}
