using AiUnity.NLog.Core;
using PeldaRia.Logging;
using Sydenor.Backend.Device.Ant.Extensions;

namespace Sydenor.Backend.Device.Ant.Wahoo
{
    public static class Identification
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(Identification));

        /// <summary>
        /// The model name of a Wahoo Fitness device; null for another maker or an unknown model number,
        /// so the caller shows the raw number.
        /// </summary>
        public static string Model(this ModelIdentification value)
        {
            if (value.RawManufacturerId != ManufacturerId.wahoo_fitness)
            {
                log.Error($"Bad {nameof(value.RawManufacturerId)}: {value.RawManufacturerId}");
                return null;
            }

            switch ((ModelNumber)value.RawModelNumber)
            {
                case ModelNumber.Kickr:
                    return "KICKR";
                case ModelNumber.KickrSnap:
                    return "KICKR SNAP";
                case ModelNumber.KickrCore:
                    return "KICKR CORE";
                case ModelNumber.KickrBike:
                    return "KICKR BIKE";
                case ModelNumber.Tickr:
                    return "TICKR";
            }

            ManufacturerIdentificationExtension.LogOnceUnknown(value, "UnknownModelNumber");
            return null;
        }
    }
}
