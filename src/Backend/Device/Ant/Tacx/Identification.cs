/*
 * Maps Tacx model numbers from the product page to display names through an extension method on
 * ModelIdentification. A different manufacturer id is treated as a caller error, so it is logged
 * at error level. A Tacx model number this switch does not know is reported through
 * LogOnceUnknown, which the name suggests logs only once. In both cases the result is null.
 */
using AiUnity.NLog.Core;
using PeldaRia.Logging;
using Sydenor.Backend.Device.Ant.Extensions;

namespace Sydenor.Backend.Device.Ant.Tacx
{
    public static class Identification
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(Identification));

        /// <summary>
        /// The model name of a Tacx device; null for another maker or an unknown model number,
        /// so the caller shows the raw number.
        /// </summary>
        public static string Model(this ModelIdentification value)
        {
            if (value.RawManufacturerId != ManufacturerId.tacx)
            {
                log.Error($"Bad {nameof(value.RawManufacturerId)}: {value.RawManufacturerId}");
                return null;
            }

            // The raw byte is cast to the ModelNumber enum; a value with no matching case falls
            // through to the unknown path.
            switch ((ModelNumber)value.RawModelNumber)
            {
                case ModelNumber.Flux:
                    return "Flux";
                case ModelNumber.Neo:
                    return "NEO";
                case ModelNumber.Neo2T:
                    return "NEO 2T";
                case ModelNumber.Flow:
                    return "Flow";
                case ModelNumber.Vortex:
                    return "Vortex";
                case ModelNumber.Bushido:
                    return "Bushido";
                case ModelNumber.Genius:
                    return "Genius";
            }

            ManufacturerIdentificationExtension.LogOnceUnknown(value, "UnknownModelNumber");
            return null;
        }
    }
}
