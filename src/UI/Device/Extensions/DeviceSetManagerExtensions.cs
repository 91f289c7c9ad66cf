using System.Linq;
using Sydenor.Backend;
using Sydenor.Backend.DeviceSet;
using Sydenor.Backend.User;

namespace Sydenor.UI.Device.Extensions
{
    /// <summary>
    /// UI attribute values of the active device set, outside a ride.
    /// </summary>
    public static class DeviceSetManagerExtensions
    {
        /// <summary>
        /// The value of the attribute it rests on when that sample is valid, else NaN; supported
        /// tells whether a paired source gives that attribute at all.
        /// </summary>
        public static double GetCurrentValue(this DeviceSetManager deviceSetManager, UiSydenorAttribute attribute,
            UserData user, out bool supported)
        {
            var measured = attribute.ToSydenorAttribute();
            var deviceSet = deviceSetManager.DeviceSet;
            supported = deviceSet != null && deviceSet.SupportedAttributes.Contains(measured);

            var sample = deviceSet?.CurrentValue(measured);
            var value = supported && sample.IsValid() ? sample.Value : double.NaN;
            return attribute.FromMeasuredValue(value, user.Weight, user.Ftp, user.GetZonesForAttribute(measured));
        }
    }
}
