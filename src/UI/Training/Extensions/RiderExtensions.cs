using Sydenor.Backend.Training.Riders;
using Sydenor.Backend.User;
using Sydenor.UI.Device;

namespace Sydenor.UI.Training.Extensions
{
    /// <summary>
    /// UI attribute values of a rider during a ride.
    /// </summary>
    public static class RiderExtensions
    {
        /// <summary>
        /// Values from the rider's own weight and FTP; riders have no zones, so zones are NaN.
        /// </summary>
        public static double GetCurrentValue(this Rider rider, UiSydenorAttribute attribute, out bool supported)
        {
            var measured = attribute.ToSydenorAttribute();
            supported = rider.SupportAttribute(measured);
            return attribute.FromMeasuredValue(rider.GetCurrentValue(measured), rider.Weight, rider.Ftp, null);
        }

        /// <summary>
        /// Values of the signed-in user's rider, with the user's weight, FTP and zones.
        /// </summary>
        public static double GetCurrentValue(this RealRider rider, UiSydenorAttribute attribute, UserData user,
            out bool supported)
        {
            var measured = attribute.ToSydenorAttribute();
            supported = rider.SupportAttribute(measured);
            return attribute.FromMeasuredValue(rider.GetCurrentValue(measured), user.Weight, user.Ftp,
                user.GetZonesForAttribute(measured));
        }
    }
}
