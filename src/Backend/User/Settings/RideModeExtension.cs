/*
 * Maps a stored ride mode name to RideMode. Only the exact lowercase names match; anything else,
 * including null, gives Unset.
 */
namespace Sydenor.Backend.User.Settings
{
    public static class RideModeExtension
    {
        public static RideMode ToRideMode(this string name)
        {
            switch (name)
            {
                case "justride":
                    return RideMode.JustRide;
                case "timetrial":
                    return RideMode.TimeTrial;
                default:
                    return RideMode.Unset;
            }
        }
    }
}
