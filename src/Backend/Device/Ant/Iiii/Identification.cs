using AiUnity.NLog.Core;
using PeldaRia.Logging;
using Sydenor.Backend.Device.Ant.Extensions;

namespace Sydenor.Backend.Device.Ant.Iiii
{
    public static class Identification
    {
        private static readonly NLogger log = SydenorLogger.GetLogger(typeof(Identification));

        /// <summary>
        /// The model name of a 4iiii device; null for another maker or an unknown model number,
        /// so the caller shows the raw number.
        /// </summary>
        public static string Model(this ModelIdentification value)
        {
            if (value.RawManufacturerId != ManufacturerId._4iiiis)
            {
                log.Error($"Bad {nameof(value.RawManufacturerId)}: {value.RawManufacturerId}");
                return null;
            }

            switch ((ModelNumber)value.RawModelNumber)
            {
                case ModelNumber.Precision:
                    return "PRECISION";
                case ModelNumber.PrecisionPro:
                    return "PRECISION PRO";
                case ModelNumber.Podiiiium:
                    return "PODIIIIUM";
                case ModelNumber.Viiiiva:
                    return "VIIIIVA";
            }

            ManufacturerIdentificationExtension.LogOnceUnknown(value, "UnknownModelNumber");
            return null;
        }
    }
}
